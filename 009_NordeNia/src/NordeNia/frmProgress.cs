/*
 * Lays out a fixed dialog of two caption-and-bar pairs above a row of three buttons, all placed by
 * one helper.
 */
using System.Drawing;
using System.Windows.Forms;
using CymeVia;
using CymeVia.WinForms;

namespace NordeNia
{
    /// <summary>
    /// Progress window; its controls are bound to vmProgress by name.
    /// </summary>
    [AutoManagedForm]
    public class frmProgress : AppForm
    {
        public frmProgress()
        {
            Name = "frmProgress";
            Text = "Выполнение";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // 420 wide leaves a 10-pixel margin on each side of the 400-wide rows; buttons at 140
            // end at 166, 14 above the bottom.
            ClientSize = new Size(420, 180);
            add(new AppLabel { Name = "ProgressPrimaryText" }, 10, 10, 400);
            add(new AppProgressBar { Name = "ProgressOverall" }, 10, 36, 400);
            add(new AppLabel { Name = "ProgressSecondaryText" }, 10, 70, 400);
            add(new AppProgressBar { Name = "ProgressPartial" }, 10, 96, 400);
            add(new AppButton { Name = "ProgressCancel", Text = "Отменить" }, 10, 140, 120);
            add(new AppButton { Name = "ProgressReport", Text = "Отчёт" }, 150, 140, 120);
            add(new AppButton { Name = "ProgressClose", Text = "Закрыть" }, 290, 140, 120);
        }

        /// <summary>
        /// Height is fixed at 26, so each bar (y 36 and 96) starts exactly where the label above it
        /// ends.
        /// </summary>
        private void add(Control c, int x, int y, int width)
        {
            c.SetBounds(x, y, width, 26);
            Controls.Add(c);
        }
    }
}
