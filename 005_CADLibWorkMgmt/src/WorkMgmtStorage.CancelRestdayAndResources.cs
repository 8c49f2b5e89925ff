/*
 * Removes or trims date-ranged rows that match a set of column values, and applies resource
 * assignment changes to work items. cancelRestday runs inside a transaction it is given, while
 * UpdateResources opens one through doTransacted. The SQL uses positional "?" placeholders with a
 * flat list of name/value parameters, so parameter order must follow placeholder order. Small
 * static helpers map a periods collection or a boolean onto enum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibWorkMgmt.Facts;
using System.Diagnostics.Contracts;
using FLib;
using NExtensions;
using LightweightDataAccess;
using System.IO;
using NData;
namespace CADLibWorkMgmt
{
    public partial class WorkMgmtStorage : IStorage, IDisposable
    {
        /// <summary>
        /// Deletes rows of strTable whose columns in fields equal values. With no dates, every
        /// matching row goes. With only endDate, rows starting on or before it are deleted and the
        /// part after endDate is re-inserted. With only startDate, rows ending on or after it are
        /// deleted and the part before startDate is re-inserted.
        /// </summary>
        private void cancelRestday(
            DbTransactionInfo txn,
            string strTable,
            Option<DateTime> startDate, Option<DateTime> endDate,
            IEnumerable<string> fields,
            IEnumerable<object> values)
        {
            // For fields A and B this yields "A = ? AND B = ?", so parameters must come in the
            // same order as fields.
            string strAndOfEquations =
                fields.Select(field => "{0} = ?".With(field))
                .JoinWithAnd();
            // Zip pairs fields with values, dropping extras on either side, and flattens them to
            // "@A", valueA, "@B", valueB for appending after any date parameter.
            IEnumerable<dynamic> objWhereDay =
                fields.Select(v => "@" + v).Zip(values, Tuple.Create).UnzipPairwise<string, object, object>();
            if (!startDate.HasValue && !endDate.HasValue)
            {
                "DELETE FROM {0} WHERE {1}"
                .With(strTable, strAndOfEquations)
                .NonQuery(
                new DMakeDbParamCommandInfo(txn.Command),
                -1, objWhereDay
                );
            }
            else if (!startDate.HasValue)
            {
                DateTime endValue = endDate.ValueOrError();
                // This is the first day left after the cleared span: an endDate of 5 March gives 6
                // March.
                DateTime afterTillDate = endValue.AddDays(1);
                // Matches rows beginning on or before endValue, open-started rows included. The
                // date parameter is placed first to fit the first "?".
                string strWhere1 = "(StartDate IS NULL OR StartDate <= ?) AND ({0})".With(strAndOfEquations);
                var objJoinedParams = 
                    new dynamic[] {"@StartDate", endValue}
                    .Concat( objWhereDay);

                //выбрать обязательно заранее
                var endsSelected = 
                    ("SELECT EndDate FROM {0} WHERE {1}")
                    .With(strTable, strWhere1)
                    .ToDynamicEnumerable(
                    new DMakeDbParamCommandInfo(txn.Command),
                    row => row.EndDate,
                    objJoinedParams)
                    .ToList();

                "DELETE FROM {0} WHERE {1}"
                .With(strTable, strWhere1)
                .NonQuery(
                    new DMakeDbParamCommandInfo(txn.Command),
                    -1, objJoinedParams);

                // Only rows reaching past endValue, or open-ended ones, keep a tail. A row for
                // 1–10 March cleared up to 5 March is re-inserted as 6–10 March, while a row for
                // 1–4 March is gone for good.
                endsSelected.Where(end => end == null || afterTillDate <= end).Iter(end =>
                {
                    "INSERT INTO {0} (StartDate, EndDate, {1}) VALUES (?, ?, {2})"
                    .With(
                        strTable,
                        fields.JoinWithComma(true),
                        NExtensions.CollectionExtensions.Inf("?").Take(fields.Count()).JoinWithComma(true))
                    .NonQuery(
                    new DMakeDbParamCommandInfo(txn.Command),
                        -1, new dynamic[] { "@StartDate", afterTillDate, "@EndDate", end }.Concat(objWhereDay)
                    );
                });
            }
            else if (!endDate.HasValue)
            {
                DateTime startValue = startDate.ValueOrError();

                // This is the last day kept before the cleared span: a startDate of 5 March gives
                // 4 March.
                DateTime beforeFromDate = startValue.AddDays(-1);
                // Matches rows ending on or after startValue, open-ended rows included.
                string strWhere2 = "(EndDate IS NULL OR ? <= EndDate) AND ({0})".With(strAndOfEquations);
                var objJoinedParams =
                    new dynamic[] { "@EndDate", startValue }
                    .Concat( objWhereDay);

                // Read before the DELETE, because the rows' StartDate values are needed to rebuild
                // the kept parts.
                var startsSelected = 
                    "SELECT StartDate FROM {0} WHERE {1}"
                    .With(strTable, strWhere2)
                    .ToDynamicEnumerable(
                    new DMakeDbParamCommandInfo(txn.Command),
                    row => row.StartDate,
                    objJoinedParams).
                    ToList();

                "DELETE FROM {0} WHERE {1}"
                .With(strTable, strWhere2)
                .NonQuery(
                    new DMakeDbParamCommandInfo(txn.Command),
                    -1, objJoinedParams
                    );

                // A row for 1–10 March cleared from 5 March is re-inserted as 1–4 March, while a
                // row starting 6 March leaves nothing behind.
                startsSelected.Where(start => start == null || start <= beforeFromDate).Iter(start =>
                {
                    "INSERT INTO {0} (StartDate, EndDate, {1}) VALUES (?, ?, {2})"
                    .With(
                        strTable,
                        fields.JoinWithComma(true),
                        NExtensions.CollectionExtensions.Inf("?").Take(fields.Count()).JoinWithComma(true))
                    .NonQuery(
                    new DMakeDbParamCommandInfo(txn.Command),
                        -1, new dynamic[] { "@StartDate", start, "@EndDate", beforeFromDate }.Concat(objWhereDay)
                    );

                });
            }
            else
            {
                // Passing both dates is not handled and raises ArgumentException.
                throw new ArgumentException("Недопустимый диапазон дат");
            }
        }
        
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns Actual only when periods is the same instance as item.ActualPeriods; an equal
        /// but distinct collection counts as Planned.
        /// </summary>
        private static EPeriods periodsTable(IWorkItem item, IPeriodsCollection periods)
        {
            if (!ReferenceEquals(periods, item.ActualPeriods))
                return EPeriods.Planned;
            else
                return EPeriods.Actual;
        }

        private static Endpoint pointFromBoolean(
            Boolean bFinish)
        {
            return bFinish ? Endpoint.Finish : Endpoint.Start;
        }

        public Boolean UpdateResources(
            IEnumerable<ResourceAdded> added,
            IEnumerable<ResourceRemoved> removed)
        {
            // Removals run before inserts in one transaction, so a work/resource pair present in
            // both lists ends up assigned.
            this.doTransacted(txn =>
            {
                removed.Iter(res =>
                    {
                        txn.Table(DataExtensions.DefaultTimeout).WrkWorkResource.Delete(
                            idWork: storageId(res.Work),
                            idResource: res.Resource.Id);
                    });
                added.Iter(res =>
                {
                    txn.Table(DataExtensions.DefaultTimeout).WrkWorkResource.Insert(
                         idWork: storageId(res.Work),
                         idResource: res.Resource.Id);
                });
            });

            // True is returned whenever doTransacted completes without throwing.
            return true;
        }



    }
}
