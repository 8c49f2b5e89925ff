/*
 * Provides a plain container control that returns a generic configurator. The
 * ParentControlDesigner attribute lets child controls be dropped onto it at design time.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Dependency;

namespace CymeVia.WinForms {
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(IDesigner))]
	public class AppPanel : AppControl, IControl {
		private System.ComponentModel.IContainer components = null;

		public AppPanel() {
			InitializeComponent();
		}

		public override ControlConfigurator GetConfigurator() {
			return new CymeVia.WinForms.AppPanel.CommonConfigurator<CymeVia.WinForms.AppPanel>() { Control = this };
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
			this.Name = "AppPanel";
			this.Size = new System.Drawing.Size(406, 365);
			this.ResumeLayout(false);
		}
	}
}
