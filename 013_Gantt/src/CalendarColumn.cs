/*
 * Defines a grid column whose cell template is a CalendarCell, built either without arguments or
 * with the given string passed to the CalendarCell constructor; the template setter rejects any
 * non-null cell that fails the CalendarCell type check.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
namespace Gantt
{
  public class CalendarColumn : DataGridViewColumn
  {
    public CalendarColumn() : base(new CalendarCell()) { }
    public CalendarColumn(string frm) : base(new CalendarCell(frm)) { }
    public void setValue(string frm)
    {
      // Stores the string as the template cell's Value instead of building a new CalendarCell from
      // it.
      this.CellTemplate.Value = frm;
    }
    public override DataGridViewCell CellTemplate
    {
      get
      {
        return base.CellTemplate;
      }
      set
      {
        // Ensure that the cell used for the template is a CalendarCell.
        if (value != null &&
            !value.GetType().IsAssignableFrom(typeof(CalendarCell)))
        {
          throw new InvalidCastException("Must be a CalendarCell");
        }
        base.CellTemplate = value;
      }
    }
  }
}
