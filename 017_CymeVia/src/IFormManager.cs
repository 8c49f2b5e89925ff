using System;
using System.Collections.Generic;

namespace CymeVia
{
    /// <summary>
    /// Manages Forms on the native platform.
    /// </summary>
    public interface IFormManager
    {
        /// <summary>
        /// Get the AppForm-derived Types defined in the assembly.
        /// </summary>
        /// <param name="asm">An Assembly to search for AppForms-derived types.</param>
        /// <returns>An enumeration of AppForm-derived types.</returns>
        IEnumerable<Type> GetFormTypes(System.Reflection.Assembly asm);
        /// <summary>
        /// Display an Open File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <param name="fileNames">Selected file names.</param>
        /// <returns>True if one or more files where selected.</returns>
        bool OpenFileDialog(string filter, bool multiselect, ref string[] fileNames);
        /// <summary>
        /// Display an Open File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="multiselect">Allow multiple file selection.</param>
        /// <param name="initialPath">A selection to initially select. Can be a filename or folder path.</param>
        /// <param name="initialDir">The folder to show first. Default is that of the last folder shown before the dialog was closed.</param>
        /// <param name="fileNames">Selected file names.</param>
        /// <returns>True if one or more files where selected.</returns>
        bool OpenFileDialog(string filter, bool multiselect, string initialPath, string initialDir,
         ref string[] fileNames);
        /// <summary>
        /// Display a Save File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="fileName">In: 'fileName' is the file name shown initially, Out: 'fileName' is the one selected by the user. </param>
        /// <returns>True if a file was selected, otherwise false.</returns>
        bool SaveFileDialog(string filter, ref string fileName);
        /// <summary>
        /// Display a Save File dialog.
        /// </summary>
        /// <param name="filter">The file filter.</param>
        /// <param name="initialPath">A selection to initially select. Can be a filename or folder path.</param>
        /// <param name="initialDir">The folder to show first. Default is that of the last folder shown before the dialog was closed.</param>
        /// <param name="fileName">In: 'fileName' is the file name shown initially, Out: 'fileName' is the one selected by the user. </param>
        /// <returns>True if a file was selected, otherwise false.</returns>
        bool SaveFileDialog(string filter, string initialPath, string initialDir, ref string fileName);
        /// <summary>
        /// Display a Browse for Folder dialog.
        /// </summary>
        /// <param name="prompt">The user prompt.</param>
        /// <param name="allowCreateFolders">When true, the user is able to create a new subfolder in the dialog box.</param>
        /// <param name="initialPath">When not null, this will be the initially selected folder.</param>
        /// <param name="selectedFolderPath">The selected folder path.</param>
        /// <returns>True if the user made a selection or false if the user cancelled the operation.</returns>
        bool BrowseForFolder(string prompt, bool allowCreateFolders, string initialPath, ref string selectedFolderPath);

        /// <summary>
        /// Get the active form.
        /// </summary>
        /// <returns>The native implementation of the form which is configurable via Main.ConfigureControl.</returns>
        IForm GetActiveForm();

        /// <summary>
        /// Set clipboard text.
        /// </summary>
        /// <param name="text">The clipboard text to set.</param>
        /// <param name="threadSafe">Whether TID thread safety mitigations will be engaged.</param>
        void SetClipboardText(string text, bool threadSafe = false);
    }
}
