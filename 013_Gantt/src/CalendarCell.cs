/*
 * Lets a DataGridView cell store and edit DateTime values through a short-format DateTimePicker:
 * the cell names the editing control type, the grid hosts it and calls InitializeEditingControl,
 * and the picker reports changes back by marking the current cell dirty.
 */
using System;
using System.Windows.Forms;
namespace Gantt
{
  public class CalendarCell : DataGridViewTextBoxCell
  {
    public CalendarCell() { }
    /// <summary>
    /// The format goes into the cell's own style and governs how the stored DateTime is shown.
    /// </summary>
    public CalendarCell(string frm) { Style.Format = frm; }
    public override Type EditType { get { return typeof(CalendarEditingControl); } }
    public override Type ValueType { get { return typeof(DateTime); } }
    public override object DefaultNewRowValue { get { return DateTime.Today; } }
    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
      base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
      var ctl = (CalendarEditingControl)DataGridView.EditingControl;
      var value = GetValue(rowIndex);
      // A null or non-DateTime value opens the picker on today's date instead of failing the cast.
      ctl.Value = value is DateTime ? (DateTime)value : DateTime.Today;
    }
  }

  class CalendarEditingControl : DateTimePicker, IDataGridViewEditingControl
  {
    bool valueChanged;
    public CalendarEditingControl() { Format = DateTimePickerFormat.Short; }
    public DataGridView EditingControlDataGridView { get; set; }
    public object EditingControlFormattedValue
    {
      get { return Value.ToShortDateString(); }
      // Only strings are taken; DateTime.Parse throws on text it cannot read, and values of other
      // types are ignored.
      set { if (value is string) Value = DateTime.Parse((string)value); }
    }
    public int EditingControlRowIndex { get; set; }
    public bool EditingControlValueChanged { get { return valueChanged; } set { valueChanged = value; } }
    public Cursor EditingPanelCursor { get { return base.Cursor; } }
    public bool RepositionEditingControlOnValueChange { get { return false; } }
    public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context) { return EditingControlFormattedValue; }
    public void ApplyCellStyleToEditingControl(DataGridViewCellStyle style)
    {
      Font = style.Font;
      CalendarForeColor = style.ForeColor;
      CalendarMonthBackground = style.BackColor;
    }
    public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
    {
      // Masking with KeyCode drops the Shift, Ctrl and Alt bits, so Shift+Left still matches a
      // case below.
      switch (key & Keys.KeyCode)
      {
        case Keys.Left: case Keys.Up: case Keys.Down: case Keys.Right:
        case Keys.Home: case Keys.End: case Keys.PageDown: case Keys.PageUp:
          return true;
        default:
          // Other keys stay with the picker only when the grid does not claim them.
          return !dataGridViewWantsInputKey;
      }
    }
    public void PrepareEditingControlForEdit(bool selectAll) { }
    protected override void OnValueChanged(EventArgs eventargs)
    {
      // Each change sets the flag and tells the grid the current cell is dirty, so the grid knows
      // the picker holds an edited value.
      valueChanged = true;
      EditingControlDataGridView.NotifyCurrentCellDirty(true);
      base.OnValueChanged(eventargs);
    }
  }
}
