/*
 * Paints and handles header cells above the data columns. One row carries the column caption;
 * every row gets a right edge, and the last header row also gets a bottom edge. Keys, selection
 * and activation do nothing beyond reporting the event as handled. The context menu opens with no
 * row, date or time scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FLib;

namespace Gantt.Area {
	internal class HeaderArea : IArea {
		public HeaderArea(GanttGrid owner) { mOwner= owner; }

		public void KeyDown(object sender, KeyEventArgs e, int nRow) {
			}
		public void KeyUp(object sender, KeyEventArgs e, int nRow) {
			}
		public bool Select(int nRow, int nColumn, Point location) {
			return true;
			}   // Select
		public bool Activate(int nRow, int nColumn, Point location) {
			return true;
			}	// Activate

		public void ShowContextMenu(int nRow, int nColumn, Point globalLocation, Point localLocation) {
			mOwner.Owner.OnContextMenu(mOwner, None<int>.Value, None<DateTime>.Value, None<TimeScale>.Value, globalLocation);
			}   // ShowContextMenu

		public void Paint(int nRow, int nColumn, Font font, DataGridViewCellPaintingEventArgs e) {
			Rectangle rcCell= e.CellBounds;

			e.PaintBackground(rcCell, false);

			// Only header row 1 shows the caption, centred between the cell padding and cut with
			// an ellipsis when too long.
			if(nRow == 1) { 
				int nLeftPadding= e.CellStyle.Padding.Left;
				int nRightPadding= e.CellStyle.Padding.Right;
				Rectangle rcText= new Rectangle(rcCell.Left+ nLeftPadding, rcCell.Top, rcCell.Width- (nLeftPadding+ nRightPadding), rcCell.Height);
				TextRenderer.DrawText(e.Graphics, mOwner.DataColumn(nColumn).Column.Caption, font, rcText,
					e.CellStyle.ForeColor, TextFormatFlags.EndEllipsis|TextFormatFlags.HorizontalCenter|TextFormatFlags.NoPrefix|TextFormatFlags.PreserveGraphicsClipping);
				}

			// The last header row uses three points to add a bottom edge; other rows draw only the
			// right edge. Both arrays are static and are overwritten on every call.
			Point[] ptBorder= nRow == mOwner.TimeScaleCount-1 ? sCellBorder3 : sCellBorder2;

			ptBorder[0].X= rcCell.Right-1; ptBorder[0].Y= rcCell.Top;
			ptBorder[1].X= ptBorder[0].X; ptBorder[1].Y= rcCell.Bottom-1;

			if(nRow == mOwner.TimeScaleCount-1) {
				ptBorder[2].X= rcCell.Left; ptBorder[2].Y= ptBorder[1].Y;
				}	// if last 

			e.Graphics.DrawLines(mOwner.GridLinesPen, ptBorder);
			}   // Paint


		public void FormatCell(int nRow, int nColumn, DataGridViewCellFormattingEventArgs fmt) {
			// Sets two pixels of left and right padding, which Paint reads back to size the
			// caption rectangle.
			fmt.CellStyle.Padding= sPadding;
			}   // FormatCell


		private static Point[] sCellBorder2= new Point[2];
		private static Point[] sCellBorder3= new Point[3];

		private readonly GanttGrid mOwner;
		private static Padding sPadding= new Padding(2, 0, 2, 0);
		}	// HeaderArea
	}   // Gantt.Area
