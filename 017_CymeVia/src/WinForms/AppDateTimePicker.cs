/*
 * Wraps a WinForms DateTimePicker (Core) as an app control whose value is bound through callbacks
 * that the nested Configurator installs. A getter binding becomes a Dependency.Visible whose
 * action pushes the fetched value into Core through updateValue, and the Value getter calls its
 * OnGet before reading Core.Value. A setter binding is stored in mSetDateTime and receives
 * Core.Value when the picker loses focus or changes visibility. In immediate mode it also receives
 * the value on every change.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace CymeVia.WinForms
{
  public partial class AppDateTimePicker : AppControl, IControl
  { 
    Dependency.Visible mDateTime;
    Action<DateTime> mSetDateTime;

    /// <summary>
    /// When false, edits are written back only on Leave or VisibleChanged; when true, each
    /// ValueChanged also writes back.
    /// </summary>
    bool immediateMode = false;

    public AppDateTimePicker()
    {
      InitializeComponent();
    }

    public DateTime Value
    {
      get
      {
        if (mDateTime != null)
        {
          mDateTime.OnGet();
        }

        return Core.Value;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Always)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(false)]
    public bool ImmediateMode
    {
      get
      {
        return immediateMode;
      }
      set
      {
        immediateMode = value;
      }
    }

    /// <summary>
    /// Wired to both Core.Leave and Core.VisibleChanged, so hiding the picker also commits its
    /// value. It does nothing until a setter is configured or while events_enabled is false.
    /// </summary>
    private void leave(object sender, EventArgs e)
    {
      if (mSetDateTime != null && events_enabled)
      {
        mSetDateTime(Core.Value);
      }
    }

    private void value_changed(object sender, EventArgs e)
    {
      if (mSetDateTime != null && events_enabled && immediateMode)
      {
        mSetDateTime(Core.Value);
      }
    }
    
    public override ControlConfigurator GetConfigurator()
    {
      return new Configurator{
        Control = this
      };
    }
    
    /// <summary>
    /// The value is unboxed with a cast, so a getter bound through the object-typed value() must
    /// yield a DateTime.
    /// </summary>
    void updateValue(Func<object> getValue)
    {
      var value = getValue();
      
      update(() => Core.Value = (DateTime)value);      
    }

    void load(object sender, EventArgs e)
    {
      Core.Dock = DockStyle.Fill;
    }
    
    class Configurator : CommonConfigurator<AppDateTimePicker>
    {
      public override void value(Func<object> getValue)
      {
        // value and datetime_value both replace mDateTime, and set_value and set_datetime_value
        // both replace mSetDateTime, so the binding configured last wins.
        Control.mDateTime = new Dependency.Visible(() => Control.updateValue(() => getValue()));
      }
      
      public override void set_value(Action<object> setValue)
      {
        Control.mSetDateTime = dt => setValue(dt);
      }
      
      public override void datetime_value(Func<DateTime> getValue)
      {
        Control.mDateTime = new Dependency.Visible(() => Control.updateValue(() => getValue()));
      }
      
      public override void set_datetime_value(Action<DateTime> setValue)
      {
        Control.mSetDateTime = setValue;
      }
    }
  }
}
