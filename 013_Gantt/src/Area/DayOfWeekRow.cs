/*
 * Header row with one DayOfWeek cell for each calendar day of the grid's date range. It maps dates
 * to X positions in whole days of the Day column width.
 */
namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using FLib;
    using NExtensions;
    using Dependency;

    class DayOfWeekRow : Row<DayOfWeek>
    {
        public DayOfWeekRow(TimeScaleArea owner) : base(owner)
        {
        }

        public override int AbscissFromDate(DateTime date, bool bAtStart)
        {
            var firstDate = mOwner.Owner.View.DateRange.Item1;
            // Days are truncated before scaling, so the time of day is dropped: with a Day width
            // of 20, a date 2.25 days after the first gives 40 at start and 60 at end.
            return ((int)(date - firstDate).TotalDays + (bAtStart ? 0 : 1)) * mOwner.ColumnWidth(TimeScale.Day);
        }

        public override DateTime DateFromAbsciss(DateTime start, int x)
        {
            int nDays = x / mOwner.ColumnWidth(TimeScale.Day);
            return start.AddDays(nDays);
        }

        protected override IEnumerable<DayOfWeek> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // The count includes both ends: a range from the 1st to the 3rd gives three cells,
            // ordinals 0 to 2.
            int nDays = (int)(lastDate - firstDate).TotalDays + 1;
            DateTime cur = firstDate;
            for (int nDay = 0; nDay < nDays; ++nDay, cur = cur.AddDays(1))
                yield return new DayOfWeek(mOwner, cur, nDay);
        }
    }
}
