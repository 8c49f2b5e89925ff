/*
 * Contract through which the grid hands one region's painting, formatting, key events, selection,
 * activation and context menu to an implementation such as TimeScaleArea, addressing cells by grid
 * row and column.
 */
namespace Gantt.Area
{
    using System.Drawing;
    using System.Windows.Forms;
    using FLib;

    interface IArea
    {
        void Paint(int nRow, int nColumn, Font font, DataGridViewCellPaintingEventArgs e);
        void FormatCell(int nRow, int nColumn, DataGridViewCellFormattingEventArgs fmt);
        void KeyDown(object sender, KeyEventArgs e, int nRow);
        void KeyUp(object sender, KeyEventArgs e, int nRow);

        bool Select(int nRow, int nColumn, Point location);
        bool Activate(int nRow, int nColumn, Point location);

        void ShowContextMenu(int nRow, int nColumn, Point globalLocation, Point localLocation);
    }
}
