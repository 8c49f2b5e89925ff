/*
 * Wraps an inner ButtonBase named Core in an AppControl and forwards text, image, alignment,
 * dialog-result and click members to it, so the control can act as a form's IButtonControl. A
 * nested Configurator turns configured actions into the click callback. After the action runs, it
 * hides the parent form when the button carries an OK or Cancel dialog result. It also wraps an
 * image getter in a Dependency.Visible that refreshes Core.Image through the base update path. The
 * suppressClick callback, registered with Core, can show the context menu as a drop-down instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dependency;

namespace CymeVia.WinForms
{
  public class AppButton : AppControl, IControl, IButtonControl
  {
    public AppButton()
    {
      // Core only exists after InitializeComponent, so that call must come before the
      // GetSuppressClick subscription below.
      this.InitializeComponent();
      Core.GetSuppressClick += suppressClick;
      // Overwrites the value the base constructor stored. There the calling assembly is this
      // control's own; here it is the assembly whose code created the button.
      localizer = System.Reflection.Assembly.GetCallingAssembly();
    }
    class Configurator : CommonConfigurator<AppButton>
    {
      public override void action(Action action)
      {
        Control.action = () => hideForm(action);
      }
      public override void action(Action<object> action)
      {
        Control.action = () => hideForm(() => action(Control.ModelingParam));
      }
      public override void OkAction(Func<bool> action)
      {
        Control.action = () => hideForm(action);
      }
      /// <summary>
      /// Adapts a plain action to the bool form and always reports success, so the form is hidden
      /// whenever the dialog result qualifies.
      /// </summary>
      void hideForm(Action action)
      {
        hideForm(() => { action(); return true; });
      }
      /// <summary>
      /// Runs the action first. Only a true result together with DialogResult OK or Cancel hides
      /// ParentForm, so an OkAction returning false leaves the dialog open, and DialogResult None
      /// never hides it.
      /// </summary>
      bool hideForm(Func<bool> action)
      {
        var ok = action();
        if (ok)
          if (Control.DialogResult == DialogResult.OK || Control.DialogResult == DialogResult.Cancel)
            Control.ParentForm.Hide();
        return ok;
      }
      public override void Image(Func<Image> getImage)
      {
        Control.mImage = new Visible(() => Control.updateImage(getImage));
      }
    }

    /// <summary>
    /// Each call builds a new Configurator bound to this button; what it configures is stored in
    /// the button's own fields, not in the configurator.
    /// </summary>
    public override ControlConfigurator GetConfigurator()
    {
      return new Configurator { Control = this };
    }

    Dependency.Visible mImage;
    /// <summary>
    /// Click callback set by the Configurator; while it is null, a click runs nothing here.
    /// </summary>
    Action action;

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
    public Image Image
    {
      get { return Core.Image; }
      set { Core.Image = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(ContentAlignment.MiddleLeft)]
    public ContentAlignment ImageAlign
    {
      get { return Core.ImageAlign; }
      set { Core.ImageAlign = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(TextImageRelation.Overlay)]
    public TextImageRelation TextImageRelation
    {
      get { return Core.TextImageRelation; }
      set { Core.TextImageRelation = value; }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(false)]
    public bool ContextMenuStripIsDropDown
    {
      get { return contextMenuStripIsDropDown; }
      set { contextMenuStripIsDropDown = value; }
    }
    /// <summary>
    /// Read by suppressClick: only when true can a click on the image strip open the context menu.
    /// </summary>
    bool contextMenuStripIsDropDown;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    [System.ComponentModel.DefaultValue(DialogResult.None)]
    public DialogResult DialogResult
    {
      get { return Core.DialogResult; }
      set { Core.DialogResult = value; }
    }

    public void NotifyDefault(bool value)
    {
      Core.NotifyDefault(value);
    }
    public void PerformClick()
    {
      Core.PerformClick();
    }

    /// <summary>
    /// InitializeComponent lays Core out at (3,3), 64x23, and Core is only made to fill the control
    /// once it loads.
    /// </summary>
    void load(object sender, EventArgs e)
    {
      Core.Dock = DockStyle.Fill;
    }
    void click(object sender, EventArgs e)
    {
      if (action != null)
        action();
    }

    protected override void OnLoad(EventArgs e)
    {
      // base.OnLoad runs first so the tracker configures the control before the text property is
      // set up.
      base.OnLoad(e);
      SetupTextProperty();
    }

    void updateImage(Func<Image> getImage)
    {
      update(() => Core.Image = getImage());
    }

    /// <summary>
    /// Shows the context menu and returns true only when a menu is assigned,
    /// ContextMenuStripIsDropDown is set, Core has an image, and the cursor lies over the rightmost
    /// Image.Width pixels. For example, a width of 100 with a 16-pixel image matches X from 84 up.
    /// The menu opens under the control's bottom-left corner.
    /// </summary>
    bool suppressClick()
    {
      var cm = this.ContextMenuStrip;
      if (cm != null)
        if (ContextMenuStripIsDropDown)
          if (Image != null)
          {
              var p = PointToClient(new Point(Cursor.Position.X, Cursor.Position.Y));
              if (p.X >= this.Size.Width - this.Image.Width)
              {
                cm.Show(PointToScreen(new Point(0, this.Height)));
                return true;
              }
          }
      return false;
    }

    System.ComponentModel.IContainer components;
    ButtonBase Core;
    ContextMenuStrip contextMenuStrip1;

    /// <summary>
    /// components owns contextMenuStrip1, which was created with it in InitializeComponent, so
    /// disposing components disposes the menu too.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.Core = new ButtonBase();
      this.contextMenuStrip1 = new ContextMenuStrip(this.components);
      this.SuspendLayout();
      this.Core.ImageAlign = ContentAlignment.MiddleLeft;
      this.Core.Location = new Point(3, 3);
      this.Core.Name = "Core";
      this.Core.Size = new Size(64, 23);
      this.Core.TabIndex = 0;
      this.Core.UseVisualStyleBackColor = true;
      this.Core.Click += new EventHandler(this.click);
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new Size(153, 26);
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CenterParent = ECenterParent.None;
      this.Controls.Add(this.Core);
      this.Name = "AppButton";
      this.Size = new Size(210, 150);
      this.Load += new EventHandler(this.load);
      this.ResumeLayout(false);
    }
  }
}
