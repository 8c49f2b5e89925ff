/*
 * Records rest days and changes to the work tree in the WrkWeekend, WrkHoliday and WrkWork tables.
 * Each public method runs its writes through doTransacted, so the steps of one change share one
 * transaction, and returns that call's Boolean result. Weekends are keyed by weekday and holidays
 * by day and month, and these key columns and values are handed to shared helpers that set, cancel
 * or remove rest days. Moving work first gives the item its sequence slot, then rewrites parent
 * links.
 */
namespace CADLibWorkMgmt 
{ 
    using System;
    using System.Linq;
    
    using FLib; 
    using NExtensions;
    using LightweightDataAccess;

    using CADLibWorkMgmt.Facts;

	
    public partial class WorkMgmtStorage : IStorage, IDisposable   
    {
        #region Restdays

        public Boolean SetWeekend(Weekend weekend)
        {
            // The key columns and values are paired by position, so a Saturday weekend becomes
            // Weekday = 6 for its date range.
            return doTransacted((txn) => setRestday(txn, "WrkWeekend", weekend.StartDate, weekend.EndDate, new[] { "Weekday" }, new object[] { (int)weekend.DayOfWeek }));                     
        }

        public Boolean CancelWeekend(CanceledWeekend weekend)
        {
            return doTransacted((txn) => cancelRestday(txn, "WrkWeekend", weekend.Weekend.StartDate, weekend.Weekend.EndDate, new[] { "Weekday" }, new object[] { (int)weekend.Weekend.DayOfWeek }));
        }

        public Boolean SetHoliday(Holiday holiday)
        {
            // The key here is two columns, with Day matched to holiday.Day and Month to
            // holiday.Month.
            return doTransacted((txn) => setRestday(txn, "WrkHoliday", holiday.StartDate, holiday.EndDate, new[] { "Day", "Month" }, new object[] { holiday.Day, holiday.Month }));                     
        }

        public Boolean CancelHoliday(CanceledHoliday holiday)
        {
            return doTransacted((txn) => cancelRestday(txn, "WrkHoliday", holiday.Holiday.StartDate, holiday.Holiday.EndDate, new[] { "Day", "Month" }, new object[] { holiday.Holiday.Day, holiday.Holiday.Month }));
        }

        public Boolean CancelOneTimeHoliday(CanceledRestday restday) 
        {
            return doTransacted((txn) => 
            {
                // One date can match both a weekday rule and a day-and-month rule, so removal is
                // tried against both tables.
                var day = restday.Restday.Date;
                removeOneTimeRestday(txn, "WrkWeekend", day, new[] { "Weekday" }, new object[] { day.DayOfWeek });
                removeOneTimeRestday(txn, "WrkHoliday", day, new[] { "Day", "Month" }, new object[] { day.Day, day.Month });
            });
        }

        #endregion

        #region Move Work

        void moveItem<T>(DbTransactionInfo txn, ItemMoved<T> itemMoved) where T : IWorkItem
        {
            // For item 7 moved from parent 3 to the top level, this sets idParentWork to null only
            // where idWork is 7 and idParentWork is 3, so a row whose stored parent differs stays
            // unchanged.
            int updatedCount = txn.Table(DataExtensions.DefaultTimeout).WrkWork
                .Update(idParentWork: itemMoved.NewParent.Select(newParent => (int?)storageId(newParent), null))
                .Where(idParentWork: itemMoved.OldParent.Select(oldParent => (int?)storageId(oldParent), null), idWork: storageId(itemMoved.Item));

            // A work that gains a child has its planned and actual dates and its percent complete
            // cleared.
            if (itemMoved.NewParent.HasValue)
                txn.Table(DataExtensions.DefaultTimeout).WrkWork.Update(
                    PlannedStart: null, PlannedEnd: null,
                    ActualStart: null, ActualEnd: null,
                    PercentComplete: null)
                    .Where(idWork: storageId(itemMoved.NewParent.ValueOrError()));
        }

        public Boolean MoveWorkUpLevel(WorkMovedUpLevel workMovedUpLevel)
        {
            return doTransacted(txn => 
            {
                var project = workMovedUpLevel.MovedWork.Item.Project;
                // The slot comes from the old parent's position inside the new container, which is
                // the new parent or, when there is none, the project.
                var insertAfter = insertSeqNumAfter(txn, workMovedUpLevel.MovedWork.NewParent.Select(parent => Either.ToSecond<Project, IWorkItem>(parent), Either.ToFirst<Project, IWorkItem>(project)), workMovedUpLevel.MovedWork.OldParent);
                setSeqNum(txn, workMovedUpLevel.MovedWork.Item, insertAfter);
                moveItem(txn, workMovedUpLevel.MovedWork);

                // Children handed over to the moved work are relinked afterwards, each under its
                // own old-parent check, inside the same transaction.
                workMovedUpLevel.ItemsMovedToMovedWork.Iter(item => moveItem(txn, item));
            });
        }

        #endregion

        public Boolean ReplaceActualWithPlanned(Project prj)
        {
            // This overwrites every work row of the project, so a null planned date becomes a null
            // actual date.
            return doTransacted((txn) => nonQuery(txn, "UPDATE WrkWork SET ActualStart = PlannedStart, ActualEnd = PlannedEnd WHERE idProject = ?", prj.idProject.Value));
        }

        public Boolean ReplacePlannedWithActual(Project prj)
        {
            return doTransacted((txn) => nonQuery(txn, "UPDATE WrkWork SET PlannedStart = ActualStart, PlannedEnd = ActualEnd WHERE idProject = ?", prj.idProject.Value));
        }
    }
}
