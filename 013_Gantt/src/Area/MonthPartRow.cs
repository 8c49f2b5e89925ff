namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using NExtensions;

    /// <summary>
    /// Months split into halves (from days 1 and 16) or decades (from days 1, 11 and 21); each
    /// part shows the day it starts on.
    /// </summary>
    class MonthPartRow : Row<MonthPart>
    {
        readonly TimeScale mScale;

        public MonthPartRow(TimeScaleArea owner, TimeScale scale) : base(owner)
        {
            mScale = scale;
        }

        protected override IEnumerable<MonthPart> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            int[] starts = mScale == TimeScale.HalfMonth ? new[] { 1, 16 } : new[] { 1, 11, 21 };
            var month = new DateTime(t.Item1.Year, t.Item1.Month, 1);
            for (int nMonth = 0; nMonth < mOwner.Owner.MonthCount; ++nMonth, month = month.AddMonths(1))
                for (int nPart = 0; nPart < starts.Length; ++nPart)
                {
                    var start = month.AddDays(starts[nPart] - 1);
                    var end = nPart + 1 < starts.Length ? month.AddDays(starts[nPart + 1] - 2) : month.AddMonths(1).AddDays(-1);
                    // Laid out by days, only the parts within the range are shown.
                    if (!mOwner.IsDayMode || (t.Item1.Date <= end && start <= t.Item2))
                        yield return new MonthPart(mOwner, mScale, start, end, nMonth * starts.Length + nPart);
                }
        }
    }

    class MonthPart : Cell
    {
        readonly TimeScale mScale;
        readonly DateTime mStart, mEnd;
        readonly int mOrdinal;

        public MonthPart(TimeScaleArea owner, TimeScale scale, DateTime start, DateTime end, int nOrdinal) : base(owner)
        {
            mScale = scale;
            mStart = start;
            mEnd = end;
            mOrdinal = nOrdinal;
        }

        public override string Text { get { return mStart.Day.ToString(); } }

        /// <summary>
        /// Laid out by months the parts share the month equally; laid out by days they cover their
        /// days within the range.
        /// </summary>
        protected override Rectangle calcBounds()
        {
            if (!mOwner.IsDayMode)
                return new Rectangle() { X = mOrdinal * mOwner.ColumnWidth(mScale), Width = mOwner.ColumnWidth(mScale) };
            var t = mOwner.Owner.DateRange;
            return mOwner.DayBounds(t.Item1.Max(mStart), mEnd.Min(t.Item2));
        }
    }
}
