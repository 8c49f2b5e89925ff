using System.Collections.Generic;

namespace CymeVia
{
    /// <summary>
    /// Represents the characteristics of forms that can be constructed by the managed code. 
    /// </summary>
    public interface IForm
    {
        /// <summary>
        /// Get names of all controls on the form.
        /// </summary>
        IEnumerable<string> GetControlNames();
        /// <summary>
        /// Show the form as a non-modal window.
        /// </summary>
        void ShowNonModal();
        /// <summary>
        /// Show the form as modal window.
        /// </summary>
        void ShowModal();
        /// <summary>
        /// Hide the form.
        /// </summary>
        void Hide();
        /// <summary>
        /// Determine whether the user has canceled the operation.
        /// </summary>
        /// <returns>True if the user did not cancel the dialog.</returns>
        bool OkCancel();
        /// <summary>
        /// Set the form to return OK to a modal dialog.
        /// </summary>
        void SetDialogOk();
        /// <summary>
        /// Set the window state.
        /// </summary>
        /// <param name="state">The window state to set.</param>
        void SetWindowState(eWindowState state);
    }
}
