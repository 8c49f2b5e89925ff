using System;
using System.Drawing;
using System.Windows.Forms;
using FLib;
namespace Gantt
{
  public delegate void ContextMenuEventHandler(object sender, GanttEventArgs e);
  public delegate void DeletePeriodEventHandler(object sender, GanttEventArgs e);
  public delegate void DropEventHandler(object sender, DropEventArgs e);

  /// <summary>
  /// Represents event information to be sent along with GanttGrid events.
  /// </summary>
  public class GanttEventArgs : EventArgs
  {
    /// <summary>
    /// Each value is optional, since a click or drop can fall outside any row, date or time scale.
    /// </summary>
    private readonly Option<int> mRow;
    private readonly Option<DateTime> mDate;
    private readonly Option<TimeScale> mTimeScale;
    private readonly Point mLocation;

    public GanttEventArgs(Option<int> nRow, Option<DateTime> date, Option<TimeScale> timeScale, Point location)
    {
      this.mRow = nRow;
      this.mDate = date;
      this.mTimeScale = timeScale;
      this.mLocation = location;
    }
    public Option<int> Row { get { return this.mRow; } }
    public Option<DateTime> Date { get { return this.mDate; } }
    public Option<TimeScale> TimeScale { get { return this.mTimeScale; } }
    /// <summary>
    /// Gets the coordinates of the mouse relative to the GanttGrid control, as returned by Control.MousePosition.
    /// </summary>
    public Point Location { get { return this.mLocation; } }

    public override string ToString()
    {
      // A missing date prints as an empty string, so the text still starts with the row.
      return string.Format("Row {0}; {1}", this.Row, this.Date.Select(d => d.ToString(), ""));
    }
  }

  /// <summary>
  /// Represents event information to be sent along with GanttGrid events.
  /// </summary>
  public class DropEventArgs : GanttEventArgs
  {
    private readonly System.Windows.Forms.IDataObject mData;

    public DropEventArgs(Option<int> row, Option<DateTime> date, Point location, System.Windows.Forms.IDataObject data)
      : base(row, date, None<TimeScale>.Value, location)
    {
      this.mData = data;
    }
    public System.Windows.Forms.IDataObject Data { get { return this.mData; } }
    /// <summary>
    /// Settable by handlers after the event is raised; nothing sets it in this constructor.
    /// </summary>
    public string NewObjectString { get; set; }

    public override string ToString()
    {
      return string.Format("Row {0}; {1}; {2}", this.Row, this.Date.Select(d => d.ToString(), ""), this.Data);
    }
  }
}
