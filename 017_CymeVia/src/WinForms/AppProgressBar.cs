/*
 * Wraps a WinForms ProgressBar whose maximum, value and marquee style follow model getters. The
 * Configurator wraps each getter in a Visible built on an Update. Indeterminate and updateMax both
 * write Core.Style, so whichever of them ran last decides the style.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Dependency;

namespace CymeVia.WinForms {
	public class AppProgressBar : AppControl, IControl {
		private Visible mMax;
		private Visible mValue;
		private Visible mIndeterminate;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ProgressBar Core;


		private class Configurator : CommonConfigurator<AppProgressBar> {
			public override void value(Func<object> getValue) {
				Control.mValue = new Visible( new Update( () => Control.updateValue( () => (int)getValue() ) ) );
			}

			public override void Max(Func<object> getValue) {
				Control.mMax = new Visible( new Update( () => Control.updateMax( () => (int)getValue() ) ) );
			}

			public override void Indeterminate(Func<bool> getValue) {
				Control.mIndeterminate = new Visible( new Update( () => Control.Core.Style = getValue() ? System.Windows.Forms.ProgressBarStyle.Marquee : System.Windows.Forms.ProgressBarStyle.Continuous) );
			}
		}

		public AppProgressBar() {
			InitializeComponent();
		}

		public override ControlConfigurator GetConfigurator() {
			return new Configurator() { Control = this };
		}

		private void load(object sender, EventArgs e) {
			// Makes the bar fill the host once loaded, replacing its designed position of 27,56
			// and size of 100 by 23.
			Core.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		private void updateValue(Func<int> getValue) {
			update(() => {
				// When a maximum binding exists, its OnGet is called before the value is read and
				// compared with Core.Maximum.
				if (mMax != null) mMax.OnGet();
				int value = getValue();
				// Values above the maximum are capped, so with Maximum 100 a value of 150 shows a
				// full bar.
				if (value <= Core.Maximum) {
					this.Core.Value = value;
				} else {
					this.Core.Value = this.Core.Maximum;
				}
			});
		}

		private void updateMax(Func<int> getValue) {
			update(() => {
				int value = getValue();

				// Any non-zero total becomes the maximum and switches the bar back to continuous,
				// overriding a marquee style set by Indeterminate.
				if (value != 0) {
					this.Core.Maximum = value;
					this.Core.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
				} else {
					// If the total is unknown, show a cycling ProgressBar
					this.Core.Value = 0;
					// Value is zeroed first, so it never exceeds the new Maximum of 1.
					this.Core.Maximum = 1;
					this.Core.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
				}
			});
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.Core = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			this.Core.Location = new System.Drawing.Point(27, 56);
			this.Core.Name = "Core";
			this.Core.Size = new System.Drawing.Size(100, 23);
			this.Core.TabIndex = 0;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Core);
			this.Name = "AppProgressBar";
			this.Load += new System.EventHandler(this.load);
			this.ResumeLayout(false);
		}
	}
}
