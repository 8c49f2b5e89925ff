/*
 * Adapts a work-management model to a Gantt grid: it flattens the work tree into rows, supplies
 * columns, bars, links and selection, and sends edits back to the model. The row list is built
 * depth-first from the model roots. The row-number map is built from that list and also fills each
 * row's predecessor text. Mode decides whether actual or planned periods are used. Edits to
 * planned periods, links and rest days are first recorded in IndependentModification. They are
 * applied at once when no dependent periods move, auto-committed according to Correction, or
 * otherwise left pending in Planned mode until a commit or cancel method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common;
using CoSql;
using CADLibKernel;
using Dependency;
using DependencyCollections;
using Gantt;
using FLib;
using NAlgorithms;
using CymeVia;
using NExtensions;

namespace CADLibWorkMgmt
{
  public class WorkGanttView : IGanttView
  {
    /// <summary>
    /// getLayout is only called through GetLayout. isVisible gates whether the Visible callback
    /// loads a project at all.
    /// </summary>
    public WorkGanttView(WorkMgmtModel model, Action getLayout, Func<bool> isVisible)
    {
      mModel = model;
      mGetLayout = getLayout;

      // makeRowNumbers reads mWorkItems.Value, so the row map is derived from this list and is
      // rebuilt from it.
      mWorkItems = new Dependent<IList<ItemView>>(makeItemsHierList);
      mRowNumbers = new Dependent<Dictionary<IWorkItem, int>>(makeRowNumbers);
      // Maps each correction mode except Ask to its commit method. The auto-commit branches look
      // up the current Correction here, and canAutoCommit rules Ask out first, so the lookup
      // always finds an entry.
      var actions = new Dictionary<ECorrection, Action>
      {
        { ECorrection.MoveTasks, CommitPeriodMove },
        { ECorrection.CorrectLags, CommitLagCorrection},
        { ECorrection.DoNotCorrectLags, CommitNoPeriodMoveNoLagCorrection}
      };
      mAutoCorrection = actions;

      mPercentCompleteColumn = new Columns.PercentComplete(this);
      mTaskResourcesColumn = new Columns.TaskResources(this);

      // These are the system columns in display order. Task resources is deliberately last, which
      // SystemAttributeCount relies on. makeColumns drops the percent-complete column outside
      // actual periods.
      mSysColumns = new IDataColumn[] {
        new Columns.Code(this),
        new Columns.Name(this),
        new Columns.StartDate(this),
        new Columns.EndDate(this),
        new Columns.Duration(this),
        new Columns.TaskPredecessors(this),
        mPercentCompleteColumn,
        mTaskResourcesColumn
      };

      mColumns = new Dependent<IList<IDataColumn>>(makeColumns);
      // When it runs, this callback lets the model check for a reload. Then, only if storage is
      // open and the host reports the view visible, it loads the current project from the project
      // view model, or clears the model when there is none.
      loadedModel = new Visible(() => {
        Model.CheckReload();
        if (Model.Storage.IsOpen) {
          if (isVisible()) {
            var curProj = Main
              .GetViewModel<ViewModels.vmWorkProject>(true)
              .CurrentProject.FirstOrError;
            if (curProj != null) {
              Model.Load(curProj);
            }
            else {
              Model.Clear();
            }
          }
        }
      });


      // updateCustomColumns keeps mCustomColumns in step with the model's custom attributes.
      // CustomColumns calls OnGet on this sentry before returning the list.
      mCustomColumnsSentry = new Dependent(updateCustomColumns);
    }

    public void Redraw()
    {
      // Marks the redraw sentry as changed. Anything that called GetRedraw is then treated as out
      // of date.
      redraw.OnSet();
    }

    public void GetRedraw()
    {
      // Registers a read of the redraw sentry so the caller is refreshed after each Redraw.
      redraw.OnGet();
    }

    public WorkMgmtModel Model { get { return mModel; } }

    readonly Independent<EMode> mMode = new Independent<EMode>(EMode.Actual);

    public EMode Mode
    {
      get { return mMode.Value; }
      set { mMode.Value = value; }
    }

    public EPeriods Periods
    {
      // The two "Plus" modes fold into their base kind: ActualPlus edits actual periods and
      // PlannedPlus edits planned ones.
      get { return (Mode == EMode.Actual || Mode == EMode.ActualPlus) ? EPeriods.Actual : EPeriods.Planned; }
    }

    readonly Independent<ECorrection> mCorrection = new Independent<ECorrection>(ECorrection.Ask);

    public bool PendingUpdate
    {
      get
      {
        // This is true while recorded independent changes would move other periods. DateRange,
        // GetTimePeriods and the Request* methods branch on it.
        return Model.IndependentModification.HasDependentChangedPeriods;
      }
    }

    public IEnumerable<Gantt.SpecialDate> GetSpecialDates(DateTime start, DateTime end)
    {
      // Special dates are produced only when TimeScale compares at or above Day; otherwise the
      // result is empty. The result chains three sources without de-duplication: calendar holidays
      // (Normal), pending added rest days (Added) and pending removed rest days (Removed).
      if (TimeScale >= TimeScale.Day)
      {
        return DateTimeExtensions.Days(start, end).Where(mModel.WorkCalendar.IsHoliday).Select(d => new Gantt.SpecialDate
        {
          Date = d,
          Appearance = Gantt.SpecialDate.EAppearance.Normal
        }).Concat(Model.IndependentModification.AddedRestdays(start, end).Select(d => new Gantt.SpecialDate
        {
          Date = d,
          Appearance = Gantt.SpecialDate.EAppearance.Added
        })).Concat(Model.IndependentModification.RemovedRestdays(start, end).Select(d => new Gantt.SpecialDate
        {
          Date = d,
          Appearance = Gantt.SpecialDate.EAppearance.Removed
        }));
      }
      else
        return Empty<SpecialDate>.Seq;
    }

    public Option<IWorkItem> CurrentItem
    {
      get
      {
        // Returns None when no model is loaded. Otherwise it casts the current cell's row object
        // to IWorkItem.
        return Model.IsLoaded ?
          CurrentCell.SelectOrNone(cell => (IWorkItem)cell.Row)
          : None<IWorkItem>.Value;
      }
    }

    public Option<int> CurrentRowIndex
    {
      get
      {
        // Looks the item up in the row map, whose indexer throws if the item is no longer shown.
        return CurrentItem.SelectOrNone(item => GetItemRow(item));
      }
    }

    public IWorkItem GetItem(int nRow)
    {
      // Indexes the flattened list directly, so an out-of-range row throws. RowExists is the
      // bounds check.
      return mWorkItems.Value[nRow].Item;
    }

    public ItemView GetItemView(int nRow)
    {
      return mWorkItems.Value[nRow];
    }

    public IWorkItem GetWork(int nRow)
    {
      return GetItem(nRow);
    }

    public void AttachObjects(int nRow, IEnumerable<CLibObjectInfo> libObjects)
    {
      // The row must hold a Work; a period row fails the cast.
      Model.AttachObjects((Work)GetItem(nRow), libObjects);
    }

    public IPeriodsCollection CurrentPeriods(IWorkItem item)
    {
      switch (Periods)
      {
        case EPeriods.Actual: return item.ActualPeriods;
        default: return item.PlannedPeriods;
      }
    }

    public IPeriodsCollection EffectivePeriods(IWorkItem item)
    {
      return (Periods == EPeriods.Actual) ? item.ActualPeriods : item.PlannedPeriods;
    }

    static IPeriodsCollection getActualPeriods(IWorkItem item)
    {
      return item.ActualPeriods;
    }

    static IPeriodsCollection getPlannedPeriods(IWorkItem item)
    {
      return item.PlannedPeriods;
    }

    public int SystemAttributeCount
    {
      get
      {
        switch (Mode)
        {
          case EMode.Actual:
            // The count runs up to and including the task resources column. With all system
            // columns shown this is 8; when makeColumns removes percent complete it is 7.
            return Columns.ToList().IndexOf(mTaskResourcesColumn) + 1;
          default:
            return Columns.ToList().IndexOf(mTaskResourcesColumn) + 1;
        }
      }
    }

    public void Delete(int nRow)
    {
      GetItem(nRow).Delete(mModel);
    }

    public int GetItemRow(IWorkItem item)
    {
      // Uses the dictionary indexer, so an item missing from the current rows raises
      // KeyNotFoundException.
      return mRowNumbers.Value[item];
    }

    readonly Independent mSelectedPeriodsSentry = new Independent();

    /// <summary>
    /// Keyed by row index. SelectPeriod stores at most one period per row.
    /// </summary>
    Dictionary<int, IPeriod> mSelectedPeriods = new Dictionary<int, IPeriod>();

    public Dictionary<int, IPeriod> GetSelectedPeriods()
    {
      // Registers the read, then returns the live dictionary, which SelectPeriod clears and
      // refills in place.
      mSelectedPeriodsSentry.OnGet();
      return mSelectedPeriods;
    }

    public void DeletePeriods(int nRow, IEnumerable<DateTime> startDates)
    {
      // Periods are matched to startDates by exact Start. ToList collects them all before any
      // deletion begins.
      CurrentPeriods(GetItem(nRow)).Join(startDates, p => p.Start, start => start, (p, start) => p)
        .ToList().Iter(mModel.DeletePeriod);
    }

    /// <summary>
    /// The current item moves up only when the model allows it. A resulting item becomes the
    /// current row and keeps the current column.
    /// </summary>
    public void MoveCurrentItemUpLevel()
    {
      CurrentRowIndex
        .SelectOrNone(GetItem)
        .Do(item =>
        {
          if (Model.CanMoveItemUpLevel(item))
          {
            item
              .MoveUpLevel(Model, CurrentPeriods)
              .Do(newItem => RequestChangeCurrentRow(((object)newItem).ToOption()));
          }
        });
    }

    public void MoveCurrentItemDownLevel()
    {
      CurrentRowIndex
        .SelectOrNone(GetItem)
        .Do(item =>
        {
          // Same flow as moving up a level, except the item itself decides whether the move down
          // is allowed.
          if (item.CanMoveDownLevel(Model))
          {
            item
              .MoveDownLevel(Model)
              .Do(newItem => RequestChangeCurrentRow(((object)newItem).ToOption()));
          }
        });
    }

    public void MoveCurrentItemDownToPeriod()
    {
      CurrentRowIndex
        .SelectOrNone(GetItem)
        .Do(item =>
        {
          // Turns the current item into a period of the item above, using the periods of the
          // active kind. The new item becomes current.
          if (item.CanMoveDownToPeriod(Model))
          {
            item
              .MoveDownToPeriod(Model, CurrentPeriods)
              .Do(newItem => RequestChangeCurrentRow(((object)newItem).ToOption()));
          }
        });
    }

    readonly Action mGetLayout;

    public void GetLayout()
    {
      mGetLayout();
    }

    public Tuple<DateTime, DateTime> DateRange
    {
      get
      {
        // Actual spans actual periods only, and ActualPlus spans actual plus planned. In planned
        // modes with a pending update, the planned range is combined through
        // Period.GetBoundingDate with the earliest future start and latest future end, so moved
        // bars stay visible. Without a pending update, Planned spans planned periods and
        // PlannedPlus spans both kinds.
        switch (Mode)
        {
          case EMode.Actual:
            return Model.DateRange(getActualPeriods);
          case EMode.ActualPlus:
            return Model.DateRange(item => item.ActualPeriods.Concat(item.PlannedPeriods));
          case EMode.Planned:
          case EMode.PlannedPlus:
            if (PendingUpdate)
            {
              var orig = Model.DateRange(getPlannedPeriods);
              var start = Period.GetBoundingDate(Model.IndependentModification.FutureDates((s, a) => s), a => a.Min, orig.Item1);
              var end = Period.GetBoundingDate(Model.IndependentModification.FutureDates((a, e) => e), a => a.Max, orig.Item2);
              return Tuple.Create(start, end);
            }
            else
            {
              if (Mode == EMode.Planned)
                return Model.DateRange(getPlannedPeriods);
              else
                return Model.DateRange(item => item.ActualPeriods.Concat(item.PlannedPeriods));
            }
          default:
            throw new InvalidOperationException();
        }
      }
    }

    /// <summary>
    /// The default scale is Decade.
    /// </summary>
    readonly Independent<TimeScale> mTimeScale = new Independent<TimeScale>(TimeScale.Decade);

    public TimeScale TimeScale
    {
      get { return mTimeScale; }
      set { mTimeScale.Value = value; }
    }

    /// <summary>
    /// Listed from coarsest to finest. TimeScales relies on this order.
    /// </summary>
    static IEnumerable<TimeScale> sTimeScales = new TimeScale[] {
      TimeScale.Month, TimeScale.HalfMonth, TimeScale.Decade, TimeScale.Day,
      TimeScale.Hour_12, TimeScale.Hour_6, TimeScale.Hour_4, TimeScale.Hour_3, TimeScale.Hour_2, TimeScale.Hour_1, TimeScale.Hour_30Min, TimeScale.Hour_20Min, TimeScale.Hour_10Min, TimeScale.Hour_5,
      TimeScale.Minute_5 };

    public IEnumerable<TimeScale> TimeScales
    {
      get
      {
        // For example, at Day this yields Month, HalfMonth, Decade, Day. A scale absent from the
        // list yields the whole list followed by itself.
        return sTimeScales.TakeWhile(s => s != TimeScale) // Меньшие по размеру временные масштабы, отображаемые и при TimeScale
          .Concat(TimeScale.ToEnumerable());   // Текущий временной масштаб
      }
    }

    public IEnumerable<object> Rows
    {
      get
      {
        return mWorkItems.Value.Select(work => work.Item);
      }
    }

    public IEnumerable<int> RootRowIndices
    {
      get
      {
        // Maps each model root to its row through the row map.
        return Model.Roots.Select(root => mRowNumbers.Value[root]);
      }
    }

    readonly IDataColumn[] mSysColumns;

    readonly List<IDataColumn> mCustomColumns = new List<IDataColumn>();
    /// <summary>
    /// Maps each attribute id to its position in the model's attribute list. updateCustomColumns
    /// rebuilds it on every refresh.
    /// </summary>
    readonly Dictionary<idCustomAttribute, int> customAttributeIndex = new Dictionary<idCustomAttribute, int>();

    Dependent mCustomColumnsSentry;

    readonly Dependent<IList<IDataColumn>> mColumns;

    public IEnumerable<IDataColumn> Columns
    {
      get
      {
        return mColumns.Value;
      }
    }

    public IList<IDataColumn> CustomColumns
    {
      get
      {
        mCustomColumnsSentry.OnGet();
        return mCustomColumns;
      }
    }

    public void MoveCustomColumn(int index, int move)
    {
      // CustomColumns is read first, so the index refers to the refreshed list. The element must
      // be a CustomColumn.
      Model.MoveCustomAttribute(((Columns.CustomColumn)CustomColumns[index]).idAttr, move);
    }

    /// <summary>
    /// Renames the custom column's attribute; the column shows the new caption.
    /// </summary>
    public void UpdateCustomColumn(int index, string sysName, string caption)
    {
      var column = (Columns.CustomColumn)CustomColumns[index];
      Model.UpdateCustomAttribute(column.idAttr, sysName, caption);
      // A column's identity is its UID plus position, not its caption, so the stable update keeps
      // the same object after a rename. The caption therefore has to be pushed onto that object
      // here.
      column.UpdateCaption(caption);
    }

    private void updateCustomColumns()
    {
      // Custom columns are matched to attributes by the UID string and the attribute's position,
      // which is where the storage loads its values in the works. Existing column objects are
      // kept; an attribute that is new or has changed its position gets a new column.
      customAttributeIndex.Clear();
      // Positions follow the model's order: with attributes A and B, A maps to 0 and B to 1, and
      // A's column identity is A's UID followed by ":0". A duplicate idAttr makes Dictionary.Add
      // throw.
      Model.CustomAttributes().Iter(ca => customAttributeIndex.Add(ca.idAttr, customAttributeIndex.Count));
      // Both sides are keyed by that identity string. Missing keys are created as new CustomColumn
      // objects inserted at their position, and leftover columns are removed through the callback.
      DependentList.StableUpdate<CustomAttribute, string, IDataColumn>(0, Model.CustomAttributes(),
        ca => ca.UID + ":" + customAttributeIndex[ca.idAttr],
        mCustomColumns,
        column => column.Identity,
        ca => (IDataColumn)new Columns.CustomColumn(this, ca.UID + ":" + customAttributeIndex[ca.idAttr], ca.Caption, ca.idAttr, ca.DataType, customAttributeIndex[ca.idAttr]),
        pos => mCustomColumns[pos],
        (pos, column) => mCustomColumns.Insert(pos, column),
        columns =>
        {
          foreach (var column in columns)
            mCustomColumns.Remove(column);
        },
        null);
    }

    private IList<IDataColumn> makeColumns()
    {
      // Actual periods show every system column. Planned periods omit percent complete. Custom
      // columns always follow the system ones.
      switch (Periods)
      {
        case EPeriods.Actual:
          return mSysColumns.Concat(CustomColumns).ToArray();
        default:
          return mSysColumns.Where(c => c != mPercentCompleteColumn).Concat(CustomColumns).ToArray();
      }
    }

    public int GetLevel(int nRow)
    {
      // The level is the depth that TreeGraph.DepthFirst reported when the row list was built.
      return mWorkItems.Value[nRow].Level;
    }

    public bool ContainsSubrows(object identity)
    {
      return Model.Subitems((IWorkItem)identity).Any();
    }

    public DragDropEffects GetDropEffect(int nRow, IDataObject data)
    {
      return GetItem(nRow).GetDropEffect(nRow, data);
    }

    public IEnumerable<TimePeriod> GetTimePeriods(object identity)
    {
      var item = (IWorkItem)identity;
      // Actual draws actual periods with no bar height. Planned, or PlannedPlus while an update is
      // pending, draws planned periods at half height when pending and adds full-height
      // Future_Changed bars for future periods that differ. ActualPlus, or PlannedPlus with
      // nothing pending, draws actual bars full and planned bars half.
      switch (Mode)
      {
        case EMode.Actual:
          return item.ActualPeriods.Select((p, pos) => new TimePeriod
          {
            Start = p.Start,
            End = p.End,
            BarHeight = BarHeight.None,
            BarAppearance = item.GetBarAppearance(pos, EPeriods.Actual, EPeriods.Actual)
          });
        case EMode.Planned:
        case EMode.PlannedPlus when PendingUpdate:
          var barHeight = PendingUpdate ? BarHeight.Half : BarHeight.None;
          var planned = item.PlannedPeriods.Select((p, pos) => new TimePeriod
          {
            Start = p.Start,
            End = p.End,
            BarHeight = barHeight,
            BarAppearance = item.GetBarAppearance(pos, EPeriods.Planned, EPeriods.Planned)
          });
          if (PendingUpdate)
            return planned
              .Concat(item.FuturePeriods.Where(p => ((FuturePeriod)p).IsDifferent)
                .Select(p => new TimePeriod
                {
                  Start = p.Start,
                  End = p.End,
                  BarHeight = BarHeight.Full,
                  BarAppearance = BarAppearance.Future_Changed
                }));
          else
            return planned;
        case EMode.ActualPlus:
        case EMode.PlannedPlus when !PendingUpdate:
          return item.ActualPeriods.Select((p, pos) => new TimePeriod
          {
            Start = p.Start,
            End = p.End,
            BarHeight = BarHeight.Full,
            BarAppearance = item.GetBarAppearance(pos, EPeriods.Actual, Periods)
          })
                  .Concat(item.PlannedPeriods.Select((p, pos) => new TimePeriod
                  {
                    Start = p.Start,
                    End = p.End,
                    BarHeight = BarHeight.Half,
                    BarAppearance = item.GetBarAppearance(pos, EPeriods.Planned, Periods)
                  }));
        default:
          throw new InvalidOperationException();
      }
    }

    public System.Drawing.Icon GetIcon(int nRow)
    {
      return GetItem(nRow).Icon;
    }

    public event ResourceAssignmentChangedEventHandler ResourceAssignmentChanged;
    public event ResourceAssignmentEditEventHandler ResourceAssignmentEdit;
    public void KeyDown(bool bGantt, KeyEventArgs e)
    {
      // All key handling is skipped when editing is not allowed, including while modifications are
      // pending.
      if (!AllowEdit) return;

      if (e.Control)
      {
        // Ctrl+Left moves up a level. Ctrl+Right moves down a level. Ctrl+Alt+Right moves down
        // into a period.
        switch (e.KeyCode)
        {
          case Keys.Left:
            MoveCurrentItemUpLevel();
            break;
          case Keys.Right:
            if (e.Alt)
              MoveCurrentItemDownToPeriod();
            else
              MoveCurrentItemDownLevel();
            break;
        }
      }
      else
      {
        switch (e.KeyCode)
        {
          case Keys.Insert:
            // Insert adds a work before the current row, but only when CanInsertRow accepts that
            // row.
            if (CurrentRowIndex.SelectOrFalse(CanInsertRow))
              CurrentRowIndex.Do(nRow => InsertWork(nRow));
            break;
          case Keys.Delete:
            // Delete clears the current cell by setting null, and only when that column allows
            // editing for the row.
            CurrentCell.Do(cell =>
            {
              CurrentRowIndex.Do(nRow =>
              {
                if (mColumns.Value[cell.Column].AllowEdit(nRow))
                  mColumns.Value[cell.Column].SetValue(nRow, null);
              });
            });
            break;
        }
      }
    }

    public void DoAction(int nRow, int nColumn)
    {
      // Opens the column's own cell editor for the given row.
      mColumns.Value[nColumn].InvokeCellEditor(nRow);
    }

    public void SelectPeriod(Option<Tuple<int, DateTime>> optRowAndDate)
    {
      // OnSet is signalled before the dictionary is cleared. A None argument therefore just
      // empties the selection.
      mSelectedPeriodsSentry.OnSet();
      mSelectedPeriods.Clear();
      optRowAndDate
        .Do(rowAndDate => {
          // Takes the first period of the active kind whose range contains the date, with both
          // ends inclusive.
          foreach (var period in CurrentPeriods(GetItem(rowAndDate.Item1))
            .Where(p => p.Start <= rowAndDate.Item2 && rowAndDate.Item2 <= p.End)
            .Take(1))
            mSelectedPeriods.Add(rowAndDate.Item1, period);
        });
    }

    readonly Independent<Option<CellLocation>> mCurrentCell = new Independent<Option<CellLocation>>(None<CellLocation>.Value);

    public Option<CellLocation> CurrentCell
    {
      get
      {
        // Так как реализация модели может переключится на Roots, вычисление свойства CurrentCell должно быть зависимо от mModel.Roots

        var roots = mModel.Roots;

        return mCurrentCell.Value;
      }
    }

    public void RequestChangeCurrentCell(Option<CellLocation> newCurrentCell)
    {
      mCurrentCell.Value = newCurrentCell;
    }

    public Option<object> CurrentRow
    {
      get { return mCurrentCell.Value.SelectOrNone(cell => cell.Row); }
    }

    public void RequestChangeCurrentRow(Option<object> newCurrentRow)
    {
      // Keeps the current column, or column 0 when there is no current cell. A None row clears the
      // current cell.
      mCurrentCell.Value = newCurrentRow.Select(objRow =>
        new CellLocation
        {
          Column = mCurrentCell.Value.Select(cell => cell.Column, 0),
          Row = objRow
        }.ToOption(), None<CellLocation>.Value);
    }

    readonly Independent<List<object>> mSelectedRows = new Independent<List<object>>(new List<object>());

    public IEnumerable<object> SelectedRows
    {
      get
      {
        // The current row comes first, followed by the other selected rows without repeating it.
        // With no current row, the stored list is returned as is.
        return CurrentRow.Select(cur => cur.ToEnumerable().Concat(mSelectedRows.Value.Where(sel => sel != cur)),
          mSelectedRows.Value);
      }
    }

    public void RequestSelectRows(IEnumerable<object> rows)
    {
      mSelectedRows.Value = rows.ToList();
    }

    public IDictionary<int, HashSet<TimePeriod>> SelectedPeriods
    {
      get
      {
        mSelectedPeriodsSentry.OnGet();
        // Builds a fresh dictionary on each read that converts each selected period into a
        // TimePeriod set per row.
        var res = new Dictionary<int, HashSet<TimePeriod>>();
        foreach (var iterPeriod in mSelectedPeriods)
        {
          HashSet<TimePeriod> set;
          if (!res.TryGetValue(iterPeriod.Key, out set))
          {
            set = new HashSet<TimePeriod>();
            res.Add(iterPeriod.Key, set);
          }
          set.Add(new TimePeriod { Start = iterPeriod.Value.Start, End = iterPeriod.Value.End });
        }

        return res;
      }
    }

    public IEnumerable<LinkRow> GetSuccessorRows(int nRow)
    {
      return getSuccessorRows(GetItem(nRow));
    }

    private IEnumerable<LinkRow> getSuccessorRows(IWorkItem item)
    {
      // A link whose successor has no row of its own is drawn to its parent's row. Links where
      // neither has a row are dropped. Facts endpoints are mapped one-to-one onto Gantt endpoints.
      return item.Successors
        .Where(succ =>
          mRowNumbers.Value.ContainsKey(succ.Successor) || Model.GetParent(succ.Successor).SelectOrFalse(mRowNumbers.Value.ContainsKey)
        ).Select(succ =>
          new LinkRow
          {
            SuccRow = mRowNumbers.Value.TryGetValue(succ.Successor, out int nSuccRow)
              ? nSuccRow
              : mRowNumbers.Value[Model.GetParent(succ.Successor).ValueOrError()],
            PredEndpoint = succ.PredecessorEndpoint == CADLibWorkMgmt.Facts.Endpoint.Finish ? LinkEndpoint.Finish : LinkEndpoint.Start,
            SuccEndpoint = succ.SuccessorEndpoint == CADLibWorkMgmt.Facts.Endpoint.Finish ? LinkEndpoint.Finish : LinkEndpoint.Start
          });
    }

    public object AppendRow(int nRow)
    {
      // Same as InsertWork, through the shared InsertRow path.
      return InsertRow(nRow, itemAbove => Model.GetParent(itemAbove), mModel.InsertWork, EWorkItemOperations.AddWork);
    }

    public bool CanInsertRow(int nBeforeRow)
    {
      // Only an existing row holding a period blocks insertion. A row past the end allows it.
      Option<IWorkItem> optItem = nBeforeRow.ToOption(RowExists, GetItem);
      return optItem.Select(item => !(item is IPeriod), true);
    }

    public object InsertWork(int nBeforeRow)
    {
      return InsertRow(nBeforeRow, itemAbove => itemAbove.ToOption(), mModel.InsertWork, EWorkItemOperations.AddWork);
    }

    public object InsertRow(int nBeforeRow, Func<IWorkItem, Option<IWorkItem>> getParentFromItemAbove,
      Func<Either<Project, IWorkItem>, Option<IWorkItem>, bool, object> insert, EWorkItemOperations addItem)
    {
      var optItem = nBeforeRow.ToOption(RowExists, GetItem);
      var curProject = Main.GetViewModel<ViewModels.vmWorkProject>(true).CurrentProject;

      // At row 0 the work goes directly under the current project, with the existing row item
      // passed along as optItem.
      if (nBeforeRow == 0)
        return insert(curProject, optItem, true);
      else
      {
        var nRowUp = nBeforeRow - 1;
        // Walks upward past period rows to the nearest Work row.
        while (true)
        {
          var rowitemUp = GetItemView(nRowUp);
          if (rowitemUp.Item is Work)
          {
            // If that Work is at the same or a shallower level than the target row, the new work
            // shares the target's parent and is placed relative to the target. For example, with
            // Work rows at levels 0 and 1 and a level-0 target, the level-1 row is deeper, so the
            // else branch inserts under that row's parent with no anchor. Appending past the last
            // row also takes the else branch.
            if (optItem.HasValue && rowitemUp.Level <= GetItemView(nBeforeRow).Level)
            {
              var optParentNew = Model.GetParent(optItem.ValueOrError());
              var parentEither = optParentNew.Select(w => w.ToSecond<Project, IWorkItem>(), curProject);
              return insert(parentEither, optItem, true);
            }
            else
            {
              var optParent = Model.GetParent(rowitemUp.Item);
              var parentEither = optParent.Select(w => w.ToSecond<Project, IWorkItem>(), curProject);
              return insert(parentEither, None<IWorkItem>.Value, true);
            }
          }
          else
            --nRowUp;
        }
      }
    }

    public bool RowExists(int nRow)
    {
      return 0 <= nRow && nRow < mWorkItems.Value.Count;
    }

    public bool AllowEdit
    {
      // Editing is blocked while any independent modification is recorded.
      get { return mModel.AllowEdit && !Model.IndependentModification.HasModifications; }
    }

    public ECorrection Correction
    {
      get { return mCorrection.Value; }
      set { mCorrection.Value = value; }
    }

    bool canAutoCommit
    {
      get
      {
        // Ask never auto-commits. MoveTasks and CorrectLags always do. DoNotCorrectLags does so
        // only when the dependent modification can both preserve lags and apply lag correction.
        return Correction != ECorrection.Ask
          && (Correction != ECorrection.DoNotCorrectLags || (Model.DependentModification.CanPreserveLags && Model.DependentModification.CanApplyLagCorrection));
      }
    }

    public void RequestLinkUnlinkTasks(IEnumerable<CADLibWorkMgmt.Facts.TaskLink> added, IEnumerable<CADLibWorkMgmt.Facts.TaskUnlink> removed)
    {
      // Первый уровень модификации - зависимость от добавления/удаления связей

      Model.IndependentModification.LinkUnlinkTasks(added, removed);

      // Второй уровень модификации - зависимость от автоматического изменения периодов задач
      // При отсутствии изменений, вносим. При наличии пользовательских изменений - устанавливаем нужный режим, что сигнализирует отображать окно
      // При наличии автоматических изменений отображаем окно

      if (!Model.IndependentModification.HasDependentChangedPeriods)
      {
        // Nothing else moves, so the links are applied directly and the recorded changes are
        // discarded.
        Model.LinkUnlinkTasks(added, removed);
        clearPendingUpdate();
      }
      else if (canAutoCommit)
      {
        mAutoCorrection[Correction]();
        clearPendingUpdate();
      }
      else
      {
        // The change stays pending. Switching to Planned makes DateRange and GetTimePeriods show
        // the future periods for the user to resolve.
        if (Mode != EMode.Planned)
          Mode = EMode.Planned;
      }
    }

    public void RequestRestdayChange(Option<DateTime> start, Option<DateTime> end, IRestday day, bool bSet)
    {
      // Первый уровень модификации - зависимость от добавления/снятия выходного

      Model.IndependentModification.RequestRestdayChange(start, end, day, bSet);

      // Второй уровень модификации - зависимость от автоматического изменения периодов задач
      // При отсутствии изменений, вносим. При наличии пользовательских изменений - устанавливаем нужный режим, что сигнализирует отображать окно
      // При наличии автоматических изменений отображаем окно
      if (!Model.IndependentModification.HasDependentChangedPeriods)
        {
          // On the direct path, the rest day is set or cancelled on the model for the given range.
          if (bSet)
            day.Set(Model, start, end);
          else
            day.Cancel(Model, start, end);
          clearPendingUpdate();
        }
        else if (canAutoCommit)
        {
          mAutoCorrection[Correction]();
          clearPendingUpdate();
        }
        else
        {
          if (Mode != EMode.Planned)
          Mode = EMode.Planned;
        }
    }

    public void RequestPeriodUpdate(IWorkItem parent, IPeriodsCollection periods, Period period, DateTime newStart, DateTime newEnd)
    {
      // A null period means a new one is created for the parent, using periods of the active kind.
      if (period == null)
      {
        period = new Period(Model, parent, CurrentPeriods);
        Model.CreatePeriod(period);
      }

      if (Periods == EPeriods.Planned) // Планируемые периоды можно изменять интерактивно - в этом случае обработка должна быть в два этапа.
      {
        // Первый уровень модификации - зависимость от изменения периода задачи

        Model.IndependentModification.RequestPeriodChange(period, newStart, newEnd);

        // Второй уровень модификации - зависимость от автоматического изменения периодов задач
        // При отсутствии изменений, вносим. При наличии пользовательских изменений - устанавливаем нужный режим, что сигнализируют отображать окно
        // При наличии автоматических изменений отображаем окно

        if (!Model.IndependentModification.HasDependentChangedPeriods)
        {
          // Applied directly because no dependent period moves.
          Model.ChangePeriod(period, newStart, newEnd);
          clearPendingUpdate();
        }
        else if (canAutoCommit)
        {
          mAutoCorrection[Correction]();
          clearPendingUpdate();
        }
        else
        {
          if (Mode != EMode.Planned)
            Mode = EMode.Planned;
        }
      }
      else
        periods.SetDates(Model, period, newStart, newEnd); // Фактические периоды нельзя изменять интерактивно
    }

    /// <summary>
    /// Applies the recorded state in this order: period dates, then links, then rest days, then it
    /// clears the record.
    /// </summary>
    public void CommitPeriodMove()
    {
      // Перемещаем задачи и подзадачи
      Model.IndependentModification.ChangedPeriods.Select(p => new { CurrentPeriod = p.CurrentPeriod, NewStart = p.Start, NewEnd = p.End })
        .ToList().Where(p => !p.CurrentPeriod.Owner.Subitems.Any()).Iter(p => Model.ChangePeriod(p.CurrentPeriod, p.NewStart, p.NewEnd));

      // Применяем связи

      if (Model.IndependentModification.AddedLinks.Any() || Model.IndependentModification.RemovedLinks.Any())
        Model.LinkUnlinkTasks(Model.IndependentModification.AddedLinks, Model.IndependentModification.RemovedLinks);

      // Применяем выходные

      if (Model.IndependentModification.HasRestdayChanges)
        Model.IndependentModification.ApplyRestdayChanges();

      clearPendingUpdate();
    }

    public void CommitLagCorrection()
    {
      // Applies the lag correction computed by the dependent modification, then discards the
      // pending record.
      mModel.DependentModification.ApplyLagCorrection();

      clearPendingUpdate();
    }

    public void CommitNoPeriodMoveNoLagCorrection()
    {
      // Keeps the periods unmoved and preserves lags, then discards the pending record.
      mModel.DependentModification.ApplyPreserveLags();

      clearPendingUpdate();
    }

    public void CancelPendingUpdate()
    {
      clearPendingUpdate();
    }

    public void clearPendingUpdate()
    {
      // Discarding the independent record ends PendingUpdate and re-enables AllowEdit.
      Model.IndependentModification.Clear();
    }

    readonly Dictionary<ECorrection, Action> mAutoCorrection;

    Independent redraw = new Independent();

    string makeTaskPredecessorsString(IWorkItem item, IDictionary<IWorkItem, int> rowNumbers)
    {
      // Builds predecessor text with 1-based row numbers. For example, a predecessor at row index
      // 4 with a finish-to-start link and lag 2 gives "5+2", and entries are joined with ";". A
      // predecessor without its own row uses its parent's row, and a predecessor with neither is
      // left out.
      return
        item.Predecessors
          .Where(p =>
            rowNumbers.ContainsKey(p.Predecessor) || Model.GetParent(p.Predecessor).SelectOrFalse(rowNumbers.ContainsKey)
          ).Select(p =>
            (1 + (rowNumbers.TryGetValue(p.Predecessor, out int nPredRow) ? nPredRow : rowNumbers[Model.GetParent(p.Predecessor).ValueOrError()])) + makeEndpointString(p) + makeLagString(p)
          ).JoinWith(NExtensions.CollectionExtensions.Inf(";"));
    }

    static string makeEndpointString(CADLibWorkMgmt.Facts.TaskLink predLink)
    {
      // The default finish-to-start pair adds no suffix. Any other pair appends the predecessor
      // letter and then the successor letter.
      return (predLink.PredecessorEndpoint != CADLibWorkMgmt.Facts.Endpoint.Finish
        || predLink.SuccessorEndpoint != CADLibWorkMgmt.Facts.Endpoint.Start)
        ?
        makeEndpointString(predLink.PredecessorEndpoint) + makeEndpointString(predLink.SuccessorEndpoint)
        : string.Empty;
    }

    static string makeEndpointString(CADLibWorkMgmt.Facts.Endpoint endpoint)
    {
      return (endpoint == CADLibWorkMgmt.Facts.Endpoint.Finish) ? Lang.Get("O", "О") : Lang.Get("N", "Н");
    }

    static string makeLagString(CADLibWorkMgmt.Facts.TaskLink taskLink)
    {
      // A positive lag gets an explicit "+". A negative lag keeps the minus sign from ToString.
      // Zero adds nothing.
      return (taskLink.Lag > 0) ? "+" + taskLink.Lag :
             (taskLink.Lag < 0) ? taskLink.Lag.ToString() :
                                  "";
    }

    private IEnumerable<IWorkItem> getHierListSubitems(IWorkItem item, Func<IWorkItem, IEnumerable<IWorkItem>> getPeriods)
    {
      // Children of a Work come from the model. Other items supply their own Subitems.
      if (item is Work)
        return Model.Subitems(item);
      else
        return item.Subitems;
    }

    private List<ItemView> makeItemsHierList()
    {
      Func<IWorkItem, IEnumerable<IWorkItem>> getPeriods;
      switch (Mode)
      {
        case EMode.Actual:
        case EMode.ActualPlus:
          getPeriods = item => item.ActualPeriods.Skip(1);
          break;
        default:
          getPeriods = item => item.PlannedPeriods.Skip(1);
          break;
      }
      // Each root's subtree is flattened depth-first, so a child row always follows its parent.
      // The level recorded for each row is the depth.
      return mModel.Roots
        .SelectMany(root =>
        {
          return TreeGraph.DepthFirst(root, item => getHierListSubitems(item, getPeriods), (item, level) =>
         {
           return new ItemView
           {
             Item = item,
             Level = level
           };
         });
        })
        .ToList();
    }

    readonly Dependent<Dictionary<IWorkItem, int>> mRowNumbers;

    Dictionary<IWorkItem, int> makeRowNumbers()
    {
      var res = new Dictionary<IWorkItem, int>();
      IList<ItemView> items = mWorkItems.Value;
      // Dictionary.Add throws if the same item appears twice in the flattened list.
      for (int i = 0,
        lim = items.Count; i < lim; i++)
      {
        res.Add(items[i].Item, i);
      }
      // The full map is needed before the predecessor strings can be built, because predecessors
      // may sit on later rows. Refreshing the row map refreshes every row's predecessor text with
      // it.
      makeTaskPredecessorStrings(res);
      return res;
    }

    private void makeTaskPredecessorStrings(IDictionary<IWorkItem, int> rowNumbers)
    {
      var items = mWorkItems.Value;
      rowNumbers.Iter(itemAndRowNumber =>
      {
        // Writes the text into the ItemView objects held by mWorkItems, in place.
        items[itemAndRowNumber.Value].TaskPredecessors = makeTaskPredecessorsString(itemAndRowNumber.Key, rowNumbers);
      });
    }

    readonly Dependent<IList<ItemView>> mWorkItems;

    public class ItemView
    {
      public IWorkItem Item;
      public int Level;
      public string TaskPredecessors;
      public override string ToString()
      {
        return "<{0}> {1}".With(Level, Item);
      }
    }

    public void EditResourceAssignment(Work work)
    {
      // Does nothing without a subscriber. The subscriber edits the arguments and sets HasChanged.
      if (ResourceAssignmentEdit != null)
      {
        var edit = new ResourceAssignmentEditEventArgs { Work = work };

        ResourceAssignmentEdit(this, edit);

        if (edit.HasChanged)
        {
          // The two lists are compared by resource Id. Current {1,2} and new {2,3} add resource 3
          // and remove resource 1.
          var addResNew = edit.ResourceAssignedNew.Where(res => !work.ItemResources.Any(r => r.Resource.Id == res.Resource.Id)).Select(res => new CADLibWorkMgmt.Facts.ResourceAdded { Work = work, Resource = res.Resource }).ToArray();

          var remResOld = work.ItemResources.Where(res => !edit.ResourceAssignedNew.Any(r => r.Resource.Id == res.Resource.Id)).Select(res=>new CADLibWorkMgmt.Facts.ResourceRemoved { Work = work, Resource = res.Resource }).ToArray();

          Model.UpdateResources(addResNew, remResOld);

          // The changed event fires after the model update and carries the same added and removed
          // arrays.
          if (ResourceAssignmentChanged != null)
          {
            var c = new ResourceAssignmentChangedEventArgs { Work = work, ResourcesAdded = addResNew, ResourcesRemoved = remResOld };
            ResourceAssignmentChanged(this, c);
          }
        }
      }
    }

    public class ResourceAssignmentChangedEventArgs : EventArgs
    {
      public Work Work;
      public CADLibWorkMgmt.Facts.ResourceAdded[] ResourcesAdded;
      public CADLibWorkMgmt.Facts.ResourceRemoved[] ResourcesRemoved;
    }

    public class ResourceAssignmentEditEventArgs : EventArgs
    {
      public Work Work;
      public bool HasChanged;
      public CADLibWorkMgmt.Facts.ResourceAssigned[] ResourceAssignedNew;
    }

    public delegate void ResourceAssignmentChangedEventHandler(object sender, ResourceAssignmentChangedEventArgs e);
    public delegate void ResourceAssignmentEditEventHandler(object sender, ResourceAssignmentEditEventArgs e);
    public static WorkGanttView Instance;

    /// <summary>
    /// The Plus modes draw the other kind of period alongside the base one.
    /// </summary>
    public enum EMode
    {
      Actual,
      ActualPlus,
      Planned,
      PlannedPlus
    }

    /// <summary>
    /// Ask is the initial correction mode and never auto-commits.
    /// </summary>
    public enum ECorrection
    {
      MoveTasks,
      CorrectLags,
      DoNotCorrectLags,
      Ask
    }

    private readonly IDataColumn mPercentCompleteColumn;

    private readonly IDataColumn mTaskResourcesColumn;

    private Visible loadedModel;

    private readonly WorkMgmtModel mModel;
  }
}
