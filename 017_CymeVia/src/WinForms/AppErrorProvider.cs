/*
 * Extends the WinForms ErrorProvider with a private component container, which either constructor
 * creates and which is disposed along with the provider when Dispose runs with disposing true.
 */
using ComponentModel = System.ComponentModel;

using Windows = System.Windows.Forms;

namespace CymeVia.WinForms
{
  public class AppErrorProvider : Windows.ErrorProvider 
  {
    ComponentModel.IContainer components;

    public AppErrorProvider()
    {
      InitializeComponent();
    }

    public AppErrorProvider(ComponentModel.IContainer container)
      : base(container)
    {
      InitializeComponent();
    }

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
      components = new ComponentModel.Container();
    }
  }
}
