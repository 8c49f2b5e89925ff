/*
 * Base user control for the app's widgets. It carries modelling names and a parameter for IControl
 * and centres itself in its parent on request. Every state change goes through update, which takes
 * an optional lock and marshals to the UI thread before handing the change to a
 * ControlStateTracker. The nested CommonConfigurator binds enabled, hidden, error, bounds, font
 * and text to getters, each wrapped so its refresh goes through update. Subclasses call
 * SetupTextProperty after base.OnLoad and override GetConfigurator.
 */
using FLib;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Dependency;
using System.Reflection;
using System.ComponentModel;

namespace CymeVia.WinForms
{
  public class AppControl : UserControl, IControl
  {
    public AppControl()
    {
      this.InitializeComponent();
      localizer = Assembly.GetCallingAssembly();
    }

    /// <summary>
    /// Creates the TextProperty once, and only if ShowControlNames or LocalizeText is set; a
    /// property already made by the configurator's text method is kept.
    /// </summary>
    internal void SetupTextProperty()
    {
      if (textProp == null)
        if (Main.Options.ShowControlNames != null || Main.Options.LocalizeText != null)
          textProp = new TextProperty(this, localizer, update);
    }

    /// <summary>
    /// Each method stores its Dependency.Visible in a field of the control, so configuring the same
    /// aspect again replaces the earlier one.
    /// </summary>
    protected class CommonConfigurator<TAppControl> : ControlConfigurator where TAppControl : AppControl
    {
      public TAppControl Control;
      public override void Enabled(Func<bool> enabled)
      {
        Control.mEnabled = new Dependency.Visible(() => Control.update(() => Control.Enabled = enabled()));
      }
      public override void Enabled(int key)
      {
        // Takes the enabled state from Main.Options by key instead of from a caller's getter.
        Control.mEnabled = new Dependency.Visible(() => Control.update(() => Control.Enabled = Main.Options.Enabled(key)));
      }
      public override void Hidden(Func<bool> hidden)
      {
        Control.mHidden = new Dependency.Visible(() => Control.update(() => Control.Visible = !hidden()));
      }
      public override void Error(Func<opt<Str>> getError)
      {
        Control.mError = new Dependency.Visible(() => Control.updateError(getError));
      }
      public override void Bounds(Func<Size, Rectangle> getBounds)
      {
        Control.mBounds = new Dependency.Visible(() => Control.updateBounds(getBounds));
      }
      public override void Font(Func<Font> getFont)
      {
        Control.mFont = new Dependency.Visible(() => Control.updateFont(getFont));
      }
      public override void SyncOn(object syncObject)
      {
        Control.syncObject = syncObject;
      }
      public override void text(Func<string> getText)
      {
        // Replaces any existing TextProperty; because textProp is then non-null, a later
        // SetupTextProperty leaves it alone.
        Control.textProp = new TextProperty(Control, getText, Control.update);
      }
    }

    [DefaultValue(null)]
    public string ModelingName
    {
      get { return mModelingName; }
      set { mModelingName = value; }
    }
    string mModelingName;

    [DefaultValue(null)]
    public string ModelingNamePrefix
    {
      get { return mModelingNamePrefix; }
      set { mModelingNamePrefix = value; }
    }
    string mModelingNamePrefix;

    [DefaultValue(ECenterParent.None)]
    public ECenterParent CenterParent
    {
      get { return centerParent; }
      set
      {
        centerParent = value;
        // The parent's SizeChanged is subscribed whenever a parent exists, here and when the parent changes.
        // Setting None unsubscribes.
        attachParentSizeChanged();
        doCenterParent();
      }
    }
    ECenterParent centerParent = ECenterParent.None;
    Control sizeParent;

    /// <summary>
    /// Unhooks the previously watched parent first so a parent change leaves no stale subscription,
    /// then watches the current Parent only while centring is on.
    /// </summary>
    private void attachParentSizeChanged()
    {
      if (sizeParent != null)
        sizeParent.SizeChanged -= Parent_SizeChanged;
      sizeParent = centerParent != ECenterParent.None ? Parent : null;
      if (sizeParent != null)
        sizeParent.SizeChanged += Parent_SizeChanged;
    }

    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      attachParentSizeChanged();
      doCenterParent();
    }
    private void Parent_SizeChanged(object sender, EventArgs e)
    {
      if (Parent != null)
        doCenterParent();
    }

    /// <summary>
    /// A non-blank own prefix wins. Otherwise the method climbs the parent chain, skipping controls
    /// that are not AppControls, and returns the first AppControl ancestor's non-blank prefix, or
    /// null at the top. For example, a button in a panel inside an AppControl with prefix Dlg. gets
    /// Dlg..
    /// </summary>
    string getModelingNamePrefix()
    {
      if (!string.IsNullOrWhiteSpace(ModelingNamePrefix))
        return ModelingNamePrefix;
      Control c = this;
      for (AppControl app; ;)
      {
        c = c.Parent;
        while (c != null && !(c is AppControl))
          c = c.Parent;
        if (c == null)
          return null;
        app = (AppControl)c;
        if (!string.IsNullOrWhiteSpace(app.ModelingNamePrefix))
          return app.ModelingNamePrefix;
      }
    }

    protected Assembly localizer;

    object mParam;

    [DefaultValue(null)]
    public string ModelingParam
    {
      // The setter stores a string, while IControl.ControlModelingParam can store any object; this
      // getter returns that object's ToString.
      get { return mParam == null ? null : mParam.ToString(); }
      set { mParam = value; }
    }

    /// <summary>
    /// Joins the modelling prefix and ModelingName, each passed through Or, with the empty string
    /// and the control's Name as the respective fallbacks.
    /// </summary>
    string IControl.Name { get { return getModelingNamePrefix().Or(string.Empty) + ModelingName.Or(Name); } }
    string IControl.PrimaryText
    {
      get { return this.Text; }
      set { this.Text = value; }
    }
    object IControl.ControlModelingParam { get { return mParam; } set { mParam = value; } }
    bool IControl.Enabled
    {
      get { return this.Enabled; }
      set { update(() => this.Enabled = value); }
    }
    bool IControl.Hidden
    {
      get { return !base.Visible; }
      // Works on base.Visible directly, so unlike the Visible property below, neither accessor
      // touches mVisible.
      set { update(() => base.Visible = !value); }
    }

    bool IControl.GetVisible()
    {
      mVisible.OnGet();
      return base.Visible;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Subclasses call base.OnLoad before their own setup, so the tracker is configured with this
      // control and its parent first.
      tracker.configure_control(this, Parent);
    }
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      if (tracker.events_enabled)
        mVisible.OnSet();
      doCenterParent();
    }
    /// <summary>
    /// Hides Control.Visible only for callers typed as AppControl or a subclass. Reads record a get
    /// on mVisible; writes record a set and then apply the change through the tracker.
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
        tracker.update(this, () => base.Visible = value);
      }
    }
    readonly Independent mVisible = new Independent();

    protected internal virtual void suspendPaint()
    {
    }
    protected internal virtual void resumePaint()
    {
    }
    protected internal bool events_enabled { get { return tracker.events_enabled; } }

    /// <summary>
    /// Does nothing in design mode or without a parent. It uses integer halves: a parent 300 wide
    /// and a control 100 wide give Left 100, and a control wider than its parent gets a negative
    /// offset.
    /// </summary>
    private void doCenterParent()
    {
      if (!this.DesignMode)
        if (Parent != null)
        {
          if (centerParent == ECenterParent.Horizontally || centerParent == ECenterParent.Both)
            Left = (Parent.Size.Width - Width) / 2;
          if (centerParent == ECenterParent.Vertically || centerParent == ECenterParent.Both)
            Top = (Parent.Size.Height - Height) / 2;
        }
    }

    private object syncObject;
    TextProperty textProp;

    Dependency.Visible mEnabled;
    Dependency.Visible mHidden;
    Dependency.Visible mError;
    Dependency.Visible mBounds;
    Dependency.Visible mFont;

    /// <summary>
    /// With a sync object set, the whole update, including any cross-thread Invoke, runs while
    /// holding its lock.
    /// </summary>
    protected void update(Action action)
    {
      if(syncObject != null)
        lock (syncObject)
          updateCore(action);
      else
        updateCore(action);
    }
    /// <summary>
    /// Invoke is synchronous, so a call from another thread waits until the UI thread has applied
    /// the action.
    /// </summary>
    void updateCore(Action action)
    {
      if (InvokeRequired)
        Invoke(new Action(() => tracker.update(this, action)));
      else
        tracker.update(this, action);
    }
    ControlStateTracker tracker = new ControlStateTracker();

    void updateError(Func<opt<Str>> getError)
    {
      updateError(this, getError);
    }
    /// <summary>
    /// Finds ErrorProviders by reflecting over the form's instance fields of Component type; the
    /// query is lazy and rescans at each use. On an error, the first provider with a null Tag or
    /// this control's Tag is claimed via Tag and shows the text at middle left. When Do reports
    /// false, the provider tagged with this control is cleared and released. Each provider thus
    /// serves one control at a time, and without a form nothing happens.
    /// </summary>
    internal static void updateError(Control control, Func<opt<Str>> getError)
    {
      var form = control.FindForm();
      if (form != null)
      {
        var components = from @field in form.GetType().GetFields(
          System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
          where typeof(Component).IsAssignableFrom(@field.FieldType)
          select new { field = @field, component = (Component)@field.GetValue(form) } into c
          where c.component != null
          select c.component;
        if (!getError().Do(e =>
        {
          var p = components.OfType<ErrorProvider>().FirstOrDefault(p1 => p1.Tag == null || p1.Tag == control);
          if (p != null)
          {
            p.Tag = control;
            p.SetError(control, (string)e);
            p.SetIconAlignment(control, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
          }
        }))
        {
          var p = components.OfType<ErrorProvider>().FirstOrDefault(p1 => p1.Tag == control);
          if (p != null)
            { p.Clear(); p.Tag = null; }
        }
      }
    }
    protected void updateBounds(Func<Size, Rectangle> getBounds)
    {
      // The bounds getter receives the parent's client size inside update, so it runs on the
      // thread that applies the change; the control needs a parent when this runs.
      update(() => { var r = getBounds(Parent.ClientSize); Location = r.Location; Size = r.Size; });
    }
    protected void updateFont(Func<Font> getFont)
    {
      update(() => Font = getFont());
    }

    /// <summary>
    /// Base controls have no configurator; subclasses return one bound to themselves.
    /// </summary>
    public virtual ControlConfigurator GetConfigurator()
    {
      return null;
    }

    /// <summary>
    /// Compares the number of distinct ToString values with the item count; for example a, b, a
    /// gives 2 against 3 and throws with errorMessage. Returns the same sequence, which is
    /// enumerated more than once.
    /// </summary>
    protected IEnumerable<object> assertSubcontrolsUnique(IEnumerable<object> subcontrols, string errorMessage)
    {
      if (subcontrols.ToHashSet(c => c.ToString()).Count != subcontrols.Count())
        throw new InvalidOperationException(errorMessage);
      return subcontrols;
    }

    IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Name = "AppControl";
      this.ResumeLayout(false);
    }
  }
}
