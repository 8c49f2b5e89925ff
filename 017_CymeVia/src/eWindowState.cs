namespace CymeVia
{
    /// <summary>
    /// The window state of a native form.
    /// </summary>
    public enum eWindowState
    {
        /// <summary>
        /// Normal state. The native implementation determines the bounds of the window.
        /// </summary>
        Normal,
        /// <summary>
        /// Window has minimized.
        /// </summary>
        Minimized,
        /// <summary>
        /// Window is maximized.
        /// </summary>
        Maximized,
        /// <summary>
        /// The current state.
        /// </summary>
        Current
    }
}
