using System;
using Dependency;

namespace CymeVia.WinForms
{
    /// <summary>
    /// Encapsulates the concept of a control member that tracks the common configuration items of all controls.
    /// </summary>
    /// <typeparam name="TControl">A type that implements IControl.</typeparam>
    public class CommonConfigurator<TControl> : ControlConfigurator where TControl : IControl
    {
        /// <summary>
        /// The control being configured.
        /// </summary>
        public              TControl    Control;
        /// <summary>
        /// Internal Visible object
        /// </summary>
        private Visible                 mEnabled;
        /// <summary>
        /// Internal Visible object for hidden state
        /// </summary>
        private Visible                 mHidden;
        /// <summary>
        /// Sets up dependency management for the Enabled/Disabled state of the script control.
        /// </summary>
        /// <param name="enabled">A function that returns whether the script control should be enabled or disabled.</param>
        public override void Enabled(Func<bool> enabled)
         => mEnabled = new Visible(() => { if(Control.GetVisible()) Control.Enabled = enabled(); }, null);
        /// <summary>
        /// Sets up dependency management for the Enabled/Disabled state of the control using a key.
        /// </summary>
        /// <param name="key">A key identifying a boolean option.</param>
        public override void Enabled(int key) 
         => mEnabled = new Visible(() => Control.Enabled = Main.Options.Enabled(key), null);

        /// <summary>
        /// Sets up dependency management for the hidden state; each re-evaluation assigns the
        /// delegate's result straight to Control.Hidden, unlike the delegate form of Enabled, which
        /// skips the update while the control is not visible.
        /// </summary>
        public override void Hidden(Func<bool> hidden)
         => mHidden = new Visible(() => Control.Hidden = hidden(), null);
    }
}
