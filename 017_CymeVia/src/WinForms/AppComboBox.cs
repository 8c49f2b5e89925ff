/*
 * Puts a ComboBox named Core inside an AppControl and hands the model behaviour to a ComboBoxCore.
 * Core's events are forwarded to that object, mostly only while events are enabled. It reads and
 * writes Core through this control's explicit IComboBox members and also supplies the
 * configurator.
 */
using Dependency;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
  public class AppComboBox : AppControl, IComboBox, IControl
  {
    public AppComboBox()
    {
      this.InitializeComponent();
      // Created after InitializeComponent because the core object reaches Core through this
      // control's IComboBox members.
      comboBoxCore = new ComboBoxCore<AppComboBox>(this);
    }
    readonly ComboBoxCore<AppComboBox> comboBoxCore;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(ComboBoxStyle.DropDown)]
    public ComboBoxStyle DropDownStyle
    {
      get { return Core.DropDownStyle; }
      set { Core.DropDownStyle = value; }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Done after base.OnLoad, so Core keeps its designer position and size until the control
      // loads.
      Core.Dock = DockStyle.Fill;
    }

    void textChanged(object sender, EventArgs e)
    {
      if (events_enabled)
        comboBoxCore.OnTextChanged(Core.Text);
    }
    void selectedIndexChanged(object sender, EventArgs e)
    {
      if (events_enabled)
        comboBoxCore.OnSelectedIndexChanged(Core.Text);
    }
    private void dropDownClosed(object sender, EventArgs e)
    {
      if (events_enabled)
        comboBoxCore.OnDropDownClosed();
    }
    /// <summary>
    /// Unlike the other handlers, this one always forwards and passes the events_enabled flag for
    /// the core object to act on.
    /// </summary>
    private void dropDown(object sender, System.EventArgs e)
    {
      comboBoxCore.OnDropDown(events_enabled);
    }

    public override ControlConfigurator GetConfigurator()
    {
      return comboBoxCore.GetConfigurator();
    }

    /// <summary>
    /// Explicit IComboBox members exposing Core to ComboBoxCore; Update goes through the base
    /// update path with its lock and thread marshaling.
    /// </summary>
    ComboBox.ObjectCollection IComboBox.Items { get { return Core.Items; } }
    bool IComboBox.Visible { get { return this.Visible; } }
    ComboBoxStyle IComboBox.DropDownStyle { get { return Core.DropDownStyle; } }
    object IComboBox.SelectedItem { get { return this.Core.SelectedItem; } }
    int IComboBox.SelectedIndex { get { return Core.SelectedIndex; } set { Core.SelectedIndex = value; } }
    string IComboBox.Text { get { return Core.Text; } set { Core.Text = value; } }
    void IComboBox.Update(Action update) { this.update(update); }

    System.ComponentModel.IContainer components;
    ComboBox Core;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      this.Core = new ComboBox();
      this.SuspendLayout();
      this.Core.FormattingEnabled = true;
      this.Core.Location = new Point(27, 33);
      this.Core.Name = "Core";
      this.Core.Size = new Size(96, 21);
      this.Core.TabIndex = 0;
      this.Core.DropDown += new EventHandler(this.dropDown);
      this.Core.SelectedIndexChanged += new EventHandler(this.selectedIndexChanged);
      this.Core.DropDownClosed += new EventHandler(this.dropDownClosed);
      this.Core.TextChanged += new EventHandler(this.textChanged);
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.Core);
      this.Name = "AppComboBox";
      this.Size = new Size(143, 83);
      this.ResumeLayout(false);
    }
  }
}
