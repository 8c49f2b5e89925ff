/*
 * Wraps a RadioButton as an AppControl whose Configurator binds the checked state to a value
 * getter and stores an action to run when the checked state changes. Value getters may take the
 * control's ModelingParam and may return bool or IntBool; the overload without a parameter accepts
 * only bool. Text, TextAlign and Appearance pass straight through to the inner RadioButton.
 */
using CoSql.Runtime;
using Dependency;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppRadioButton : AppControl
    {
        private class Configurator : CommonConfigurator<AppRadioButton>
        {
            public override void value(Func<object> getValue)
            {
                // The cast throws if the getter returns anything other than a boxed bool.
                Control.mValue = new Visible(() => Control.updateValue(() => (bool)getValue()), null);
            }

            public override void action(Action action)
            {
                Control.mAction = action;
            }

            public override void value(Func<object, object> getValue)
            {
                Control.mValue = new Visible(() => Control.updateValue(() =>
                {
                    object value = getValue(Control.ModelingParam);
                    // IntBool values go through its explicit bool conversion; any other value must
                    // be a bool.
                    if (value is IntBool) return (bool)(IntBool)value;
                    else return (bool)value;
                }), null);
            }

            public override void action(Action<object> action)
            {
                // ModelingParam is read when the action runs, not when it is configured.
                Control.mAction = () => action(Control.ModelingParam);
            }
        }

        Visible mValue;
        Action mAction;

        private IContainer components;
        private RadioButton Core;

        public AppRadioButton()
        {
            InitializeComponent();
            // Records the assembly that called the constructor in localizer.
            localizer = System.Reflection.Assembly.GetCallingAssembly();
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator() { Control = this };
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get { return Core.Text; }
            set { Core.Text = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(ContentAlignment.MiddleLeft)]
        public ContentAlignment TextAlign
        {
            get { return Core.TextAlign; }
            set { Core.TextAlign = value; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DefaultValue(Appearance.Normal)]
        public Appearance Appearance
        {
            get { return Core.Appearance; }
            set
            {
                Core.Appearance = value;
                // Button appearance also switches FlatStyle to System; going back to Normal does
                // not restore the earlier FlatStyle.
                if (value == Appearance.Button)
                    Core.FlatStyle = FlatStyle.System;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SetupTextProperty();
        }

        void load(object sender, EventArgs e)
        {
            // The inner button is docked to fill only once the control loads; until then it keeps
            // the auto-sized bounds set in InitializeComponent.
            Core.Dock = DockStyle.Fill;
        }

        void updateValue(Func<bool> getValue)
        {
            update(() => Core.Checked = getValue());
        }

        void checkedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both checking and unchecking, so the action runs for both
            // changes whenever events_enabled is true.
            if (mAction != null && events_enabled)
                mAction();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Core = new RadioButton();
            this.SuspendLayout();
            // 
            // Core
            // 
            this.Core.AutoSize = true;
            this.Core.Location = new Point(3, 3);
            this.Core.Name = "Core";
            this.Core.Size = new Size(102, 17);
            this.Core.TabIndex = 0;
            this.Core.TabStop = true;
            this.Core.Text = "appRadioButton";
            this.Core.UseVisualStyleBackColor = true;
            this.Core.CheckedChanged += new EventHandler(this.checkedChanged);
            // 
            // AppRadioButton
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.Core);
            this.Name = "AppRadioButton";
            this.Size = new Size(110, 46);
            this.Load += new EventHandler(this.load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
