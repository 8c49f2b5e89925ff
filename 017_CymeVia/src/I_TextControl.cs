namespace CymeVia
{
    /// <summary>
    /// Specialize controls whose primary text can be tracked by a view model.
    /// </summary>
    internal interface I_TextControl
    {
        /// <summary>
        /// Gets the control's name.
        /// </summary>
        string ControlName { get; }
        /// <summary>
        /// Gets or sets the control's text.
        /// </summary>
        string PrimaryText { get; set; }
    }
}
