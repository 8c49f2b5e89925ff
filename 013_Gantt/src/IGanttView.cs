/*
 * Contract between the Gantt grid and the data it shows. It covers scales, rows and columns, the
 * date range, row levels and subrows, drop effects, time periods, special dates, icons, keys and
 * actions, cell, row and period selection, deletion, successor rows and appending. The header code
 * in Gantt.Area reads TimeScales and DateRange from it.
 */
namespace Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using FLib;
    using NExtensions;
    using System.Windows.Forms;

    /// <summary>
    /// A date paired with the appearance it is shown with.
    /// </summary>
    public struct SpecialDate
    {
        public DateTime Date;
        /// <summary>
        /// Normal is another name for Current: a rest day as the calendar has it now.
        /// </summary>
        public enum EAppearance { Current, Added, Removed, Normal = Current };
        public EAppearance Appearance;
    }

    public interface IGanttView
    {
        /// <summary>
        /// Listed coarse to fine. The last element sets the layout and column widths in
        /// TimeScaleArea, and element n is the scale of header grid row n.
        /// </summary>
        IEnumerable<TimeScale> TimeScales { get; }
        IEnumerable<Object> Rows { get; }
        IEnumerable<IDataColumn> Columns { get; }

        void GetLayout();

        /// <summary>
        /// Item1 is the first date, which the date mappings in TimeScaleArea treat as X = 0.
        /// </summary>
        Tuple<DateTime, DateTime> DateRange { get; }

        int GetLevel(int nRow);
        bool ContainsSubrows(object identity);

        DragDropEffects GetDropEffect(int nRow, IDataObject data);

        IEnumerable<TimePeriod> GetTimePeriods(object identity);
        IEnumerable<SpecialDate> GetSpecialDates(DateTime start, DateTime end);

        Icon GetIcon(int nRow);

        void KeyDown(bool bGantt, KeyEventArgs e);
        void DoAction(int nRow, int nColumn);

        // time period - related selection
        void SelectPeriod(Option<Tuple<int, DateTime>> rowAndDate);
        Option<CellLocation> CurrentCell { get; }
        void RequestChangeCurrentCell(Option<CellLocation> newCurrentCell);

        // row - related selection
        Option<Object> CurrentRow { get; }
        void RequestChangeCurrentRow(Option<Object> newCurrentRow);
        IEnumerable<Object> SelectedRows { get; }
        void RequestSelectRows(IEnumerable<Object> rows);

        /// <summary>
        /// Keyed by row number, with the set of selected periods for each row.
        /// </summary>
        IDictionary<int, HashSet<TimePeriod>> SelectedPeriods { get; }
        void DeletePeriods(int nRow, IEnumerable<DateTime> startDates);

        IEnumerable<LinkRow> GetSuccessorRows(int nRow);
        object AppendRow(int nRow);
        Boolean RowExists(int nRow);

        Boolean AllowEdit { get; }
    }
}
