/*
 * Hosts a combo box in a tool strip and hands its model logic to ComboBoxCore, which also provides
 * the configurator. This class forwards text, selection and drop-down events to ComboBoxCore and
 * routes writes through a ControlStateTracker. Items are owner-drawn so that long texts end with
 * an ellipsis. Reads and writes of visibility are reported through mVisible.
 */
using System;
using System.Linq;
using Dependency;
using NExtensions;
using System.Windows.Forms;
using System.ComponentModel;
using CoSql.Runtime;
using FLib;

namespace CymeVia.WinForms
{

	public class AppToolStripComboBox : ToolStripComboBox, IComboBox, IControl
	{
        readonly ComboBoxCore<AppToolStripComboBox> comboBoxCore;

        string mModelingName;

        object mParam;

        const TextFormatFlags textFormatFlags = TextFormatFlags.EndEllipsis;

        private System.ComponentModel.IContainer components;

        ControlStateTracker tracker = new ControlStateTracker();

        readonly Independent mVisible = new Independent(null);

		public AppToolStripComboBox()
		{
			InitializeComponent();
            comboBoxCore = new ComboBoxCore<AppToolStripComboBox>(this);
            // With owner drawing turned on, item painting goes through drawItem and item sizes
            // come from measureItem.
            ComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            ComboBox.DrawItem += drawItem;
            ComboBox.MeasureItem += measureItem;
		}

        /// <summary>
        /// Hides the inherited Visible: reads call OnGet, and writes call OnSet before the tracker
        /// applies the value. Code holding a base-type reference reaches the inherited property and
        /// skips both calls.
        /// </summary>
        public new bool Visible
        {
            get
            {
                mVisible.OnGet();
                return base.Visible;
            }
            set
            {
                mVisible.OnSet();
                tracker.update(() => base.Visible = value);
            }
        }

        /// <summary>
        /// Calls whose index falls outside the item list, such as -1, draw nothing. Selected items
        /// use the system highlight colors in place of the control's own colors.
        /// </summary>
        void drawItem(object sender, DrawItemEventArgs e)
        {
            if (0 <= e.Index && e.Index < Items.Count)
            {
                var color = ForeColor;
                var backColor = BackColor;
                if ((e.State & DrawItemState.Selected) != 0)
                {
                    color = System.Drawing.SystemColors.HighlightText;
                    backColor = System.Drawing.SystemColors.Highlight;
                }

                TextRenderer.DrawText(e.Graphics, Items[e.Index].ToString(), Font, e.Bounds, color, backColor, textFormatFlags);
            }
        }

        /// <summary>
        /// Measures the item text within the drop-down width and height, using the same EndEllipsis
        /// flag as drawItem so measured and drawn sizes agree.
        /// </summary>
        void measureItem(object sender, MeasureItemEventArgs e)
        {
            if (0 <= e.Index && e.Index < Items.Count)
            {
                var maximumSize = new System.Drawing.Size(DropDownWidth, DropDownHeight);

                var size = TextRenderer.MeasureText(e.Graphics, Items[e.Index].ToString(), Font, maximumSize, textFormatFlags);

                e.ItemWidth = size.Width;
                e.ItemHeight = size.Height;
            }
        }

        [DefaultValue(null)]
        public string ModelingParam
        {
            get { return mParam == null ? null : mParam.ToString(); }
            set { mParam = value; }
        }

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			tracker.configure_control(this, Parent);
		}

		protected void visibleChanged(object sender, EventArgs e)
        {
            if (tracker.events_enabled) 
                mVisible.OnSet();
		}

        /// <summary>
        /// Text and selection changes reach ComboBoxCore only while events are enabled, whereas
        /// opening and closing the drop-down are forwarded every time.
        /// </summary>
        protected void textChanged(object sender, EventArgs e)
        {
            if (tracker.events_enabled)
                comboBoxCore.OnTextChanged(Text);
        }

        void selectedIndexChanged(object sender, EventArgs e)
        {
            if (tracker.events_enabled)
                comboBoxCore.OnSelectedIndexChanged(Text);
        }

        void dropDownClosed(object sender, EventArgs e)
        {
            comboBoxCore.OnDropDownClosed();
        }

        void dropDown(object sender, EventArgs e)
        {
            comboBoxCore.OnDropDown(true);
        }

        public string ModelingName { get { return mModelingName; } set { mModelingName = value; } }

        ControlConfigurator IControl.GetConfigurator() { return comboBoxCore.GetConfigurator(); }

        string IControl.Name { get { return ModelingName.Or(Name); } }

        string IControl.PrimaryText { get { return Text; } set { Text = value; } }

        object IControl.ControlModelingParam { get { return mParam; } set { mParam = value; } }

        bool IControl.Enabled { get { return base.Enabled; } set { tracker.update(() => base.Enabled = value); } }

        bool IControl.Hidden { get { return !base.Visible; } set { tracker.update(() => base.Visible = !value); } }

        /// <summary>
        /// Reports a read to mVisible but always returns true, as IComboBox.Visible does, whatever
        /// the item's actual visibility.
        /// </summary>
        bool IControl.GetVisible() { mVisible.OnGet(); return true; }

        bool IComboBox.Visible { get { return true;  } }

        ComboBoxStyle IComboBox.DropDownStyle { get { return DropDownStyle; } }

        object IComboBox.SelectedItem { get { return SelectedItem; } }

        int IComboBox.SelectedIndex { get { return SelectedIndex; } set { SelectedIndex = value; } }
        
        string IComboBox.Text { get { return Text; } set { Text = value; } }

        /// <summary>
        /// Lets ComboBoxCore run its writes to the control through the tracker.
        /// </summary>
        void IComboBox.Update(Action update)
        {
            tracker.update(update);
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
            // 
            // AppToolStripComboBox
            // 
            this.Size = new System.Drawing.Size(121, 23);
            this.DropDown += new System.EventHandler(this.dropDown);
            this.DropDownClosed += new System.EventHandler(this.dropDownClosed);
            this.SelectedIndexChanged += new System.EventHandler(this.selectedIndexChanged);
            this.TextChanged += new System.EventHandler(this.textChanged);
            this.VisibleChanged += new System.EventHandler(this.visibleChanged);
        }

        ComboBox.ObjectCollection IComboBox.Items { get { return Items; } }
	}
}
