/*
 * A DataGridView text cell that is edited with ctlCustomDropDownCell. It carries the control to
 * drop down and two callbacks, one for the cell value and one for drop-down visibility. The editor
 * reaches them through its Cell property. Values are strings, and new rows start with an empty
 * string.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;

namespace CymeVia.WinForms
{
  class CustomDropDownCell : DataGridViewTextBoxCell
  {    
    internal readonly Control DropDownControl;
    
    internal readonly Func<object> GetCellValue;
    
    internal readonly Func<bool> GetDropDownVisible;
    
    public CustomDropDownCell(Control dropDownControl, Func<object> getCellValue, Func<bool> getDropDownVisible)
    {
      DropDownControl = dropDownControl;
      
      GetCellValue = getCellValue;
      
      GetDropDownVisible = getDropDownVisible;
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
      base.InitializeEditingControl(
        rowIndex,
        initialFormattedValue,
        dataGridViewCellStyle);

      // EditType makes the grid host a ctlCustomDropDownCell. Assigning Cell builds the editor's
      // text binding, and CellBounds, in grid client coordinates, tells it where to open the
      // drop-down.
      var editor = DataGridView.EditingControl as ctlCustomDropDownCell;

      editor.Cell = this;

      editor.CellBounds = DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, false);

      editor.DisplayedValue = (Value != null) ? Value.ToString() : String.Empty;
    }
        
    public override Type EditType
    {
      get
      {
        return typeof(ctlCustomDropDownCell);
      }
    }
    
    public override Type ValueType
    {
      get
      {
        return typeof(string);
      }
    }
    
    public override object DefaultNewRowValue
    {
      get
      {
        return String.Empty;
      }
    }
  }
}
