/*
 * Describes one table column to the grid: identity, caption, width limit, type and alignment,
 * per-row value access, editing and appending, formatting, and validation with optional error
 * text.
 */
namespace Gantt
{
    using System;
    using FLib;

    public interface IDataColumn
    {
        String Identity { get; }

        String Caption { get; }
        int MaximumWidth { get; }
        Type DataType { get; }
        int Alignment { get; }
        object GetValue(int nRow);
        void SetValue(int nRow, object value);
        void InvokeCellEditor(int nRow);
        string FormatValue(object value);
        bool AllowEdit(int nRow);
        object AppendRow(int nRow);
        Option<String> ValidateAndReturnErrorText(Option<int> rowNumber, object value);
        bool IsButtonColumn { get; }
    }
}
