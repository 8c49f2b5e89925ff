using System;
using System.Linq;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
    /// <summary>
    /// Provide integration point for CymeVia configuration of a C# WinForms control.
    /// </summary>
    internal class ControlStateTracker
    {
        /// <summary>
        /// Incremented if configuration is in effect (tracked by 'updating').
        /// </summary>
        private int mUpdating;
        /// <summary>
        /// Incremented if form/control events are disabled (tracked by 'events_enabled').
        /// </summary>
        private int mEventsDisabled;
        /// <summary>
        /// Track whether the control has been configured first time.
        /// </summary>
        private bool isConfigured;
        /// <summary>
        /// Set once on first configuration and used to follow the form's visibility, so events can
        /// be turned off while the form is hidden.
        /// </summary>
        private Form mParentForm;
        /// <summary>
        /// Last visibility seen, so handlers act only on a real change and never count the same
        /// transition twice.
        /// </summary>
        private bool mParentFormVisible;

        /// <summary>
        /// True once a configuration service accepted the control; until then configure_form and
        /// configure_control retry on each call.
        /// </summary>
        public bool IsControlConfigured { get { return isConfigured; } }

        /// <summary>
        /// If events are enabled then return true else false.
        /// </summary>
        public bool events_enabled
        {
            // Events are off both while any disableEvents call is outstanding and while
            // configuration is running, so changes made during configuration raise no handlers.
            get { return mEventsDisabled == 0 && !updating; }
        }

        /// <summary>
        /// Disable form and control events.
        /// </summary>
        public void disableEvents()
        {
            // Counted rather than flagged so nested disable and enable pairs balance; two disables
            // need two enables.
            ++mEventsDisabled;
        }

        /// <summary>
        /// Enable form and control events.
        /// </summary>
        public void enableEvents()
        {
            // Never drops below zero, so a surplus enable cannot make a later disable ineffective.
            if(mEventsDisabled > 0) --mEventsDisabled;
        }

        /// <summary>
        /// Gets whether the control is configuring itself.
        /// </summary>
        public bool updating { get { return mUpdating != 0; } }
        
        /// <summary>
        /// Execute the function while flagging control as configuring itself.
        /// </summary>
        /// <param name="action">The configuration function to execute.</param>
        public void update(Action action)
        {
            update(action, () => {}, () => {});
        }

        /// <summary>
        /// Execute the function while flagging control as configuring itself using suspend and resume paint on the control.
        /// </summary>
        /// <param name="ctl">The control whose paint is suspended then resumed after the configuration is finished.</param>
        /// <param name="action">The configuration function to execute.</param>
        public void update(AppControl ctl, Action action)
        {
            update(action, ctl.suspendPaint, ctl.resumePaint);
        }
        /// <summary>
        /// Runs the action with updating set and painting suspended; the finally block restores
        /// both even when the action throws, and the counter lets calls nest.
        /// </summary>
        public void update(Action action, Action susp, Action resm)
        {
            ++mUpdating;
            susp();
            try
            {
                action();
            }
            finally
            {
                --mUpdating;
                resm();
            }
        }

        /// <summary>
        /// Get the parent form of the control.
        /// </summary>
        /// <param name="parent">A C# WinForms control.</param>
        /// <returns>The parent form of the control, or null.</returns>
        private Form getForm(Control parent)
        {
            // Walks up the parent chain to the first Form; returns null if the control is not yet
            // placed on a form.
            var ctl = parent;
            while(ctl != null && !(ctl is Form)) ctl = ctl.Parent;
            return (Form)ctl;
        }
        
        /// <summary>
        /// Configure a Form using the configuration svc appropriate to the Form type that is available in the parent Form. 
        /// </summary>
        /// <param name="form">The form to configure.</param>
        public void configure_form(AppForm form)
        {
            // Configuration runs once; a failed attempt leaves isConfigured false so the next call
            // retries.
            if(!isConfigured)
            {
                if (form.ViewModel != null)
                {
                    isConfigured = form.ViewModel.TryConfigureControl(form, null);
                }
                else
                {
                    isConfigured = Main.TryConfigureControl(form);
                }
            }
        }

        /// <summary>
        /// Use the configuration svc to load configuration of the control from it.
        /// </summary>
        /// <param name="ctl">The control to configure.</param>
        /// <param name="parent">The parent form of the control.</param>
        public void configure_control(IControl ctl, Control parent)
        {
            if(!isConfigured)
            {
                mParentForm   = getForm(parent);

                var appForm = mParentForm as AppForm;
                // A view model on the parent form takes over configuration; otherwise the global
                // configuration services are used.
                if (appForm != null && appForm.ViewModel != null)
                {
                    isConfigured = appForm.ViewModel.TryConfigureControl(ctl, null);
                }
                else
                {
                    isConfigured  = Main.TryConfigureControl(ctl);
                }
                // Subscribes only on the first configuration pass, so the handler is attached at
                // most once while isConfigured becomes true.
                if(mParentForm != null)
                {
                    mParentFormVisible = mParentForm.Visible;
                    mParentForm.VisibleChanged += parentFormVisibleChanged;
                }
            }
        }
        /// <summary>
        /// Pairs each hide with one disableEvents and each show with one enableEvents, keeping the
        /// counter balanced across repeated toggles.
        /// </summary>
        private void parentFormVisibleChanged(object sender, EventArgs e)
        {
            if(mParentFormVisible != mParentForm.Visible)
            {
                // this is highly unlikely to be needed for a popup type of form, but this needs to work for app controls
                // as well as popup controls
                if(mParentForm is frmCustomDropDown == false)
                {
                    // Drop-down forms are excluded, so showing or hiding them never changes the
                    // event counter.
                    if(mParentForm.Visible) enableEvents(); else disableEvents();
                }
                mParentFormVisible = mParentForm.Visible;
            }
        }
    }
}
