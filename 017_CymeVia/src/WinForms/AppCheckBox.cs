/*
 * Wraps a CheckBox named Core in an AppControl and maps a three-state model value onto it. A
 * configured value getter yielding IntBool, bool or null is refreshed through a Dependency.Visible
 * into CheckState. A configured action runs when the check changes while the tracker reports
 * events enabled. Text and alignment members forward to Core.
 */
using CoSql.Runtime;
using System;
using System.Drawing;
using System.Windows.Forms;
using Dependency;

namespace CymeVia.WinForms
{
  public class AppCheckBox : AppControl, IControl
  {
    public AppCheckBox()
    {
      this.InitializeComponent();
      // Replaces the base constructor's value, which names this control's own assembly, with the
      // assembly whose code created the check box.
      localizer = System.Reflection.Assembly.GetCallingAssembly();
    }
    class Configurator : CommonConfigurator<AppCheckBox>
    {
      public override void value(Func<object> getValue)
      {
        // IntBool values are converted to bool; anything else is unboxed as bool?, so a getter
        // returning some other type throws InvalidCastException.
        Control.mValue = new Visible(() => Control.updateValue(
          () => { var v = getValue(); return v is IntBool ? (bool)(IntBool)v : (bool?)v; }));
      }
      public override void action(Action action)
      {
        Control.mAction = action;
      }
    }

    public override ControlConfigurator GetConfigurator()
    {
      return new Configurator { Control = this };
    }

    Dependency.Visible mValue;
    Action mAction;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public override string Text
    {
      get { return Core.Text; }
      set { Core.Text = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(ContentAlignment.MiddleLeft)]
    public ContentAlignment TextAlign
    {
      get { return Core.TextAlign; }
      set { Core.TextAlign = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(ContentAlignment.MiddleLeft)]
    public ContentAlignment CheckAlign
    {
      get { return Core.CheckAlign; }
      set { Core.CheckAlign = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(Appearance.Normal)]
    public Appearance Appearance
    {
      get { return Core.Appearance; }
      set
      {
        // Button appearance also forces FlatStyle.System; switching back to Normal leaves that
        // FlatStyle in place.
        Core.Appearance = value;
        if (value == Appearance.Button)
          Core.FlatStyle = FlatStyle.System;
      }
    }

    void load(object sender, EventArgs e)
    {
      Core.Dock = DockStyle.Fill;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      SetupTextProperty();
    }

    /// <summary>
    /// getValue runs on the calling thread before update is entered; only the CheckState assignment
    /// goes through update. null maps to Indeterminate, true to Checked and false to Unchecked.
    /// </summary>
    void updateValue(Func<bool?> getValue)
    {
      var v = getValue();
      var c = v == null ? CheckState.Indeterminate : v.Value ? CheckState.Checked : CheckState.Unchecked;
      update(() => Core.CheckState = c);
    }

    /// <summary>
    /// Skipped while events_enabled is false, so the configured action only fires for changes the
    /// tracker lets through.
    /// </summary>
    void checkedChanged(object sender, EventArgs e)
    {
      if (mAction != null && events_enabled)
        mAction();
    }

    System.ComponentModel.IContainer components;
    CheckBox Core;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      this.Core = new CheckBox();
      this.SuspendLayout();
      this.Core.Dock = DockStyle.Fill;
      this.Core.Location = new Point(0, 0);
      this.Core.Name = "Core";
      this.Core.Size = new Size(215, 120);
      this.Core.TabIndex = 0;
      this.Core.Text = "appCheckBox";
      this.Core.UseVisualStyleBackColor = true;
      this.Core.CheckedChanged += new EventHandler(this.checkedChanged);
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.Core);
      this.Name = "AppCheckBox";
      this.Size = new Size(215, 120);
      this.ResumeLayout(false);
    }
  }
}
