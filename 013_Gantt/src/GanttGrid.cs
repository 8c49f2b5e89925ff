/*
 * Turns a virtual-mode DataGridView into one of the two halves of a Gantt chart. The table half
 * gets header and data areas. The Gantt half gets a time-scale area and a Gantt area over a single
 * wide column. In both halves the first TimeScaleCount rows are time-scale rows, and the rows
 * below are data rows tagged with a RowState. getArea maps every grid cell, key, click and paint
 * event to an area and a local row and column, then hands it to the matching IArea object. The two
 * grids are kept row-aligned: new rows and expand/collapse change both. Model-driven updates raise
 * mEntryDepth or detach handlers so they are not reported back to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using FLib;
using Dependency;
using CymeVia;
using NAlgorithms;
using NExtensions;
using DependencyCollections;
using Gantt.Area;

namespace Gantt
{
    /// <summary>
    /// Owner is resolved through three Parent links. Each instance must sit inside a GanttChart
    /// before any handler that touches Owner runs.
    /// </summary>
    internal class GanttGrid : DataGridView
    {
        #region fields

        /// <summary>
        /// DragRow is a raw grid row index, counting time-scale rows, while a drag is over the
        /// grid; -1 means no drag. DropRow is the data row index of the last drop; timer1_Tick
        /// resets it to -1 about 1500 ms later.
        /// </summary>
        internal int DragRow = -1;
        internal int DropRow = -1;

        /// <summary>
        /// When set, this text is appended to column 1 of the DropRow row in cellValueNeeded for as
        /// long as DropRow stays set.
        /// </summary>
        internal string NewObjectString;

        /// <summary>
        /// The first four values index mAreas. System stands for header cells and negative indices,
        /// has no slot in mAreas, and is filtered out by fromArea and withArea before any lookup.
        /// </summary>
        private enum EArea { Header, Data, Gantt, TimeScale, System }
        /// <summary>
        /// Upper bound applied by ganttColumnWidth to the Gantt column's computed width.
        /// </summary>
        private const Int32 MaxDataGridViewColumnWidth = 0xFFFF;
        private const Int32 GanttColumnsCount = 1;
        private const bool UseSnake = false;
        /// <summary>
        /// Starts true. Any user resize of a data column sets it to false, and
        /// ResetMaximumColumnWidths sets it back to true.
        /// </summary>
        private readonly Independent<bool> mAutoSizeColumns = new Independent<bool>(true);
        /// <summary>
        /// Filled per mode: SetTableView fills Header and Data, SetGanttView fills Gantt and
        /// TimeScale, and the other two slots stay null.
        /// </summary>
        private IArea[] mAreas = new IArea[4];
        IGanttView mView;
        GanttGrid mOtherGrid;
        DataArea mDataArea;
        GanttArea mGanttArea;
        TimeScaleArea mTimeScaleArea;
        Visible mColumns;
        Visible mRedraw;
        private Pen mGridLinesPen;
        private Pen mGanttGridLinesPen;
        internal bool mDisablePainting = false;
        /// <summary>
        /// Gives the column reported to the view in currentCellChanged. The table grid uses its own
        /// current column; the Gantt grid uses the function passed to SetGanttView.
        /// </summary>
        Func<int> mGetCurrentColumn;
        private static StringFormat sRowNumberFormat;
        /// <summary>
        /// Nesting counter for WithPaintDisabled; the areas paint cells only while it is zero.
        /// </summary>
        int paintDisabled = 0;
        /// <summary>
        /// Nonzero while the grid applies model state to itself. currentCellChanged and
        /// selectionChanged then skip sending requests back to the view.
        /// </summary>
        int mEntryDepth = 0;
        List<string> mShortDaysOfWeek = new List<string>();
        private System.ComponentModel.IContainer components;
        private Timer timer1;

        #endregion

        /// <summary>
        /// The VisibleChanged handler is attached before the scrollbar is hidden, so a visibility
        /// change made here already updates the stored height.
        /// </summary>
        public GanttGrid()
        {
            this.InitializeComponent();
            this.HorizontalScrollBar.VisibleChanged += HorizontalScrollBar_VisibleChanged;
            this.HorizontalScrollBar.Visible = false;
            this.enableEvents();
            this.DoubleBuffered = true;
            updatePens();
        }

        /// <summary>
        /// Reads 0 while the horizontal scrollbar is hidden. SyncScrollWith subtracts it from the
        /// control height.
        /// </summary>
        public int HorizontalScrollBarHeight { get { return (int)mHorizontalScrollBarHeight; } }

        private readonly Independent<int> mHorizontalScrollBarHeight = new Independent<int>(0);
        void HorizontalScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            mHorizontalScrollBarHeight.Value = this.HorizontalScrollBar.Visible ? this.HorizontalScrollBar.Height : 0;
        }

        /// <summary>
        /// Uses a counter, so nested calls work and painting resumes only when the outermost call
        /// ends. The finally block restores the count even if the action throws. Nothing is
        /// invalidated afterwards.
        /// </summary>
        public void WithPaintDisabled(Action action)
        {
            paintDisabled++;
            try
            {
                action();
            }
            finally
            {
                paintDisabled--;
            }
        }

        /// <summary>
        /// Enabled is set back to true on exit whatever its earlier value was, including after an
        /// exception.
        /// </summary>
        public void WithControlDisabled(Action action)
        {
            this.Enabled = false;
            try
            {
                action();
            }
            finally
            {
                this.Enabled = true;
            }
        }

        IEnumerable<DataGridViewColumn> columns { get { return Columns.OfType<DataGridViewColumn>(); } }

        #region mouse and keyboard

        void enter(object sender, EventArgs e) { Invalidate(); }
        void leave(object sender, EventArgs e) { Invalidate(); }

        /// <summary>
        /// Entering or leaving a drag clears the row highlight and repaints.
        /// </summary>
        void dragEnter(object sender, DragEventArgs e)
        {
            DragRow = -1;
            Invalidate();
        }

        void dragLeave(object sender, EventArgs e)
        {
            DragRow = -1;
            Invalidate();
        }

        /// <summary>
        /// Only existing rows in the data or Gantt areas can accept a drop, and the view decides
        /// the effect from the local row and the dragged data. DragRow keeps the raw grid row for
        /// painting.
        /// </summary>
        void dragOver(object sender, DragEventArgs e)
        {
            var pt = PointToClient(new Point(e.X, e.Y));
            var hit = HitTest(pt.X, pt.Y);
            DragRow = hit.RowIndex;

            var area = getArea(hit);
            if ((area.Area == EArea.Data || area.Area == EArea.Gantt) && View.RowExists(area.Row))
                e.Effect = mView.GetDropEffect(area.Row, e.Data);
            else
                e.Effect = DragDropEffects.None;
            Invalidate();
        }

        /// <summary>
        /// Stop then Start restarts the 1500 ms interval, so the drop highlight lasts that long
        /// from the latest drop. DragRow is cleared only after Owner.OnDrop has run.
        /// </summary>
        void dragDrop(object sender, DragEventArgs e)
        {
            var pt = PointToClient(new System.Drawing.Point(e.X, e.Y));
            var hit = HitTest(pt.X, pt.Y);
            DropRow = Owner.DataRowIndex(hit.RowIndex);
            if (timer1.Enabled) timer1.Stop();
            timer1.Start();

            Owner.OnDrop(DropRow.ToOption(), DateTime.Now.ToOption(), new Point(e.X, e.Y), e.Data);
            DragRow = -1;
            Invalidate();
        }

        /// <summary>
        /// Ctrl+Home and Ctrl+End jump to the first data row's first cell and to the last row's
        /// last visible data column. End goes to the last data column of the current row. Tab and
        /// Shift+Tab wrap between rows. Every other key goes to the current cell's area with its
        /// local row.
        /// </summary>
        void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Home)
            {
                var firstRow = this.DataArea.Rows.FirstOrDefault();
                if (firstRow != null)
                    CurrentCell = firstRow.Cells[0];
                e.Handled = true;
            }
            else if (e.Control && e.KeyCode == Keys.End)
            {
                CurrentCell = this.Rows[Rows.Count - 1].Cells[lastVisibleDataColumn.Index];
                e.Handled = true;
            }
            else if (!e.Control && e.KeyCode == Keys.End)
            {
                if (CurrentCell != null)
                {
                    CurrentCell = this.Rows[CurrentCell.RowIndex].Cells[lastVisibleDataColumn.Index];
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.Tab)
            {
                if (CurrentCell != null)
                {
                    if (e.Shift)
                    {
                        if (CurrentCell.ColumnIndex == 0)
                        {
                            e.Handled = true;
                            // Shift+Tab from column 0 never moves into time-scale rows. With
                            // TimeScaleCount 2, a current row of 3 moves to row 2, while row 2
                            // stays put but the key is still consumed.
                            if (CurrentCell.RowIndex > TimeScaleCount)
                                CurrentCell = this.Rows[CurrentCell.RowIndex - 1].Cells[lastVisibleDataColumn.Index];
                        }
                    }
                    else
                    {
                        // Tab from a time-scale row jumps to the first data row, and does so only
                        // when data rows exist. Otherwise the grid handles the key.
                        if (CurrentCell.RowIndex < TimeScaleCount)
                        {
                            if (DataArea.Rows.Count() != 0)
                            {
                                e.Handled = true;
                                CurrentCell = DataArea.Rows.First().Cells[0];
                            }
                        }
                        else
                        {
                            if (CurrentCell.ColumnIndex == lastVisibleDataColumn.Index)
                            {
                                e.Handled = true;
                                // Tab on the last row's last data column is consumed without
                                // moving.
                                if (CurrentCell.RowIndex < Rows.Count - 1)
                                    CurrentCell = Rows[CurrentCell.RowIndex + 1].Cells[0];
                            }
                        }
                    }
                }
            }
            else
            {
                if (CurrentCell != null) withCurrentArea((area, r, c) => area.KeyDown(sender, e, r));
            }
        }

        void keyUp(object sender, KeyEventArgs e)
        {
            // The Apps key opens the area's context menu at the current cell's bottom-left corner.
            // The local point (0, height) is that same corner relative to the cell.
            if (e.KeyCode == Keys.Apps)
            {
                if (CurrentCell != null)
                {
                    withArea(CurrentCell.RowIndex, CurrentCell.ColumnIndex,
                        (area, r, c) =>
                        {
                            var rect = GetCellDisplayRectangle(CurrentCell.ColumnIndex, CurrentCell.RowIndex, false);
                            area.ShowContextMenu(r, c, new Point(rect.Left, rect.Bottom), new Point(0, rect.Height));
                        });
                }
            }
            else if (CurrentCell != null) withCurrentArea((area, r, c) => area.KeyUp(sender, e, r));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e) { on_mouse_any_click(e, this.doubleClick, null, base.OnMouseDoubleClick); }
        protected override void OnMouseClick(MouseEventArgs e) { on_mouse_any_click(e, leftClick, rightClick, base.OnMouseClick); }
        /// <summary>
        /// localLocation is the click point relative to the hit cell. The code sums the widths of
        /// the visible non-frozen columns except the last one, and adds any horizontal scroll
        /// beyond that sum. For example, widths 100 and 150 with an offset of 400 add 150, which
        /// shifts the point into the unscrolled coordinates of the last column.
        /// </summary>
        private void on_mouse_any_click(MouseEventArgs e, DBoolClickHandler on_left_click, DVoidClickHandler on_right_click, Action<MouseEventArgs> base_handler)
        {
            this.Focus();

            var hit = HitTest(e.X, e.Y);
            var cellRect = GetCellDisplayRectangle(hit.ColumnIndex, hit.RowIndex, false);
            var allColumnsWidth = Columns.OfType<DataGridViewColumn>().Skip(countFrozenColumns()).Take(Columns.Count - countFrozenColumns() - 1).Where(c => c.Visible).Aggregate(0, (acc, col) => acc + col.Width);
            var maxHorizontalOffset = Math.Max(this.HorizontalScrollingOffset - allColumnsWidth, 0);
            var localLocation = new Point(e.X - cellRect.Left + maxHorizontalOffset, e.Y - cellRect.Top);

            bool handled = false;

            // Left-click handlers return the area's result, and the base handler runs only when
            // that result is true. A hit in the System area yields false from fromArea, so header
            // clicks also skip the base handler. Right clicks always reach the base handler.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                handled = !on_left_click(this, e, hit, e.Location, localLocation);
            else if (on_right_click != null && (e.Button & MouseButtons.Right) == MouseButtons.Right)
                on_right_click(this, e, hit, e.Location, localLocation);

            if (!handled) base_handler(e);
        }

        private delegate bool DBoolClickHandler(object sender, MouseEventArgs e, HitTestInfo hit, Point globalLocation, Point localLocation);
        private delegate void DVoidClickHandler(object sender, MouseEventArgs e, HitTestInfo hit, Point globalLocation, Point localLocation);

        private bool doubleClick(object sender, MouseEventArgs e, HitTestInfo hit, Point globalLocation, Point localLocation)
        {
            return fromArea(hit.RowIndex, hit.ColumnIndex, (area, r, c) => area.Activate(r, c, localLocation));
        }

        private bool leftClick(object sender, MouseEventArgs e, HitTestInfo hit, Point globalLocation, Point localLocation)
        {
            return fromArea(hit.RowIndex, hit.ColumnIndex, (area, r, c) => area.Select(r, c, localLocation));
        }

        private void rightClick(object sender, MouseEventArgs e, HitTestInfo hit, Point globalLocation, Point localLocation)
        {
            withArea(hit.RowIndex, hit.ColumnIndex, (area, r, c) => area.ShowContextMenu(r, c, globalLocation, localLocation));
        }

        /// <summary>
        /// Only vertical scrolling is reported. Owner receives the grid that scrolled.
        /// </summary>
        void scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                Owner.OnScroll((GanttGrid)sender);
            }

        }
        #endregion

        #region view

        /// <summary>
        /// The setter calls ResetMaximumColumnWidths first, which clears every cached maximum width
        /// and sets the flag to true. The assigned value then overwrites the flag, so even setting
        /// false clears the caches.
        /// </summary>
        internal bool AutoSizeColumns
        {
            set
            {
                ResetMaximumColumnWidths();
                mAutoSizeColumns.Value = value;
                Invalidate();
            }
            get { return mAutoSizeColumns.Value; }
        }

        void columnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // The Gantt column cannot be resized by the user: its width is forced back to the
            // computed value. Resizing any other column turns auto-sizing off and drops that
            // column's cached maximum width.
            if (e.Column.Index == ganttColumnIndex)
                e.Column.Width = ganttColumnWidth;
            else
            {
                mAutoSizeColumns.Value = false;
                this.DataColumn(e.Column).ResetLastCalculatedMaxWidth();
            }
        }

        /// <summary>
        /// Virtual mode pulls every displayed value through here. A negative column index is the
        /// row header, which gets the grid row index. Time-scale and Gantt cells get no value,
        /// because their areas paint them.
        /// </summary>
        void cellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex < 0)
            {
                e.Value = e.RowIndex;
                return;
            }

            var area = getArea(e.RowIndex, e.ColumnIndex);
            if (area.Area == EArea.Header) e.Value = this.DataColumn(e.ColumnIndex).Column.Caption;
            else if (area.Area == EArea.Data && mView.RowExists(area.Row))
            {
                var column = this.DataColumn(e.ColumnIndex).Column;
                var value = column.GetValue(area.Row);
                // Right after a drop, column 1 of the dropped row shows the formatted value, a
                // space and NewObjectString. For example, "Task A" with "(new)" becomes "Task A
                // (new)"; a null value gives only the space and the suffix.
                if (DropRow >= 0 && DropRow == area.Row && e.ColumnIndex == 1 && NewObjectString != null)
                    e.Value = "{0} {1}".With(value != null ? column.FormatValue(value) : string.Empty, NewObjectString);
                else
                    e.Value = value;
            }
        }

        void cellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            withArea(e.RowIndex, e.ColumnIndex, (area, nRow, nColumn) => area.FormatCell(nRow, nColumn, e));
        }

        /// <summary>
        /// Areas paint the whole cell and mark it handled, which suppresses default painting. While
        /// paintDisabled is above zero the grid paints cells itself.
        /// </summary>
        void cellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (paintDisabled == 0)
                withArea(e.RowIndex, e.ColumnIndex,
                    (area, nRow, nColumn) =>
                    {
                        area.Paint(nRow, nColumn, e.CellStyle.Font, e);
                        e.Handled = true;
                    });
        }

        /// <summary>
        /// Reports the current row's identity and the column from mGetCurrentColumn. It reports
        /// None when no cell is current or the row is not a data row.
        /// </summary>
        void currentCellChanged(object sender, EventArgs e)
        {
            if (mEntryDepth == 0)
            {
                var cell = CurrentCell != null ? Rows[CurrentCell.RowIndex] : null;
                mView.RequestChangeCurrentCell(CurrentCell != null && IsDataRow(CurrentRow) ? new CellLocation { Row = GetRowState(cell).Identity, Column = mGetCurrentColumn() }.ToOption() : None<CellLocation>.Value);
            }
        }

        void selectionChanged(object sender, EventArgs e)
        {
            // Only rows tagged with RowState are reported, so time-scale rows never reach the
            // view's selection.
            if (mEntryDepth == 0) mView.RequestSelectRows(SelectedRows.OfType<DataGridViewRow>().Where(IsDataRow).Select(row => GetRowState(row).Identity));
        }
        void dataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        void cellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Because && binds tighter than ||, editing is refused in three cases: in the Gantt
            // column, in time-scale rows, and in existing rows whose column disallows editing.
            // Rows the view does not have yet, such as the new row, stay editable.
            e.Cancel = e.ColumnIndex == ganttColumnIndex
                || e.RowIndex < TimeScaleCount
                || View.RowExists(Owner.LocalRowIndex(e.RowIndex)) && !DataColumn(e.ColumnIndex).Column.AllowEdit(Owner.LocalRowIndex(e.RowIndex));
        }

        void cellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Clears the row error that cellValidating may have set.
            Rows[e.RowIndex].ErrorText = string.Empty;
        }

        void newRowNeeded(object sender, DataGridViewRowEventArgs e)
        {
        }

        void userAddedRow(object sender, DataGridViewRowEventArgs e)
        {
        }

        void rowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
        }

        void rowLeave(object sender, DataGridViewCellEventArgs e)
        {
        }

        void rowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
        }

        void cancelRowEdit(object sender, QuestionEventArgs e)
        {
        }

        void cellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            // Accepts only data rows within the data columns, so pushes to time-scale rows or the
            // Gantt column are ignored.
            if (0 <= e.RowIndex && TimeScaleCount <= e.RowIndex && 0 <= e.ColumnIndex && e.ColumnIndex < mDataArea.ColumnCount)
            {
                // An untagged row is the grid's new row. AppendRow creates the record first, and
                // then the value is set on it. The same RowState tag is inserted at the same index
                // in the other grid to keep both grids row-for-row aligned.
                if (IsNewRow(Rows[e.RowIndex]))
                {
                    var column = DataColumn(e.ColumnIndex).Column;
                    var id = column.AppendRow(Owner.LocalRowIndex(e.RowIndex));

                    Rows[e.RowIndex].Tag = new RowState(mOtherGrid) { Identity = id };
                    mOtherGrid.Rows.Insert(e.RowIndex, new DataGridViewRow() { Tag = Rows[e.RowIndex].Tag });

                    column.SetValue(Owner.LocalRowIndex(e.RowIndex), e.Value);
                }
                else
                    DataColumn(e.ColumnIndex).Column.SetValue(Owner.LocalRowIndex(e.RowIndex), e.Value);
            }
        }

        void cellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }


        void cellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
        }

        void cellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Runs only for cells in edit mode outside the Gantt column and below the time-scale
            // rows. An error text from the column cancels validation, which keeps the editor open,
            // and the text is shown on the row.
            if (TimeScaleCount <= e.RowIndex && e.ColumnIndex != ganttColumnIndex && Rows[e.RowIndex].Cells[e.ColumnIndex].IsInEditMode)
                   DataColumn(e.ColumnIndex).Column.ValidateAndReturnErrorText(Owner.LocalRowIndex(e.RowIndex).ToOption(mView.RowExists), e.FormattedValue).Do(
                    strErrorText => { e.Cancel = true; Rows[e.RowIndex].ErrorText = strErrorText; });
        }

        void cellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e)
        {
            if (Rows[e.RowIndex].Cells[e.ColumnIndex].Value is string
                && Rows[e.RowIndex].Cells[e.ColumnIndex].Value.Equals("www"))
                e.ErrorText = "error!";
        }

        void rowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // Draws the 1-based row number, Owner.LocalRowIndex plus one, right-aligned against
            // the row header's right edge and centred vertically. Rows that carry error text are
            // skipped so the header can show the error.
            if (TimeScaleCount <= e.RowIndex && string.IsNullOrWhiteSpace(Rows[e.RowIndex].ErrorText))
            {
                string s = (Owner.LocalRowIndex(e.RowIndex) + 1).ToString();
                var font = e.InheritedRowStyle.Font ?? DefaultCellStyle.Font; // Mono leaves the row style's Font unset
                var textSize = TextRenderer.MeasureText(s, font);
                TextRenderer.DrawText(e.Graphics, s, font,
                    new Rectangle(e.RowBounds.Left + this.RowHeadersWidth - textSize.Width, e.RowBounds.Top
                        + (e.RowBounds.Height - textSize.Height) / 2, textSize.Width, textSize.Height),
                    SystemColors.WindowText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping);
            }
        }



        void gridColorChanged(object sender, EventArgs e)
        {
            updatePens();
            Invalidate();
        }

        /// <summary>
        /// Both pens take GridColor, and the Gantt pen is dashed. Areas read them through
        /// GridLinesPen and GanttGridLinesPen, so a colour change rebuilds both pens.
        /// </summary>
        private void updatePens()
        {
            mGridLinesPen = new Pen(GridColor);
            mGanttGridLinesPen = new Pen(GridColor);
            mGanttGridLinesPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        static GanttGrid()
        {
            sRowNumberFormat = StringFormat.GenericTypographic;
            sRowNumberFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }

        /// <summary>
        /// Groups the selected cells by grid row and then by column, both sorted. The first line
        /// holds the captions of every column that has any selected cell. Each following row begins
        /// with four spaces per level from getRowLevel, which takes the data row index, and lists
        /// only that row's selected values. For example, cells (3,0), (3,2) and (4,0) with
        /// TimeScaleCount 2 give one header line with two captions, a two-value line and a
        /// one-value line. header is indexed by grid column index.
        /// </summary>
        public string SelectedRangeToString(char columnSeparator, IDataColumn[] header, Func<int, int> getRowLevel)
        {
            var rows = new SortedList<int, SortedList<int, DataGridViewCell>>();
            var columns = new SortedSet<int>();
            foreach (DataGridViewCell cell in this.SelectedCells)
            {
                columns.Add(cell.ColumnIndex);
                SortedList<int, DataGridViewCell> oneRow;
                if (!rows.TryGetValue(cell.RowIndex, out oneRow))
                {
                    oneRow = new SortedList<int, DataGridViewCell>();
                    rows.Add(cell.RowIndex, oneRow);
                }
                oneRow.Add(cell.ColumnIndex, cell);
            }

            StringBuilder res = new StringBuilder(columns.Select(c => header[c].Caption).JoinWith(columnSeparator.ToString().Inf()));
            res.AppendLine();
            foreach (int nRow in rows.Keys)
            {
                bool first = true;
                foreach (int c in rows[nRow].Keys)
                {
                    if (first)
                    {
                        first = false;
                        res.Append(Enumerable.Repeat("    ", getRowLevel(nRow - TimeScaleCount)).JoinWith("".Inf()));
                    }
                    else
                        res.Append(columnSeparator);
                    var value = rows[nRow][c].Value;
                    res.Append(value != null ? header[c].FormatValue(value) : string.Empty);
                }
                res.AppendLine();
            }
            return res.ToString();
        }

        public static int GetCurrentColumn(DataGridViewCell currentCell)
        {
            // A null cell counts as column 0.
            return currentCell == null ? 0 : currentCell.ColumnIndex;
        }

        public int CountTimeScaleRows()
        {
            // Counts only the leading rows tagged TimeScale and stops at the first row that is
            // not.
            return this.TypedRows.TakeWhile(row => row.Tag is TimeScale).Count();
        }

        public IList<string> ShortDaysOfWeek
        {
            get { return mShortDaysOfWeek; }
            // The setter stores a copy as a list; a null value throws in ToList.
            set { mShortDaysOfWeek = value.ToList(); }
        }

        #endregion

        #region protected props and methods

        /// <summary>
        /// enableEvents and disableEvents attach and detach the same five handlers in mirror order.
        /// </summary>
        void enableEvents()
        {
            NewRowNeeded += newRowNeeded;
            CellValueNeeded += cellValueNeeded;
            CellFormatting += cellFormatting;
            ColumnWidthChanged += columnWidthChanged;
            Scroll += scroll;
        }

        void disableEvents()
        {
            Scroll -= scroll;
            ColumnWidthChanged -= columnWidthChanged;
            CellFormatting -= cellFormatting;
            CellValueNeeded -= cellValueNeeded;
            NewRowNeeded -= newRowNeeded;
        }

        /// <summary>
        /// Handlers are detached while the action runs and reattached in finally, even if the
        /// action throws.
        /// </summary>
        internal void DoDisablingEvents(Action action)
        {
            try { disableEvents(); action(); }
            finally { enableEvents(); }
        }

        #endregion
        #region access helpers

        internal int TimeScaleCount { get { return Owner.TimeScaleCount; } }
        /// <summary>
        /// The cast throws if the third ancestor is not a GanttChart.
        /// </summary>
        internal GanttChart Owner { get { return (GanttChart)Parent.Parent.Parent; } }
        internal DataArea DataArea { get { return mDataArea; } }
        internal GanttArea GanttArea { get { return mGanttArea; } }
        internal TimeScaleArea TimeScaleArea { get { return mTimeScaleArea; } }
        /// <summary>
        /// Inclusive month count across the date range. From month 11 of one year to month 2 of the
        /// next, with 12 months per year, the count is 1*12 + 2 - 11 + 1 = 4.
        /// </summary>
        internal int MonthCount
        {
            get
            {
                var dateRange = DateRange;
                return (dateRange.Item2.Year - dateRange.Item1.Year) * TimeScaleArea.MonthsPerYear + dateRange.Item2.Month - dateRange.Item1.Month + 1;
            }
        }
        internal Pen GridLinesPen { get { return mGridLinesPen; } }
        internal Pen GanttGridLinesPen { get { return mGanttGridLinesPen; } }

        internal static bool IsDataRow(DataGridViewRow row) { return row.Tag is RowState; }
        /// <summary>
        /// Calls Owner.GetRows before filtering the current rows.
        /// </summary>
        internal IEnumerable<DataGridViewRow> GetRows(Func<DataGridViewRow, bool> match)
        {
            Owner.GetRows();
            return Rows.OfType<DataGridViewRow>().Where(match);
        }

        internal IEnumerable<DataGridViewRow> TypedRows { get { return Rows.OfType<DataGridViewRow>(); } }
        internal IEnumerable<DataGridViewRow> GetRows<TTag>() { return Rows.OfType<DataGridViewRow>().Where(row => row.Tag != null && row.Tag is TTag); }

        /// <summary>
        /// Sets auto-sizing on and clears the cached maximum width of every column tagged with a
        /// DataColumn.
        /// </summary>
        internal void ResetMaximumColumnWidths()
        {
            mAutoSizeColumns.Value = true;
            Columns.OfType<DataGridViewColumn>().Where(c => c.Tag is DataColumn).Select(c => (DataColumn)c.Tag).Iter(c => c.ResetLastCalculatedMaxWidth());
        }

        internal void OptimizeColumnWidths()
        {
            Columns.OfType<DataGridViewColumn>().Where(c => c.Tag is DataColumn).Select(c => (DataColumn)c.Tag).Iter(c => c.OptimizeMaxWidth());
        }

        private HitTestInfo hitTestScreen(Int32 screenX, Int32 screenY)
        {
            var pt = PointToClient(new System.Drawing.Point(screenX, screenY));
            return HitTest(pt.X, pt.Y);
        }

        /// <summary>
        /// The grid's new row is the only row left untagged. The index overload converts a data row
        /// index to a grid index by adding TimeScaleCount and returns false past the last row.
        /// </summary>
        internal bool IsNewRow(DataGridViewRow row) { return row.Tag == null; }
        internal bool IsNewRow(int nDataRow)
        {
            int global = TimeScaleCount + nDataRow;
            return global < RowCount && IsNewRow(Rows[global]);
        }


        private int countFrozenColumns() { return columns.Count(c => c.Frozen); }

        public Tuple<DateTime, DateTime> DateRange { get { return Owner.DateRange; } }

        /// <summary>
        /// Touches mColumns, which runs updateDataColumnList or updateGanttColumnList depending on
        /// the mode.
        /// </summary>
        internal void GetColumns()
        {
            mColumns.OnGet();
        }

        #endregion

        #region build view

        internal IGanttView View { get { return mView; } }

        /// <summary>
        /// Must run before any event reaches the table grid, because mColumns, the areas and
        /// mGetCurrentColumn are set here. The current cell follows the model's column.
        /// </summary>
        internal void SetTableView(IGanttView view, GanttGrid otherGrid)
        {
            setView(view, otherGrid);

            mAreas[(int)EArea.Header] = new HeaderArea(this);
            mAreas[(int)EArea.Data] = mDataArea = new DataArea(this);
            mGetCurrentColumn = () => GetCurrentColumn(this.CurrentCell);

            mColumns = new Visible(updateDataColumnList);
            visibles.Add(new Visible(() => { updateCurrentCell(cell => cell.Column); } ));
        }

        /// <summary>
        /// In the Gantt grid the current cell is always placed in column 0, the one Gantt column.
        /// The extra Visible refreshes that column, scrolls back to the left edge and reapplies the
        /// computed width.
        /// </summary>
        internal void SetGanttView(IGanttView view, GanttGrid otherGrid, Func<int> getCurrentColumn)
        {
            setView(view, otherGrid);

            mAreas[(int)EArea.Gantt] = mGanttArea = new GanttArea(this);
            mAreas[(int)EArea.TimeScale] = mTimeScaleArea = new TimeScaleArea(this);
            mGetCurrentColumn = getCurrentColumn;

            mColumns = new Visible(updateGanttColumnList);
            visibles.Add(new Visible(() => { updateCurrentCell(cell => 0); }));
            visibles.Add(new Visible(() => { 
                mColumns.OnGet();
                HorizontalScrollingOffset = 0;
                Columns[ganttColumnIndex].Width = ganttColumnWidth; 
            }));
        }

        /// <summary>
        /// Work shared by both modes. It attaches the painting handlers and creates mRedraw.
        /// mRedraw reads the selected periods, the first row's time periods and the special dates
        /// in DateRange, with ToList forcing the enumeration, and then repaints.
        /// </summary>
        private void setView(IGanttView view, GanttGrid otherGrid)
        {
            mView = view;
            mOtherGrid = otherGrid;

            CellPainting += cellPainting;
            RowPostPaint += rowPostPaint;

            mRedraw = new Visible(() =>
            {
                var selectedPeriods = mView.SelectedPeriods;
                mView.Rows.Take(1).Iter(row => mView.GetTimePeriods(row));
                mView.GetSpecialDates(DateRange.Item1, DateRange.Item2).ToList();
                Invalidate();
            });

            visibles.Add(new Visible(() =>
            {
                // Mono keeps a removed new row as the grid's new row when it holds the current cell.
                if (!View.AllowEdit && CurrentCell != null && Rows[CurrentCell.RowIndex].IsNewRow)
                    CurrentCell = null;
                // The new row is offered only when the view allows editing; ReadOnly follows the
                // same flag.
                AllowUserToAddRows = View.AllowEdit;
            }));
            visibles.Add(new Visible(() => { ReadOnly = !View.AllowEdit; }));
        }

        List<Visible> visibles = new List<Visible>();

        internal void ExpandDataRow(int nDataRow, bool bExpand, bool bRecurse, GanttGrid otherGrid)
        {
            // The data row index is converted to a grid index, and non-data rows are ignored.
            var nGlobalRow = Owner.GlobalDataRowIndex(nDataRow);
            if (IsDataRow(Rows[nGlobalRow]))
                ExpandRow(Rows[nGlobalRow], bExpand, bRecurse, otherGrid);
        }

        internal void ExpandCurrentRow(bool bExpand, bool bRecurse, GanttGrid otherGrid)
        {
            // Requires a current cell.
            if (IsDataRow(Rows[CurrentCell.RowIndex]))
                ExpandRow(Rows[CurrentCell.RowIndex], bExpand, bRecurse, otherGrid);
        }

        /// <summary>
        /// Both grids' rows are copied into arrays and cleared. Visibility is then changed on the
        /// detached rows, and the rows are added back even if that step throws. Turning
        /// AllowUserToAddRows off first removes the new row, so the arrays hold only time-scale and
        /// data rows. Each current cell is restored only if its row is still visible.
        /// </summary>
        internal void ExpandRow(DataGridViewRow row, bool bExpand, bool bRecurse, GanttGrid otherGrid)
        {
            setRowExpanded(row, bExpand ? RowState.EExpandState.Expanded : RowState.EExpandState.Collapsed);
            var dataRow = Owner.DataRowIndex(row.Index);
            var level = mView.GetLevel(dataRow);
            this.SuspendLayout();
            otherGrid.SuspendLayout();
            var cell = CurrentCell;
            var otherCell = otherGrid.CurrentCell;
            var nRows = Owner.DataArea.Rows.Count();
            AllowUserToAddRows = otherGrid.AllowUserToAddRows = false;

            var rows1 = new DataGridViewRow[Rows.Count];
            Rows.CopyTo(rows1, 0);
            var rows2 = new DataGridViewRow[otherGrid.Rows.Count];
            otherGrid.Rows.CopyTo(rows2, 0);

            Rows.Clear();
            otherGrid.Rows.Clear();

            try
            {
                // Descendants start right after the row and sit one level deeper; expandRows stops
                // at the first row that is not in this subtree.
                Int32 nStartSubrow = dataRow + 1;
                expandRows(rows1, rows2, nRows, nStartSubrow, level + 1, bExpand, bRecurse, otherGrid);
            }
            finally
            {
                Rows.AddRange(rows1);
                otherGrid.Rows.AddRange(rows2);
                if (cell != null && cell.OwningRow != null && cell.OwningRow.Visible) CurrentCell = cell;
                if (otherCell != null && otherCell.OwningRow != null && otherCell.OwningRow.Visible) otherGrid.CurrentCell = otherCell;
                AllowUserToAddRows = otherGrid.AllowUserToAddRows = true;
                otherGrid.ResumeLayout();
                this.ResumeLayout();
            }
        }

        internal void DeleteSelectedPeriodIfExists(int nRow)
        {
            mView.DeletePeriods(nRow, mView.SelectedPeriods.Where(rowAndPeriods => rowAndPeriods.Key == nRow).SelectMany(rowAndPeriods => rowAndPeriods.Value.Select(p => p.Start)));
        }

        internal DataColumn DataColumn(int nColumn)
        {
            mColumns.OnGet();
            return DataColumn(Columns[nColumn]);
        }

        internal DataColumn DataColumn(DataGridViewColumn column)
        {
            mColumns.OnGet();
            return (DataColumn)column.Tag;
        }
        #endregion

#region helpers

        static private Pen getBorderPen(BarHeight barHeight)
        {
            switch (barHeight)
            {
                case BarHeight.UpperHalf: return Pens.Red;
                case BarHeight.LowerHalf: return Pens.Green;
                default: return Pens.Black;
            }
        }

        static private Color getGradient1(BarHeight barHeight)
        {
            return Color.White;
        }

        /// <summary>
        /// Walks consecutive siblings at nLevel, showing or hiding each in both arrays, and
        /// recurses into each sibling's children. It returns the index of the first row after the
        /// subtree. A child stays hidden unless its parent is expanded or the call is recursive.
        /// For levels [0,1,2,1,0], expanding row 0 visits rows 1, 2 and 3 and returns 4. Array
        /// indices are offset by TimeScaleCount.
        /// </summary>
        private Int32 expandRows(DataGridViewRow[] rows1, DataGridViewRow[] rows2, Int32 nRows, Int32 nStartSubrow, Int32 nLevel, Boolean bExpand, Boolean bRecurse, DataGridView otherGrid)
        {
            Int32 nRow;
            for (nRow = nStartSubrow; nRow < nRows && mView.GetLevel(nRow) == nLevel; ++nRow)
            {
                var row1 = rows1[TimeScaleCount + nRow];
                var row2 = rows2[TimeScaleCount + nRow];
                if (bRecurse) setRowExpanded(row1, bExpand ? RowState.EExpandState.Expanded : RowState.EExpandState.Collapsed);
                row1.Visible = bExpand;
                row2.Visible = bExpand;
                nRow = expandRows(rows1, rows2, nRows, nRow + 1, nLevel + 1, bExpand && (GetRowState(row1).ExpandState == RowState.EExpandState.Expanded || bRecurse), bRecurse, otherGrid) - 1;
            }
            return nRow;
        }

        /// <summary>
        /// Throws for a tag of another type; a null tag, as on the new row, yields null.
        /// </summary>
        internal static RowState GetRowState(DataGridViewRow row)
        {
            return (RowState)row.Tag;
        }

        /// <summary>
        /// A row without subrows reports Empty whatever state is stored on it.
        /// </summary>
        internal RowState.EExpandState GetRowExpandState(RowState rowState)
        {
            if (!mView.ContainsSubrows(rowState.Identity))
                return RowState.EExpandState.Empty;
            return rowState.ExpandState;
        }

        internal RowState.EExpandState GetDataRowExpandState(int nDataRow)
        {
            var rowState = GetRowState(Rows[Owner.GlobalDataRowIndex(nDataRow)]);
            if (!mView.ContainsSubrows(rowState.Identity))
                return RowState.EExpandState.Empty;
            return rowState.ExpandState;
        }

        private static void setRowExpanded(DataGridViewRow row, RowState.EExpandState expandState)
        {
            var objectState = GetRowState(row);
            objectState.ExpandState = expandState;
        }

        /// <summary>
        /// Converts a grid row index into a position among visible rows. With rows 2 and 3 hidden,
        /// row 5 maps to 3. It returns 0 while the control itself is hidden.
        /// </summary>
        private int rowVisibleIndex(int nRow)
        {
            if (!Visible) return 0;
            var countInvisible = Rows.OfType<DataGridViewRow>().Take(nRow).Where(r => !r.Visible).Count();
            return nRow - countInvisible;
        }

        /// <summary>
        /// Scans upward for the nearest row one level higher and stops at the time-scale rows.
        /// Top-level rows have no parent.
        /// </summary>
        private Option<DataGridViewRow> getParentRow(DataGridViewRow row)
        {
            var nRow = Owner.DataRowIndex(row.Index);
            if (mView.GetLevel(nRow) > 0)
            {
                var level = mView.GetLevel(nRow);
                for (var nRealRow = row.Index - 1; nRealRow >= mView.TimeScales.Count(); --nRealRow)
                    if (mView.GetLevel(Owner.DataRowIndex(nRealRow)) == level - 1)
                        return Rows[nRealRow].ToOption();
            }
            return None<DataGridViewRow>.Value;
        }

        /// <summary>
        /// Compares positions in visible-row space, because hidden rows take no room. It scrolls
        /// only when the row is above the first displayed row or past the last row counted by
        /// DisplayedRowCount(true).
        /// </summary>
        private void ensureRowVisible(DataGridViewRow row)
        {
            int nRowVisible = rowVisibleIndex(row.Index);
            int nFirstDisplayedVisible = rowVisibleIndex(FirstDisplayedScrollingRowIndex);
            if (nRowVisible < nFirstDisplayedVisible || nFirstDisplayedVisible + DisplayedRowCount(true) - 1 < nRowVisible)
                FirstDisplayedScrollingRowIndex = row.Index;
        }

        /// <summary>
        /// Update CurrentCell from any model.
        /// </summary>
        private void updateCurrentCell(Func<CellLocation, int> getColumn)
        {
            // Raising mEntryDepth keeps currentCellChanged from sending the change back to the
            // view. The horizontal offset is saved and restored around the CurrentCell assignment.
            // If no row has the model's identity, the current cell is left unchanged.
            mEntryDepth++;
            try
            {
                mView.GetLayout();
                mView.CurrentCell.Do(cellLocation =>
                {
                    var row = this.GetRows<RowState>().FirstOrDefault(r => GetRowState(r).Identity.Equals(cellLocation.Row));
                    if (row != null)
                    {
                        var nOffset = HorizontalScrollingOffset;
                        CurrentCell = row.Cells[getColumn(cellLocation)];
                        HorizontalScrollingOffset = nOffset;
                        ensureRowVisible(Rows[CurrentCell.RowIndex]);
                    }
                });
            }
            finally
            {
                mEntryDepth--;
            }
        }

        private void updateSelection()
        {
            // Handlers are detached and mEntryDepth is raised, so applying the view's selection
            // causes no selection requests. Rows are matched by RowState identity, and a row is
            // selected or cleared through its first cell.
            CurrentCellChanged -= currentCellChanged;
            SelectionChanged -= selectionChanged;
            mEntryDepth++;
            try
            {
                var lst = mView.SelectedRows;

                DependencyHelper.UpdateVisualList<object, object, DataGridViewRow>(0, lst, elem => elem,
                    SelectedRows.OfType<DataGridViewRow>().Where(row => row.Tag is RowState),
                    row => GetRowState(row).Identity,
                    elem => DataArea.Rows.Where(row => GetRowState(row).Identity.Equals(elem)).FirstOrDefault(),
                    pos => Rows[pos],
                    (pos, item) => { if (item != null) item.Cells[0].Selected = true; },
                    items => items.Iter(item => item.Cells[0].Selected = false),
                    null
                    );
            }
            finally
            {
                mEntryDepth--;
                CurrentCellChanged += currentCellChanged;
                SelectionChanged += selectionChanged;
            }
        }

        private DataGridViewColumn createColumn(IDataColumn column)
        {
            // DateTime columns get a calendar editor with a day.month.year format, button columns
            // get buttons, and everything else gets text boxes.
            if (column.DataType == typeof(DateTime)) return new CalendarColumn("dd.MM.yyyy");
            if (column.IsButtonColumn) return new System.Windows.Forms.DataGridViewButtonColumn();
            return new System.Windows.Forms.DataGridViewTextBoxColumn();
        }

        /// <summary>
        /// Reconciles the grid's visible DataColumn-tagged columns with mView.Columns, matching by
        /// Identity against the column Name. An existing grid column is reused when its DataColumn
        /// wraps the same IDataColumn. Only the first column ever added is frozen. Moves remove and
        /// reinsert the column and set DisplayIndex to the new position.
        /// </summary>
        private void updateDataColumnList()
        {
            DoDisablingEvents(() =>
            {
                DependencyHelper.UpdateVisualList<IDataColumn, string, DataGridViewColumn>(0, mView.Columns,
                    column => column.Identity,
                    columns.Where(c => c.Tag is DataColumn && c.Visible), column => column.Name,
                    column =>
                    {
                        var dataGridViewColumn = columns.FirstOrDefault(c => c.Tag == null ? false : ((DataColumn)c.Tag).Column == column);
                        if (dataGridViewColumn == null)
                        {
                            dataGridViewColumn = createColumn(column);
                            var dataColumn = new DataColumn(this, column, dataGridViewColumn);
                            dataGridViewColumn.Tag = dataColumn;
                            dataGridViewColumn.Name = column.Identity;
                            dataGridViewColumn.HeaderText = " ";
                            dataGridViewColumn.Width = column.MaximumWidth;
                            dataGridViewColumn.Frozen = Columns.Count == 0;
                        }
                        return dataGridViewColumn;
                    },
                    pos => Columns[pos],
                    (pos, column) => Columns.Insert(pos, column),
                    items => { foreach (var item in items) Columns.Remove(item); },
                    (column, pos) => { Columns.Remove(column); Columns.Insert(pos, column); column.DisplayIndex = pos; });
            });
        }

        private void updateGanttColumnList()
        {
            DoDisablingEvents(() =>
            {
                // The single Gantt column, named "GanttColumn", is created once and afterwards
                // only made visible again. It carries no DataColumn tag, so dataColumnCount stays
                // 0 in the Gantt grid.
                if (Columns.OfType<DataGridViewColumn>().Any(c => c.Name == "GanttColumn"))
                    Columns["GanttColumn"].Visible = true;
                else
                    Columns.Add(new DataGridViewTextBoxColumn() { Name = "GanttColumn", HeaderText = " " });
            });
        }

        private AreaInfo getCurrentArea()
        {
            return getArea(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
        }

        private AreaInfo getArea(DataGridView.HitTestInfo hit)
        {
            return getArea(hit.RowIndex, hit.ColumnIndex);
        }

        private AreaInfo getArea(int nRow, int nColumn)
        {
            int nLocalRow, nLocalColumn;
            var area = getArea(nRow, nColumn, out nLocalRow, out nLocalColumn);
            return new AreaInfo
            {
                Area = area,
                Row = nLocalRow,
                Column = nLocalColumn
            };
        }

        /// <summary>
        /// Splits the grid at ganttColumnIndex and at TimeScaleCount. With ganttColumnIndex 3 and
        /// TimeScaleCount 2, cell (1,4) maps to TimeScale at local (1,1), and cell (5,0) maps to
        /// Data at local (3,0). Negative rows or columns map to System.
        /// </summary>
        private EArea getArea(int nRow, int nColumn, out int nLocalRow, out int nLocalColumn)
        {
            if (nColumn < 0) { nLocalRow = nRow; nLocalColumn = nColumn; return EArea.System; }

            if (nColumn < ganttColumnIndex) // operation with a left table
            {
                nLocalColumn = nColumn;
                if (nRow < 0) { nLocalRow = nRow; return EArea.System; }
                if (nRow < TimeScaleCount) { nLocalRow = nRow; return EArea.Header; }
                nLocalRow = nRow - TimeScaleCount;

                return EArea.Data;
            }
            else // operation with a right table
            {
                nLocalColumn = nColumn - ganttColumnIndex;
                if (nRow < 0) { nLocalRow = nRow; return EArea.System; }
                if (nRow < TimeScaleCount) { nLocalRow = nRow; return EArea.TimeScale; };
                nLocalRow = nRow - TimeScaleCount;

                return EArea.Gantt;
            }
        }

        private int dataColumnCount { get { return columns.Count(c => c.Tag is DataColumn); } }
        /// <summary>
        /// Equals the number of DataColumn-tagged columns. In the table grid every column lies left
        /// of this index; in the Gantt grid it is 0, so every column lies right of it.
        /// </summary>
        private int ganttColumnIndex { get { return mView == null ? 0 : dataColumnCount; } }
        private int ganttColumnWidth { get { return Math.Min(MaxDataGridViewColumnWidth, ganttColumnFullWidth); } }
        private int ganttColumnFullWidth
        {
            get
            {
                // Laid out by days, the width comes from the day bounds. Otherwise it is the month
                // count times the month column width.
                if (TimeScaleArea.IsDayMode) // show day
                    return TimeScaleArea.DayBounds(DateRange.Item1, DateRange.Item2).Width;
                else // outline
                    return MonthCount * TimeScaleArea.ColumnWidth(TimeScale.Month);
            }
        }

        /// <summary>
        /// Falls back to the last visible column of any kind, which is the Gantt column in the
        /// Gantt grid. First throws if no column is visible.
        /// </summary>
        private DataGridViewColumn lastVisibleDataColumn
        {
            get
            {
                return columns.Reverse().FirstOrDefault(c => c.Visible && c.Tag is DataColumn) ?? columns.Reverse().First(c => c.Visible);
            }
        }

        internal void SyncScrollWith(GanttGrid grid)
        {
            // Copies the other grid's first displayed row only while the frozen rows leave room
            // above the scrollbar. The scroll handler is detached meanwhile, so this assignment
            // cannot call Owner.OnScroll.
            if (Rows.Cast<DataGridViewRow>().Where(r => r.Frozen).Sum(r => r.Height) < this.Height - HorizontalScrollBarHeight)
                DoDisablingEvents(() =>
            {
                FirstDisplayedScrollingRowIndex = grid.FirstDisplayedScrollingRowIndex;
            });
        }

        private T fromCurrentArea<T>(Func<IArea, int, int, T> action)
        {
            return fromArea(CurrentCell.RowIndex, CurrentCell.ColumnIndex, action);
        }

        private void withCurrentArea(Action<IArea, int, int> action)
        {
            withArea(CurrentCell.RowIndex, CurrentCell.ColumnIndex, action);
        }

        /// <summary>
        /// A System hit returns default(T), which is false for bool. The click handlers rely on
        /// that value.
        /// </summary>
        private T fromArea<T>(int nRow, int nColumn, Func<IArea, int, int, T> action)
        {
            int nLocalRow, nLocalColumn;
            var area = getArea(nRow, nColumn, out nLocalRow, out nLocalColumn);
            return area == EArea.System ?
                default(T) :
                action.Invoke(mAreas[(int)area], nLocalRow, nLocalColumn);
        }

        /// <summary>
        /// Does nothing for System hits.
        /// </summary>
        private void withArea(int nRow, int nColumn, Action<IArea, int, int> action)
        {
            int nLocalRow, nLocalColumn;
            var area = getArea(nRow, nColumn, out nLocalRow, out nLocalColumn);
            if (area != EArea.System)
                action.Invoke(mAreas[(int)area], nLocalRow, nLocalColumn);
        }

        private struct AreaInfo
        {
            public EArea Area;
            public int Row;
            public int Column;
        }

        /// <summary>
        /// One-shot: stops itself, clears the drop highlight and repaints.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            DropRow = -1;
            Invalidate();
        }

        /// <summary>
        /// When mDisablePainting is set, the whole grid skips painting; exceptions thrown by base
        /// painting are caught and ignored.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!mDisablePainting)
            {
                try
                {
                    base.OnPaint(e);
                }
                catch
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns timer1, so disposing it also disposes the timer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// VirtualMode makes cellValueNeeded supply every value and cellValuePushed receive every
        /// edit. The timer's 1500 ms interval sets how long the drop highlight lasts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            this.timer1 = new Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 1500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // GanttGrid
            // 
            this.AllowDrop = true;
            this.AllowUserToResizeRows = false;
            this.CellBorderStyle = DataGridViewCellBorderStyle.None;
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = SystemColors.Window;
            defaultCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            defaultCellStyle.ForeColor = SystemColors.ControlText;
            defaultCellStyle.Padding = new Padding(0, 1, 0, 10);
            defaultCellStyle.SelectionBackColor = SystemColors.Highlight;
            defaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            this.DefaultCellStyle = defaultCellStyle;
            this.GridColor = SystemColors.ControlLight;
            this.Margin = new Padding(0);
            this.RowHeadersWidth = 50;
            this.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.Size = new Size(984, 485);
            this.VirtualMode = true;
            this.GridColorChanged += new EventHandler(this.gridColorChanged);
            this.CancelRowEdit += new QuestionEventHandler(this.cancelRowEdit);
            this.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.cellBeginEdit);
            this.CellEndEdit += new DataGridViewCellEventHandler(this.cellEndEdit);
            this.CellErrorTextNeeded += new DataGridViewCellErrorTextNeededEventHandler(this.cellErrorTextNeeded);
            this.CellValidating += new DataGridViewCellValidatingEventHandler(this.cellValidating);
            this.CellValueChanged += new DataGridViewCellEventHandler(this.cellValueChanged);
            this.CellValuePushed += new DataGridViewCellValueEventHandler(this.cellValuePushed);
            this.CurrentCellChanged += new EventHandler(this.currentCellChanged);
            this.DataError += new DataGridViewDataErrorEventHandler(this.dataError);
            this.NewRowNeeded += new DataGridViewRowEventHandler(this.newRowNeeded);
            this.RowLeave += new DataGridViewCellEventHandler(this.rowLeave);
            this.RowsAdded += new DataGridViewRowsAddedEventHandler(this.rowsAdded);
            this.SelectionChanged += new EventHandler(this.selectionChanged);
            this.UserAddedRow += new DataGridViewRowEventHandler(this.userAddedRow);
            this.DragDrop += new DragEventHandler(this.dragDrop);
            this.DragEnter += new DragEventHandler(this.dragEnter);
            this.DragOver += new DragEventHandler(this.dragOver);
            this.DragLeave += new EventHandler(this.dragLeave);
            this.Enter += new EventHandler(this.enter);
            this.KeyDown += new KeyEventHandler(this.keyDown);
            this.KeyUp += new KeyEventHandler(this.keyUp);
            this.Leave += new EventHandler(this.leave);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
