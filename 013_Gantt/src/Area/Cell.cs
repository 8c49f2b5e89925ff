/*
 * Abstract base for a header cell drawn in a time-scale area. A derived class supplies the text
 * and the horizontal extent through calcBounds. getBounds keeps that extent but pins the cell to
 * the top, with the height of the grid's row template. Paint draws the text centred in whatever
 * rectangle the caller passes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using FLib;
using Dependency;

namespace Gantt.Area {
	internal abstract class Cell {
		private static byte sLine = (byte)PathPointType.Line;
		private static GraphicsPath sMarkerPath = new GraphicsPath(new Point[] { new Point(0, 0), new Point(3, 0), new Point(3, 3), new Point(0, 0) }, new byte[] { (byte)PathPointType.Start, sLine, sLine, sLine });
		private static Region sMarkerRegion = new Region(sMarkerPath);
		protected readonly TimeScaleArea mOwner;
		/// <summary>
		/// Wraps getBounds, so Bounds always carries the horizontal extent from calcBounds together
		/// with the fixed top and height that getBounds applies.
		/// </summary>
		private readonly Dependent<Rectangle> mBounds;
		public abstract string Text {
			get;
		}

		protected abstract Rectangle calcBounds();

		public Cell(TimeScaleArea owner) {
			mOwner = owner;
			mBounds = new Dependent<Rectangle>(getBounds, null);
		}

		public Rectangle Bounds {
			get { return mBounds.Value; }
		}

		/// <summary>
		/// PreserveGraphicsClipping keeps any clip region the caller has set on g, so text that
		/// overflows the bounds is cut off there.
		/// </summary>
		public virtual void Paint(Graphics g, Font font, Rectangle bounds) {
			TextRenderer.DrawText(g, Text, font, bounds, SystemColors.WindowText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping);
		}

		private void drawMarker(Graphics g, Rectangle bounds) {
			byte directon = (byte)PathPointType.Line;
			const int h = 5;
			int Left = bounds.Right - h;
			int Right = bounds.Right - 1;
			int Top = bounds.Bottom - h;
			int Bottom = bounds.Bottom - 1;
			GraphicsPath path = new GraphicsPath(
				new Point[] {
					new Point(Left, Bottom),
					new Point(Right, Bottom),
					new Point(Right, Top),
					new Point(Left, Bottom),
				},
				new byte[] {
					(byte)PathPointType.Start,
					directon,
					directon,
					directon
				}
			);
			Region markerRegion = new Region(path);
			g.FillRegion(Brushes.Red, markerRegion);
		}

		/// <summary>
		/// Only X and Width from calcBounds survive. For example, a calcBounds result of (40, 17,
		/// 60, 9) with a row-template height of 22 becomes (40, 0, 60, 22).
		/// </summary>
		private Rectangle getBounds() {
			Rectangle bounds = calcBounds();
			bounds.Y = 0;
			bounds.Height = mOwner.Owner.RowTemplate.Height;
			return bounds;
		}
	}
}
