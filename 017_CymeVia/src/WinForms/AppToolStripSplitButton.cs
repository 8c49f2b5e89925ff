/*
 * Split button bound to the model as an IControl. The button part runs the configurator's action,
 * and the text is set up from the assembly that created the button. A CommandControlConfigurator
 * shares tracker.update with the IControl setters, and each layout configures the tracker against
 * the current Parent before setting up the text. GetVisible calls mVisible.OnGet, and visibility
 * changes call mVisible.OnSet only while the tracker has events enabled.
 */
using NExtensions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppToolStripSplitButton: ToolStripSplitButton, IControl
    {
        private CommandControlConfigurator<AppToolStripSplitButton> conf;

        private String mModelingName;
        private Object mParam;

        private Assembly localizer;

        private IContainer components;

        private ControlStateTracker tracker = new ControlStateTracker();
        private readonly Dependency.Independent mVisible = new Dependency.Independent();

        public AppToolStripSplitButton(): base()
        {
            InitializeComponent();
            conf = new CommandControlConfigurator<AppToolStripSplitButton>() { ToolStripItem = this, Control = this, update = tracker.update };
            // This is the assembly that called the constructor, captured once and passed to
            // SetupTextProperty on every layout.
            localizer = Assembly.GetCallingAssembly();
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(null)]
        public new ToolStripItem DefaultItem
        {
            get { return base.DefaultItem; }
            set { base.DefaultItem = value; }
        }

        public String ModelingName
        {
            get { return mModelingName; }
            set { mModelingName = value; }
        }
        [DefaultValue(null)]
        public String ModelingParam
        {
            // Stored as an object. ModelingParam returns its ToString, or null when none is set.
            get { return mParam == null ? null : mParam.ToString(); }
            set { mParam = value; }
        }

        // IControl

        ControlConfigurator IControl.GetConfigurator()
        {
            return conf;
        }

        #region must implement
        String IControl.Name { get { return ModelingName.Or(Name); } }
        String IControl.PrimaryText { get { return Text; } set { this.Text = value; } }
        Object IControl.ControlModelingParam { get { return mParam; } set { mParam = value; } }
        Boolean IControl.Enabled { get { return this.Enabled; } set { tracker.update(() => { Enabled = value; }); } }
        /// <summary>
        /// Hidden inverts Visible and is applied inside tracker.update.
        /// </summary>
        Boolean IControl.Hidden { get { return !Visible; } set { tracker.update(() => { Visible = !value; }); } }
        Boolean IControl.GetVisible() { mVisible.OnGet(); return Visible; }
        #endregion

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (tracker.events_enabled)
            {
                mVisible.OnSet();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            tracker.configure_control(this, Parent);
            conf.SetupTextProperty(this, localizer);
        }

        protected override void OnButtonClick(EventArgs e)
        {
            // ButtonClick is raised before the model action. The action is suppressed while the
            // tracker is applying model updates.
            base.OnButtonClick(e);
            // With no action configured or with events disabled, the click still raises
            // ButtonClick but reaches no model code.
            if (conf.mAction != null && tracker.events_enabled)
            {
                conf.mAction();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
