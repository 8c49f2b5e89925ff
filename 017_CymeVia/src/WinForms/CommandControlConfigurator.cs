/*
 * Configures a ToolStripItem that acts as a command: text through a TextProperty, tooltip and
 * image through Visible wrappers that write via the update delegate, and stored actions with or
 * without an argument. The Setup methods fill in text and image afterwards when none was
 * configured.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Dependency;
using NExtensions;

namespace CymeVia.WinForms
{
    class CommandControlConfigurator<TToolStripItem> : CommonConfigurator<IControl>
        where TToolStripItem : ToolStripItem
    {
        internal TToolStripItem ToolStripItem;
        /// <summary>
        /// Must be set before text, AlternateText, Image or the Setup methods are used, since they
        /// all capture it.
        /// </summary>
        internal Action<Action> update;

        Visible mToolTipText;
        Visible mImage;
        internal Action mAction;
        internal Action<object> mAction2;

        private TextProperty textProp;

        public override void text(Func<string> getText)
        {
            textProp = new TextProperty((IControl)ToolStripItem, getText, update);
        }

        public override void AlternateText(Func<string> getText)
        {
            mToolTipText = new Visible(() => update(() => ToolStripItem.ToolTipText = getText()));
        }

        public override void Image(Func<Image> getImage)
        {
            mImage = new Visible(() => update(() => ToolStripItem.Image = getImage()));
        }

        public override void action(Action action)
        {
            mAction = action;
        }

        public override void action(Action<object> action)
        {
            mAction2 = action;
        }

        /// <summary>
        /// Adds a localized or name-based text only when no text was configured and one of the two
        /// options is set.
        /// </summary>
        internal void SetupTextProperty(IControl textControl, Assembly localizer)
        {
            if (textProp == null)
                if (Main.Options.ShowControlNames != null || Main.Options.LocalizeText != null)
                    textProp = new TextProperty(textControl, localizer, update);
        }

        internal void SetupImageProperty(IControl control, Image image)
        {
            // A given image is registered under the control's name; with no image and no
            // configured Image, the shared image for that name is used.
            if (image != null)
                Main.TryAddSharedImage(control.Name, image);
            if (mImage == null)
                if (image == null)
                    Image(() =>Main.GetSharedImage(control.Name));
        }
    }
}
