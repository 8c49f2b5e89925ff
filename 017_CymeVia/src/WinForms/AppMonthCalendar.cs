/*
 * Wraps a WinForms MonthCalendar so that a model can drive and observe a single selected date. The
 * Configurator binds the Min and Max getters to the selection start and end through Visible and
 * Update objects, and it stores a callback. When the user picks a date, DateSelected passes the
 * picked start and end to that callback.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dependency;
using System.ComponentModel.Design;

namespace CymeVia.WinForms {
	public class AppMonthCalendar : AppControl, IControl {
		private Visible minSelectedDate = null;
		private Visible maxSelectedDate = null;
		private Action<object, object> requestSetValue;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MonthCalendar Core;

		private class Configurator : CommonConfigurator<AppMonthCalendar> {
			public override void Min(Func<object> value) {
				// The getter's result is unboxed straight to DateTime, so it must return a boxed
				// DateTime. Any other type, or null, throws when the update runs.
				Control.minSelectedDate = new Visible( new Update( () => Control.update( () => Control.Core.SelectionStart = (DateTime)value() ) ) );
			}

			public override void Max(Func<object> value) {
				Control.maxSelectedDate = new Visible( new Update( () => Control.update( () => Control.Core.SelectionEnd = (DateTime)value() ) ) );
			}

			public override void RequestSetValue(Action<object, object> requestSetValue) {
				Control.requestSetValue = requestSetValue;
			}
		}

		public AppMonthCalendar() {
			InitializeComponent();
			// Limits the selection to one day, so DateSelected reports the same date as start and
			// end.
			Core.MaxSelectionCount = 1;
			// Gives the host the calendar's own size, so the host leaves no empty margin around
			// the calendar and does not cut it off.
			Size = Core.Size;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DefaultValue(1)]
		public int MaxSelectionCount { get { return Core.MaxSelectionCount; } set { Core.MaxSelectionCount = value; } }

		private void updateDateRange(DateTime start, DateTime end) {
			update( () => {
				Core.SelectionStart = start;
				Core.SelectionEnd = end;
			} );
		}

		private void dateSelected(object sender, DateRangeEventArgs e) {
			if ( requestSetValue != null ) {
				requestSetValue( e.Start, e.End );
			}
		}

		public override ControlConfigurator GetConfigurator() {
			return new Configurator() { Control = this };
		}

		protected override void Dispose(bool disposing) {
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.Core = new System.Windows.Forms.MonthCalendar();
			this.SuspendLayout();
			this.Core.Location = new System.Drawing.Point( 0, 0 );
			this.Core.Name = "Core";
			this.Core.TabIndex = 0;
			this.Core.DateSelected += new System.Windows.Forms.DateRangeEventHandler( this.dateSelected );
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.Core );
			this.Name = "AppMonthCalendar";
			this.Size = new System.Drawing.Size( 190, 183 );
			this.ResumeLayout( false );
		}
	}
}
