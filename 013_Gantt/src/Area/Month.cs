/*
 * Header cell for one calendar month, labelled with its number. In month layout it takes a
 * fixed-width slot by ordinal; in day layout it spans its own day cells.
 */
namespace Gantt.Area
{
    using System;
    using System.Drawing;
    using System.Linq;
    using FLib;
    using NExtensions;

    class Month : Cell
    {
        readonly int mYear;
        readonly int mMonth;
        readonly string mNumberString;
        readonly int mOrdinal;

        public Month(TimeScaleArea owner, int nYear, int nMonth, int nOrdinal) : base(owner)
        {
            mYear = nYear;
            mMonth = nMonth;
            mNumberString = nMonth.ToString();
            mOrdinal = nOrdinal;
        }
        DateTime firstDay { get { return new DateTime(mYear, mMonth, 1); } }
        DateTime lastDay { get { return new DateTime(mYear, mMonth, DateTime.DaysInMonth(mYear, mMonth)); } }
        public override string Text { get { return mNumberString; } }
        protected override Rectangle calcBounds()
        {
            // Without a day layout months get a fixed width by ordinal, e.g. ordinal 3 at width 20
            // starts at X = 60.
            if (!mOwner.IsDayMode)
                return new Rectangle() { X = mOrdinal * mOwner.ColumnWidth(TimeScale.Month), Width = mOwner.ColumnWidth(TimeScale.Month) };

            var t = mOwner.Owner.DateRange;

            // The month is clipped to the range with Max and Min: a range from Jan 10 to Mar 5
            // gives January the days Jan 10 to Jan 31 and March the days Mar 1 to Mar 5.
            return mOwner.DayBounds(t.Item1.Max(firstDay), lastDay.Min(t.Item2));
        }
    }
}
