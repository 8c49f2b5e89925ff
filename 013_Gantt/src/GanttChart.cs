/*
 * Hosts two GanttGrids in a split container: a table grid in the first panel and a chart grid in
 * the second. Assigning View wires both grids to the same IGanttView and rebuilds the Visible
 * objects that refresh the time-scale rows, the data rows and the current-date display. Rows are
 * kept as pairs: updateRowList inserts or removes the same objects at matching positions in both
 * grids, with time-scale rows first and data rows after them. A global row index is therefore
 * TimeScaleCount plus the data-row index. The grids report context menus, drops, deletions and
 * scrolling back through the internal On* methods, which raise this control's events or sync the
 * other grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dependency;
using DependencyCollections;
using FLib;
using CymeVia;
using CymeVia.WinForms;
using NExtensions;
using Gantt.Area;

namespace Gantt
{
    public partial class GanttChart : AppControl, IControl
    {
        [Category("GanttChart")]
        public event ContextMenuEventHandler ShowContextMenu;

        [Category("GanttChart")]
        public event DropEventHandler Drop;

        [Category("GanttChart")]
        public event DeletePeriodEventHandler DeletePeriod;

        /// <summary>
        /// The setter drops the time of day and clamps the date into DateRange. Example: with a
        /// range of 2005-01-01 to 2010-01-01, setting 2012-03-05 stores 2010-01-01.
        /// CurrentDateChanged is raised only when SetValue returns true and there are subscribers.
        /// </summary>
        [Browsable(false)]
        public DateTime CurrentDate
        {
            get
            {
                return m_currentDate;
            }
            set
            {
                var dateRange = DateRange;

                if(m_currentDate.SetValue(value.Date.Max(dateRange.Item1).Min(dateRange.Item2)) &&
                   CurrentDateChanged != null)
                   CurrentDateChanged(this, EventArgs.Empty);
            }
        }

        [Category("GanttChart")]
        public event EventHandler CurrentDateChanged;

        /// <summary>
        /// The date starts at DateTime.Now with its time of day, because only the setter strips the
        /// time.
        /// </summary>
        private readonly Independent<DateTime> m_currentDate = IndependentHelpers.ToIndependent(DateTime.Now);
        private readonly Independent<IGanttView> mView = new Independent<IGanttView>(null);
        private readonly Independent<eChartPart> chartPartVisibility = IndependentHelpers.ToIndependent(eChartPart.Both);
        /// <summary>
        /// These Visible fields stay null until View is set. The height ones are the exception,
        /// since the constructor creates them. GetRows therefore needs View to have been assigned
        /// first.
        /// </summary>
        private Visible mTimeScaleRows;
        private Visible mDataRows;
        private Visible mTableHeight;
        private Visible mGanttHeight;
        private Visible mUpdateCurrentDateDisplay;
        private Visible autoSizeColumns;
        private readonly Independent<eOrientation> orientation;
				
        public GanttChart()
        {
            InitializeComponent();

            mTableHeight = new Visible(() => updateGridHeight(tableGrid, splitContainerMain.Panel1, ganttGrid));
            mGanttHeight = new Visible(() => updateGridHeight(ganttGrid, splitContainerMain.Panel2, tableGrid));
            // The designer's split orientation seeds the value: Horizontal maps to Stack, and
            // anything else maps to default(eOrientation).
            orientation = IndependentHelpers.ToIndependent(splitContainerMain.Orientation == System.Windows.Forms.Orientation.Horizontal ? eOrientation.Stack : default(eOrientation));
        }

        public eOrientation Orientation
        {
            get
            {
                return orientation;
            }
            // Stack puts the panels above each other (Horizontal splitter). Every other value puts
            // them side by side (Vertical).
            set
            {
                orientation.Value = value;

                if(value == eOrientation.Stack)
                    splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
                else
                    splitContainerMain.Orientation = System.Windows.Forms.Orientation.Vertical;
            }
        }

        public eChartPart ChartPartVisibility
        {
            get
            {
                return chartPartVisibility;
            }
            // c1 collapses the table panel and c2 collapses the chart panel. Table keeps only the
            // table, Graph keeps only the chart, and None collapses both.
            set
            {
                chartPartVisibility.Value = value;
                bool c1 = false, c2 = false;

                switch(value)
                {
                    case eChartPart.None: c1 = c2 = true; break;
                    case eChartPart.Table: c2 = true; break;
                    case eChartPart.Graph: c1 = true; break;
                    case eChartPart.Both: break;
                }

                splitContainerMain.Panel1Collapsed = c1;
                splitContainerMain.Panel2Collapsed = c2;
            }
        }

        /// <summary>
        /// Scrolls only when the current date is outside the visible band and its abscissa is not
        /// negative, then centers it. Example: abscissa 1500, width 600 and offset 0 give offset
        /// max(0, 1500 - 300) = 1200. The grid is repainted in every case.
        /// </summary>
        private void updateCurrentDateDisplay()
        {
            int currentAbscissa = TimeScaleArea.AbscissFromDate(m_currentDate, true);
            int xRange = ganttGrid.Width;
            int currentOffset = ganttGrid.HorizontalScrollingOffset;

            if(currentAbscissa < currentOffset || currentAbscissa > currentOffset + xRange)
                if(currentAbscissa >= 0)
                    ganttGrid.HorizontalScrollingOffset = Math.Max(0, currentAbscissa - xRange / 2);

            ganttGrid.Invalidate();
        }
        
        public IList<string> ShortDaysOfWeek
        {
            get
            {
                return ganttGrid.ShortDaysOfWeek;
            }
            // The incoming list is copied with ToList before it is stored.
            set
            {
                ganttGrid.ShortDaysOfWeek = value.ToList();
            }
        }

        private void load(object sender, EventArgs e)
        {
            splitContainerMain.Dock = DockStyle.Fill;
        }
        
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IGanttView View
        {
            get
            {
                return mView.Value;
            }
            // New Visible objects are built for each assigned view. The table grid is set up
            // before the chart grid, which receives it along with a callback that reads the table
            // grid's current cell each time it is called.
            set
            {
                mView.Value = value;

                mTimeScaleRows = new Visible(updateTimelineRowList);
                mDataRows = new Visible(updateDataRowList);
                tableGrid.SetTableView(value, ganttGrid);

                // ReSharper disable once ArrangeLambdaBodyInBraces
                Func<int> getCurrentColumn = () => GanttGrid.GetCurrentColumn(tableGrid.CurrentCell);

                ganttGrid.SetGanttView(value, tableGrid, getCurrentColumn);
                mUpdateCurrentDateDisplay = new Visible(updateCurrentDateDisplay);
            }
        }

        public bool AutoSizeColumns
        {
            get
            {
                return tableGrid.AutoSizeColumns;
            }
            set
            {
                tableGrid.AutoSizeColumns = value;
            }
        }
        
        public void ResetMaximumColumnWidths()
        {
            tableGrid.ResetMaximumColumnWidths();
        }
        
        internal void OnContextMenu(GanttGrid sender, Option<int> row, Option<DateTime> date, Option<TimeScale> timeScale, Point location)
        {
            if(ShowContextMenu != null)
                ShowContextMenu(sender, new GanttEventArgs(row, date, timeScale, location));
        }
                
        /// <summary>
        /// Handlers may set NewObjectString on the arguments. After all handlers run, it is copied
        /// to the table grid, and only when at least one handler is attached.
        /// </summary>
        internal void OnDrop(Option<int> row, Option<DateTime> date, Point location, IDataObject data)
        {
            if(Drop != null)
            {
                var args = new DropEventArgs(row, date, location, data);

                Drop(this, args);
                
                tableGrid.NewObjectString = args.NewObjectString;
            }
        }
        
        /// <summary>
        /// Deletion carries no time scale, so None is passed in its place.
        /// </summary>
        internal void OnDeletePeriod(Option<int> row, Option<DateTime> date, Point location)
        {
            if(DeletePeriod != null)
                DeletePeriod(this, new GanttEventArgs(row, date, None<TimeScale>.Value, location));
        }
        
        /// <summary>
        /// Vertical scrolling is mirrored only when the grids sit side by side and both are
        /// visible. Stacked grids scroll independently.
        /// </summary>
        internal void OnScroll(GanttGrid grid)
        {
            eChartPart visibility = ChartPartVisibility;

            if(Orientation != eOrientation.Stack && visibility == eChartPart.Both)
            {
                GanttGrid otherGrid = ((grid == tableGrid ? ganttGrid : tableGrid));

                otherGrid.SyncScrollWith(grid);
            }
        }

        internal DataArea DataArea
        {
            get
            {
                return tableGrid.DataArea;
            }
        }

        internal TimeScaleArea TimeScaleArea
        {
            get
            {
                return ganttGrid.TimeScaleArea;
            }
        }

        /// <summary>
        /// The chart area's range takes priority, then the view's range. If neither exists, the
        /// range is the single instant now to now.
        /// </summary>
        public Tuple<DateTime, DateTime> DateRange
        {
            get
            {
                var now = DateTime.Now;

                if(ganttGrid.GanttArea != null)
                    return ganttGrid.GanttArea.DateRange;

                if(mView.Value != null)
                    return mView.Value.DateRange;

                return NExtensions.TupleExtensions.Tuple(now, now);
            }
        }

        /// <summary>
        /// Enumerates View.TimeScales on every call, so View must not be null.
        /// </summary>
        internal int TimeScaleCount
        {
            get
            {
                return mView.Value.TimeScales.Count();
            }
        }

        /// <summary>
        /// Example: with 3 time scales, global row 5 is data row 2, and GlobalDataRowIndex(2) maps
        /// back to 5.
        /// </summary>
        internal int DataRowIndex(int nRow)
        {
            return nRow - TimeScaleCount;
        }

        public int LocalRowIndex(int nGlobalRow)
        {
            return DataRowIndex(nGlobalRow);
        }

        internal int GlobalDataRowIndex(int nLocalDataRow)
        {
            return TimeScaleCount + nLocalDataRow;
        }
        
        internal void GetRows()
        {
            mDataRows.OnGet();
        }

        public void ExpandDataRow(int nDataRow, bool bExpand, bool bRecurse)
        {
            tableGrid.ExpandDataRow(nDataRow, bExpand, bRecurse, ganttGrid);
        }

        internal void ExpandCurrentRow(bool bExpand, bool bRecurse)
        {
            tableGrid.ExpandCurrentRow(bExpand, bRecurse, ganttGrid);
        }

        /// <summary>
        /// The argument is ignored. Both heights are recomputed, chart grid first.
        /// </summary>
        internal void UpdateOtherGridHeight(GanttGrid g)
        {
            mGanttHeight.OnGet();
            mTableHeight.OnGet();
        }

        /// <summary>
        /// otherHasOrHadHorizBar is true when both grids agree on having or lacking a horizontal
        /// scroll bar. Only when g lacks one, the other grid has one, and the grids sit side by
        /// side is g limited to a horizontal bar. In that case its panel is padded at the bottom by
        /// the other grid's bar height, so the two grids end at the same height.
        /// </summary>
        private void updateGridHeight(GanttGrid g, Control container, GanttGrid other)
        {
            eOrientation o = Orientation;
            bool otherHasOrHadHorizBar = (other.HorizontalScrollBarHeight != 0) == (g.HorizontalScrollBarHeight != 0);

            if(g.HorizontalScrollBarHeight != 0 || otherHasOrHadHorizBar || o == eOrientation.Stack)
            {
                container.Padding = new Padding(0, 0, 0, 0);
                g.ScrollBars = ScrollBars.Both;
            }
            else
            {
                g.ScrollBars = ScrollBars.Horizontal;
                container.Padding = new Padding(0, 0, 0, other.HorizontalScrollBarHeight);
            }
        }

        private class Configurator : CommonConfigurator<GanttChart>
        {
            /// <summary>
            /// The get callback is wrapped in a Visible that writes its result to AutoSizeColumns.
            /// The object is kept in the autoSizeColumns field.
            /// </summary>
            public override void auto_size_columns(Func<bool> get)
            {
                // ReSharper disable once ArrangeRedundantParentheses
                Control.autoSizeColumns = new Visible(() => Control.AutoSizeColumns = get());
            }
        }

        public override ControlConfigurator GetConfigurator()
        {
            return new Configurator
            {
                Control = this
            };
        }
        
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Time-scale rows start at index 0 in both grids, use the TimeScale itself as their tag,
        /// and are frozen.
        /// </summary>
        private void updateTimelineRowList()
        {
            updateRowList(0, 0, View.TimeScales, tag => tag, timeScale => timeScale, true);
        }

        /// <summary>
        /// Data rows are placed after each grid's own count of time-scale rows. Each one is tagged
        /// with a RowState whose Identity is the view object.
        /// </summary>
        private void updateDataRowList()
        {
            updateRowList(tableGrid.CountTimeScaleRows(), ganttGrid.CountTimeScaleRows(), View.Rows,
                tag => tag.Identity, workItem => new RowState(ganttGrid) { Identity = workItem }, false);
        }

        /// <summary>
        /// t and g offset positions in the table grid and chart grid. Any edit in progress is
        /// cancelled first. The update then runs with both grids disabled and chart painting
        /// suspended, so rows in the two grids are added and removed as pairs.
        /// </summary>
        private void updateRowList<TObj, TTag>(int t, int g, IEnumerable<TObj> objects, Func<TTag, TObj> getObj, Func<TObj, TTag> createTag, bool bFrozen)
        {
            tableGrid.GetColumns();
            ganttGrid.GetColumns();

            if(tableGrid.IsCurrentCellInEditMode)
                tableGrid.CancelEdit();

            // ReSharper disable ArgumentsStyleOther
            // ReSharper disable ArgumentsStyleNamedExpression
            tableGrid.WithControlDisabled(() => 
            ganttGrid.WithPaintDisabled(() =>
            ganttGrid.WithControlDisabled(()=>
            DependentList.StableUpdate(0, objects, obj => obj, RowPair<TTag>.Zip(tableGrid, ganttGrid),
                                       rowPair => getObj(rowPair.Tag),
                                       obj => new RowPair<TTag>(createTag(obj), bFrozen),
                                       pos => new RowPair<TTag>(tableGrid, pos + t, ganttGrid, pos + g),
                                       (pos, rowPair) =>
                                       {
                                           // The same position shifted by each grid's offset keeps
                                           // the table row and the chart row of a pair aligned.
                                           tableGrid.Rows.Insert(pos + t, rowPair.TableRow);
                                           ganttGrid.Rows.Insert(pos + g, rowPair.GanttRow);
                                       },
                                       rowPairs =>
                                       {
                                           // Pairs are ordered by table row index and removed from
                                           // the last one upward. Two pairs with the same table
                                           // index would make SortedList.Add throw.
                                           var sortedList = new SortedList<int, RowPair<TTag>>();

                                           foreach(var rowPair in rowPairs)
                                               sortedList.Add(rowPair.TableRow.Index, rowPair);

                                           for(int i = sortedList.Values.Count; --i >= 0;)
                                           {
                                               tableGrid.Rows.Remove(sortedList.Values[i].TableRow);
                                               ganttGrid.Rows.Remove(sortedList.Values[i].GanttRow);
                                           }
                                       }))));

            // ReSharper restore ArgumentsStyleOther
            // ReSharper restore ArgumentsStyleNamedExpression

            tableGrid.Focus();
        }
    }
}
