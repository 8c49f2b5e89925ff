namespace CymeVia.WinForms
{
  partial class frmCustomDropDown
  {
    System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      
      base.Dispose(disposing);
    }

    void InitializeComponent()
    {
      this.SuspendLayout();
      
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 261);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "frmCustomDropDown";
      this.Text = "frmCustomDropDown";
      this.ResumeLayout(false);
    }
  }
}
