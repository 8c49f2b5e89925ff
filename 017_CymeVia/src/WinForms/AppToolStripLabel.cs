/*
 * Wraps a tool strip label as an IControl so model code can drive its text, enabled state and
 * visibility. The constructors capture the creating assembly and build a Configurator that shares
 * this label's tracker.update, so configurator changes and IControl setters both go through the
 * same tracker. On each layout the tracker is configured against the current Parent, and the
 * configurator sets up the text using the captured assembly. GetVisible calls mVisible.OnGet,
 * while real visibility changes call mVisible.OnSet only when the tracker has events enabled.
 */
using NExtensions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppToolStripLabel: ToolStripLabel, IControl
    {
        private CommandControlConfigurator<AppToolStripLabel> conf;
        private Assembly localizer;

        private String mModelingName;
        private Object mParam;

        private IContainer components;

        private ControlStateTracker tracker = new ControlStateTracker();
        private readonly Dependency.Independent mVisible = new Dependency.Independent();

        /// <summary>
        /// NoInlining keeps the constructor in its own frame, so Assembly.GetCallingAssembly
        /// returns the assembly that called it rather than one it was inlined into.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppToolStripLabel(): base()
        {
            InitializeComponent();
            initialize(Assembly.GetCallingAssembly());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppToolStripLabel(IContainer container): base()
        {
            container.Add(this);
            InitializeComponent();
            initialize(Assembly.GetCallingAssembly());
        }

        private void initialize(Assembly caller)
        {
            conf = new Configurator()
            {
                AppToolStripLabel = this,
                ToolStripItem = this,
                Control = this,
                update = tracker.update
            };
            // The constructors pass the assembly that created this label, whose resources are
            // used for localization.
            localizer = caller;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Runs on every layout pass, not only the first, with whatever Parent the label has at
            // that moment.
            tracker.configure_control(this, Parent);
            conf.SetupTextProperty(this, localizer);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (tracker.events_enabled)
            {
                mVisible.OnSet();
            }
        }

        public String ModelingName
        {
            get { return mModelingName; }
            set { mModelingName = value; }
        }
        [DefaultValue(null)]
        public String ModelingParam
        {
            // The param is kept as an object, so a non-string value set through
            // IControl.ControlModelingParam, such as the integer 5, reads back here as "5".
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
        /// Hidden is the inverse of Visible, and like Enabled the change is made inside
        /// tracker.update.
        /// </summary>
        Boolean IControl.Hidden { get { return !Visible; } set { tracker.update(() => { Visible = !value; }); } }
        Boolean IControl.GetVisible() { mVisible.OnGet(); return Visible; }
        #endregion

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

        private class Configurator : CommandControlConfigurator<AppToolStripLabel>
        {
            internal AppToolStripLabel AppToolStripLabel;
        }
    }
}
