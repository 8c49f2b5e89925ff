/*
 * Handles the data rows of the Gantt grid: keyboard shortcuts, mouse clicks, the context menu,
 * cell painting and cell formatting. Each of these forwards to mOwner.View or mOwner.Owner.
 * Painting and click hit-testing both lay out the cell through getCellElements. Because of that, a
 * click on the expand button or icon lands on the same rectangles that Paint draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using FLib;
using Dependency;
using PointT = System.Drawing.Point;

namespace Gantt.Area {
	internal class DataArea : IArea {
		private const int ExpandSize = 14;
		private readonly GanttGrid mOwner;
		/// <summary>
		/// The column count is produced from View.Columns by the Dependent wrapper rather than kept
		/// on this class.
		/// </summary>
		private readonly Dependent<int> mColumnCount;
		private readonly Dictionary<Color, SolidBrush> mBrushCache = new Dictionary<Color, SolidBrush>();
		private Font mBoldFont;
		/// <summary>
		/// Insert and Delete pressed without Control or Alt are the only plain keys forwarded to
		/// the view.
		/// </summary>
		private static IList<Keys> sKeysPassedToClient = new Keys[] { Keys.Insert, Keys.Delete };
		/// <summary>
		/// A static three-point buffer shared by every instance. Paint overwrites all six
		/// coordinates before each use, so no stale point from an earlier cell is drawn.
		/// </summary>
		private static PointT[] sCellBorder = new PointT[3];

		public DataArea(GanttGrid owner) {
			mOwner = owner;
			mColumnCount = new Dependent<int>(() => mOwner.View.Columns.Count(), null);
		}

		public IEnumerable<DataGridViewRow> Rows {
			get { return mOwner.GetRows(GanttGrid.IsDataRow); }
		}

		public int ColumnCount {
			get { return mColumnCount; }
		}

		/// <summary>
		/// Converts a grid row index into a data row index through the owner's DataRowIndex.
		/// </summary>
		public int LocalRowIndex(int nGlobalRow) {
			return mOwner.Owner.DataRowIndex(nGlobalRow);
		}

		/// <summary>
		/// nRow is a data row index. Adding TimeScaleCount skips the time-scale rows at the top of
		/// the grid to reach the matching grid row. The menu receives the row as an option only if
		/// the view says the row exists, and None for the date and the time scale.
		/// </summary>
		public void ShowContextMenu(int nRow, int nColumn, Point globalLocation, Point localLocation) {
			mOwner.CurrentCell = mOwner.Rows[mOwner.TimeScaleCount + nRow].Cells[nColumn];
			mOwner.Owner.OnContextMenu(mOwner, nRow.ToOption(mOwner.View.RowExists), FLib.None<DateTime>.Value, None<TimeScale>.Value, globalLocation);
		}

		/// <summary>
		/// Every Control combination is marked handled and forwarded to the view. Alt+Right expands
		/// the current row and Alt+Left collapses it. Without modifiers, Insert and Delete are
		/// forwarded but left unhandled, so the grid still processes them.
		/// </summary>
		public void KeyDown(object sender, KeyEventArgs e, int nRow) {
			if(e.Control) {
				e.Handled = true;
				mOwner.View.KeyDown(false, e);
			} else if(e.Alt) {
				if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
					mOwner.Owner.ExpandCurrentRow(e.KeyCode == Keys.Right, false);
					e.Handled = true;
				}
			} else {
				if(sKeysPassedToClient.Contains(e.KeyCode)) {
					mOwner.View.KeyDown(false, e);
				}
			}
		}

		/// <summary>
		/// Ctrl+C copies the selected range as tab-separated text, passing the columns and the
		/// view's row levels. When the text is empty or whitespace, the clipboard is left
		/// unchanged.
		/// </summary>
		public void KeyUp(object sender, KeyEventArgs e, int nRow) {
			if(e.Control) {
				if(e.KeyCode == Keys.C) {
					e.Handled = true;
					IDataColumn[] columns = mOwner.View.Columns.ToArray();
					string values = mOwner.SelectedRangeToString('\t', columns, mOwner.View.GetLevel);
					if(!string.IsNullOrWhiteSpace(values)) {
						Clipboard.SetText(values);
					}
				}
			}
		}

		/// <summary>
		/// Returns false only when the click toggled expansion, and true otherwise. The cell
		/// rectangle is moved to the origin because location is relative to the cell. An empty text
		/// size and empty padding are enough here, since only the button and icon rectangles are
		/// tested.
		/// </summary>
		public bool Select(int nRow, int nColumn, Point location) {
			if(mOwner.View.RowExists(nRow)) {
				if(nColumn == 0) {
					Rectangle expandButton, iconBounds, textBounds;
					Size expandSize = new Size(ExpandSize, ExpandSize);
					Rectangle cellBounds = mOwner.GetCellDisplayRectangle(0, mOwner.Owner.GlobalDataRowIndex(nRow), false);
					cellBounds = new Rectangle(0, 0, cellBounds.Width, cellBounds.Height);
					getCellElements(nRow, nColumn, cellBounds, expandSize, mOwner.View.GetIcon(nRow), Size.Empty, Padding.Empty, out expandButton, out iconBounds, out textBounds);
					if(expandButton.Contains(location) || iconBounds.Contains(location)) {
						// Expands the row if it is currently Collapsed; in every other state it
						// collapses it.
						mOwner.Owner.ExpandDataRow(nRow, mOwner.GetDataRowExpandState(nRow) == RowState.EExpandState.Collapsed, false);
						return false;
					}
				} else if(mOwner.Columns[nColumn].GetType() == typeof(DataGridViewButtonColumn)) {
					mOwner.View.DoAction(nRow, nColumn);
				}
			}
			return true;
		}


		public bool Activate(int nRow, int nColumn, Point location) {
			return true;
		}

		/// <summary>
		/// Lays a cell out left to right: an indent of 15 px per level (column 0 only), the
		/// vertically centred expand button, the icon, then the text. Example: level 2, cell
		/// (0,0,200,22), a 14 px button and a 16 px icon give a button at (30,4,14,14), an icon at
		/// (44,3,16,16), and text starting at 60 plus the left padding.
		/// </summary>
		private void getCellElements(int nRow, int nColumn, Rectangle cellBounds, Size expandSize, Icon icon, Size textSize, Padding textPadding, out Rectangle expandButton, out Rectangle iconBounds, out Rectangle textBounds) {
			int level = nColumn == 0 ? mOwner.View.GetLevel(nRow) * 15 : 0;
			expandButton = new Rectangle(cellBounds.Left + level, cellBounds.Top + (cellBounds.Height - expandSize.Height) / 2, expandSize.Width, expandSize.Height);
			int iconLeft = expandButton.Right;
			// With no icon, a zero-size rectangle at the button's right edge lets the text start
			// just after the button. An icon as tall as the cell or taller is squeezed into a
			// square of the cell's height.
			if(icon == null) {
				iconBounds = new Rectangle(iconLeft, cellBounds.Top, 0, 0);
			} else if(icon.Height < cellBounds.Height) {
				iconBounds = new Rectangle(iconLeft, cellBounds.Top + (cellBounds.Height - icon.Height) / 2, icon.Height, icon.Height);
			} else {
				iconBounds = new Rectangle(iconLeft, cellBounds.Top, cellBounds.Height, cellBounds.Height);
			}
			// Outside column 0 the button and icon rectangles are still computed, but the text
			// starts at the cell's left edge.
			int left = (nColumn == 0 ? iconBounds.Right : cellBounds.Left) + textPadding.Left;
			textBounds = new Rectangle(left, cellBounds.Top, cellBounds.Right - left - textPadding.Left - textPadding.Right, cellBounds.Height);
		}

		public void Paint(int nRow, int nColumn, Font font, DataGridViewCellPaintingEventArgs e) {
			Rectangle cellBounds = e.CellBounds;
			// The row being dragged is painted as if it were selected, whatever its actual
			// selection state.
			bool bIsDragRow = nRow == mOwner.Owner.DataRowIndex(mOwner.DragRow);
			bool selected = (e.State & DataGridViewElementStates.Selected) != 0 | bIsDragRow;
			RowState rowState = mOwner.Rows[e.RowIndex].Tag as RowState;
			RowState.EExpandState expandState = rowState != null ? mOwner.GetRowExpandState(rowState) : RowState.EExpandState.Empty;
			// The background is Highlight for a selected row while the grid has focus, or for the
			// drag row. It is ButtonFace for a selected row without focus, and Window otherwise.
			e.Graphics.FillRectangle(selected | bIsDragRow ? mOwner.Focused | bIsDragRow ? SystemBrushes.Highlight : SystemBrushes.ButtonFace : SystemBrushes.Window, cellBounds);
			if(mOwner.View.RowExists(nRow)) {
				Rectangle expandButton, iconBounds, textBounds;
				Icon icon = mOwner.View.GetIcon(nRow);
				string text = null;
				Size textSize = Size.Empty;
				if(e.Value != null) {
					text = e.FormattedValue.ToString();
					textSize = TextRenderer.MeasureText(e.Graphics, text, font);
				}
				Size expandSize = new Size(ExpandSize, ExpandSize);
				Padding textPadding = e.CellStyle.Padding;
				getCellElements(nRow, e.ColumnIndex, e.CellBounds, expandSize, icon, textSize, textPadding, out expandButton, out iconBounds, out textBounds);
				// The expand button and the icon are drawn only in column 0 and only when the row
				// has an icon. With the Empty expand state, the icon is drawn but no button.
				if(e.ColumnIndex == 0 && icon != null) {
					if(expandState != RowState.EExpandState.Empty) {
						// Shrinking by 2 px on each side turns the 14 px square into 10 px. The
						// horizontal stroke is always drawn; the vertical stroke is added only for
						// Collapsed, which turns the minus into a plus.
						expandButton.Inflate(-2, -2);
						e.Graphics.DrawRectangle(SystemPens.ControlDark, expandButton);
						int Indent = 2;
						int iconCenterX = expandButton.Left + expandButton.Width / 2;
						int iconCenterY = expandButton.Top + expandButton.Height / 2;
						e.Graphics.DrawLine(SystemPens.WindowText, expandButton.Left + Indent, iconCenterY, expandButton.Right - Indent, iconCenterY);
						if(expandState == RowState.EExpandState.Collapsed) {
							e.Graphics.DrawLine(SystemPens.WindowText, iconCenterX, expandButton.Top + Indent, iconCenterX, expandButton.Bottom - Indent);
						}
					}
					e.Graphics.DrawIcon(icon, iconBounds);
				}
				DataColumn column = mOwner.DataColumn(nColumn);
				// Records the width the content needs so column autosizing can use it; in the
				// first column the indentation, expand button and icon are included.
				column.LastCalculatedMaxWidth = (textBounds.Left - cellBounds.Left) + textSize.Width + textPadding.Right;
				// Button chrome is skipped on selected rows so the selection background stays
				// visible.
				if(column.Column.IsButtonColumn && !selected) {
					ButtonRenderer.DrawButton(e.Graphics, cellBounds, PushButtonState.Default);
				}
				if(text != null) {
					// Highlight text colour is used only when the row is selected and the grid is
					// focused, or for the drag row; otherwise the cell style's fore colour
					// applies.
					TextRenderer.DrawText(e.Graphics, text, font, textBounds, (selected && mOwner.Focused) | bIsDragRow ? SystemColors.HighlightText : e.CellStyle.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | column.Alignment);
				}
			}
			// Draws the cell's bottom and right grid lines one pixel inside its bounds: from
			// bottom-left to bottom-right, then up to top-right.
			sCellBorder[0].X = cellBounds.Left;
			sCellBorder[0].Y = cellBounds.Bottom - 1;
			sCellBorder[1].X = cellBounds.Right - 1;
			sCellBorder[1].Y = sCellBorder[0].Y;
			sCellBorder[2].X = sCellBorder[1].X;
			sCellBorder[2].Y = cellBounds.Top;
			e.Graphics.DrawLines(mOwner.GridLinesPen, sCellBorder);
		}

		/// <summary>
		/// Cells the column refuses to edit are greyed, but only in rows the view reports as
		/// existing.
		/// </summary>
		public void FormatCell(int nRow, int nColumn, DataGridViewCellFormattingEventArgs fmt) {
			IDataColumn column = mOwner.DataColumn(fmt.ColumnIndex).Column;
			int nLocalRow = LocalRowIndex(fmt.RowIndex);
			if(mOwner.View.RowExists(nLocalRow) && !column.AllowEdit(nLocalRow)) {
				fmt.CellStyle.ForeColor = SystemColors.GrayText;
			}
			// A negative DropRow means there is no drop target. The bold font is built once from
			// the first formatted cell's font and reused for all later drop-row cells.
			if(mOwner.DropRow >= 0 && nLocalRow == mOwner.DropRow) {
				if(mBoldFont == null) {
					mBoldFont = new Font(fmt.CellStyle.Font, FontStyle.Bold);
				}
				fmt.CellStyle.Font = mBoldFont;
			}
		}
	}
}
