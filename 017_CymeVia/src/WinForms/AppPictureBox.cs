/*
 * Draws one image centered in the control and scales it to fit when it is larger. The user pans by
 * dragging with the left button and zooms with the wheel. The mouse handlers update the shared pan
 * and zoom state and invalidate the control; OnPaint reads that state to place the image. Setting
 * Image resets zoom to 1 and pan to the origin.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Dependency;

namespace CymeVia.WinForms {
	public class AppPictureBox : AppControl, IControl, ISupportInitialize {
		private Independent<float> zoom = IndependentHelpers.ToIndependent(1f);
		private Image image;
		private PointF pan;
		private Visible mImage;
		private System.ComponentModel.IContainer components = null;

		private bool dragging;
		private PointF panOrigin;
		private Point dragOrigin;

		private class Configurator : CommonConfigurator<AppPictureBox> {
			public override void Image(Func<Image> getImage) {
				Control.mImage = new Visible(new Update( () => Control.updateImage(getImage) ) );
			}
		}

		public AppPictureBox() {
			InitializeComponent();
			// Double buffering stops the frequent repaints during dragging and zooming from
			// flickering.
			DoubleBuffered = true;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public Image Image {
			get { return image; }
			set {
				image = value;
				zoom.Value = 1;
				pan = new Point(0, 0);
				Invalidate();
			}
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);

			if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
				dragging = true;
				// Saves the pan and cursor position at press time. OnMouseMove adds the cursor's
				// total offset since then to this saved pan, rather than summing small per-move
				// steps.
				panOrigin = pan;
				dragOrigin = e.Location;
			}
 		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);

			if ((e.Button & MouseButtons.Left) == MouseButtons.Left) {
				dragging = false;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			if (dragging) {
				var d = new Point(e.Location.X - dragOrigin.X, e.Location.Y - dragOrigin.Y);
				pan = new PointF(panOrigin.X + d.X, panOrigin.Y + d.Y);
				Invalidate();
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			// Each full wheel notch of 120 changes zoom by 0.1, so a Delta of 240 adds 0.2.
			// Because of integer division, a partial delta such as 60 changes nothing.
			var currentZoom = zoom + ((e.Delta / 120) * 0.1f);

			// Zoom changes that would take the zoom below 0.1 are ignored, which keeps the scale
			// positive.
			if (currentZoom >= 0.1f) {
				zoom.Value = currentZoom;
				Invalidate();
			}
		}

		private void updateImage(Func<Image> getImage) { Image = getImage(); }

		protected override void OnPaint (PaintEventArgs e) {
			base.OnPaint (e);

			if (image != null) {
				var halfWidth = Size.Width / 2f;
				var halfHeight = Size.Height / 2f;

				float x;
				float y;
				RectangleF rectangle;
				
				// An image that fits in both directions is drawn centered at its own size, and
				// zoom and pan are not applied.
				if (image.Width <= Width && image.Height <= Height) {
					x = halfWidth - (image.Width / 2);
					y = halfHeight - (image.Height / 2);				

					rectangle = new RectangleF(x, y, image.Width, image.Height);
				} else {
					float sourceWidth;
					float sourceHeight;

					// Otherwise the longer side is fitted to the control. In a 400 by 300 control,
					// an 800 by 400 image becomes 400 by 200, and at zoom 1 it lands at x 0, y 50.
					if (image.Width > image.Height) {
						sourceWidth = Size.Width;
						sourceHeight = image.Height * sourceWidth / image.Width;
					} else {
						sourceHeight = Size.Height;
						sourceWidth = image.Width * sourceHeight / image.Height;
					}

					var width = sourceWidth * zoom;
					var height = sourceHeight * zoom;

					x = halfWidth - width / 2;
					y = halfHeight - height / 2;

					rectangle = new RectangleF(x + pan.X * zoom, y + pan.Y * zoom, width, height);
				}

				e.Graphics.DrawImage(image, rectangle);
			}
		}

		public override ControlConfigurator GetConfigurator() {
			return new Configurator() { Control = this };
		}

		void ISupportInitialize.BeginInit() {
		}

		void ISupportInitialize.EndInit() {
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "AppPictureBox";
			this.Size = new System.Drawing.Size(422, 348);
			this.ResumeLayout(false);
		}
	}
}
