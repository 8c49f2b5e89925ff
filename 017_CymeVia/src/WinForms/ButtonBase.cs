using System.ComponentModel;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    /// <summary>
    /// Button whose click can be vetoed by a GetSuppressClick handler.
    /// </summary>
    [ToolboxItem(false)]
    public class ButtonBase : Button
    {
        IContainer components;

        #region events

        public delegate bool DGetSuppressClick();
        public event DGetSuppressClick GetSuppressClick;

        #endregion

        public ButtonBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click goes through when no handler exists or the handler returns false; a handler
        /// returning true drops the click.
        /// </summary>
        protected override void OnClick(System.EventArgs e)
        {
            var e_click = GetSuppressClick;
            if (e_click == null || !e_click())
                base.OnClick(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            components = new Container();
        }
    }
}
