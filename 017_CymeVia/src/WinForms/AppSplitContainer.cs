/*
 * Wraps a SplitContainer as an AppControl so that its two panels and splitter settings can be
 * edited in the Windows Forms designer and its second panel can be collapsed by a binding. The
 * Configurator's Expanded binding hides Panel2 when the getter returns false.
 * AppSplitContainerDesigner enables design mode on both panels so that child controls can be
 * placed in them.
 */
using Dependency;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CymeVia.WinForms
{
    [Designer(typeof(AppSplitContainerDesigner))]
    public class AppSplitContainer : AppControl
    {
        private class Configurator : ControlConfigurator
        {
            /// <summary>
            /// Set by GetConfigurator; this configurator derives from ControlConfigurator directly
            /// and carries its own reference to the control.
            /// </summary>
            internal AppSplitContainer Control;
            public override void Expanded(Func<bool> getValue)
            {
                // A getter returning true shows Panel2; false collapses it, so Panel1 fills the
                // whole area.
                Control.mExpanded = new Visible(() => Control.update(() => Control.Core.Panel2Collapsed = !getValue()), null);
            }
        }

        Visible mExpanded;

        private IContainer components;
        private SplitContainer Core;

        public AppSplitContainer()
        {
            InitializeComponent();
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator() { Control = this };
        }

        /// <summary>
        /// Content serialization makes the designer write out the controls placed in the panel
        /// rather than replace the panel object itself.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel Panel1
        {
            get { return Core.Panel1; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel Panel2
        {
            get { return Core.Panel2; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Orientation Orientation
        {
            get { return Core.Orientation; }
            set { Core.Orientation = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public int SplitterDistance
        {
            get { return Core.SplitterDistance; }
            set { Core.SplitterDistance = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public int SplitterIncrement
        {
            get { return Core.SplitterIncrement; }
            set { Core.SplitterIncrement = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public int SplitterWidth
        {
            get { return Core.SplitterWidth; }
            set { Core.SplitterWidth = value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Core = new SplitContainer();
            ((ISupportInitialize)(this.Core)).BeginInit();
            this.Core.SuspendLayout();
            this.SuspendLayout();
            // 
            // Core
            // 
            this.Core.Dock = DockStyle.Fill;
            this.Core.Location = new Point(0, 0);
            this.Core.Name = "splitContainer1";
            this.Core.Size = new Size(606, 460);
            this.Core.SplitterDistance = 202;
            this.Core.TabIndex = 0;
            // 
            // AppSplitContainer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.Core);
            this.Name = "AppSplitContainer";
            this.Size = new Size(606, 460);
            ((ISupportInitialize)(this.Core)).EndInit();
            this.Core.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    public class AppSplitContainerDesigner : ParentControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Only an AppSplitContainer gets its panels enabled; the names passed match the Panel1
            // and Panel2 properties that expose them.
            if (Control is AppSplitContainer)
            {
                var splitContainer = (AppSplitContainer)Control;
                EnableDesignMode(splitContainer.Panel1, "Panel1");
                EnableDesignMode(splitContainer.Panel2, "Panel2");
            }
        }
    }
}
