/*
 * Defines small data types for the Gantt control: a cell position, a link descriptor that
 * classifies its pair of endpoints, a test view that fills itself with random bars, and RowPair,
 * which ties a table-grid row to the matching chart-grid row under one shared tag. RowPair.Zip
 * pairs the two grids' rows by position, so it relies on both grids listing their rows in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FLib;

namespace Gantt
{
    public class CellLocation
    {
        public object Row;
        public int Column;
    }

    public struct LinkRow
    {
        public int SuccRow;
        public LinkEndpoint PredEndpoint;
        public LinkEndpoint SuccEndpoint;

        /// <summary>
        /// Each property tests one predecessor/successor endpoint combination, read predecessor
        /// first: StartFinish means the predecessor's Start is linked to the successor's Finish.
        /// </summary>
        public bool StartFinish { get { return PredEndpoint == LinkEndpoint.Start && SuccEndpoint == LinkEndpoint.Finish; } }
        public bool StartStart { get { return PredEndpoint == LinkEndpoint.Start && SuccEndpoint == LinkEndpoint.Start; } }
        public bool FinishStart { get { return PredEndpoint == LinkEndpoint.Finish && SuccEndpoint == LinkEndpoint.Start; } }
        public bool FinishFinish { get { return PredEndpoint == LinkEndpoint.Finish && SuccEndpoint == LinkEndpoint.Finish; } }
    }

    public class TestGanttView
    {
        private readonly List<List<Tuple<DateTime, DateTime>>> mBars = new List<List<Tuple<DateTime, DateTime>>>();

        /// <summary>
        /// Builds 100 rows of random bars whose years stay between StartYear and StartYear + 5.
        /// Within a row, each bar starts no earlier than the year the previous bar ended.
        /// </summary>
        public TestGanttView()
        {
            var random = new Random();
            int max = StartYear + 5;

            foreach(int i in Enumerable.Range(0, 100))
            {
                int min = StartYear;
                var lst = new List<Tuple<DateTime, DateTime>>();

                // random.Next(5) yields 0 to 4 bars per row. Example: min 2005, start 2007, then
                // end = 2007 + Next(3), so end is 2007, 2008 or 2009, and the next bar starts no
                // earlier than that year.
                for(int j = 0, n = random.Next(5); j < n; j++)
                {
                    int start = random.Next(min, max);
                    int end = start + random.Next(max - start);

                    min = end;

                    // random.Next(1, 12) gives months 1 to 11 only.
                    lst.Add(Tuple.Create(new DateTime(start, random.Next(1, 12), 1), new DateTime(end, random.Next(1, 12), 1)));
                }

                mBars.Add(lst);
            }
        }

        public int StartYear { get { return 2005; } }
        public int EndYear { get { return StartYear + 5; } }
        public IEnumerable<TimeScale> TimeScales { get { return new[] { TimeScale.Year, TimeScale.Quarter, TimeScale.Month }; } }
        public IEnumerable<object> Rows { get { yield break; } }
        public IList<string> Columns { get { return new[] { "A", "B", "C" }; } }
        public void GetValue(int nRowIndex, int nColumnIndex, out string strValue) { strValue = nRowIndex.ToString() + ":" + nColumnIndex.ToString(); }
        /// <summary>
        /// With 100 rows the divisor is 50, so rows 0 and 50 get level 0. Other rows cycle (i - 1)
        /// % 5 + 1, capped at 3: row 1 gets 1, row 3 gets 3, and row 4 gets min(4, 3) = 3.
        /// </summary>
        public int GetLevel(int nRowIndex) { return Math.Min(
            nRowIndex % (mBars.Count / 2) == 0 ? 0 : 
            (nRowIndex - 1) % 5 + 1, 3); }
        public DragDropEffects GetDropEffect(int nRow, IDataObject data) { return DragDropEffects.Link; }
        public IEnumerable<Tuple<DateTime, DateTime>> GetTimePeriods(int nRowIndex) { return mBars[nRowIndex]; }
        public void SelectPeriod(Option<Tuple<int, DateTime>> rowAndDate) { }

        /// <summary>
        /// Each read returns a new empty dictionary, so anything added to it is not kept.
        /// </summary>
        public IDictionary<int, HashSet<Tuple<DateTime, DateTime>>> SelectedPeriods
        {
            get
            {
                return new Dictionary<int, HashSet<Tuple<DateTime, DateTime>>>();
            }
        }
    }

    internal struct RowPair<TTag>
    {
        public readonly DataGridViewRow TableRow;
        public readonly DataGridViewRow GanttRow;

        public RowPair(DataGridViewRow tableRow, DataGridViewRow ganttRow)
        {
            TableRow = tableRow;
            GanttRow = ganttRow;
        }

        public RowPair(GanttGrid tableGrid, int nTableRow, GanttGrid ganttGrid, int nGanttRow)
        {
            TableRow = tableGrid.Rows[nTableRow];
            GanttRow = ganttGrid.Rows[nGanttRow];
        }

        /// <summary>
        /// Creates two fresh rows that share the same tag and frozen flag, so a pair can be
        /// inserted into both grids together.
        /// </summary>
        public RowPair(TTag tag, bool bFrozen)
        {
            TableRow = new DataGridViewRow
            {
                Tag = tag
            };

            TableRow.Frozen = bFrozen;

            GanttRow = new DataGridViewRow
            {
                Tag = tag
            };

            GanttRow.Frozen = bFrozen;
        }

        /// <summary>
        /// The tag is read only from the table row. This assumes both rows carry the same tag, as
        /// the tag constructor guarantees.
        /// </summary>
        public TTag Tag
        {
            get
            {
                return (TTag)TableRow.Tag;
            }
        }

        /// <summary>
        /// Enumerable.Zip pairs rows by position and stops at the shorter of the two sequences.
        /// </summary>
        public static IEnumerable<RowPair<TTag>> Zip(GanttGrid tableGrid, GanttGrid ganttGrid)
        {
            return tableGrid.GetRows<TTag>().Zip(ganttGrid.GetRows<TTag>(), (tr, gr) => new RowPair<TTag>(tr, gr));
        }
    }
}
