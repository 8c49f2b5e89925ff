/*
 * Lays out the connect dialog in code. The row and place helpers share a vertical cursor y: row
 * puts a label or other left control and a right control on one line and moves y down, while place
 * positions a control at the current y without moving it. The three buttons are placed after the
 * last row, so they share one line. The client height is derived from y at the end.
 */
using System.Drawing;
using System.Windows.Forms;
using CymeVia;
using CymeVia.WinForms;

namespace NordeNia
{
    /// <summary>
    /// Connect dialog; its controls are bound to vmDbConnect by name.
    /// </summary>
    [AutoManagedForm]
    public class frmDbConnect : AppForm
    {
        /// <summary>
        /// The top of the next row. It grows by height plus a 6-pixel gap after each row call.
        /// </summary>
        private int y = 10;

        public frmDbConnect()
        {
            Name = "frmDbConnect";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Both radio buttons share one ModelingName and differ only by ModelingParam.
            row(new AppRadioButton { ModelingName = "DbConnectServerType", ModelingParam = "MS", Text = "MS SQL Server" },
                new AppRadioButton { ModelingName = "DbConnectServerType", ModelingParam = "PG", Text = "PostgreSQL" });
            var server = new AppComboBox { Name = "DbConnectServer" };
            row(new Label { Text = "Сервер" }, server);
            row(new AppLabel { Name = "DbConnectPortLabel", Text = "Порт" }, new AppNumericUpDown { Name = "DbConnectPort", Maximum = 65535 });
            row(new Label { Text = "База данных" }, new AppComboBox { Name = "DbConnectDatabase" });
            row(new AppRadioButton { Name = "DbConnectOSAuth", Text = "Вход ОС" }, new AppRadioButton { Name = "DbConnectDbmsAuth", Text = "Вход СУБД" });
            row(new AppLabel { Name = "DbConnectUserLabel", Text = "Пользователь" }, new AppTextBox { Name = "DbConnectUser" });
            row(new AppLabel { Name = "DbConnectPasswordLabel", Text = "Пароль" }, new AppTextBox { Name = "DbConnectPassword" });
            row(null, new AppCheckBox { Name = "DbConnectRouterWithSameCredentials", Text = "Подключаться к маршрутизатору с теми же учётными данными" });
            row(new AppLabel { Name = "DbConnectOdbcLabel", Text = "ODBC" }, new AppCheckBox { Name = "DbConnectOdbc", Text = "" });
            // An 80-pixel row, taller than the default of 28.
            row(new AppPictureBox { Name = "DbConnectGraphicMessage" }, new AppLabel { Name = "DbConnectMessage" }, 80);
            // The buttons are positioned at the current y and do not advance it.
            place(new AppButton { Name = "DbConnectAccept", Text = "OK" }, 10, 80);
            place(new AppButton { Name = "DbConnectAcceptNoRename", Text = "OK/Открыть без переименования" }, 95, 225);
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            place(cancel, 325, 85);
            CancelButton = cancel;
            // With y past the last row, adding 38 leaves room for the 28-pixel button line plus a
            // 10-pixel margin.
            ClientSize = new Size(420, y + 38);
            // A radio button that takes the first focus checks itself, which would reset the server type.
            ActiveControl = server;
        }

        /// <summary>
        /// Puts the first control (if any) in the left column and the second to its right.
        /// </summary>
        private void row(Control left, Control right, int height = 28)
        {
            if (left != null)
                place(left, 10, 120, height);
            place(right, 135, 275, height);
            // The 6 added to the height is the gap between rows.
            y += height + 6;
        }

        private void place(Control c, int x, int width, int height = 28)
        {
            c.SetBounds(x, y, width, height);
            Controls.Add(c);
        }
    }
}
