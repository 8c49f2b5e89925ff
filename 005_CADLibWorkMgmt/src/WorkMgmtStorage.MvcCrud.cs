/*
 * Applies work-management change facts to the database. Each public method runs its writes through
 * doTransacted, which hands a transaction to a lambda and returns a bool, and builds its table
 * commands from txn.Table with the default timeout. Work items are mapped to row ids through
 * storageId. Deleting a period clears one pair of date columns on the work row. Attaching and
 * detaching objects edits the object-work link table, and dependency changes remove old links
 * before inserting new ones in the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CADLibWorkMgmt.Facts;

using LightweightDataAccess;

namespace CADLibWorkMgmt
{
    public partial class WorkMgmtStorage : IStorage
    {

        #region Period --------------------------------------------------------

        public bool DeletePeriod(PeriodDeleted periodDeleted)
        {
            return doTransacted(txn =>
            {
                // periodsTable decides which column pair the deleted period lives in. Any result
                // other than EPeriods.Planned clears the actual start and end instead.
                if (periodsTable(periodDeleted.Owner, periodDeleted.Periods) == EPeriods.Planned)
                {
                    // Only the owner's row is touched, and only its two planned dates become null;
                    // the work row itself stays.
                    txn.Table(DataExtensions.DefaultTimeout).WrkWork
                        .Update(
                            PlannedStart: null,
                            PlannedEnd: null)
                        .Where(idWork: storageId(periodDeleted.Owner));
                }
                else
                {
                    txn.Table(DataExtensions.DefaultTimeout).WrkWork
                        .Update(
                            ActualStart: null,
                            ActualEnd: null)
                        .Where(idWork: storageId(periodDeleted.Owner));
                }
            });
        }

        #endregion Period

        #region Object <-> Work -----------------------------------------------

        public bool AttachObjects(ObjectsAttached objectsAttached)
        {
            return doTransacted(txn =>
            {
                // Adds one link row per object id, all pointing to the same work's storage id, so
                // an empty id list inserts nothing.
                foreach (int idObject in objectsAttached.ObjectIds)
                {
                    int inserted = txn.Table(DataExtensions.DefaultTimeout).WrkObjectWork.Insert(
                        idObject: idObject,
                        idWork: storageId(objectsAttached.Work));
                }
            });
        }

        public bool DetachObject(ObjectDetached objectDetached)
        {
            return doTransacted(txn =>
            {
                // Removes the link matched by both the object id and the work's storage id.
                int deleted = txn.Table(DataExtensions.DefaultTimeout).WrkObjectWork.Delete(
                    idObject: objectDetached.ObjectId,
                    idWork: storageId(objectDetached.Work));
            });
        }

        #endregion Object <-> Work

        #region Dependency ----------------------------------------------------

        public bool LinkUnlinkTasks(
            IEnumerable<TaskLink> taskLinks,
            IEnumerable<TaskUnlink> taskUnlinks)
        {
            return doTransacted(txn =>
            {
                // Unlinks run before links, so a pair listed in both is deleted first and then
                // re-inserted with its new endpoints.
                foreach (TaskUnlink unlink in taskUnlinks)
                {
                    txn.Table(DataExtensions.DefaultTimeout).WrkDepend.Delete(
                        idPredecessor: storageId(unlink.TaskLink.Predecessor),
                        idSuccessor: storageId(unlink.TaskLink.Successor));
                }
                foreach (TaskLink link in taskLinks)
                {
                    // predDate and succDate hold whether each side attaches at its finish: true
                    // for Endpoint.Finish and false for any other endpoint, converted by
                    // MakeDbBool.
                    txn.Table(DataExtensions.DefaultTimeout).WrkDepend.Insert(
                        idPredecessor: storageId(link.Predecessor),
                        predDate: txn.MakeDbBool(link.PredecessorEndpoint == Endpoint.Finish),
                        idSuccessor: storageId(link.Successor),
                        succDate: txn.MakeDbBool(link.SuccessorEndpoint == Endpoint.Finish));
                }
            });
        }

        #endregion Dependency

        #region ItemMoved -----------------------------------------------------

        /// <summary>
        /// Generic over the kind of work item; the move itself is done by moveItem, inside the same
        /// transaction.
        /// </summary>
        public bool MoveItem<T>(ItemMoved<T> itemMoved)
            where T : IWorkItem
        {
            return doTransacted(txn =>
            {
                moveItem<T>(txn, itemMoved);
            });
        }

        #endregion ItemMoved

    }
}
