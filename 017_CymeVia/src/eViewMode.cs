namespace CymeVia
{
    /// <summary>
    /// View modes to control appearance of controls displaying a list of items.
    /// </summary>
    public enum eViewMode
    {
        Undefined,
        /// <summary>
        /// Items appear as full-sized icons with labels below.
        /// </summary>
        LargeIcons,
        /// <summary>
        /// Items appear as small icons with labels to right.
        /// </summary>
        SmallIcons,
        /// <summary>
        /// Items appear in a list.
        /// </summary>
        List,
        /// <summary>
        /// Items appear in a grid-table.
        /// </summary>
        Table
    }
}
