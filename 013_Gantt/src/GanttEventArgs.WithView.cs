/*
 * Event data for context-menu and delete-period handlers: the view, an optional row, date and time
 * scale, and a screen location.
 */
namespace Gantt
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using FLib;

    public delegate void ContextMenuEventHandler(object sender, GanttEventArgs e);
    public delegate void DeletePeriodEventHandler(object sender, GanttEventArgs e);

    public class GanttEventArgs : EventArgs
    {
        public readonly IGanttView View;
        public readonly Option<int> Row;
        public readonly Option<TimeScale> TimeScale;
        public readonly Option<DateTime> Date;
        public readonly Point GlobalLocation;

        /// <summary>
        /// The arguments take date before timeScale, the reverse of the field order.
        /// </summary>
        public GanttEventArgs(IGanttView view, Option<int> row, Option<DateTime> date, Option<TimeScale> timeScale, Point globalLocation)
        {
            View = view;
            Row = row;
            TimeScale = timeScale;
            Date = date;
            GlobalLocation = globalLocation;
        }
    }
}
