/*
 * Header row with one Month cell for each month of the grid's range. It maps between dates and X
 * positions as whole years and months plus a share of a month for the day.
 */
namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using FLib;
    using NExtensions;
    using Dependency;

    class MonthRow : Row<Month>
    {
        public MonthRow(TimeScaleArea owner) : base(owner)
        {
        }

        public override int AbscissFromDate(DateTime date, bool bAtStart)
        {
            var firstDate = mOwner.Owner.View.DateRange.Item1;
            // Whole years and months from the first date, plus the day's share of one month width:
            // first date March 2020, date 16 May 2021, widths 240 and 20 give 240 + 40 + 300 / 31
            // = 289. bAtStart does not change the result.
            return (date.Year - firstDate.Year) * mOwner.ColumnWidth(TimeScale.Year) + (date.Month - firstDate.Month) * mOwner.ColumnWidth(TimeScale.Month) + mOwner.ColumnWidth(TimeScale.Month) * (date.Day - 1) / DateTime.DaysInMonth(date.Year, date.Month);
        }

        public override DateTime DateFromAbsciss(DateTime start, int x)
        {
            int nMonths = x / mOwner.ColumnWidth(TimeScale.Month);
            int remainingX = x - nMonths * mOwner.ColumnWidth(TimeScale.Month);
            // The remainder treats every month as 30 days: x = 289 at width 20 is 14 months and 9
            // pixels, or 13.5 days rounded to 14, so a March 2020 start gives 15 May 2021.
            double remainingDays = 30.0 / mOwner.ColumnWidth(TimeScale.Month) * remainingX;
            DateTime result = new DateTime(start.Year, start.Month, 1);
            result = result.AddMonths(nMonths);
            return result.AddDays(Math.Round(remainingDays));
        }

        protected override IEnumerable<Month> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            int iYear = firstDate.Year;
            int iMonth = firstDate.Month;
            int nMonths = this.mOwner.Owner.MonthCount;
            for (int nMonth = 0; nMonth < nMonths; ++nMonth)
            {
                yield return new Month(this.mOwner, iYear, iMonth, nMonth);
                // The post-increment compares the old month, so after December the year rolls over
                // and the month restarts at 1.
                if (iMonth++ == 12)
                {
                    ++iYear;
                    iMonth = 1;
                }
            }
        }
    }
}
