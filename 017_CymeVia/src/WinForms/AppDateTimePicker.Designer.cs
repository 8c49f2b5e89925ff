namespace CymeVia.WinForms
{
  partial class AppDateTimePicker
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
      this.Core = new System.Windows.Forms.DateTimePicker();
      this.SuspendLayout();
      
      this.Core.Location = new System.Drawing.Point(19, 20);
      this.Core.Name = "Core";
      this.Core.Size = new System.Drawing.Size(128, 20);
      this.Core.TabIndex = 0;
      this.Core.ValueChanged += new System.EventHandler(this.value_changed);
      this.Core.VisibleChanged += new System.EventHandler(this.leave);
      this.Core.Leave += new System.EventHandler(this.leave);
      
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.Core);
      this.Name = "AppDateTimePicker";
      this.Size = new System.Drawing.Size(183, 103);
      this.Load += new System.EventHandler(this.load);
      this.ResumeLayout(false);
    }

    System.Windows.Forms.DateTimePicker Core;
  }
}
