/*
 * Pairs a data column with its DataGridViewColumn, deriving text alignment from the column's
 * sign-coded Alignment and keeping the grid width in step with measured content. Measurements feed
 * LastCalculatedMaxWidth, which only grows until reset to zero. The sentry's OnGet and OnSet calls
 * let the Visible's update delegate react when that value changes.
 */
using System;
using System.Windows.Forms;
using FLib;
using Dependency;
namespace Gantt
{
  /// <summary>
  /// The internal representation of a GanttGrid data column; also contains the current width information
  /// (which may change due to autosizing).
  /// </summary>
  class DataColumn
  {
    private const int MinimumWidth = 30;

    private readonly IDataColumn mColumn;
    private readonly DataGridViewColumn mGridColumn;
    private readonly TextFormatFlags mAlignment;
    private readonly Visible mWidth;

    // Used when calculating maximum widths.
    private int mLastCalculatedMaxWidth = 0;
    private readonly Independent mLastCalculatedMaxWidthSentry = new Independent();
    // Used during layouts.
    private readonly Independent<int> mCurrentMaximumWidth = new Independent<int>(0);

    public DataColumn(GanttGrid owner, IDataColumn column, DataGridViewColumn gridColumn)
    {
      mColumn = column;
      mGridColumn = gridColumn;
      // Zero centers the text, a positive value right-aligns it, and a negative value keeps the
      // default flags.
      if (column.Alignment == 0)
        mAlignment = TextFormatFlags.HorizontalCenter;
      else if (column.Alignment > 0)
        mAlignment = TextFormatFlags.Right;
      else
        mAlignment = TextFormatFlags.Default;
      mWidth = new Visible(new Update(
        delegate()
        {
          // Caps the measurement at the column maximum, then raises it to at least MinimumWidth:
          // 250 with a maximum of 200 gives 200, and 20 gives 30.
          int nNewWidth = Math.Min(LastCalculatedMaxWidth, column.MaximumWidth);
          // A zero measurement, such as right after a reset, leaves the width untouched.
          if (owner.AutoSizeColumns == true && 0 < LastCalculatedMaxWidth && mGridColumn.Width != nNewWidth)
          {
            // The width change runs inside the owner's DoDisablingEvents.
            owner.DoDisablingEvents(
              delegate()
              {
                mGridColumn.Width = Math.Max(nNewWidth, MinimumWidth);
              });
          }
        }));
    }

    public IDataColumn Column { get { return mColumn; } }
    public TextFormatFlags Alignment { get { return mAlignment; } }

    // Access to the last calculated value is restricted to this class.
    public int LastCalculatedMaxWidth
    {
      private get
      {
        mLastCalculatedMaxWidthSentry.OnGet();
        return mLastCalculatedMaxWidth;
      }
      set
      {
        mLastCalculatedMaxWidthSentry.OnSet();
        // Keeps only the running maximum, so setting 80 and then 60 leaves 80.
        if (mLastCalculatedMaxWidth < value)
          mLastCalculatedMaxWidth = value;
      }
    }
    public void ResetLastCalculatedMaxWidth()
    {
      mLastCalculatedMaxWidthSentry.OnSet();
      mLastCalculatedMaxWidth = 0;
    }
    public void OptimizeMaxWidth()
    {
      // Copies the measured maximum into the value used during layouts.
      mCurrentMaximumWidth.Value = LastCalculatedMaxWidth;
    }
  }
}
