/*
 * A user control that wraps a single Label, Core, and forwards Text, Margin, Padding and TextAlign
 * to it, so the designer edits the label through the wrapper. The constructor records the caller's
 * assembly in localizer, and OnLoad calls SetupTextProperty. When the control loads, Core is
 * docked to fill it and tab focus is turned off. Its configurator is AppControl.CommonConfigurator
 * with no extra behavior.
 */
using Dependency;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CymeVia;

namespace CymeVia.WinForms {
  public class AppLabel : AppControl, IControl {

    private IContainer components = null;
    private Label Core;

    public AppLabel() {
      InitializeComponent();
      // Records the assembly that called the constructor, as AppForm does.
      localizer = System.Reflection.Assembly.GetCallingAssembly();
    }

    private void load(object sender, EventArgs e) {
      // Docking at load makes the label fill the wrapper whatever size the designer gave Core.
      Core.Dock = DockStyle.Fill;
      TabStop = false;
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true)
    ]
    public override string Text {
      get {
        return Core.Text;
      }
      set {
        Core.Text = value;
      }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue("0;0;0;0")
    ]
    public new Padding Margin {
      get {
        return Core.Margin;
      }
      set {
        Core.Margin = value;
      }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue("0;0;0;0")
    ]
    public new Padding Padding {
      get {
        return Core.Padding;
      }
      set {
        Core.Padding = value;
      }
    }


    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(false)
    ]
    public new bool TabStop {
      get {
        return base.TabStop;
      }

      set {
        base.TabStop = value;
      }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(ContentAlignment.TopLeft)
    ]
    public ContentAlignment TextAlign {
      get {
        return Core.TextAlign;
      }
      set {
        Core.TextAlign = value;
      }
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      SetupTextProperty();
    }

    public override ControlConfigurator GetConfigurator() {
      return new Configurator { Control = this };
    }

    protected override void Dispose(bool disposing) {
      if(disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.Core = new Label();
      this.SuspendLayout();
      this.Core.Location = new Point(0, 0);
      this.Core.Margin = new Padding(0);
      this.Core.Name = "Core";
      this.Core.Size = new Size(66, 33);
      this.Core.TabIndex = 2;
      this.Core.Text = "<...>";
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.Core);
      this.Margin = new Padding(0);
      this.Name = "AppLabel";
      this.Size = new Size(172, 91);
      this.Load += new EventHandler(this.load);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Adds nothing to the common configurator.
    /// </summary>
    private class Configurator : AppControl.CommonConfigurator<AppLabel> { }

  }

}
