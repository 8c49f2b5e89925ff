/*
 * Handles input and painting for the Gantt part of the grid: each data-row cell shows its period
 * bars, hatched stripes for special dates, and link lines between predecessor and successor rows.
 * Link geometry is built through Dependent objects. updateVerticalSegmentLists clears every row's
 * segment lists, gathers predecessor/successor pairs, sorts them by row distance and, for each
 * pair, finds a free vertical absciss and stores corner, vertical and arrow segments in the
 * RowState of the rows involved. Paint then only reads those lists. The displayed date range is
 * widened so the rightmost vertical segment stays visible.
 */
using CymeVia;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dependency;
using FLib;
using NAlgorithms;
using NExtensions;

namespace Gantt.Area {
	internal class GanttArea : IArea {
		/// <summary>
		/// Each Dependent is given the method that computes its value: special-date bars, link
		/// segment lists and displayed date range.
		/// </summary>
		public GanttArea(GanttGrid owner) {
			mOwner= owner;
			mVerticalBars= new Dependent<List<VerticalBar>>(makeVerticalBars, null);
			mVerticalSegmentLists= new Dependent(updateVerticalSegmentLists, null);
			mDateRange= new Dependent<Tuple<DateTime, DateTime>>(calcDisplayedDateRange, null);
			}

		public Tuple<DateTime, DateTime> DateRange {
			get { return mDateRange.Value; }
			}   // DateRange		

		public void KeyDown(object sender, KeyEventArgs e, int nRow) {
			}   // KeyDown
		/// <summary>
		/// Delete is handled on key release and removes the selected period of that row, if there
		/// is one.
		/// </summary>
		public void KeyUp(object sender, KeyEventArgs e, int nRow) {
			if(e.KeyCode == Keys.Delete) {
				deleteSelectedPeriodIfExists(nRow);
				}
			}	// KeyUp
		
		private void deleteSelectedPeriodIfExists(int nRow) {
			mOwner.DeleteSelectedPeriodIfExists(nRow);
			}	// deleteSelectedPeriodIfExists
		/// <summary>
		/// The date comes from the x coordinate alone, measured from the start of the view's date
		/// range.
		/// </summary>
		private DateTime dateFromColumn(int nColumn, Point location) {
			return mOwner.Owner.TimeScaleArea.DateFromAbsciss(mOwner.Owner.View.DateRange.Item1, location.X);
			}	// dateFromColumn
		/// <summary>
		/// Clicking a data row selects the period under the pointer; the new row is ignored. The
		/// click is always reported as handled.
		/// </summary>
		public bool Select(int nRow, int nColumn, Point location) {
			if(!mOwner.IsNewRow(nRow)) {
				DateTime date= dateFromColumn(nColumn, location);
				mOwner.View.SelectPeriod(Option.Create(Tuple.Create(nRow, date), true));
				}
			return true;
			}   // Select

		/// <summary>
		/// Activating a data row moves the owner's current date to the date under the pointer.
		/// </summary>
		public bool Activate(int nRow, int nColumn, Point location) {
			if(!mOwner.IsNewRow(nRow)) {
				DateTime date= dateFromColumn(nColumn, location);
				mOwner.Owner.CurrentDate= date;
				}
			return true;
			}	// Activate

		/// <summary>
		/// The current cell is moved first, with the data row shifted past the time-scale rows, so
		/// the menu opens on the clicked cell.
		/// </summary>
		public void ShowContextMenu(int nRow, int nColumn, Point globalLocation, Point localLocation) {
			if(mOwner.View.RowExists(nRow)) {
				mOwner.CurrentCell= mOwner.Rows[mOwner.TimeScaleCount + nRow].Cells[nColumn];
				mOwner.Owner.OnContextMenu(mOwner, Option.Create(nRow, true), Option.Create(dateFromColumn(nColumn, localLocation), true), None<TimeScale>.Value, globalLocation);
				}
			}   // ShowContextMenu

		/// <summary>
		/// Layers are drawn from back to front: background, bottom grid line, special-date stripes,
		/// link lines, bars, arrow stubs, then the current-date rectangles.
		/// </summary>
		public void Paint(int nRow, int nColumn, Font font, DataGridViewCellPaintingEventArgs e) {
			Rectangle rcCell= e.CellBounds;

			e.PaintBackground(rcCell, false);
			e.Graphics.DrawLine(mOwner.GanttGridLinesPen, rcCell.Left, rcCell.Bottom - 1, rcCell.Right - 1, rcCell.Bottom - 1);

			drawVerticalBarsFragments(e.Graphics, rcCell);

			if(mOwner.View.RowExists(nRow)) { 
				// A row is drawn as selected when the grid selects it or when it is the row being
				// dragged.
				bool bSelected= (e.State & DataGridViewElementStates.Selected) != 0 || nRow== mOwner.Owner.DataRowIndex(mOwner.DragRow);
				int nTimeScaleRows= mOwner.CountTimeScaleRows();

				// drawVerticalSegments must come first: it calls OnGet on the segment lists, and
				// the corner, snake and arrow lists read next are filled by that same rebuild.
				drawVerticalSegments(e.Graphics, rcCell, nRow, nTimeScaleRows);
				drawCornerSegments(e.Graphics, rcCell, nRow, nTimeScaleRows);
				drawSnakeSegments(e.Graphics, rcCell, nRow, nTimeScaleRows);
				drawBars(e.Graphics, rcCell, nRow, bSelected);
				drawVerticalArrowSegments(e.Graphics, rcCell, nRow, nTimeScaleRows);
				}
			
			mOwner.Owner.TimeScaleArea.DrawCurDateSelRectangle(e, false);
			mOwner.Owner.TimeScaleArea.DrawCurDateSelRectangle(e, true);
			}   // Paint

		public void FormatCell(int nRow, int nColumn, DataGridViewCellFormattingEventArgs fmt) {
			}   // FormatCell


		/// <summary>
		/// Calls OnGet before reading so the segment lists are brought up to date for this row.
		/// </summary>
		private IList<RowState.VerticalSegment> getVerticalSegments(int nRow, int nTimeScaleRows){
			mVerticalSegmentLists.OnGet();
			return GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows+ nRow]).VerticalLinkSegments;
			}	// getVerticalSegments
		/// <summary>
		/// Bar bounds are relative to the cell and are shifted to its top-left corner; each bar is
		/// filled with a vertical gradient and outlined only when it has a border pen.
		/// </summary>
		private void drawBars(Graphics g, Rectangle rcCell, int nRow, bool bSelected){
			foreach(var bar in GetBars(nRow)){
				Rectangle rcBar = bar.rcBounds;
				rcBar.Offset(rcCell.Left, rcCell.Top);

				using(Brush b = new LinearGradientBrush(rcBar, bar.Gradient1, bar.Gradient2, LinearGradientMode.Vertical)) {
					g.FillRectangle(b, rcBar);
					}   // using brush

				if(bar.Border != null){
					g.DrawRectangle(bar.Border, rcBar);
					}   // if border

				}   // foreach bar
			}   // drawBars

		public const int IndependentBarPadding= 5;
		public const int DependentBarPadding= 6;
		private const bool UseSnake= false;
		/// <summary>
		/// Length in pixels of the stub drawn where a link enters a successor row vertically.
		/// </summary>
		private const int VerticalArrowLength= 5;

		/// <summary>
		/// Turns a cell-relative link x into a device x. A cell at left 100 and absciss 35 give
		/// 135.
		/// </summary>
		private int linkAbsciss(int xOrg, int xAbsciss) {
			return xOrg + xAbsciss;
			}	// linkAbsciss
		/// <summary>
		/// Each link passing through this row without ending here is drawn as a full-height line at
		/// its x.
		/// </summary>
		private void drawVerticalSegments(Graphics g, Rectangle rcCell, int nRow, int nTimeScaleRows) {
			foreach(RowState.VerticalSegment seg in getVerticalSegments(nRow, nTimeScaleRows)) {
				int xAbs= linkAbsciss(rcCell.Left, seg.Absciss);
				g.DrawLine(getLinkPen(seg.LinkDirection), xAbs, rcCell.Top, xAbs, rcCell.Bottom);
				}
			}   // drawVerticalSegments
		/// <summary>
		/// Start corners lead from the vertical line (Start) to the bar start (End), so the arrow
		/// tip sits at index 1. End corners lead from the bar end (Start) to the vertical line
		/// (End), so the tip sits at index 0.
		/// </summary>
		private void drawCornerSegments(Graphics g, Rectangle rcCell, int nRow, int nTimeScaleRows) {
			RowState rs= GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows + nRow]);
			drawCornerSegments(g, rcCell, rs.StartCornerSegments, 0, 1);
			drawCornerSegments(g, rcCell, rs.EndCornerSegments, 1, 0);
			}   // drawCornerSegments
		/// <summary>
		/// Draws the horizontal run at mid-height, then a vertical leg at the nEndpoint x to the
		/// top or bottom edge. An arrowhead is drawn only when the leg and the link point in
		/// opposite directions, meaning the link arrives in this row. For start corners the offset
		/// is -1, so the head points right onto the bar start.
		/// </summary>
		private void drawCornerSegments(Graphics g, Rectangle rcCell, IList<RowState.CornerSegment> cornerSegments, int nEndpoint, int nArrowTip) {
			int yCenter= rcCell.Top + rcCell.Height/2;
			foreach(RowState.CornerSegment seg in cornerSegments) {
				Pen p= getLinkPen(seg.LinkDirection);
				int[] xAbscisses= new[] {
					linkAbsciss(rcCell.Left, seg.Start),
					linkAbsciss(rcCell.Left, seg.End),
					};

				g.DrawLine(p, xAbscisses[0], yCenter, xAbscisses[1], yCenter);
				switch(seg.CornerDirection) { 
					case RowState.LinkDirection.Up:					
						g.DrawLine(p, xAbscisses[nEndpoint], yCenter, xAbscisses[nEndpoint], rcCell.Top);
						if(seg.LinkDirection== RowState.LinkDirection.Down) {
							drawHArrow(g, p, xAbscisses[nArrowTip], yCenter, nEndpoint<nArrowTip ? -1 : 1);
							}
						break;
					case RowState.LinkDirection.Down:						
						g.DrawLine(p, xAbscisses[nEndpoint], yCenter, xAbscisses[nEndpoint], rcCell.Bottom);
						if(seg.LinkDirection== RowState.LinkDirection.Up) {
							drawHArrow(g, p, xAbscisses[nArrowTip], yCenter, nEndpoint<nArrowTip ? -1 : 1);
							}
						break;
					}   // switch
				}   // foreach cornerSegment
			}   // drawCornerSegments

		/// <summary>
		/// Up arrows rise from the bottom edge and Down arrows drop from the top edge. Each is a
		/// 5-pixel stub capped by a head that points along the link.
		/// </summary>
		private void drawVerticalArrowSegments(Graphics g, Rectangle rcCell, int nRow, int nTimeScaleRows) {
			foreach(RowState.VerticalArrowSegment vArrow in GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows+ nRow]).VerticalArrowSegments) {
				int xVArrowAbs= linkAbsciss(rcCell.Left, vArrow.Absciss);
				Pen penVArrow= getLinkPen(vArrow.Direction);

				switch(vArrow.Direction) {
					case RowState.LinkDirection.Up:
						g.DrawLine(penVArrow, xVArrowAbs, rcCell.Bottom, xVArrowAbs, rcCell.Bottom - VerticalArrowLength);
						drawVArrow(g, penVArrow, xVArrowAbs, rcCell.Bottom - VerticalArrowLength, 1);
						break;
					case RowState.LinkDirection.Down:
						g.DrawLine(penVArrow, xVArrowAbs, rcCell.Top, xVArrowAbs, rcCell.Top+ VerticalArrowLength);
						drawVArrow(g, penVArrow, xVArrowAbs, rcCell.Top + VerticalArrowLength, -1);
						break;
					}   // switch
				}   // foreach vertical arrow segment
			}   // drawVerticalArrowSegments
		/// <summary>
		/// Draws three vertical strokes, half-heights 1, 2 and 3, stepping away from the tip. With
		/// tip 50 and offset -1, the strokes are at x 49, 48 and 47, forming a head that points
		/// right at 50.
		/// </summary>
		private void drawHArrow(Graphics g, Pen pen, int xTip, int y, int xTipOffset) {
			xTip+= xTipOffset; g.DrawLine(pen, xTip, y - 1, xTip, y + 1);
			xTip+= xTipOffset; g.DrawLine(pen, xTip, y - 2, xTip, y + 2);
			xTip+= xTipOffset; g.DrawLine(pen, xTip, y - 3, xTip, y + 3);
			}	// drawHArrow
		/// <summary>
		/// Same as drawHArrow but with horizontal strokes. With tip y 20 and offset +1, the strokes
		/// are at y 21, 22 and 23, widening downward, so the head points up.
		/// </summary>
		private void drawVArrow(Graphics g, Pen pen, int x, int yTip, int yTipOffset) {
			yTip+= yTipOffset; g.DrawLine(pen, x - 1, yTip, x + 1, yTip);
			yTip+= yTipOffset; g.DrawLine(pen, x - 2, yTip, x + 2, yTip);
			yTip+= yTipOffset; g.DrawLine(pen, x - 3, yTip, x + 3, yTip);
			}   // drawVArrow

		private void drawSnakeSegments(Graphics g, Rectangle rcCell, int nRow, int nTimeScaleRows) {
			foreach(RowState.SnakeSegment snake in GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows + nRow]).SnakeSegments) {
				Pen penSnake= getLinkPen(snake.Direction); 
				// Down snakes run along the top edge; Up snakes run along the last pixel row at
				// the bottom.
				int yBeginVertical= (snake.Direction==RowState.LinkDirection.Down ? rcCell.Top : rcCell.Bottom-1);
				g.DrawLine(penSnake, linkAbsciss(rcCell.Left, snake.Start), yBeginVertical, linkAbsciss(rcCell.Left, snake.End), yBeginVertical);
				}   // foreach snake segment
			}   // drawSnakeSegments

		/// <summary>
		/// Each cell paints its own slice of every special-date column at full cell height, so the
		/// slices line up across rows into continuous stripes.
		/// </summary>
		private void drawVerticalBarsFragments(Graphics g, Rectangle rcCell) {
			foreach(VerticalBar bar in mVerticalBars.Value) {
				g.FillRectangle(bar.Brush, rcCell.Left + bar.Left, rcCell.Top, bar.Width, rcCell.Height);
				}   // foreach vertical bar
			}   // drawVerticalBarsFragments

		private static Pen getLinkPen(RowState.LinkDirection dir) {
			// Colour shows link direction: green for Up, blue for any other direction.
			return dir== RowState.LinkDirection.Up ? Pens.Green : Pens.Blue;
			}	// getLinkPen
		/// <summary>
		/// One stripe for each special date within the owner's date range, positioned from that
		/// day's bounds on the time scale.
		/// </summary>
		private List<VerticalBar> makeVerticalBars() {
			var dateRange= mOwner.DateRange;
			return mOwner.View.GetSpecialDates(dateRange.Item1, dateRange.Item2)
				.Select((d) => new VerticalBar(d.Date, d.Appearance, mOwner.TimeScaleArea)).ToList();
			}	// makeVerticalBars
		private struct LinkedPair {
			public int PredRow;
			public LinkRow SuccRow;
			/// <summary>
			/// Row gap between the two linked rows. Predecessor 2 and successor 7 give 5.
			/// </summary>
			public int Distance { get { return Math.Abs(PredRow - SuccRow.SuccRow); } }
			}	// LinkedPair
		private struct VerticalBar {
			public readonly int Left;
			public readonly int Width;
			public readonly Brush Brush;

			/// <summary>
			/// x and width come from the one-day bounds. The brush is picked by the appearance's
			/// integer value, so sBrushes must follow the enum order.
			/// </summary>
			public VerticalBar(DateTime date, SpecialDate.EAppearance appearance, TimeScaleArea timeScaleArea) {
				Rectangle rcDay= timeScaleArea.DayBounds(date, date);
				Left= rcDay.Left; Width= rcDay.Width;
				Brush= sBrushes[(int)appearance];
				}	// VerticalBar

			/// <summary>
			/// Static brushes shared by every stripe and kept for the life of the type.
			/// </summary>
			private static Brush[] sBrushes= new[] {
					new HatchBrush(HatchStyle.Trellis, Color.LightGray, Color.Black),	// Closed
					new HatchBrush(HatchStyle.Trellis, Color.MintCream, Color.Green),	// OpenU
					new HatchBrush(HatchStyle.Trellis, Color.MintCream, Color.Red)	// OpenR
					};

			}	// VerticalBar
		/// <summary>
		/// Data rows follow the time-scale rows in the grid, so the index is shifted by their
		/// count.
		/// </summary>
		internal IList<RowState.Bar> GetBars(int nRow) {
			return GanttGrid.GetRowState(mOwner.Rows[mOwner.TimeScaleCount+ nRow]).Bars;
			}   // GetBars

		private void updateVerticalSegmentLists() {
			mOwner.Owner.GetRows();

			// Both extremes restart at 0 on each rebuild, so the minimum never exceeds 0 and the
			// maximum never drops below 0.
			mMaxVerticalSegmentAbsciss= mMinVerticalSegmentAbsciss= 0;

			// Maps each used vertical absciss to the row spans already occupying it. It is shared
			// by every link in this pass so later links avoid earlier ones.
			Dictionary<int, IList<IntRange>> usedAbscisses= new Dictionary<int, IList<IntRange>>();

			mOwner.Owner.DataArea.Rows.Iter((row) => GanttGrid.GetRowState(row).ClearSegmentLists());

			// Trailing new rows are skipped so they take part in no link.
			int nLastIndex= mOwner.Rows.Count;
			while(nLastIndex>0 && mOwner.IsNewRow(mOwner.Rows[nLastIndex-1])) nLastIndex--;

			int nCount= nLastIndex - mOwner.CountTimeScaleRows();
			List<LinkedPair> pairs= new List<LinkedPair>();
			for(int nPredRow= 0; nPredRow<nCount; ++nPredRow) {
				mOwner.View.GetSuccessorRows(nPredRow)
					.Iter((succRow) => pairs.Add(new LinkedPair() { PredRow= nPredRow, SuccRow= succRow }));
				}
			// Shortest links are placed first and take the columns nearest their bars; longer
			// links are pushed further out.
			pairs.Sort((LinkedPair p, LinkedPair q) => p.Distance-q.Distance);

			int nTimeScaleRows= mOwner.CountTimeScaleRows();
			foreach(LinkedPair pair in pairs) {
				createLinkSegments(pair.PredRow, pair.SuccRow, usedAbscisses, nTimeScaleRows);
				}
			}	// updateVerticalSegmentLists
		/// <summary>
		/// Each row's span runs from its first period's Start to its last period's End. A row with
		/// no periods is treated as a zero-length span at the current time.
		/// </summary>
		private void createLinkSegments(int nPredRow, LinkRow succRow, Dictionary<int, IList<IntRange>> oal, int nTimeScaleRows) { 
			RowState predState= GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows + nPredRow]);
			RowState succState= GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows+ succRow.SuccRow]);
			IEnumerable<TimePeriod> predPeriods= mOwner.View.GetTimePeriods(predState.Identity);
			IEnumerable<TimePeriod> succPeriods= mOwner.View.GetTimePeriods(succState.Identity);
			DateTime now= DateTime.Now;

			if(predPeriods.Any() && succPeriods.Any()) {
				createLinkSegments(nPredRow, succRow, predPeriods.First().Start, predPeriods.Last().End, succPeriods.First().Start, succPeriods.Last().End, oal, nTimeScaleRows);
				}   // if both pred and succ have time periods
			else if(predPeriods.Any()) {
				createLinkSegments(nPredRow, succRow, predPeriods.First().Start, predPeriods.Last().End, now, now, oal, nTimeScaleRows);
				}	// else if pred has periods
			else if(succPeriods.Any()) {
				createLinkSegments(nPredRow, succRow, now, now, succPeriods.First().Start, succPeriods.Last().End, oal, nTimeScaleRows);
				}	// else if succ has periods
			else {
				createLinkSegments(nPredRow, succRow, now, now, now, now, oal, nTimeScaleRows);
				}
			}	// createLinkSegments
		/// <summary>
		/// The link type decides which date edges are joined, which side the vertical line goes on
		/// (-1 for left, +1 for right), and which rows get corners or an arrow stub. Start-start
		/// and finish-finish put a corner on both rows. Start-finish and finish-start put a corner
		/// on the predecessor and a vertical arrow on the successor.
		/// </summary>
		private void createLinkSegments(int nPredRow, LinkRow succRow, DateTime predStart, DateTime predEnd, DateTime succStart, DateTime succEnd, Dictionary<int, IList<IntRange>> oal, int nTimeScaleRows) { 
			RowState.VerticalSegment vSeg;
			RowState predState= GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows + nPredRow]);
			RowState succState= GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows+ succRow.SuccRow]);

			if(succRow.StartStart){
				// Start-start: the line sits one step left of the earlier of the two starts.
				int nVSegmentAbsciss= findFreeAbsciss(oal, (ps, ss) => Tuple.Create(ps.Min(ss), true), predStart, succStart, 
					nPredRow, succRow.SuccRow, -1, intersectsStrict);
				vSeg= new RowState.VerticalSegment(nVSegmentAbsciss, nPredRow, succRow.SuccRow);
				predState.StartCornerSegments.Add(new RowState.CornerSegment(nVSegmentAbsciss, mOwner.Owner.TimeScaleArea.AbscissFromDate(predStart, true), nPredRow, succRow.SuccRow, nPredRow));
				succState.StartCornerSegments.Add(new RowState.CornerSegment(nVSegmentAbsciss, mOwner.Owner.TimeScaleArea.AbscissFromDate(succStart, true), nPredRow, succRow.SuccRow, succRow.SuccRow));
				}	// if start-start link
			else if(succRow.StartFinish){
				// Start-finish: the line sits one step left of whichever is earlier, successor end
				// or predecessor start.
				int nArrowAbsciss= findFreeAbsciss(oal, (se, ps) => se<=ps ? Tuple.Create(se, true) : Tuple.Create(ps, true), succEnd, predStart, 
					nPredRow, succRow.SuccRow, -1, intersectsNonStrict);
				vSeg= new RowState.VerticalSegment(nArrowAbsciss, nPredRow, succRow.SuccRow);
				predState.StartCornerSegments.Add(new RowState.CornerSegment(nArrowAbsciss, mOwner.Owner.TimeScaleArea.AbscissFromDate(predStart, true), nPredRow, succRow.SuccRow, nPredRow));
				mOwner.Owner.TimeScaleArea.AbscissFromDate(succEnd, true);
				mOwner.Owner.TimeScaleArea.AbscissFromDate(predEnd, true);
				succState.VerticalArrowSegments.Add(new RowState.VerticalArrowSegment(nArrowAbsciss, nPredRow, succRow.SuccRow));
				}	// if start-finish link
			else if(succRow.FinishStart){
				// Finish-start: the line sits one step right of the predecessor end when it is not
				// before the successor start; otherwise it is measured from the successor start
				// with the true flag.
				int nVSegmentAbsciss= findFreeAbsciss(oal, (pe, ss) => pe>=ss ? Tuple.Create(pe, false) : Tuple.Create(ss, true), predEnd, succStart, 
					nPredRow, succRow.SuccRow, +1, intersectsNonStrict);
				vSeg= new RowState.VerticalSegment(nVSegmentAbsciss, nPredRow, succRow.SuccRow);
				predState.EndCornerSegments.Add(new RowState.CornerSegment(mOwner.Owner.TimeScaleArea.AbscissFromDate(predEnd, false), nVSegmentAbsciss, nPredRow, succRow.SuccRow, nPredRow));
				mOwner.Owner.TimeScaleArea.AbscissFromDate(predEnd, true);
				mOwner.Owner.TimeScaleArea.AbscissFromDate(succEnd, true);
				succState.VerticalArrowSegments.Add(new RowState.VerticalArrowSegment(nVSegmentAbsciss, nPredRow, succRow.SuccRow));
				}	// if finish-start link
			else {
				// Finish-finish: the line sits one step right of the later of the two ends.
				int nVSegmentAbsciss= findFreeAbsciss(oal, (pe, se) => Tuple.Create(pe.Max(se), false), predEnd, succEnd, 
					nPredRow, succRow.SuccRow, +1, intersectsStrict);
				vSeg= new RowState.VerticalSegment(nVSegmentAbsciss, nPredRow, succRow.SuccRow);
				predState.EndCornerSegments.Add(new RowState.CornerSegment(mOwner.Owner.TimeScaleArea.AbscissFromDate(predEnd, true), nVSegmentAbsciss, nPredRow, succRow.SuccRow, nPredRow));
				succState.EndCornerSegments.Add(new RowState.CornerSegment(mOwner.Owner.TimeScaleArea.AbscissFromDate(succEnd, false), nVSegmentAbsciss, nPredRow, succRow.SuccRow, succRow.SuccRow));
				}	// else finish-finish link

			if(vSeg.Absciss<mMinVerticalSegmentAbsciss) mMinVerticalSegmentAbsciss= vSeg.Absciss;
			if(mMaxVerticalSegmentAbsciss<vSeg.Absciss) mMaxVerticalSegmentAbsciss= vSeg.Absciss;

			// Vertical segments are stored for the rows strictly between the two endpoints,
			// whichever row is on top. The endpoint rows draw corners or arrows instead.
			if(nPredRow<=succRow.SuccRow) 
				addVerticalSegments(nPredRow, succRow.SuccRow, vSeg, nTimeScaleRows);
			else
				addVerticalSegments(succRow.SuccRow, nPredRow, vSeg, nTimeScaleRows);
			}	// createLinkSegments
		/// <summary>
		/// Rows 2 and 6 give segments in rows 3, 4 and 5. Adjacent rows get none.
		/// </summary>
		private void addVerticalSegments(int nTopRow, int nBottomRow, RowState.VerticalSegment seg, int nTimeScaleRows) {
			for(int r= nTopRow+ 1; r<nBottomRow; ++r) {
				GanttGrid.GetRowState(mOwner.Rows[nTimeScaleRows+ r]).VerticalLinkSegments.Add(seg);
				}
			}	// addVerticalSegments
		/// <summary>
		/// The first try is one LinkAbsciss step beyond the date edge in the nDelta direction.
		/// While a span already recorded at that x collides with this link's rows, the x moves one
		/// more step the same way. The span is then recorded at the chosen x. With step 4, edge 100
		/// and delta -1, the tries are 96, 92, and so on.
		/// </summary>
		private int findFreeAbsciss(Dictionary<int, IList<IntRange>> oal, Func<DateTime, DateTime, Tuple<DateTime, bool>> extreme, 
			DateTime date1, DateTime date2, int nRow1, int nRow2, int nDelta, Func<IntRange, int, int, bool> intersects) {
			// Rows are ordered low to high so stored spans and the intersects tests see Low ≤
			// High.
			if(nRow2<nRow1) {
				int n= nRow2; nRow2= nRow1; nRow1= n;
				}
			Tuple<DateTime, bool> extr= extreme(date1, date2);
			int nIntendedAbsciss= mOwner.Owner.TimeScaleArea.LinkAbsciss(extr.Item1, extr.Item2) + (int)mOwner.Owner.TimeScaleArea.LinkAbscissStep*nDelta;
			IList<IntRange> abscissList= null;
			while(oal.TryGetValue(nIntendedAbsciss, out abscissList) && abscissList.Any((r)=>intersects(r, nRow1, nRow2))) {
				nIntendedAbsciss+= (int)mOwner.Owner.TimeScaleArea.LinkAbscissStep*nDelta;
				}   // while
			// When the last lookup missed, TryGetValue left the list null, so a new entry is
			// created. When it hit without a collision, the span is appended.
			if(abscissList==null) {
				List<IntRange> l= new List<IntRange>(1);
				l.Add(new IntRange(nRow1, nRow2));
				oal.Add(nIntendedAbsciss, l);
				}
			else {
				abscissList.Add(new IntRange(nRow1, nRow2));
				}
			return nIntendedAbsciss;
			}	// findFreeAbsciss
		/// <summary>
		/// Folds select over the seed and every vertical segment x in all data rows. With Math.Max
		/// this returns the rightmost of them.
		/// </summary>
		private int findExtremeLinkAbsciss(Func<int,int,int> select, int seed) {
			mVerticalSegmentLists.OnGet();
			return mOwner.Owner.DataArea.Rows.Aggregate(seed, (m, row)=>
				select(m, GanttGrid.GetRowState(row).VerticalLinkSegments.Aggregate(m, (mm, seg)=>select(mm, seg.Absciss)))
				);
			}	// findExtremeLinkAbsciss
		/// <summary>
		/// Spans that only share an endpoint row do not collide. [2,5] against rows 5..8 is false
		/// here but true under intersectsStrict.
		/// </summary>
		private static bool intersectsNonStrict(IntRange r, int nLow, int nHigh) {
			return r.High>nLow && r.Low<nHigh;
			}	// intersectsNonStrict
		/// <summary>
		/// Spans that touch at an endpoint row count as colliding. Start-start and finish-finish
		/// links use this test.
		/// </summary>
		private static bool intersectsStrict(IntRange r, int nLow, int nHigh) {
			return r.High>=nLow && r.Low<=nHigh;
			}	// intersectsStrict
		/// <summary>
		/// The start stays at the view's start. The end is moved to the date under the rightmost
		/// vertical segment when that lies beyond the view's end, and is never before the start.
		/// Both are cut to whole days.
		/// </summary>
		private Tuple<DateTime, DateTime> calcDisplayedDateRange() {
			mVerticalSegmentLists.OnGet();
			var dr= mOwner.View.DateRange;
			DateTime dateMin= dr.Item1;
			int nMaxVSegmentAbsciss= findExtremeLinkAbsciss(Math.Max, mOwner.Owner.TimeScaleArea.AbscissFromDate(dr.Item2, true));
			DateTime dateMax= dateMin.Max(mOwner.Owner.TimeScaleArea.DateFromAbsciss(dateMin, nMaxVSegmentAbsciss));
			return Tuple.Create(dateMin.Date, dateMax.Date);
			}	// calcDisplayedDateRange

		private readonly GanttGrid mOwner;
		private readonly Dependent<List<VerticalBar>> mVerticalBars;
		private readonly Dependent mVerticalSegmentLists;
		private readonly Dependent<Tuple<DateTime, DateTime>> mDateRange;
		private int mMinVerticalSegmentAbsciss, mMaxVerticalSegmentAbsciss;
		}	// GanttArea
	}   // Gantt.Area
