/*
 * Provides a ListView subclass that turns on DoubleBuffered, a protected property that outside
 * callers cannot set. The class is hidden from the designer toolbox and exposes a public Host
 * field that holds an AppListView.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace CymeVia.WinForms {
    [ToolboxItem(false)]
    public class ListViewDoubleBuffered : ListView {
        private System.ComponentModel.IContainer components;

        public ListViewDoubleBuffered() : base() {
            InitializeComponent();

            base.DoubleBuffered = true;
        }

        public AppListView Host;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
    }
}
