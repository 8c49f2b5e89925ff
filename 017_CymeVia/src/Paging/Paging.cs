using System;
using NExtensions;

namespace CymeVia.Paging
{
    /// <summary>
    /// Indicates whether to get the previous page or next page.
    /// </summary>
    public enum EPageDir
    {
        /// <summary>
        /// Indicates that the first page should be queried - there is no primary key value.
        /// </summary>
        Start,
        /// <summary>
        /// If the sort order is ascending, load the next page. If the sort order is descending, load the previous page.
        /// </summary>
        Next,
        /// <summary>
        /// If the sort order is ascending, load the previous page. If the sort order is descending, load the next page.
        /// </summary>
        Prev
    }

    /// <summary>
    /// Immutable description of which page to fetch; Next and Previous return new objects rather
    /// than changing this one.
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// When not nul, BoundingValue is the first or last primary key value in the set.
        /// </summary>
        public readonly object[] BoundingValue;
        /// <summary>
        /// Indicates to bind using the Start object, the next page, or the previous page.
        /// </summary>
        public readonly EPageDir PageDir;
        /// <summary>
        /// Page 0 is the start page; Next adds one.
        /// </summary>
        private readonly int    mPageNumber;

        public PageInfo() : this(null, EPageDir.Start, 0) { }

        public PageInfo(object[] boundingValue, EPageDir pageDir, int pageNumber)
        {
            BoundingValue = boundingValue;
            PageDir       = pageDir;
            mPageNumber   = pageNumber;
        }

        /// <summary>
        /// Returns a PageInfo that represents the first page.
        /// </summary>
        public PageInfo Start()
        {
            return new PageInfo();
        }

        /// <summary>
        /// Creates a PageInfo that represents the next page.
        /// </summary>
        /// <param name="boundingValue">The last item in the page used as a bounding value.</param>
        /// <returns>A PageInfo object.</returns>
        public PageInfo Next (object[] boundingValue = null)
        {
            return new PageInfo(boundingValue, EPageDir.Next, mPageNumber+1);
        }
        /// <summary>
        /// Creates a PageInfo that represents the previous page.
        /// </summary>
        /// <param name="boundingValue">The first item in the page used as a bounding value.</param>
        /// <returns>A PageInfo object.</returns>
        public PageInfo Previous(object[] boundingValue = null)
        {
            // Stepping back from page 1 or below yields the start page with no bounding value, so
            // the number never goes negative.
            return mPageNumber <= 1 ? Start() : new PageInfo(boundingValue, EPageDir.Prev, mPageNumber-1);
        }

        public PageInfo Clone()
        {
            return new PageInfo(BoundingValue, PageDir, mPageNumber);
        }

        /// <summary>
        /// Backward paging queries in the opposite order, so an ascending set is read descending
        /// from the bound; Unsorted is treated as ascending. Values outside the enum throw.
        /// </summary>
        public ESortOrder SortOrder(ESortOrder dataSetOrder)
        {
            switch(dataSetOrder)
            {
                case ESortOrder.Unsorted:
                case ESortOrder.Ascending:
                    return PageDir == EPageDir.Prev ? ESortOrder.Descending : ESortOrder.Ascending;
                case ESortOrder.Descending:
                    return PageDir == EPageDir.Prev ? ESortOrder.Ascending : ESortOrder.Descending;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Rows read in reversed order for a previous page must be reversed again to display in the
        /// set's order.
        /// </summary>
        public bool NeedReverse() { return PageDir == EPageDir.Prev; }
    }
}
