/*
 * Menu item bound to the model through a Configurator that can drive its checked state, shortcut
 * keys and an optional pin button drawn at its right edge, and that holds the click actions.
 * Layout wires the item into its dropdown: the first item to lay out in a ToolStripDropDownMenu
 * attaches a Closing handler and turns the dropdown's Tag into a keep-open flag shared by its
 * items. Pressing the pin square sets that flag and calls pin, so the following click skips the
 * model actions and parent_Closing can cancel an item-click close.
 */
using DependencyCollections;
using NExtensions;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    public class AppToolStripMenuItem : ToolStripMenuItem, IControl
    {
        Configurator conf;

        string mModelingName;
        internal Object mParam;

        /// <summary>
        /// These fields hold the Dependency.Visible objects created by the Configurator, which
        /// keeps them referenced by this item.
        /// </summary>
        Dependency.Visible mChecked;

        Dependency.Visible pinned;
        Dependency.Visible shortcut_keys;

        String textID;
        internal Assembly localizer;

        /// <summary>
        /// Set by Configurator.pinned. While it is null, no pin button is drawn and mouse presses
        /// never set the keep-open flag.
        /// </summary>
        private Func<bool?> isPinned;
        private Action pin;

        private IContainer components;

        private ControlStateTracker tracker = new ControlStateTracker();
        private readonly Dependency.Independent mVisible = new Dependency.Independent();

        public AppToolStripMenuItem(): base()
        {
            InitializeComponent();
            conf = new Configurator() { ToolStripItem = this, Control = this, update = tracker.update };
            localizer = Assembly.GetCallingAssembly();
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

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new String Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(null)]
        public String TextID
        {
            get { return textID; }
            set
            {
                textID = value;
                // The new text comes from Main.LocalizeText, given the item's captured assembly,
                // the id and the text currently shown.
                base.Text = Main.LocalizeText(localizer, textID, Text);
            }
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
            // Mono lays the item out in ToolStripItem's constructor, before this one has run.
            if (conf == null)
                return;

            var owner = Owner as ToolStripDropDownMenu;

            // The Opening handler is added only while the tracker reports the item as not yet
            // configured. This is checked before configure_control runs below, and afterwards the
            // visibility dependency is signalled each time the dropdown opens.
            if (!tracker.IsControlConfigured && owner != null)
            {
                owner.Opening += parent_Opening;
            }

            tracker.configure_control(this, Parent);

            conf.SetupTextProperty(this, localizer);
            conf.SetupImageProperty(this, Image);

            // A null Tag marks a dropdown that no item has prepared yet. Setting it to false both
            // stores the keep-open flag and stops sibling items from attaching a second Closing
            // handler.
            if ((owner != null) && (owner.Tag == null))
            {
                owner.Closing += parent_Closing;
                owner.Tag = false;
            }
        }

        bool keepMenuOpen
        {
            get
            {
                var owner = Owner as ToolStripDropDownMenu;
                // Tag is read as a bool, so this relies on the false written in OnLayout. With no
                // dropdown owner, the flag reads false.
                return (owner != null) && ((bool)owner.Tag);
            }
            set
            {
                var owner = Owner as ToolStripDropDownMenu;
                if (owner != null)
                {
                    owner.Tag = value;
                }
            }
        }

        private void parent_Opening(object sender, CancelEventArgs e)
        {
            mVisible.OnSet();
        }

        private void parent_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // Only closes caused by clicking an item are held back. Closes for any other reason go
            // ahead even while the flag is set.
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = keepMenuOpen;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // A click that began on the pin square consumes the flag here and returns before
            // base.OnClick, so neither the Click handlers nor the model actions run.
            if (keepMenuOpen)
            {
                keepMenuOpen = false;
                return;
            }

            base.OnClick(e);
            if (tracker.events_enabled)
            {
                // mAction runs first, then mAction2 receives the param as a string, or null when
                // no param is set.
                if (conf.mAction != null) conf.mAction();
                if (conf.mAction2 != null) conf.mAction2(ModelingParam);
            }
        }

        private Rectangle makePinRect()
        {
            // The pin area is a square as tall as the item, placed against its right edge. For a
            // 150 by 22 item it is the rectangle at x 128, y 0, 22 wide and 22 high.
            var margin = 0;
            var height = Size.Height - margin * 2;
            var pinRect = new Rectangle(Size.Width - margin - height, margin, height, height);
            return pinRect;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (isPinned != null)
            {
                var nPinned = isPinned();
                // A null result hides the pin for this paint. True draws a pressed button with the
                // pinned image, and false draws a normal one with the unpinned image.
                if (nPinned.HasValue)
                {
                    var pinRect = makePinRect();
                    ButtonRenderer.DrawButton(e.Graphics, pinRect, nPinned.Value ? System.Windows.Forms.VisualStyles.PushButtonState.Pressed : System.Windows.Forms.VisualStyles.PushButtonState.Normal);
                    var img = nPinned.Value ? Main.Options.PinnedImage : Main.Options.UnpinnedImage;
                    if (img != null)
                    {
                        // Centres the image in the square: a 16 by 16 image in the 22 square at x
                        // 128 is drawn at x 131, y 3.
                        e.Graphics.DrawImage(img, 
                            ((pinRect.Left + (pinRect.Width - img.Width) / 2)), 
                            ((pinRect.Top + (pinRect.Height - img.Height) / 2)));
                    }
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (isPinned != null && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
            {
                var pinRect = makePinRect();
                if (pinRect.Contains(e.Location))
                {
                    keepMenuOpen = true;
                    if (pin != null)
                    {
                        pin();
                    }
                }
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
     
        private class Configurator : CommandControlConfigurator<AppToolStripMenuItem>
        {
            public override void value(Func<Object> getValue)
            {
                // The model value is cast to Boolean, so getValue must return a boxed bool. The
                // assignment runs inside update.
                ToolStripItem.mChecked = new Dependency.Visible(() => 
                    update(() => ToolStripItem.Checked = (Boolean)getValue()));
            }

            public override void OkAction(Func<bool> action)
            {
                mAction = () => action();
            }

            public override void pinned(Func<bool?> getValue)
            {
                ToolStripItem.isPinned = getValue;

                // getValue's result is dropped here. The pressed state is read again through
                // isPinned when Invalidate leads to OnPaint.
                ToolStripItem.pinned = new Dependency.Visible(() =>
                    update(() => 
                        {
                            getValue();
                            ToolStripItem.Invalidate();
                        }));
            }

            public override void pin(Action setValue)
            {
                ToolStripItem.pin = setValue;
            }

            public override void shortcut_keys(Func<int> getKeys)
            {
                ToolStripItem.shortcut_keys = new Dependency.Visible(() => 
                    update(() => ToolStripItem.ShortcutKeys = (Keys)getKeys()));
            }
        }
    }
}
