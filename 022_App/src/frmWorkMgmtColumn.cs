/*
 * A fixed dialog laid out by hand with a title label, caption and system-name boxes, a type list,
 * and accept and cancel buttons. The App controls' Names tie them to frmWorkMgmt.Works, which
 * supplies their text and state and takes their changes; the plain labels and the cancel button
 * are unbound.
 */
using System.Drawing;
using System.Windows.Forms;
using CymeVia;
using CymeVia.WinForms;

namespace App
{
    /// <summary>
    /// The custom column dialog; its controls are bound by name to frmWorkMgmt.Works.
    /// </summary>
    [AutoManagedForm]
    public class frmWorkMgmtColumn : AppForm
    {
        public frmWorkMgmtColumn()
        {
            Name = "frmWorkMgmtColumn";
            Text = "Столбец";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(400, 170);
            add(new AppLabel { Name = "workmgmtcustomattribute" }, 10, 10, 380);
            add(new Label { Text = "Заголовок" }, 10, 44, 120);
            add(new AppTextBox { Name = "workmgmtcustomattributecaption" }, 135, 40, 255);
            add(new Label { Text = "Системное имя" }, 10, 78, 120);
            add(new AppTextBox { Name = "workmgmtcustomattributesysname" }, 135, 74, 255);
            add(new Label { Text = "Тип" }, 10, 112, 120);
            add(new AppComboBox { Name = "workmgmtcustomattributedatatype", DropDownStyle = ComboBoxStyle.DropDownList }, 135, 108, 255);
            // It closes the dialog with OK; Works keeps it disabled until both boxes hold
            // non-blank text.
            add(new AppButton { Name = "workmgmtcustomattributeaccept", DialogResult = DialogResult.OK }, 200, 140, 90);
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            add(cancel, 300, 140, 90);
            CancelButton = cancel;
        }

        private void add(Control c, int x, int y, int width)
        {
            // Every control gets the same height, 26; x, y and width are in client pixels.
            c.SetBounds(x, y, width, 26);
            Controls.Add(c);
        }
    }
}
