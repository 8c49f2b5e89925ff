/*
 * A checklist dialog of users: built with those whose Id is in assigned already checked, closed
 * with OK or Cancel, and read through Checked after OK. The items are the User objects themselves,
 * shown by Caption, so Checked can cast them back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CADLib.AccessControl;

namespace App
{
    /// <summary>
    /// The users who do a work: the library's users, those assigned checked.
    /// </summary>
    public class frmWorkResources : Form
    {
        public readonly CheckedListBox Users = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };

        public frmWorkResources(IEnumerable<User> users, IEnumerable<int> assigned)
        {
            Text = "Исполнители";
            ClientSize = new Size(300, 300);
            Users.DisplayMember = "Caption";
            foreach (var user in users)
                Users.Items.Add(user, assigned.Contains(user.Id));
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Docking goes in reverse order, so cancel takes the right edge and OK sits to its
            // left.
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.AddRange(new Control[] { Users, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public IEnumerable<User> Checked => Users.CheckedItems.Cast<User>();
    }
}
