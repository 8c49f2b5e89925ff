/*
 * Header cell for one calendar year, spanning the Month cells of that year that lie inside the
 * grid's range. When only one month of the year is shown, the label is shortened.
 */
namespace Gantt.Area
{
    using System;
    using System.Drawing;
    using FLib;
    using Dependency;

    class Year : Cell
    {
        readonly int mNumber;
        readonly Dependent<String> mNumberString;
        public Year(TimeScaleArea owner, int nNumber) : base(owner)
        {
            mNumber = nNumber;
            mNumberString = new Dependent<string>(() => makeNumberString(), null);
        }
        public override string Text { get { return mNumberString.Value; } }

        private String makeNumberString()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // Either case leaves the year with a single month cell: the range starts in its
            // December or ends in its January.
            bool three = mNumber == firstDate.Year && firstDate.Month == 12
                || mNumber == lastDate.Year && lastDate.Month == 1;
            string s = mNumber.ToString();
            // The shortened form is an apostrophe and the last two digits, e.g. 2021 becomes '21.
            return three ? ("'" + s.Substring(s.Length - 2, 2)) : s;
        }
        protected override Rectangle calcBounds()
        {
            var t = mOwner.Owner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // Four cases clip the year to the range: the range lies within this year, starts in
            // it, ends in it, or covers all twelve months.
            return firstDate.Year == mNumber && mNumber == lastDate.Year ? mOwner.MonthBounds(mNumber, firstDate.Month, mNumber, lastDate.Month)
                : (firstDate.Year == mNumber && mNumber < lastDate.Year ? mOwner.MonthBounds(mNumber, firstDate.Month, mNumber, 12)
                : (firstDate.Year < mNumber && mNumber == lastDate.Year ? mOwner.MonthBounds(mNumber, 1, mNumber, lastDate.Month)
                : mOwner.MonthBounds(mNumber, 1, mNumber, 12)));
        }
    }
}
