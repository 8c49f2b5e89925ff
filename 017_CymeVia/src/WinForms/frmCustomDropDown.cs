/*
 * A borderless popup that hides itself when it loses activation, returning focus to its owner
 * form, and that takes the size of its first child control when first shown.
 */
using System;
using System.Windows.Forms;

namespace CymeVia.WinForms
{
  public partial class frmCustomDropDown : Form
  { 
    public frmCustomDropDown()
    {
      InitializeComponent();   
    }

    protected override void OnDeactivate(EventArgs e)
    {
      base.OnDeactivate(e);
      
      if (Owner != null)
      {
        Owner.Activate();
      }
      
      if (Visible)
      {
        Hide();
      }
    }
    
    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      
      if (Controls.Count > 0)
      {
        Size = Controls[0].Size;
      }
    }
  }
}
