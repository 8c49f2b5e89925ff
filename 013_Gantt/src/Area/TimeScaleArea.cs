/*
 * Lays out and paints the timeline header of the Gantt grid and maps between dates and X
 * positions. Each TimeScale gets a Row of Cells, and header grid row n paints the row for the
 * view's nth scale. Column widths and day or month layout follow from the finest scale the view
 * lists; the Day row maps dates in day layout and the Month row otherwise. Year and Quarter cells
 * take their bounds from Month cells, and Month cells in day layout from Day cells. For that to
 * work, cell indexes must match month and day ordinals.
 */
namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using FLib;
    using NExtensions;
    using Dependency;

    class TimeScaleArea : IArea
    {
        /// <summary>
        /// The grid this header belongs to. Its Owner supplies the view, the current date and the
        /// TimeScaleArea used for mapping.
        /// </summary>
        readonly GanttGrid mOwner;
        public static int QuartersPerYear = 4;
        public static int MonthsPerYear = 12;
        /// <summary>
        /// Static initializers run in textual order, so this line must stay below the two fields it
        /// divides: 12 / 4 = 3.
        /// </summary>
        public static int MonthsPerQuarter = MonthsPerYear / QuartersPerYear;

        /// <summary>
        /// Base widths in pixels. makeColumns reads the Month and Day entries and scales them by
        /// the finest scale.
        /// </summary>
        static readonly Dictionary<TimeScale, int> sBaseColumns = new Dictionary<TimeScale, int>
        {
            { TimeScale.Year, 120 },
            { TimeScale.Quarter, 30 },
            { TimeScale.Month, 20 },
            { TimeScale.Day, 20 },
        };
        /// <summary>
        /// Length of one cell for each scale from Day down. The keys also decide which scales take
        /// their width from the day width and which get a TimeRow.
        /// </summary>
        static readonly Dictionary<TimeScale, TimeSpan> sSteps = new Dictionary<TimeScale, TimeSpan>
        {
            { TimeScale.Day, TimeSpan.FromDays(1) }, { TimeScale.DayOfWeek, TimeSpan.FromDays(1) },
            { TimeScale.Hour_12, TimeSpan.FromHours(12) }, { TimeScale.Hour_6, TimeSpan.FromHours(6) }, { TimeScale.Hour_4, TimeSpan.FromHours(4) },
            { TimeScale.Hour_3, TimeSpan.FromHours(3) }, { TimeScale.Hour_2, TimeSpan.FromHours(2) }, { TimeScale.Hour_1, TimeSpan.FromHours(1) },
            { TimeScale.Hour_30Min, TimeSpan.FromMinutes(30) }, { TimeScale.Hour_20Min, TimeSpan.FromMinutes(20) }, { TimeScale.Hour_10Min, TimeSpan.FromMinutes(10) },
            { TimeScale.Hour_5, TimeSpan.FromMinutes(5) }, { TimeScale.Minute_5, TimeSpan.FromSeconds(5) },
        };

        /// <summary>
        /// Current-date marks: a translucent fill, an opaque border, and a translucent line for
        /// zero-width dates.
        /// </summary>
        private Brush m_currentDateBackroundActive = new SolidBrush(Color.FromArgb(150, 210, 240, 255));
        private Pen m_currentDateBorderActive = new Pen(Color.FromArgb(38, 160, 218)); 
        private Pen m_currentDateBorderActiveThin = new Pen(Color.FromArgb(200, 38, 160, 218)); 

        public TimeScaleArea(GanttGrid owner)
        {
            mOwner = owner;
            // Both tables come from makeRows and makeColumns through Dependent, so ColumnWidth and
            // every row lookup read their Value.
            mRows = new Dependent<Dictionary<TimeScale, Row>>(() => makeRows(), null);
            mColumns = new Dependent<Dictionary<TimeScale, int>>(() => makeColumns(), null);
        }

        public GanttGrid Owner { get { return mOwner; } }
        /// <summary>
        /// Every TimeScale has an entry, because makeColumns adds the five month-based scales and
        /// every sSteps key.
        /// </summary>
        public int ColumnWidth(TimeScale scale) { return mColumns.Value[scale]; }
        /// <summary>
        /// The view lists its scales coarse to fine, so the last one is the finest.
        /// </summary>
        internal TimeScale Finest { get { return mOwner.Owner.View.TimeScales.LastOrDefault(); } }
        /// <summary>
        /// From Day down the timeline is laid out by days, above it by months.
        /// </summary>
        internal bool IsDayMode { get { return Finest >= TimeScale.Day; } }
        /// <summary>
        /// Defined only for Day and finer scales; a coarser scale throws KeyNotFoundException.
        /// </summary>
        internal static TimeSpan Step(TimeScale scale) { return sSteps[scale]; }
        /// <summary>
        /// The day row maps dates when the timeline is laid out by days, the month row otherwise.
        /// </summary>
        public int AbscissFromDate(DateTime date, bool bAtStart) { return mapping.AbscissFromDate(date, bAtStart); }
        /// <summary>
        /// Uses the same row as AbscissFromDate, with start as the date at X = 0.
        /// </summary>
        public DateTime DateFromAbsciss(DateTime start, int x) { return mapping.DateFromAbsciss(start, x); }
        /// <summary>
        /// The base Row methods throw NotSupportedException, so the chosen row must override them,
        /// as DayRow and MonthRow do.
        /// </summary>
        Row mapping { get { return mRows.Value[IsDayMode ? TimeScale.Day : TimeScale.Month]; } }
        /// <summary>
        /// nRow indexes the view's TimeScales, so header grid row 0 shows the coarsest scale
        /// listed.
        /// </summary>
        Row headerRow(int nRow) { return mRows.Value[mOwner.Owner.View.TimeScales.ElementAt(nRow)]; }

        public float LinkAbscissStep { get{ return 8; }}
        /// <summary>
        /// Snaps to the nearest multiple of 8: 1085 / 8 = 135.625 rounds to 136, giving 1088.
        /// </summary>
        public int LinkAbsciss(DateTime date, bool bAtStart) { return (int)(Math.Round(AbscissFromDate(date, bAtStart) / LinkAbscissStep) * LinkAbscissStep); }

        /// <summary>
        /// Key presses in the header do nothing.
        /// </summary>
        public void KeyDown(object sender, KeyEventArgs e, int nRow)
        {
        }
        public void KeyUp(object sender, KeyEventArgs e, int nRow)
        {

        }

        private DateTime dateFromColumn(int nColumn, Point location)
        {
            // The date comes from location.X, counted from the view's first date through the
            // grid's TimeScaleArea mapping.
            return mOwner.Owner.TimeScaleArea.DateFromAbsciss(mOwner.Owner.View.DateRange.Item1, location.X);
        }

        public bool Select(int nRow, int nColumn, Point location)
        {
            // Selection in the header is always accepted.
            return true;
        }
        public bool Activate(int nRow, int nColumn, Point location)
        {
            // The grid's new row gets no date; any other row moves the current date to the date
            // under the pointer.
            if (!mOwner.IsNewRow(nRow))
            {
                var d = dateFromColumn(nColumn, location);
                mOwner.Owner.CurrentDate = d;
            }
            return true;
        }

        public void ShowContextMenu(int nRow, int nColumn, Point globalLocation, Point localLocation)
        {
            // As in headerRow, nRow picks the view's scale.
            var scale = mOwner.Owner.View.TimeScales.ElementAt(nRow);
            if (scale == TimeScale.Day || scale == TimeScale.DayOfWeek) // only the day and day of week header rows offer a context menu
            {
                // X is local to the header cell and counted from the grid's first date, through
                // that scale's own row.
                var d = mRows.Value[scale].DateFromAbsciss(mOwner.DateRange.Item1, localLocation.X);
                // The row Option is left empty; the date and scale are filled in.
                mOwner.Owner.OnContextMenu(mOwner, None<int>.Value, d.ToOption(), scale.ToOption(), globalLocation);
            }
        }

        private void drawCell(Graphics g, Font font, Rectangle rcGridCell, Cell cell)
        {
            Rectangle rcText = cell.Bounds;
            // Cell bounds are measured from the start of the timeline, so they are shifted into
            // the grid cell before painting.
            rcText.Offset(rcGridCell.Left, rcGridCell.Top);

            cell.Paint(g, font, rcText);
            // The right and bottom lines fall on the last pixel the rectangle covers.
            int i = rcText.Right - 1;
            int j = rcText.Bottom - 1;
            g.DrawLine(mOwner.GridLinesPen, i, rcText.Top, i, j);
            g.DrawLine(mOwner.GridLinesPen, rcText.Left, j, i, j);
        }

        public void DrawCurDateSelRectangle(DataGridViewCellPaintingEventArgs e, bool bDrawFrame)
        {
            DateTime date = Owner.Owner.CurrentDate;
            // Both ends go through the grid's TimeScaleArea. In month layout MonthRow gives the
            // same X for start and end, so Width is 0 and only the thin two-pixel mark is drawn.
            var ixLeft = e.CellBounds.Left - 1 + mOwner.Owner.TimeScaleArea.AbscissFromDate(date, true);
            var ixRight = e.CellBounds.Left - 1 + mOwner.Owner.TimeScaleArea.AbscissFromDate(date, false);
            var rc = new Rectangle(ixLeft, e.CellBounds.Top, ixRight - ixLeft, e.CellBounds.Height);
            // A zero-width date is marked by two adjacent one-pixel lines, and only in the frame
            // pass.
            if (rc.Width == 0)
            {
                if (bDrawFrame)
                {
                    e.Graphics.DrawLine(m_currentDateBorderActiveThin, rc.Location, rc.Location + new Size(0, rc.Height - 1));
                    e.Graphics.DrawLine(m_currentDateBorderActiveThin, rc.Location + new Size(1, 0), rc.Location + new Size(1, rc.Height - 1));
                }
            }
            else
            {
                if (bDrawFrame)
                {
                    // The top edge is drawn only in the first grid row and the bottom edge only in
                    // the last, so the sides drawn in every row join into one outline down the
                    // column.
                    if (e.RowIndex == 0)
                        e.Graphics.DrawLine(m_currentDateBorderActive, rc.Location, rc.Location + new Size(rc.Width, 0));
                    e.Graphics.DrawLine(m_currentDateBorderActive, rc.Location, rc.Location + new Size(0, rc.Height - 1));
                    e.Graphics.DrawLine(m_currentDateBorderActive, rc.Location + new Size(rc.Width, 0), rc.Location + new Size(rc.Width, rc.Height - 1));
                    if (e.RowIndex == Owner.RowCount - 1)
                        e.Graphics.DrawLine(m_currentDateBorderActive, rc.Location + new Size(0, rc.Height - 1), rc.Location + new Size(rc.Width, rc.Height - 1));
                }
                else
                    e.Graphics.FillRectangle(m_currentDateBackroundActive, rc);
            }
        }

        public void Paint(int nRow, int nColumn, Font font, DataGridViewCellPaintingEventArgs e)
        {
            var rc= e.CellBounds;
            // Order matters: background, then the current-date fill, then the cells so their text
            // and lines sit over the fill, then the frame on top.
            e.PaintBackground(rc, false);
            DrawCurDateSelRectangle(e, false);

            foreach (Cell cell in headerRow(nRow).Cells)
                drawCell(e.Graphics, font, e.CellBounds, cell);

            DrawCurDateSelRectangle(e, true);
        }

        /// <summary>
        /// Header cells get no formatting.
        /// </summary>
        public void FormatCell(int nRow, int nColumn, DataGridViewCellFormattingEventArgs fmt)
        {
        }

        internal int MonthOrdinal(int nYear, int nMonth)
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // Zero-based month index from the range's first month, for nMonth 1 to 12. From
            // November 2020, December 2020 is 1, February 2021 is 12 - 11 + 2 = 3, and January
            // 2022 is 12 - 11 + 12 + 1 = 14.
            return firstDate.Year == nYear ? nMonth - firstDate.Month
                : firstDate.Year + 1 == nYear ? 12 - firstDate.Month + nMonth
                : 12 - firstDate.Month + (nYear - firstDate.Year - 1) * 12 + nMonth;
        }
        internal Rectangle MonthBounds(int nStartYear, int nStartMonth, int nEndYear, int nEndMonth)
        {
            int ordinalStart = MonthOrdinal(nStartYear, nStartMonth);
            int ordinalEnd = MonthOrdinal(nEndYear, nEndMonth);

            // Reads Month cell bounds, so Year and Quarter bounds depend on the Month row. An
            // ordinal outside its cells throws.
            Row r = mRows.Value[TimeScale.Month];
            // Spans from the left of the start month's cell to the right of the end month's; Y and
            // Height stay 0.
            return new Rectangle() { X = r[ordinalStart].Bounds.Left, Width = r[ordinalEnd].Bounds.Right - r[ordinalStart].Bounds.Left };
        }

        internal int DayOrdinal(DateTime day)
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            // Whole days from the first date's midnight, truncated: with a first date of Jan 10
            // 14:00, Jan 12 00:00 gives 2.
            return (int)(day - firstDate.Date).TotalDays;
        }
        internal Rectangle DayBounds(DateTime startDay, DateTime endDay)
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            int ordinalStart = DayOrdinal(startDay);
            int ordinalEnd = DayOrdinal(endDay);

            Row r = mRows.Value[TimeScale.Day];
            // Same construction as MonthBounds, over the Day row, taking dates rather than month
            // and year.
            return new Rectangle() { X = r[ordinalStart].Bounds.Left, Width = r[ordinalEnd].Bounds.Right - r[ordinalStart].Bounds.Left };
        }

        /// <summary>
        /// The finest scale's cell is 20 wide. A month is 20, or 40 and 60 when split into halves and
        /// decades; a year is 12 months and a quarter 3. A day is 20, or 20 per part of the finest
        /// split of the day, e.g. 24 * 20 = 480 with Hour_1, where Hour_6 is then 120.
        /// </summary>
        private Dictionary<TimeScale, int> makeColumns()
        {
            var finest = Finest;
            // Decade splits a month into three base-width parts and HalfMonth into two, so the
            // month widens to 60 or 40 when one of them is finest.
            int month = sBaseColumns[TimeScale.Month] * (finest == TimeScale.Decade ? 3 : finest == TimeScale.HalfMonth ? 2 : 1);
            // In day layout Finest is always a key of sSteps, and a day holds one base width per
            // finest step, so Hour_12 gives 2 * 20 = 40. In month layout a day is 20.
            int day = sBaseColumns[TimeScale.Day] * (IsDayMode ? (int)(TimeSpan.TicksPerDay / sSteps[finest].Ticks) : 1);
            var widths = new Dictionary<TimeScale, int>
            {
                { TimeScale.Year, MonthsPerYear * month }, { TimeScale.Quarter, MonthsPerQuarter * month }, { TimeScale.Month, month },
                { TimeScale.HalfMonth, month / 2 }, { TimeScale.Decade, month / 3 },
            };
            foreach (var step in sSteps)
                widths.Add(step.Key, (int)(day * step.Value.Ticks / TimeSpan.TicksPerDay));
            return widths;
        }
        /// <summary>
        /// Rows for every scale, keyed by scale. mapping, headerRow, MonthBounds, DayBounds and
        /// ShowContextMenu all look rows up here.
        /// </summary>
        readonly Dependent<Dictionary<TimeScale, Row>> mRows;
        /// <summary>
        /// A row for every scale; the header shows those the view lists.
        /// </summary>
        private Dictionary<TimeScale, Row> makeRows()
        {
            var rows = new Dictionary<TimeScale, Row>
            {
                { TimeScale.Year, new YearRow(this) },
                { TimeScale.Quarter, new QuarterRow(this) },
                { TimeScale.Month, new MonthRow(this) },
                { TimeScale.HalfMonth, new MonthPartRow(this, TimeScale.HalfMonth) },
                { TimeScale.Decade, new MonthPartRow(this, TimeScale.Decade) },
                { TimeScale.Day, new DayRow(this) },
                { TimeScale.DayOfWeek, new DayOfWeekRow(this) }
            };
            // Scales after DayOfWeek in enum order, Hour_12 to Minute_5, each get a TimeRow.
            foreach (var scale in sSteps.Keys.Where(s => s > TimeScale.DayOfWeek))
                rows.Add(scale, new TimeRow(this, scale));
            return rows;
        }

        /// <summary>
        /// Pixel width of one cell for each scale, from makeColumns.
        /// </summary>
        readonly Dependent<Dictionary<TimeScale, int>> mColumns;

        /// <summary>
        /// Yields one Year for each calendar year of the grid's range, both ends included.
        /// </summary>
        private IEnumerable<Cell> makeYears()
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            for (int nYear = firstDate.Year; nYear <= lastDate.Year; ++nYear)
                yield return new Year(this, nYear);
        }
        /// <summary>
        /// Same quarter count and numbering as QuarterRow.makeCells, but the cells are yielded as
        /// Cell.
        /// </summary>
        private IEnumerable<Cell> makeQuarters()
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            int nMonths = mOwner.MonthCount;
            int nFirstQuarter = (firstDate.Month - 1) / MonthsPerQuarter + 1;
            int nMonthsInFirstQuarter = MonthsPerQuarter - (firstDate.Month - 1) % MonthsPerQuarter;
            int nMonthsInLastQuarter = (lastDate.Month - 1) % MonthsPerQuarter + 1;
            int nMonthsInMiddleQuarters = (nMonths - nMonthsInFirstQuarter - nMonthsInLastQuarter) / MonthsPerQuarter;
            int nMiddleQuarters = nMonthsInMiddleQuarters + (nMonthsInFirstQuarter == 0 ? 0 : 1);
            int nQuarters = nMiddleQuarters + (nMonthsInLastQuarter == 0 ? 0 : 1);

            int nYear = firstDate.Year;
            for (int iQuarter = 0, nQuarter = nFirstQuarter; iQuarter < nQuarters; ++iQuarter, ++nQuarter)
            {
                int nRoman = (nQuarter - 1) % QuartersPerYear;
                yield return new Quarter(this, nYear, nRoman);
                if (nRoman == QuartersPerYear - 1)
                {
                    ++nYear;
                }
            }
        }
        /// <summary>
        /// One Month for each month from the range's first month, MonthCount in all, rolling the
        /// year after December.
        /// </summary>
        private IEnumerable<Cell> makeMonths()
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            int iYear = firstDate.Year;
            int iMonth = firstDate.Month;
            int nMonths = mOwner.MonthCount;
            for (int nMonth = 0; nMonth < nMonths; ++nMonth)
            {
                yield return new Month(this, iYear, iMonth, nMonth);
                if (iMonth++ == 12)
                {
                    ++iYear;
                    iMonth = 1;
                }
            }
        }
        /// <summary>
        /// One Day for each day of the range, both ends included, with ordinals from 0.
        /// </summary>
        private IEnumerable<Cell> makeDays()
        {
            var t = mOwner.DateRange;
            var firstDate = t.Item1;
            var lastDate = t.Item2;
            int nDays = (int)(lastDate - firstDate).TotalDays + 1;
            DateTime cur = firstDate;
            for (int nDay = 0; nDay < nDays; ++nDay, cur = cur.AddDays(1))
                yield return new Day(this, cur, nDay);
        }


    }
}
