/*
 * Header row with one Day cell for each calendar day of the grid's date range. It maps dates to X
 * positions in units of the Day column width, keeping the fraction of a day.
 */
namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using FLib;
    using NExtensions;
    using Dependency;

    class DayRow : Row<Day>
    {
        public DayRow(TimeScaleArea owner) : base(owner)
        {
        }

        public override int AbscissFromDate(DateTime date, bool bAtStart)
        {
            // With a Day width of 480, a date 2.25 days after the first gives 1080 at start and
            // 1560 at end; the cast truncates only after multiplying.
            var firstDate = mOwner.Owner.View.DateRange.Item1;
            // The time of day counts too, for the scales that split days.
            return (int)(((date - firstDate).TotalDays + (bAtStart ? 0 : 1)) * mOwner.ColumnWidth(TimeScale.Day));
        }

        public override DateTime DateFromAbsciss(DateTime start, int x)
        {
            // Only whole columns count: x = 1100 at width 480 gives 2 days, and the time of day of
            // start is kept.
            int nDays = x / mOwner.ColumnWidth(TimeScale.Day);
            return start.AddDays(nDays);
        }

        protected override IEnumerable<Day> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // The count includes both ends, and the cells get ordinals 0 to nDays - 1.
            int nDays = (int)(lastDate - firstDate).TotalDays + 1;
            DateTime cur = firstDate;
            for (int nDay = 0; nDay < nDays; ++nDay, cur = cur.AddDays(1))
                yield return new Day(mOwner, cur, nDay);
        }
    }
}
