/*
 * Exposes a ToolStripButton as an IControl. A ToolStripItem is not a Control, so a
 * ControlStateTracker supplies update and events_enabled instead. The Configurator binds the
 * Checked state and the click action. OnLayout configures the tracker, text and image each time
 * layout runs, and an Application.Idle handler signals mVisible whenever the button is visible.
 */
using System;
using Dependency;
using NExtensions;
using System.Windows.Forms;
using System.ComponentModel;
using CoSql.Runtime;
using FLib;
using System.Reflection;

namespace CymeVia.WinForms
{

	public class AppToolStripButton : ToolStripButton, IControl
	{
		#region class Configurator

		class Configurator : CommandControlConfigurator<AppToolStripButton>
		{
            internal AppToolStripButton AppToolStripButton;

			public override void value(Func<object> getValue)
			{
                // The value must be a boxed bool; it is cast and written to Checked through the
                // tracker.
                AppToolStripButton.mChecked = new Visible(() => AppToolStripButton.tracker.update(() => AppToolStripButton.Checked = (bool)getValue()));
			}
		}
		#endregion

		CommandControlConfigurator<AppToolStripButton> conf;

        string mModelingName;

        object mParam;

        Visible mChecked;

        ControlStateTracker tracker = new ControlStateTracker();

        readonly Independent mVisible = new Independent(null);

        System.Reflection.Assembly localizer;

        private System.ComponentModel.IContainer components;

		public AppToolStripButton()
		{
			InitializeComponent();

			// With CheckOnClick off, a click does not toggle Checked, so Checked changes only
			// through the bound value.
			this.CheckOnClick = false;

			conf = new AppToolStripButton.Configurator 
			{ 
				AppToolStripButton = this,
				ToolStripItem = this, 
				Control = this,
				update = tracker.update
			};

			// The calling assembly, meaning the one that constructs the button, is passed to
			// SetupTextProperty on each layout.
			localizer = Assembly.GetCallingAssembly();
            Application.Idle += Application_Idle;
		}

        /// <summary>
        /// Calls OnSet on every idle cycle while the button is visible; Dispose detaches this
        /// handler.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            if (Visible)
                mVisible.OnSet();
        }

        public string ModelingName { get { return mModelingName; } set { mModelingName = value; } }

        [DefaultValue(null)]
        public string ModelingParam
        {
            get { return mParam == null ? null : mParam.ToString(); }
            set { mParam = value; }
        }

		ControlConfigurator IControl.GetConfigurator() { return conf; }

		string IControl.Name { get { return ModelingName.Or(Name); } }

        string IControl.PrimaryText { get { return Text; } set { Text = value; } }

		object IControl.ControlModelingParam { get { return mParam; } set { mParam = value; } }

        bool IControl.Enabled { get { return base.Enabled; } set { tracker.update(() => base.Enabled = value); } }

        bool IControl.Hidden { get { return !Visible; } set { tracker.update(() => Visible = !value); } }

        bool IControl.GetVisible()
        {
            mVisible.OnGet();
            return Visible;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (tracker.events_enabled) mVisible.OnSet();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            tracker.configure_control(this, Parent);
            conf.SetupTextProperty(this, localizer);
            conf.SetupImageProperty(this, Image);
        }

        /// <summary>
        /// Runs the configured action only when one exists and events are enabled.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var action = conf.mAction;
            if (action != null && tracker.events_enabled)
                action();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            Application.Idle -= Application_Idle;
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
	}
}
