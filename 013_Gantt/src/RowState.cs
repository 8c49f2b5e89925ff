/*
 * Per-row state of the Gantt chart. It holds the identity of the row's item, its expand state, the
 * bars drawn in the row, and the segment lists used to draw dependency links through the row.
 * createBars asks the view for the item's time periods. It maps each period's dates to x positions
 * through the time-scale area, and initBar then gives each bar its colours and vertical placement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Dependency;

namespace Gantt {
	internal class RowState {
		internal enum EExpandState {
			Expanded,
			Collapsed,
			Empty
		}

		/// <summary>
		/// Up is -1 and Down is 1, matching the sign of successor row minus predecessor row.
		/// </summary>
		internal enum LinkDirection {
			Up = -1,
			Down = 1
		}

		internal struct VerticalSegment {
			public int Absciss;
			public LinkDirection LinkDirection;

			/// <summary>
			/// Down when the predecessor row has the smaller index. Equal rows give Up.
			/// </summary>
			public VerticalSegment(int absciss, int nPredRow, int nSuccRow) {
				Absciss = absciss;
				LinkDirection = nPredRow < nSuccRow ? LinkDirection.Down : LinkDirection.Up;
			}
		}

		internal struct CornerSegment {
			public int Start;
			public int End;
			public LinkDirection LinkDirection;
			public LinkDirection CornerDirection;

			/// <summary>
			/// CornerDirection is seen from the corner row. It points toward the successor when the
			/// corner is on the predecessor's row, and toward the predecessor otherwise. Example:
			/// predecessor 3, successor 7, corner 7 gives LinkDirection Down but CornerDirection
			/// Up.
			/// </summary>
			public CornerSegment(int start, int end, int nPredRow, int nSuccRow, int nCornerRow) {
				int startRow = nPredRow;
				int endRow = nSuccRow;
				if(nCornerRow != nPredRow) {
					int swap = startRow;
					startRow = endRow;
					endRow = swap;
				}
				Start = start;
				End = end;
				LinkDirection = nPredRow < nSuccRow ? LinkDirection.Down : LinkDirection.Up;
				CornerDirection = startRow < endRow ? LinkDirection.Down : LinkDirection.Up;
			}
		}

		internal struct SnakeSegment {
			public int Start;
			public int End;
			public LinkDirection Direction;

			public SnakeSegment(int start, int end, int nPredRow, int nSuccRow) {
				Start = start;
				End = end;
				Direction = nPredRow < nSuccRow ? LinkDirection.Down : LinkDirection.Up;
			}
		}

		internal struct VerticalArrowSegment {
			public int Absciss;
			public LinkDirection Direction;

			public VerticalArrowSegment(int absciss, int nPredRow, int nSuccRow) {
				Absciss = absciss;
				Direction = nPredRow < nSuccRow ? LinkDirection.Down : LinkDirection.Up;
			}
		}

		internal struct Bar {
			public Rectangle rcBounds;
			public Color Gradient1;
			public Color Gradient2;
			public Pen Border;
		}

		/// <summary>
		/// The key passed to View.GetTimePeriods to fetch this row's bars.
		/// </summary>
		public object Identity;
		public EExpandState ExpandState;
		public Dependent<List<Bar>> mBars;
		private readonly GanttGrid mOwner;
		public List<CornerSegment> StartCornerSegments = new List<CornerSegment>();
		public List<CornerSegment> EndCornerSegments = new List<CornerSegment>();
		public List<VerticalSegment> VerticalLinkSegments = new List<VerticalSegment>();
		public List<SnakeSegment> SnakeSegments = new List<SnakeSegment>();
		public List<VerticalArrowSegment> VerticalArrowSegments = new List<VerticalArrowSegment>();

		public RowState(GanttGrid owner) {
			mOwner = owner;
			mBars = new Dependent<List<Bar>>(createBars, null);
		}

		public IList<Bar> Bars {
			get { return mBars.Value; }
		}

		public void ClearBars() {
		}

		/// <summary>
		/// Empties all five segment lists in one call.
		/// </summary>
		public void ClearSegmentLists() {
			StartCornerSegments.Clear();
			EndCornerSegments.Clear();
			VerticalLinkSegments.Clear();
			SnakeSegments.Clear();
			VerticalArrowSegments.Clear();
		}

		/// <summary>
		/// Builds one bar per time period, in the view's order. Bar X and width are in time-scale
		/// coordinates, while Y and height are relative to the row. An appearance not listed leaves
		/// the colours at their defaults and the height at 0.
		/// </summary>
		private List<Bar> createBars() {
			List<Bar> bars = new List<Bar>();
			IEnumerable<TimePeriod> timePeriods = mOwner.View.GetTimePeriods(Identity);
			foreach(TimePeriod timePeriod in timePeriods) {
				Bar bar = new Bar();
				bar.rcBounds.X = mOwner.Owner.TimeScaleArea.AbscissFromDate(timePeriod.Start, true);
				// The minimum width of 2 px keeps zero-length periods visible; a period with equal
				// start and end x gets width 2.
				bar.rcBounds.Width = Math.Max(mOwner.Owner.TimeScaleArea.AbscissFromDate(timePeriod.End, false) - bar.rcBounds.X, 2);
				switch(timePeriod.BarAppearance) {
					case BarAppearance.Independent:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.AliceBlue, Color.Red, null);
						break;
					case BarAppearance.Independent2:
					case BarAppearance.Inprogress:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.AliceBlue, Color.Green, null);
						break;
					case BarAppearance.Dependent:
						// Dependent bars fade from white to yellow, with a border pen chosen by
						// bar height.
						initBar(ref bar, 6, timePeriod.BarHeight, getGradient1(timePeriod.BarHeight), Color.Yellow, getBorderPen(timePeriod.BarHeight));
						break;
					case BarAppearance.Dependent2:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.LightGray, Color.Gray, null);
						break;
					case BarAppearance.Future:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.DarkGray, Color.Black, null);
						break;
					// A changed future bar is see-through, so the planned bar under it stays visible.
					case BarAppearance.Future_Changed:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.FromArgb(64, Color.Orange), Color.FromArgb(160, Color.OrangeRed), Pens.OrangeRed);
						break;
					case BarAppearance.Branch:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.Gray, Color.Black, null);
						break;
					case BarAppearance.Regular:
						initBar(ref bar, 5, timePeriod.BarHeight, Color.AliceBlue, Color.RoyalBlue, null);
						break;
					default:
						break;
				}
				bars.Add(bar);
			}
			return bars;
		}

		/// <summary>
		/// Full and None heights apply nVPadding above and below. The half heights ignore it and
		/// use 2 px. Example with a row height of 22 and padding 5: Full gives Y 5, height 12;
		/// UpperHalf gives Y 2, height 9; LowerHalf and Half give Y 11, height 9.
		/// </summary>
		private void initBar(ref Bar bar, int nVPadding, BarHeight barHeight, Color gradientColor1, Color gradientColor2, Pen borderPen) {
			bar.Gradient1 = gradientColor1;
			bar.Gradient2 = gradientColor2;
			bar.Border = borderPen;
			int padding = nVPadding;
			int height = mOwner.RowTemplate.Height;
			int halfHeight = height / 2;
			switch(barHeight) {
				case BarHeight.Full:
				case BarHeight.None:
					bar.rcBounds.Y = padding;
					bar.rcBounds.Height = height - padding * 2;
					break;
				case BarHeight.UpperHalf:
					padding = 2;
					bar.rcBounds.Y = padding;
					bar.rcBounds.Height = halfHeight - padding;
					break;
				case BarHeight.LowerHalf:
				case BarHeight.Half:
					padding = 2;
					bar.rcBounds.Y = halfHeight;
					bar.rcBounds.Height = halfHeight - padding;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Returns White for every bar height.
		/// </summary>
		private static Color getGradient1(BarHeight barHeight) {
			return Color.White;
		}

		/// <summary>
		/// Red for UpperHalf, green for LowerHalf, and black for every other height, Half included.
		/// </summary>
		private static Pen getBorderPen(BarHeight barHeight) {
			switch(barHeight) {
				case BarHeight.UpperHalf:
					return Pens.Red;
				case BarHeight.LowerHalf:
					return Pens.Green;
				default:
					return Pens.Black;
			}
		}
	}
}
