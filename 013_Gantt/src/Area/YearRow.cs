/*
 * Header row with one Year cell for each calendar year from the grid's first date to its last,
 * both included.
 */
namespace Gantt.Area
{
    using System.Collections.Generic;
    using FLib;
    using Dependency;

    class YearRow : Row<Year>
    {
        public YearRow(TimeScaleArea owner) : base(owner)
        {}

        protected override IEnumerable<Year> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            for (int nYear = firstDate.Year; nYear <= lastDate.Year; ++nYear)
                yield return new Year(mOwner, nYear);
        }
    }
}
