/*
 * Data for a drop onto the chart: the view, optional source and target rows and link endpoints,
 * and the dropped data.
 */
namespace Gantt
{
    using System.Windows.Forms;
    using FLib;

    public delegate void DropEventHandler(object sender, DropEventArgs e);

    public struct DropEventArgs
    {
        public IGanttView View;
        public Option<int> SourceRow;
        public Option<LinkEndpoint> SourceEndpoint;
        public Option<int> TargetRow;
        public Option<LinkEndpoint> TargetEndpoint;
        public IDataObject DroppedData;
    }
}
