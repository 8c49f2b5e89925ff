/*
 * Declares what every plannable item exposes. It has a code, a name, an optional parent and
 * subitems that form a tree, and planned, actual and future periods. It also carries linked
 * objects, task links, resources and custom attribute values looked up by index. Editing and move
 * members take a WorkMgmtModel, and the moves return an optional item.
 */
using CADLibWorkMgmt.Facts;
using FLib;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using static CADLibWorkMgmt.EWorkItemOperations;
using Gantt;
using System.Windows.Forms;

namespace CADLibWorkMgmt
{
    /// <summary>
    /// everything that can be planned (work items and goals)
    /// </summary>
    public interface IWorkItem : IDisposable
    {
        object CreationFact { get; }
        optref<IWorkItem> Parent { get; set; }
        string Code { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Custom values are read and written by index as object, so the caller supplies and casts
        /// the right type.
        /// </summary>
        object CustomAttributeValue(int caIndex);
        void SetCustomAttributeValue(int caIndex, object value);
        IEnumerable<IWorkItem> Subitems { get; }
        void Delete(WorkMgmtModel model);
        EWorkItemOperations Operations { get; }
        IPeriodsCollection ActualPeriods { get; }
        IPeriodsCollection PlannedPeriods { get; }
        FuturePeriods FuturePeriods { get; }
        IDictionary<int, LinkedObjectInfo> Objects { get; }
        DragDropEffects GetDropEffect(int nRow, System.Windows.Forms.IDataObject data);
        BarAppearance GetBarAppearance(int nPeriod, EPeriods owner, EPeriods forDisplay);
        Icon Icon { get; }
        /// <summary>
        /// Nullable, so an item may have no completion value at all.
        /// </summary>
        double? PercentComplete { get; set; }
        double Duration(EPeriods periods);
        IEnumerable<TaskLink> Predecessors { get; }
        IEnumerable<TaskLink> Successors { get; }
        IEnumerable<ResourceAssigned> ItemResources { get; }
        bool AllowEdit(EditableFields fields);
        /// <summary>
        /// These checks pair with MoveDownLevel and MoveDownToPeriod below.
        /// </summary>
        bool CanMoveDownLevel(WorkMgmtModel model);
        bool CanMoveDownToPeriod(WorkMgmtModel model);
        /// <summary>
        /// getPeriods lets the caller choose which period collection of an item the move works on.
        /// </summary>
        Option<IWorkItem> MoveUpLevel(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods);
        Option<IWorkItem> MoveDownLevel( WorkMgmtModel model );
        Option<IWorkItem> MoveDownToPeriod(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods);
    }
}
