/*
 * Text box bound two ways to a model string. From model to control, Configurator.text creates a
 * dependency that reads the model text and applies it inside tracker.update, changing Text only
 * when it differs. From control to model, TextChanged and Leave both pass the current Text to
 * mSetText, but only while the tracker has events enabled and a setter is configured.
 */
using NExtensions;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppToolStripTextBox: ToolStripTextBox, IControl
    {
        Dependency.Visible mText;

        String mModelingName;
        Object mParam;

        Action<String> mSetText;

        /// <summary>
        /// InitializeComponent here only wires events and never creates a container, so components
        /// stays null and Dispose skips it.
        /// </summary>
        private IContainer components;

        private ControlStateTracker tracker = new ControlStateTracker();
        private readonly Dependency.Independent mVisible = new Dependency.Independent();

        public AppToolStripTextBox(): base()
        {
            InitializeComponent();
        }

        public AppToolStripTextBox(System.ComponentModel.IContainer container): base()
        {
            // The box is added to the container before its event handlers are wired.
            container.Add(this);
            InitializeComponent();
        }

        public String ModelingName
        {
            get { return mModelingName; }
            set { mModelingName = value; }
        }
        [DefaultValue(null)]
        public String ModelingParam
        {
            get { return mParam == null ? null : mParam.ToString(); }
            set { mParam = value; }
        }

        // IControl

        ControlConfigurator IControl.GetConfigurator()
        {
            // Each call returns a new Configurator bound to this box. Calling text or set_text
            // again replaces the stored dependency or setter.
            return new Configurator() { Control = this };
        }

        #region must implement
        String IControl.Name { get { return ModelingName.Or(Name); } }
        String IControl.PrimaryText { get { return Text; } set { this.Text = value; } }
        Object IControl.ControlModelingParam { get { return mParam; } set { mParam = value; } }
        Boolean IControl.Enabled { get { return this.Enabled; } set { tracker.update(() => { Enabled = value; }); } }
        Boolean IControl.Hidden { get { return !Visible; } set { tracker.update(() => { Visible = !value; }); } }
        Boolean IControl.GetVisible() { mVisible.OnGet(); return Visible; }
        #endregion

        private class Configurator : CommonConfigurator<AppToolStripTextBox>
        {
            public override void text(Func<string> getText)
            {
                Control.mText = new Dependency.Visible(() => Control.updateValue(() => getText()));
            }

            public override void set_text(Action<string> setText)
            {
                Control.mSetText = setText;
            }
        }

        private void textChanged(object sender, EventArgs e)
        {
            if (tracker.events_enabled && mSetText != null)
            {
                mSetText(this.Text);
            }
        }

        private void leave(object sender, EventArgs e)
        {
            // Sends the text again on leaving, even when TextChanged already sent the same value.
            if (tracker.events_enabled && mSetText != null)
            {
                mSetText(this.Text);
            }
        }

        private void updateValue(Func<String> getValue)
        {
            // The model value is read before entering tracker.update, and only the assignment runs
            // inside it.
            var nValue = getValue();
            tracker.update(() => updateValue(nValue));
        }

        private void updateValue(String strText)
        {
            // Assigns only when the text differs, so an unchanged model value leaves the box
            // untouched.
            if (Text != strText)
            {
                Text = strText;
            }
        }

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
            this.Leave += leave;
            this.TextChanged += textChanged;
        }
    }
}
