namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Each day of the range split into equal steps (12 h down to 5 s); each step shows the hour,
    /// minute or second it starts at.
    /// </summary>
    class TimeRow : Row<TimePart>
    {
        readonly TimeScale mScale;

        public TimeRow(TimeScaleArea owner, TimeScale scale) : base(owner)
        {
            mScale = scale;
        }

        protected override IEnumerable<TimePart> makeCells()
        {
            var t = mOwner.Owner.DateRange;
            var step = TimeScaleArea.Step(mScale);
            long nParts = ((long)(t.Item2.Date - t.Item1.Date).TotalDays + 1) * (TimeSpan.TicksPerDay / step.Ticks);
            for (int nPart = 0; nPart < nParts; ++nPart)
                yield return new TimePart(mOwner, mScale, t.Item1.Date.AddTicks(step.Ticks * nPart), nPart);
        }
    }

    class TimePart : Cell
    {
        readonly TimeScale mScale;
        readonly DateTime mStart;
        readonly int mOrdinal;

        public TimePart(TimeScaleArea owner, TimeScale scale, DateTime start, int nOrdinal) : base(owner)
        {
            mScale = scale;
            mStart = start;
            mOrdinal = nOrdinal;
        }

        public override string Text
        {
            get
            {
                var step = TimeScaleArea.Step(mScale);
                return (step.TotalHours >= 1 ? mStart.Hour : step.TotalMinutes >= 1 ? mStart.Minute : mStart.Second).ToString();
            }
        }

        /// <summary>
        /// Edges are rounded from the day width, so parts of a step that does not divide it evenly
        /// still meet.
        /// </summary>
        protected override Rectangle calcBounds()
        {
            int left = abscissa(mOrdinal);
            return new Rectangle() { X = left, Width = abscissa(mOrdinal + 1) - left };
        }

        int abscissa(int nPart)
        {
            return (int)((double)nPart * TimeScaleArea.Step(mScale).Ticks / TimeSpan.TicksPerDay * mOwner.ColumnWidth(TimeScale.Day));
        }
    }
}
