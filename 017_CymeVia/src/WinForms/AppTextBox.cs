/*
 * Wraps a TextBox and binds it to model callbacks supplied through its Configurator. Text,
 * password character, fore color and read-only state each get a Visible updater that writes into
 * the inner box through update. Edits flow back through mSetText on every text change and again
 * when focus leaves, as long as events are enabled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using FLib;
using NExtensions;
using Dependency;
using System.ComponentModel;

namespace CymeVia.WinForms
{

    public class AppTextBox : AppControl, IControl
    {
        #region class Configurator
        class Configurator : CommonConfigurator<AppTextBox>
        {
            public override void text(Func<string> getText)
            {
                Control.mText = new Visible(() => Control.updateValue(getText));
            }

            public override void set_text(Action<string> setText)
            {
                Control.mSetText = setText;
            }

            public override void PasswordChar(Func<char> getPasswordChar)
            {
                Control.mPasswordChar = new Visible(() => Control.updatePasswordChar(getPasswordChar));
            }

            public override void ForeColor(Func<Color, Color> getForeColor)
            {
                Control.mForeColor = new Visible(() => Control.updateForeColor(getForeColor));
            }

            public override void Readonly(Func<bool> isReadonly)
            {
                Control.mReadonly = new Visible(() => Control.update(() => Control.Core.ReadOnly = isReadonly()));
            }
        }
        #endregion

        /// <summary>
        /// Holds the fore color captured right after InitializeComponent. It is passed to the
        /// fore-color function, so that function can return it to restore the default; for example,
        /// a function returning Red for invalid input and its argument otherwise.
        /// </summary>
        Color defaultForeColor;

        Visible mText;

        Visible mPasswordChar;

        Visible mForeColor;

        Visible mReadonly;

        Action<string> mSetText;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox Core;

        public AppTextBox()
        {
            InitializeComponent();
            defaultForeColor = ForeColor;
        }

        /// <summary>
        /// Calls OnGet on the text updater, when one is configured, before reading the inner box.
        /// </summary>
        public override string Text
        {
            get 
            {
                if (mText != null) mText.OnGet();
                return Core.Text;                
            }
        }
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool Multiline { get { return Core.Multiline; } set { Core.Multiline = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(false)]
        public bool ReadOnly { get { return Core.ReadOnly; } set { Core.ReadOnly = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(ScrollBars.None)]
        public ScrollBars ScrollBars { get { return Core.ScrollBars; } set { Core.ScrollBars = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("0;0;0;0")]
        public Padding Margin { get { return Core.Margin; } set { Core.Margin = value; } }

        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(BorderStyle.Fixed3D)]
        public BorderStyle BorderStyle { get { return Core.BorderStyle; } set { Core.BorderStyle = value; } }

        /// <summary>
        /// Fires on every change, including single keystrokes, so the model receives each
        /// intermediate value; leave then sends the final text once more.
        /// </summary>
        void textChanged(object sender, EventArgs e)
        {
            if (events_enabled && mSetText != null)
                mSetText(Core.Text);
        }

        void leave(object sender, EventArgs e)
        {
            if (events_enabled && mSetText != null)
                mSetText(Core.Text);
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator { Control = this };
        }

        /// <summary>
        /// The new value is read before update runs, and only the write into the box happens inside
        /// update.
        /// </summary>
        void updateValue(Func<string> getValue)
        {
            var strText = getValue();
            update(() => updateValue(strText));
        }

        /// <summary>
        /// Writes only when the text differs, so an unchanged model value leaves the box untouched.
        /// </summary>
        void updateValue(string strText)
        {
            if (Core.Text != strText) Core.Text = strText;
        }

        void updatePasswordChar(Func<char> getPasswordChar)
        {
            update(() => Core.PasswordChar = getPasswordChar());
        }

        void updateForeColor(Func<Color, Color> getForeColor)
        {
            update(() => Core.ForeColor = getForeColor(defaultForeColor));
        }

        /// <summary>
        /// Docking at load makes the box fill the control, replacing the location and size set in
        /// InitializeComponent.
        /// </summary>
        private void load(object sender, EventArgs e)
        {
            Core.Dock = DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Core = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Core
            // 
            this.Core.Location = new System.Drawing.Point(21, 32);
            this.Core.Name = "Core";
            this.Core.Size = new System.Drawing.Size(110, 20);
            this.Core.TabIndex = 0;
            this.Core.TextChanged += new System.EventHandler(this.textChanged);
            this.Core.Leave += new System.EventHandler(this.leave);
            // 
            // AppTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Core);
            this.Name = "AppTextBox";
            this.Load += new System.EventHandler(this.load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
