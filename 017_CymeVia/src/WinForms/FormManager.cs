using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FLib;

namespace CymeVia.WinForms
{
    /// <summary>
    /// IFormManager interface implementation.
    /// </summary>
    public class FormManager : IFormManager
    {
        /// <summary>
        /// Factory to create FormManager instance.
        /// </summary>
        /// <returns>An IFormManager object.</returns>
        public static IFormManager Initialize()
        {
            // Each call creates a new instance; no state is shared between managers. AppForm is
            // loaded here, before any assembly scan: Mono fails on it when a scan re-enters its load.
            typeof(AppForm).TypeHandle.GetHashCode();
            return new FormManager();
        }
        /// <summary>
        /// Get the AppForm-derived Types defined in the assembly.
        /// </summary>
        /// <param name="asm">An Assembly to search for AppForms-derived types.</param>
        /// <returns>An enumeration of AppForm-derived types.</returns>
        public IEnumerable<Type> GetFormTypes(Assembly asm)
        {
            // Interop assemblies cause an exception on asm.GetTypes, so they are skipped.
            if(asm.FullName.ToLower().Contains("interop"))
                return Empty<Type>.Array;

            // Exclude AppForm or it' base-forms (which are defined in the same namespace):
            return asm.GetTypes().Where(t => t.IsSubclassOf(typeof(AppForm))).ToArray();
        }

        /// <summary>
        /// Display an Open File dialog box.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <param name="fileNames">Selected file names.</param>
        /// <returns>True if one or more files where selected.</returns>
        public bool OpenFileDialog(string filter, bool multiselect, ref string[] fileNames)
        {
            // Null initial path and directory leave the dialog's defaults in place.
            return OpenFileDialog(filter, multiselect, null, null, ref fileNames);
        }
        /// <summary>
        /// Display an Open File dialog box.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <param name="initialPath">A selection to initially select. Can be a filename or folder path.</param>
        /// <param name="initialDir">The folder to show first. Default is that of the last folder shown before the dialog was closed.</param>
        /// <param name="fileNames">Selected file names.</param>
        /// <returns>True if one or more files where selected.</returns>
        public bool OpenFileDialog(string filter, bool multiselect, string initialPath, string initialDir,
         ref string[] fileNames)
        {
            // The dialog is disposed on every path; fileNames is only written on OK, so on cancel
            // the caller's array is kept.
            using(var dlg = new OpenFileDialog { Filter = filter, Multiselect = multiselect })
            {
                if(initialPath != null) dlg.FileName = initialPath;
                if(initialDir != null) dlg.InitialDirectory = initialDir;
                // Owned by the active form, which may be null when no application window has
                // focus.
                if(dlg.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    fileNames = dlg.FileNames.ToArray();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Display a Save File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="fileName">In: 'fileName' is the file name shown initially, Out: 'fileName' is the one selected by the user. </param>
        /// <returns>True if a file was selected, otherwise false.</returns>
        public bool SaveFileDialog(string filter, ref string fileName)
        {
            // Null initial path and directory leave the dialog's defaults; only fileName seeds the
            // name shown.
            return SaveFileDialog(filter, null, null, ref fileName);
        }
        /// <summary>
        /// Display a Save File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="initialPath">A selection to initially select. Can be a filename or folder path.</param>
        /// <param name="initialDir">The initial folder shown.</param>
        /// <param name="fileName">In: 'fileName' is the file name shown initially, Out: 'fileName' is the one selected by the user. </param>
        /// <returns>True if a file was selected, otherwise false.</returns>
        public bool SaveFileDialog(string filter, string initialPath, string initialDir, ref string fileName)
        {
            using(var dlg = new SaveFileDialog { Filter = filter, })
            {
                if(initialPath != null) dlg.FileName = initialPath;
                if(initialDir != null) dlg.InitialDirectory = initialDir;
                // Assigned after initialPath, so a non-null fileName takes precedence over
                // initialPath as the name shown.
                if(fileName != null) dlg.FileName = fileName;
                if(dlg.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    // fileName is overwritten only on OK; on cancel the caller's value is kept.
                    fileName = dlg.FileName;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Display a Browse For Folder dialog box.
        /// </summary>
        /// <param name="prompt">The user prompt.</param>
        /// <param name="allowCreateFolders">When true, the user is able to create a new subfolder in the dialog box.</param>
        /// <param name="initialPath">When not null, this will be the initially selected folder.</param>
        /// <param name="selectedFolderPath">The selected folder path.</param>
        /// <returns>True if the user made a selection or false if the user cancelled the operation.</returns>
        public bool BrowseForFolder(string prompt, bool allowCreateFolders, string initialPath,
         ref string selectedFolderPath)
        {
            using(var dlg = new FolderBrowserDialog())
            {
                dlg.Description = prompt;
                dlg.ShowNewFolderButton = allowCreateFolders;
                // A null path leaves the dialog's default selection.
                if(initialPath != null) dlg.SelectedPath = initialPath;
                if(dlg.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    // selectedFolderPath is written only on OK; on cancel the caller's value is
                    // kept.
                    selectedFolderPath = dlg.SelectedPath;
                    return true;
                }       
            }
            return false;
        }

        /// <summary>
        /// Returns the most recently opened form, not necessarily the focused one; null when no
        /// form is open or the last one is not an IForm.
        /// </summary>
        public IForm GetActiveForm()
        {
            var forms = Application.OpenForms;
            return forms.Count == 0 ? null : forms[forms.Count - 1] as IForm;
        }

        /// <summary>
        /// Set clipboard text.
        /// </summary>
        /// <param name="text">The clipboard text to set.</param>
        /// <param name="threadSafe">Whether TID thread safety mitigations will be engaged.</param>
        public void SetClipboardText(string text, bool threadSafe = false)
        {
            // The default path calls the clipboard directly, so the calling thread must already be
            // a single-threaded apartment.
            if (!threadSafe)
            {
                Clipboard.SetText(text);
                return;
            }

            // The clipboard requires a single-threaded apartment, so a dedicated STA thread does
            // the write; Join blocks until it finishes.
            var thread = new Thread(() => { Clipboard.SetText(text); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
