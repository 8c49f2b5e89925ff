/*
 * Sort direction; PageInfo.SortOrder treats Unsorted the same as Ascending when it picks the query
 * order for a page.
 */
namespace CymeVia
{
    public enum ESortOrder
    {
        Unsorted, Ascending, Descending
    }
}
