/*
 * Header row that yields one Quarter cell for each quarter touched by the grid's range, numbered
 * from the range's first quarter and rolling the year after the fourth.
 */
namespace Gantt.Area
{
    using System.Collections.Generic;
    using FLib;
    using NExtensions;
    using Dependency;

    class QuarterRow : Row<Quarter>
    {
        public QuarterRow(TimeScaleArea owner) : base(owner)
        {
        }
        protected override IEnumerable<Quarter> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            int nMonths = mOwner.Owner.MonthCount;
            int nFirstQuarter = (firstDate.Month - 1) / TimeScaleArea.MonthsPerQuarter + 1;
            int nMonthsInFirstQuarter = TimeScaleArea.MonthsPerQuarter - (firstDate.Month - 1) % TimeScaleArea.MonthsPerQuarter;
            int nMonthsInLastQuarter = (lastDate.Month - 1) % TimeScaleArea.MonthsPerQuarter + 1;
            // Example: February 2020 to November 2021 with a MonthCount of 22 gives first quarter
            // 1 with 2 months and a last quarter with 2 months. That leaves (22 - 4) / 3 = 6
            // quarters between, so 6 + 1 + 1 = 8 quarters in all.
            int nMonthsInMiddleQuarters = (nMonths - nMonthsInFirstQuarter - nMonthsInLastQuarter) / TimeScaleArea.MonthsPerQuarter;
            int nMiddleQuarters = nMonthsInMiddleQuarters + (nMonthsInFirstQuarter == 0 ? 0 : 1);
            int nQuarters = nMiddleQuarters + (nMonthsInLastQuarter == 0 ? 0 : 1);

            int nYear = firstDate.Year;
            for (int iQuarter = 0, nQuarter = nFirstQuarter; iQuarter < nQuarters; ++iQuarter, ++nQuarter)
            {
                int nRoman = (nQuarter - 1) % TimeScaleArea.QuartersPerYear;
                yield return new Quarter(mOwner, nYear, nRoman);
                // After index 3 the next cell belongs to the following year.
                if (nRoman == TimeScaleArea.QuartersPerYear - 1)
                {
                    ++nYear;
                }
            }
        }
    }
}
