/*
 * Wraps a WinForms NumericUpDown so that its bounds and value follow model getters and user edits
 * flow back out. The Configurator turns each getter into a Visible built on an Update that calls
 * one of the update methods. It also stores a setter, which valueChanged invokes. The value and
 * set_value overloads that take two arguments pass the control's ModelingParam as the first
 * argument.
 */
using System;
using System.ComponentModel;
using Dependency;

namespace CymeVia.WinForms {
	public class AppNumericUpDown : AppControl, ISupportInitialize {
		private Visible mMin;
		private Visible mMax;
		private Visible mValue;
		private Action<decimal> mSetValue;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.NumericUpDown Core;

		private class Configurator : CommonConfigurator<AppNumericUpDown> {
			public override void Min(Func<object> getValue) {
				// Min and Max unbox to int, so the getter must return a boxed int; a boxed decimal
				// or long throws InvalidCastException.
				Control.mMin = new Visible( new Update( () => Control.updateMin( () => (int)getValue() ) ) );
			}

			public override void Max(Func<object> getValue) {
				Control.mMax = new Visible( new Update( () => Control.updateMax( () => (int)getValue() ) ) );
			}

			public override void value(Func<object> getValue) {
				Control.mValue = new Visible( new Update( () => Control.updateValue( () => (decimal)getValue() ) ) );
			}

			public override void set_value(Action<object> setValue) {
				Control.mSetValue = (value) => setValue(value);
			}

			public override void value(Func<object, object> getValue) {
				Control.mValue = new Visible( new Update( () => Control.updateValue( () => (decimal)getValue(Control.ModelingParam) ) ) );
			}

			public override void set_value(Action<object, object> setValue) {
				Control.mSetValue = (value) => setValue(Control.ModelingParam, value);
			}
		}

		public AppNumericUpDown() {
			InitializeComponent();
		}

		private void updateValue(Func<decimal> getValue) {
			var value = getValue();
			// Clamps before assigning because NumericUpDown.Value throws on values outside
			// Minimum..Maximum. With bounds 0 and 100, a model value of 150 shows as 100 and -5
			// shows as 0.
			update(() => Core.Value = Math.Max( Core.Minimum, Math.Min( value, Core.Maximum ) ));
		}

		/// <summary>
		/// Fires on user changes only; values pushed in from the model go through update, which
		/// turns events off, so they are not echoed back.
		/// </summary>
		private void valueChanged(object sender, EventArgs e) {
			if ( mSetValue != null && events_enabled ) {
				mSetValue( Core.Value );
			}
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

            // Docking at load makes the inner box fill whatever size the host was given, instead
            // of keeping its designed size of 52 by 20.
            Core.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		void ISupportInitialize.BeginInit() {
			// Forwards designer batch initialization to the inner box, so bounds and value set
			// together are not checked against each other until EndInit.
			Core.BeginInit();
		}

		void ISupportInitialize.EndInit() {
			Core.EndInit();
		}

		[DefaultValue(0d)]
		public new decimal Minimum { get { return Core.Minimum; } set { Core.Minimum = value; } }

		[DefaultValue(100d)]
		public new decimal Maximum { get { return Core.Maximum; } set { Core.Maximum = value; } }

		[DefaultValue(1)]
		public new decimal Increment { get { return Core.Increment; } set { Core.Increment = value; } }

		private void updateMin(Func<int> getValue) {
			update(() => {
				int value = getValue();
				Core.Minimum = value;
			});
		}

		private void updateMax(Func<int> getValue) {
			update(() => {
				int value = getValue();
				Core.Maximum = value;
			});
		}

		public override ControlConfigurator GetConfigurator() {
			return new Configurator() { Control = this };
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.Core = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.Core)).BeginInit();
			this.SuspendLayout();
			this.Core.Location = new System.Drawing.Point(0, 0);
			this.Core.Name = "Core";
			this.Core.Size = new System.Drawing.Size(52, 20);
			this.Core.TabIndex = 0;
			this.Core.ValueChanged += new System.EventHandler(this.valueChanged);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Core);
			this.Name = "AppNumericUpDown";
			this.Size = new System.Drawing.Size(52, 20);
			((System.ComponentModel.ISupportInitialize)(this.Core)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
