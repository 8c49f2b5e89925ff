/*
 * An immutable pair of a column and a sort direction; Reverse and Toggle return new instances and
 * leave the current one unchanged.
 */
using NExtensions;
using System;

namespace CymeVia
{
    public class SortOrder<TColumn>
    {
        public readonly TColumn Column;
        public readonly ESortOrder Order;

        public SortOrder(TColumn column, ESortOrder order)
        {
            Column =column;
            Order =order;
        }

        public override string ToString()
        {
            return "{0} ({1})".With(Column, Order);
        }

        public SortOrder<TColumn> Reverse()
        {
            // Unsorted has no opposite, so it throws; Ascending and Descending swap.
            if(Order==ESortOrder.Unsorted)
                throw new InvalidOperationException("Cannot reverse unsorted");

            return new SortOrder<TColumn>(Column, Order==ESortOrder.Ascending ? ESortOrder.Descending : ESortOrder.Ascending);
        }

        /// <summary>
        /// Cycles Unsorted to Ascending to Descending and back to Unsorted, so three toggles return
        /// to the start; an enum value not listed falls through to Unsorted.
        /// </summary>
        public SortOrder<TColumn> Toggle()
        {
            var o =ESortOrder.Unsorted;
            switch(Order)
            {
                case ESortOrder.Unsorted:
                    o=ESortOrder.Ascending;
                    break;

                case ESortOrder.Ascending:
                    o=ESortOrder.Descending;
                    break;

                case ESortOrder.Descending:
                    o=ESortOrder.Unsorted;
                    break;
            }
            return new SortOrder<TColumn>(Column, o);
        }
    }
}
