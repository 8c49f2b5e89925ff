/*
 * Keeps a control's PrimaryText current through a Dependency.Visible sentry built around one of
 * two update callbacks. The first callback writes the string from a getter, and the second writes
 * a localized form of the control's original text. Each write is passed to updater, which decides
 * how the action runs, and the text is prefixed with the control's bracketed name whenever
 * ShowControlNames returns true.
 */
using FLib;
using System;
using System.Reflection;

namespace CymeVia
{
    class TextProperty
    {
        readonly IControl textControl;
        readonly Func<string> getText;
        readonly Assembly localizer;
        string baseText;

        /// <summary>
        /// Built in each constructor around the update method that matches the chosen text source.
        /// </summary>
        readonly Dependency.Visible sentry;
        Action<Action> updater;

        public TextProperty(IControl textControl, Func<string> getText, Action<Action> updater)
        {
            this.textControl =textControl;
            this.getText =getText;
            this.updater =updater;
            this.sentry =new Dependency.Visible(new Dependency.Update(updateText));
        }
        public TextProperty(IControl textControl, Assembly localizer, Action<Action> updater)
        {
            this.textControl =textControl;
            this.localizer =localizer;
            this.updater =updater;
            this.sentry =new Dependency.Visible(new Dependency.Update(updateLocalizedText));
        }

        void updateText()
        {
            updater(delegate {
                if(Main.Options.ShowControlNames!=null && Main.Options.ShowControlNames())
                    textControl.PrimaryText ="["+textControl.Name+"] "+getText();
                else
                    textControl.PrimaryText =getText();
            });
        }

        void updateLocalizedText()
        {
            updater(delegate {
                // The original text is captured once, on the first run, so later runs localize
                // that text instead of a previously localized or name-prefixed one: "OK" on a
                // control named "btnOk" shows "[btnOk] OK", and the next run still starts from
                // "OK".
                if(baseText==null)
                    baseText =textControl.PrimaryText;

                string txt;
                // Localization needs both the option and an assembly; otherwise the captured text
                // is shown unchanged, and the control name serves as the text id.
                if(Main.Options.LocalizeText!=null && localizer!=null)
                    txt =Main.Options.LocalizeText(localizer, textControl.Name, baseText);
                else
                    txt =baseText;

                if(Main.Options.ShowControlNames!=null && Main.Options.ShowControlNames())
                    textControl.PrimaryText ="["+textControl.Name+"] "+txt;
                else
                    textControl.PrimaryText =txt;
            });
        }
    }
}
