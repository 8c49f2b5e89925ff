/*
 * Header cell for one quarter of a year, labelled with a Roman numeral. Its bounds span the Month
 * cells of its months that lie inside the grid's range.
 */
namespace Gantt.Area
{
    using System;
    using System.Drawing;
    using System.Linq;
    using FLib;
    using NExtensions;

    class Quarter : Cell
    {
        readonly int mYear;
        readonly int mNumber;

        private static readonly string[] sRomanNumbers = { "I", "II", "III", "IV" };
        /// <summary>
        /// Zero-based first and last month of each quarter, indexed by mNumber, which runs 0 to 3.
        /// </summary>
        private static int[,] sMonths = { { 0, 2 }, { 3, 5 }, { 6, 8 }, { 9, 11 } };

        public Quarter(TimeScaleArea owner, int nYear, int nNumber) : base(owner)
        {
            mYear = nYear;
            mNumber = nNumber;
        }

        public override string ToString() { return "{0}/{1} {2}".With(Text, mYear, Bounds); }

        public override string Text { get { return sRomanNumbers[mNumber]; } }
        protected override Rectangle calcBounds()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // Clips the quarter to the range in its first and last years: for a range starting
            // February 2020, quarter 0 of 2020 starts at zero-based month 1, so it covers February
            // and March.
            int startMonth = mYear == firstDate.Year ? Math.Max(firstDate.Month - 1, sMonths[mNumber, 0]) : sMonths[mNumber, 0];
            int endMonth = mYear == lastDate.Year ? Math.Min(lastDate.Month - 1, sMonths[mNumber, 1]) : sMonths[mNumber, 1];
            return mOwner.MonthBounds(mYear, startMonth + 1, mYear, endMonth + 1);
        }
    }
}
