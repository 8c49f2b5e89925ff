/*
 * Base form for the modeling layer, shown modally or non-modally with the active window as owner.
 * Through IControl it hands out a nested Configurator that stores callbacks from the model in the
 * form's fields: visibility, text, inner location and size, expansion, dialog reset and close.
 * Model-driven UI changes pass through update, which moves to the UI thread and runs under the
 * ControlStateTracker. On first load the tracker is configured and the ViewModel's OnAccept runs,
 * then text localization is set up. Move, resize, visibility, closing and deactivation events feed
 * the stored callbacks and the closing and deactivation policies back to the model.
 */
using Dependency;
using FLib;
using NAlgorithms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using NLog.Fluent;
using System.Reflection;

namespace CymeVia.WinForms {
  public class AppForm : Form, IControl, IForm {

    /// <summary>
    /// Serves both user closing and deactivation; for deactivation None means no action is taken.
    /// </summary>
    public enum EUserClosingAction { None, Hide, Close }

    private ViewModel mViewModel = null;
    /// <summary>
    /// Makes OnLoad run configure_form and OnAccept only on the first load, even if OnLoad fires
    /// again.
    /// </summary>
    private bool mBound = false;
    private ControlStateTracker tracker = new ControlStateTracker();
    /// <summary>
    /// Shared by ModelingParam, which exposes it as a string, and IControl.ControlModelingParam,
    /// which exposes the raw object; Configurator's object overloads pass the string form.
    /// </summary>
    private object mParam = null;
    private EUserClosingAction mUserClosingAction = EUserClosingAction.Hide;
    private EUserClosingAction mDeactivateAction;
    /// <summary>
    /// Read through GetVisible with OnGet and changed in OnVisibleChanged with OnSet.
    /// </summary>
    private readonly Independent mVisible = new Independent(null);

    /// <summary>
    /// Keep the Visible objects built by Configurator referenced by the form.
    /// </summary>
    private Visible hidden;
    private Visible InnerLocation;

    /// <summary>
    /// Called from OnMove and OnSizeChanged with the client origin in screen coordinates and the
    /// client size, which are the same units setInnerLocation and setInnerSize take.
    /// </summary>
    private Action<Point> requestSetInnerLocation;
    private Action<Size> requestSetInnerSize;

    private Visible InnerSize;
    private Visible Expanded;
    private Action mResetDialog;
    private Action mFormClosed;
    private TextProperty textProp;
    private Assembly localizer;

    private IContainer components = null;
    private Button GenerateViewModelElements;

    public AppForm() {
      InitializeComponent();

      this.GenerateViewModelElements.Visible = false;
      // Matches the DefaultValue on the re-declared StartPosition, so the designer does not
      // serialize the default.
      this.StartPosition = FormStartPosition.CenterParent;
      // Keeps the assembly of the constructor's caller for text localization in OnLoad; the
      // ViewModel overload sets it again for its own caller.
      localizer = Assembly.GetCallingAssembly();
    }

    public AppForm(ViewModel vm) : this() {
      mViewModel = vm;
      localizer = Assembly.GetCallingAssembly();
    }

    private IEnumerable<IControl> GetControls() {
      var root = (Control) this;
      // Depth-first walk of the nested Controls collections.
      var ctls = TreeGraph.DepthFirst(root, ctl => ctl.Controls.Cast<Control>(), (ctl, _)=>ctl);
      // ToolStrip items are not in any Controls collection, so they are gathered separately and
      // appended after the controls.
      var tools = ctls.OfType<ToolStrip>().SelectMany(ts => ts.Items.Cast<ToolStripItem>()).OfType<IControl>();
      return ctls.OfType<IControl>().Concat(tools);
    }

    IEnumerable<string> IForm.GetControlNames() {
      return GetControls().Select(c => c.Name);
    }

     void IForm.ShowNonModal() {
      // Shows only when hidden, so an already visible form is not shown again under a new owner.
      if(!Visible) {
        ShowOnActiveWindow();
      }
    }

     void IForm.ShowModal() {
      ShowDialogOnActiveWindow();
    }

    void IForm.Hide() {
      Hide();
    }

    public bool OkCancel() {
      // True only when the dialog ends with OK, for example after SetDialogOk.
      return ShowDialogOnActiveWindow() == DialogResult.OK;
    }
    public void SetDialogOk() {
      DialogResult = DialogResult.OK;
    }

    public void SetWindowState(eWindowState state) {
      // The cast relies on eWindowState sharing FormWindowState's numeric values.
      WindowState = (FormWindowState) state;
    }

    [DefaultValue(null)]
    public string ModelingParam {
      get {
        // Returns null when no parameter is set, otherwise the ToString of whatever object was
        // assigned through either accessor.
        if(mParam == null) return null;
        return mParam.ToString();
      }
      set {
        mParam = value;
      }
    }


    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(EUserClosingAction.Hide)
    ]
    public EUserClosingAction UserClosingAction {
      get { return mUserClosingAction; }
      set { mUserClosingAction = value; }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(EUserClosingAction.None)
    ]
    public EUserClosingAction DeactivateAction {
      get { return mDeactivateAction; }
      set { mDeactivateAction = value; }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(FormStartPosition.CenterParent)
    ]
    public new FormStartPosition StartPosition {
      get { return base.StartPosition; }
      set { base.StartPosition = value; }
    }

    /// <summary>
    /// MaximizeBox, MinimizeBox, ShowIcon and ShowInTaskbar keep their value in the base Form; they
    /// are re-declared only to carry designer attributes.
    /// </summary>
    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(false)
    ]
    public new bool MaximizeBox {
      get { return base.MaximizeBox; }
      set { base.MaximizeBox = value; }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(false)
    ]
    public new bool MinimizeBox {
      get { return base.MinimizeBox; }
      set { base.MinimizeBox = value; }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(false)
    ]
    public new bool ShowIcon {
      get { return base.ShowIcon; }
      set { base.ShowIcon = value; }
    }

    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true),
    DefaultValue(false)
    ]
    public new bool ShowInTaskbar {
      get { return base.ShowInTaskbar; }
      set { base.ShowInTaskbar = value; }
    }
   
    
    [
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
    EditorBrowsable(EditorBrowsableState.Always),
    Browsable(true)
    ]
    public Control CollapseAt { get; set; }

    /// <summary>
    /// The owner is the active form, or else the most recently opened form, never this form
    /// itself. Show runs on the owner's thread, because a form and its owner must share a UI thread.
    /// </summary>
    public void ShowOnActiveWindow() {
      var af = Form.ActiveForm;
      if(af == null && Application.OpenForms.Count != 0) {
        af = Application.OpenForms[Application.OpenForms.Count - 1];
      }
      if (af == this) af = null;
      if (af == null) {
        Show();
      } else if (af.InvokeRequired) {
        af.Invoke(new Action(() => Show(af)));
      } else {
        Show(af);
      }
    }

    /// <summary>
    /// Uses the same owner choice as ShowOnActiveWindow; Invoke blocks until the dialog closes, so
    /// dr is assigned by the lambda before it is returned.
    /// </summary>
    public DialogResult ShowDialogOnActiveWindow() {
      DialogResult dr = DialogResult.None;
      var af = Form.ActiveForm;
      if(af== null && Application.OpenForms.Count != 0) {
        af = Application.OpenForms[Application.OpenForms.Count - 1];
      }
      if(af== this) af= null;
      if(af== null) {
        dr = ShowDialog();
      } else if(af.InvokeRequired) {
        af.Invoke(new Action(() => {
          dr = ShowDialog(af);
        }));
      } else {
        dr = ShowDialog(af);
      }
      return dr;
    }

    public ViewModel ViewModel { get { return mViewModel; } }

    public void DoAccept() { withVM(vm => vm.OnAccept()); }


    /// <summary>
    /// Invoke is synchronous, so the action has run on the UI thread under the tracker before
    /// update returns.
    /// </summary>
    protected void update(Action action) {
      if(InvokeRequired) {
        this.Invoke(new Action(() => {
          tracker.update(action);
        }));
      } else {
        tracker.update(action);
      }
    }

    internal void setClientHeight(int clientHeight) {
      // The frame height is the window height minus the client height; with Size.Height 300 and
      // ClientSize.Height 261 the frame is 39, so a client height of 200 gives Height 239.
      int vertWindowFrame = Size.Height - ClientSize.Height;
      this.Height = clientHeight + vertWindowFrame;
    }

    internal void setInnerLocation(Point screenClientOrigin) {
      // The frame offset is the client origin in screen coordinates minus Location; with Location
      // (100,100) and client origin (108,131) it is (8,31), so a target of (500,400) moves the
      // window to (492,369).
      Point ptClientOriginInScreens = PointToScreen(new Point(0, 0));
      int xFrame = ptClientOriginInScreens.X - Location.X;
      int yFrame = ptClientOriginInScreens.Y - Location.Y;
      Location = new Point(screenClientOrigin.X - xFrame, screenClientOrigin.Y - yFrame);
    }

    internal void setInnerSize(Size screenClientSize) {
      // With Size 300x300 and ClientSize 284x261, a requested 400x200 client gives a window of
      // 416x239.
      int vertWindowFrame = Size.Width - ClientSize.Width;
      int horzWindowFrame = Size.Height - ClientSize.Height;
      Size = new Size(screenClientSize.Width + vertWindowFrame, screenClientSize.Height + horzWindowFrame);
    }

    /// <summary>
    /// When expanding, the child with the lowest bottom edge is found, and the first such child
    /// wins a tie because the test is strict. Its Left is added below it as a bottom margin: Top
    /// 200, Height 30 and Left 10 give a client height of 240. When no child exists the height is
    /// left unchanged.
    /// </summary>
    internal void setExpanded(bool expanded) {
      if(expanded) {
        Control control = null;
        int bottom = 0;
        foreach(Control c in Controls) {
          var cb = c.Top + c.Height;
          if(cb > bottom) {
            bottom = cb;
            control = c;
          }
        }
        if(control != null) {
          int height = control.Top + control.Height + control.Left;
          setClientHeight(height);
        }
      } else {
        setClientHeight(CollapseAt.Top - 1);
      }
    }

    private void withVM(Action<ViewModel> action) {
      // Does nothing when the form was built without a ViewModel.
      if(mViewModel != null) {
        action(mViewModel);
      }
    }

    internal void SetupTextProperty(Assembly localizer) {
      // Does nothing if a TextProperty already exists, for example one made by Configurator.text,
      // and creates one only when ShowControlNames or LocalizeText is set.
      if(textProp == null ) {
        if(Main.Options.ShowControlNames != null
          || Main.Options.LocalizeText != null) 
          textProp = new TextProperty(this, localizer, update);
      }
    }

    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      // Binding runs once per form, while SetupTextProperty runs on every load and does nothing
      // once textProp exists.
      if(!mBound) {
        mBound = true;
        tracker.configure_form(this);
        withVM(d => d.OnAccept());
      }
      SetupTextProperty(localizer);
    }

    protected override void OnShown(EventArgs e) {
      base.OnShown(e);
    }

    protected override void OnVisibleChanged(EventArgs e) {
      base.OnVisibleChanged(e);
      mVisible.OnSet();
      // mResetDialog runs each time the form becomes visible, after mVisible has been signalled.
      if (Visible) {
        if(mResetDialog != null) {
          mResetDialog();
        }
      }
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
      base.OnFormClosed(e);
      // Runs after the base close handling.
      if(mFormClosed != null) {
        mFormClosed();
      }
    }

    protected override void OnFormClosing(FormClosingEventArgs e) {
      base.OnFormClosing(e);
      // Only user closes are intercepted, and every other close reason proceeds, as does a modal
      // dialog ending with a DialogResult (Mono reports that as a user close). None cancels and
      // leaves the form shown, Hide cancels and hides, and Close lets it close.
      if(e.CloseReason == CloseReason.UserClosing && !(Modal && DialogResult != DialogResult.None)) {
        if(UserClosingAction != EUserClosingAction.Close) {
          e.Cancel = true;
          if(UserClosingAction == EUserClosingAction.Hide) {
            Hide();
          }
        }
      }
    }

    protected override void OnDeactivate(EventArgs e) {
      base.OnDeactivate(e);
      // The owner is activated before the form hides or closes, so focus goes back to it; None
      // does nothing.
      switch(mDeactivateAction) {
      case EUserClosingAction.Hide:
        if(Owner != null) {
          Owner.Activate();
        }
        Hide();
        break;
      case EUserClosingAction.Close:
        if(Owner != null)
          Owner.Activate();
        Close();
        break;
      };
    }

    protected override void OnMove(EventArgs e) {
      base.OnMove(e);
      if(requestSetInnerLocation != null) {
        // Reports the client origin rather than the window location, matching what
        // setInnerLocation expects.
        requestSetInnerLocation(PointToScreen(new Point(0, 0)));
      }
    }

    protected override void OnSizeChanged(EventArgs e) {
      base.OnSizeChanged(e);
      // Keeps the hidden button flush with the bottom of the client area.
      GenerateViewModelElements.Top = ClientSize.Height - GenerateViewModelElements.Height;
      if(requestSetInnerSize != null) {
        requestSetInnerSize(this.ClientRectangle.Size);
      }
    }

    protected override void OnResizeEnd(EventArgs e) {
      base.OnResizeEnd(e);
    }

    // ======================= IControl ===================================== //

    string IControl.Name {
      get { return Name; }
    }

    string IControl.PrimaryText {
      get {
        return Text;
      }
      set {
        Text = value;
      }
    }

    object IControl.ControlModelingParam {
      get {
        return mParam;
      }
      set {
        mParam = value;
      }
    }

    ControlConfigurator IControl.GetConfigurator() {
      return new Configurator { Form = this };
    }

    bool IControl.Enabled {
      get {
        return Enabled;
      }
      set {
        // Routed through update so that setting from another thread reaches the UI thread.
        update(() => { Enabled = value; });
      }
    }

    bool IControl.Hidden {
      get {
        return !Visible;
      }
      set {
        update(() => { Visible = !value; });
      }
    }

    bool IControl.GetVisible() {
      // Reports the read to mVisible before returning the current visibility.
      mVisible.OnGet();
      return Visible;
    }

    /// <summary>
    /// Each override either stores a callback in the form or builds a Visible whose action applies
    /// the model value through Form.update; GetConfigurator sets Form in its initializer.
    /// </summary>
    private class Configurator : ControlConfigurator {

      internal AppForm Form;

      public override void Hidden(Func<bool> hidden) {
        Form.hidden = new Visible(() => {
          Form.update(() => {
            Form.Visible = !hidden();
          });
        }, null);
      }
      public override void text(Func<string> getText) {
        Form.textProp = new TextProperty(Form, getText, Form.update);        
      }

      public override void ResetDialog(Action reset) {
        Form.mResetDialog = reset;
      }
      public override void FormClosed(Action onClosed) {        
        Form.mFormClosed = onClosed;
      }

      public override void inner_location(Func<Point> getInnerLocation) {
        Form.InnerLocation = new Visible(() => {
          Form.update(() => {
            Form.setInnerLocation(getInnerLocation());
          });
        }, null);
      }

      /// <summary>
      /// The result is unboxed to Point, so a value of any other type throws InvalidCastException.
      /// </summary>
      public override void inner_location(Func<object, object> getInnerLocation) {
        Form.InnerLocation = new Visible(() => {
          Form.update(() => {
            Form.setInnerLocation((Point) getInnerLocation(Form.ModelingParam));
          });
        }, null);
      }


      public override void request_set_inner_location(Action<Point> requestSetInnerLocation) {
        Form.requestSetInnerLocation = requestSetInnerLocation;
      }
      public override void request_set_inner_location(Action<object, int, int> requestSetInnerLocation) {
        // Wraps the callback as an Action<Point>, so OnMove calls both overloads the same way,
        // with the modeling parameter and the X and Y coordinates.
        Form.requestSetInnerLocation = pt=> {
          requestSetInnerLocation(Form.ModelingParam, pt.X, pt.Y);
        };
      }

      public override void inner_size(Func<Size> getInnerSize) {
        Form.InnerSize = new Visible(() => {
          Form.update(() => {
            Form.setInnerSize(getInnerSize());
          });
        }, null);
      }
      public override void inner_size(Func<object, object> getInnerSize) {
        Form.InnerSize = new Visible(() => {
          Form.update(() => {
            Form.setInnerSize((Size) getInnerSize(Form.ModelingParam));
          });
        }, null);
      }

      public override void request_set_inner_size(Action<Size> requestSetInnerSize) {
        Form.requestSetInnerSize = requestSetInnerSize;
      }
      public override void request_set_inner_size(Action<object, int, int> requestSetInnerSize) {
        // Splits the client size into width and height after the modeling parameter, as the
        // location overload does.
        Form.requestSetInnerSize = sz => {
          requestSetInnerSize(Form.ModelingParam,sz.Width,sz.Height);
        };
      }

      public override void Expanded(Func<bool> getExpanded) {
        // No binding is made without CollapseAt, because the collapsed branch of setExpanded reads
        // CollapseAt.Top.
        if(Form.CollapseAt != null) {
          Form.Expanded = new Visible(() => {
            Form.update(() => {
              Form.setExpanded(getExpanded());
            });
          }, null);
        }
      }
    }

    private void GenerateViewModelElements_Click(object sender, EventArgs e) {
    }

    protected override void Dispose(bool disposing) {
      if(disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.GenerateViewModelElements = new Button();
      this.SuspendLayout();
      this.GenerateViewModelElements.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.GenerateViewModelElements.Location = new Point(1, 243);
      this.GenerateViewModelElements.Name = "GenerateViewModelElements";
      this.GenerateViewModelElements.Size = new Size(50, 23);
      this.GenerateViewModelElements.TabIndex = 0;
      this.GenerateViewModelElements.Text = "GVME";
      this.GenerateViewModelElements.UseVisualStyleBackColor = true;
      this.GenerateViewModelElements.Visible = false;
      this.GenerateViewModelElements.Click += new EventHandler(this.GenerateViewModelElements_Click);
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(292, 267);
      this.Controls.Add(this.GenerateViewModelElements);
      this.Name = "AppForm";
      this.Text = "AppForm";
      this.ResumeLayout(false);
    }

  }
}
