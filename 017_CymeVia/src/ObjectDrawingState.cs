namespace CymeVia
{
    // A subset of WinForms DrawItemState.

    /// <summary>
    /// The display state of a drawn item.
    /// </summary>
    [System.Flags]
    public enum ObjectDrawingState
    {
        /// <summary>
        /// Specifies that the item is selected.
        /// </summary>
        Selected        =  0x0001,
        /// <summary>
        /// Specifies that the item is grayed.
        /// </summary>
        Grayed          =  0x0002,
        /// <summary>
        /// Specifies that the item is checked.
        /// </summary>
        Checked         =  0x0008,
        /// <summary>
        /// Specifies that the item is focused.
        /// </summary>
        Focused         =  0x0010,
        /// <summary>
        /// Specifies that the item is the default item.
        /// </summary>
        Default         =  0x0020,
        /// <summary>
        /// Specifies that the item is drawn using the system hot-tracking color.
        /// </summary>
        Hot             =  0x0040,
        /// <summary>
        /// Specifies that the item is marked.
        /// </summary>
        Marked          =  0x0080,
        /// <summary>
        /// Specifies that the item is indeterminate.
        /// </summary>
        Indeterminate   =  0x0100,
        /// <summary>
        /// Specifies that accelerator key cues should be displayed.
        /// </summary>
        ShowKeyboardCues = 0x0200,
    }
}
