/*
 * Persists work items and their planned and actual periods, mainly in the WrkWork table, with each
 * public entry point running its SQL inside doTransacted so its statements share one transaction.
 * A new work gets its id from a stored procedure, and that id is then mapped to the item so later
 * storageId calls can resolve it. Sequence numbers are managed per parent: insertSeqNum shifts
 * siblings up to open a slot before returning that slot's number. Deleting works removes
 * dependency rows, then object links, then the work rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibWorkMgmt;

using CymeVia;
using NExtensions;
using FLib;
using LightweightDataAccess;
using CADLibWorkMgmt.Facts;

namespace CADLibWorkMgmt
{
	public partial class WorkMgmtStorage : IStorage, IDisposable
	{
		/// <summary>
		/// idProject comes from the project parent, or from the parent work's Project. idParentWork
		/// is null under a project. A single planned date fills both PlannedStart and PlannedEnd,
		/// and a single actual date fills both ActualStart and ActualEnd.
		/// </summary>
		private void createWork(DbTransactionInfo txn, ItemCreated<Work> workCreated, int nSeqNum, DateTime planned, DateTime actual)
		{
			long nId = 0;
			
			// Reads the stored procedure's output parameter into nId.
			txn.SPOut(DataExtensions.DefaultTimeout).spGetNextWrkWorkId().id.Out(ref nId);

			var params2 = new object[]{
				workCreated.InitialParent.Select<int?>(p => p.idProject.Value, (IWorkItem w) => ((Work)w).Project.idProject.Value),
				workCreated.InitialParent.Select<int?>(p => null, (IWorkItem w) => storageId(w)),
				nId,
				nSeqNum,
				workCreated.InitialCode,
				workCreated.InitialName,
				Guid.NewGuid(),
				planned, planned, actual, actual
			};

			// The placeholder list is cut from an endless run of "?" to the count of params2, so
			// the 11 values give 11 markers.
			nonQuery(txn, "INSERT INTO WrkWork (idProject, idParentWork, idWork, SeqNum, ShortName, Name, Guid, PlannedStart, PlannedEnd, ActualStart, ActualEnd) VALUES ({0})"
			         .With( (NExtensions.CollectionExtensions.Inf("?")).Take(params2.Count()).JoinWithComma(true)) , params2);

			// Later updates and deletes find this row through storageId, which depends on this
			// mapping.
			mapToStorageId(workCreated.Item, (int)nId);
		}
		
		public bool UpdateWork(ItemCode workCode)
		{
			return doTransacted(txn =>
			                    {
			                    	nonQuery(txn, "UPDATE WrkWork SET ShortName = ? WHERE idWork = ?", workCode.Code, storageId(workCode.Item));
			                    });
		}
	
		public bool UpdateWork(ItemName workName)
		{
			return doTransacted(txn =>
			                    {
			                    	nonQuery(txn, "UPDATE WrkWork SET Name = ? WHERE idWork = ?", workName.Name, storageId(workName.Item));
			                    });
		}
		
		public bool UpdateWork(PercentCompleteChanged PercentComplete)
		{
			return doTransacted(txn =>
			                    {
			                    	nonQuery(txn, "UPDATE WrkWork SET PercentComplete = ? WHERE idWork = ?", PercentComplete.NewValue, storageId(PercentComplete.Work));
			                    });
		}

		public bool DeleteWorks(IList<ItemDeleted<Work>> workDeletions)
		{
            return doTransacted(txn => {
            	deleteWorks(txn, workDeletions);
			});
		}
		
		void deleteWorks(DbTransactionInfo txn, IEnumerable<ItemDeleted<Work>> workDeletions)
		{
			// Deferred query: storageId runs again each time ids is enumerated.
			var ids = workDeletions.Select(workDeletion => storageId(workDeletion.Item));
            
			// Removes dependencies whose predecessor or successor is a child of any listed work.
			// Both {0} markers receive the same id list.
			LightweightDataAccess.DataExtensions.NonQuery("DELETE FROM WrkDepend WHERE\r\nidPredecessor IN (SELECT idWork FROM WrkWork WHERE idParentWork IN ({0})) OR\r\nidSuccessor IN (SELECT idWork FROM WrkWork WHERE idParentWork IN ({0}))".With(ids.JoinWithComma(true)), new DMakeDbCommandInfo(txn.Command), debugInfo: default(FLib.Str));
            
            // Tables and id columns are paired by position, so WrkObjectWork rows go before
            // WrkWork rows.
            delete(txn, new[]{"WrkObjectWork", "WrkWork"}, new []{"idWork", "idWork"}, ids);
		}
		
		int getSeqNum(DbTransactionInfo txn, IWorkItem item)
		{
			// Only Work items are supported; any other item throws ArgumentException.
			if( item is Work) {
				var sql = "SELECT SeqNum FROM WrkWork WHERE idWork = {0}".With(storageId(item));
				return DataExtensions.ScalarInt(sql, new DMakeDbCommandInfo(txn.Command));
			}
			
			throw new ArgumentException();
		}
		
		void setSeqNum(DbTransactionInfo txn, IWorkItem item, int nSeqNum)
		{
			// For anything other than a Work, this method does nothing and raises no error.
			if( item is Work) {
				var sql = "UPDATE WrkWork SET SeqNum = {0} WHERE idWork = {1}".With(nSeqNum, storageId(item));
                LightweightDataAccess.DataExtensions.NonQuery(sql, new DMakeDbCommandInfo(txn.Command));
			}
		}
		

		int insertSeqNumAfter(DbTransactionInfo txn, Either<Project, IWorkItem> parent, Option<IWorkItem> insertAfter)
		{
			// With no item to insert after, the anchor is 1, so the new slot is 2. If the anchor
			// item has SeqNum 4, the slot is 5.
			int insertAfterSeqNum = insertAfter.Select(after => getSeqNum(txn, after), 1 );
			return insertSeqNum(txn, parent, insertAfterSeqNum.ToOption());
		}
		
		int insertSeqNum(DbTransactionInfo txn, Either<Project, IWorkItem> parent, Option<int> insertAfterSeqNum)
		{	
			// With no anchor, the new number is 1.
			int nNewSeqNum = insertAfterSeqNum.ValueOr(0) + 1;
			// In every table in sTables, siblings at or above the new number move up by one. For
			// example, rows numbered 5 and 6 become 6 and 7 when the slot is 5. Siblings are
			// matched by idProject or idParentWork, depending on the kind of parent.
			sTables.Values.Iter(Table => {
			                    	var sql = "UPDATE {0} SET SeqNum = SeqNum + 1 WHERE SeqNum >= {1} AND ".With(Table, nNewSeqNum) + parent.Select(
			                    		proj => "idProject = {0}".With(proj.idProject.Value),
			                    		x    => "idParentWork = {0}".With(storageId(x))
			                    	);
                                    LightweightDataAccess.DataExtensions.NonQuery(sql, new DMakeDbCommandInfo(txn.Command));
			                    });
			return nNewSeqNum;
		}
		
		void nonQuery(DbTransactionInfo txn, String strQuery, params object[] values)
		{
                // Values are bound in order as @P1 to @Pn, matching the positional "?" markers in
                // the query.
                LightweightDataAccess.DataExtensions.NonQuery(strQuery, new DMakeDbParamCommandInfo(txn.Command), -1, Enumerable.Range(0, values.Count()).Select(n => (object)("@P" + (n + 1))).ZipPairwise(values), default(FLib.Str));
		}

		void delete(DbTransactionInfo txn, IEnumerable<String> tables, IEnumerable<String> idColumns, IEnumerable<int> ids)
		{
            tables.Zip(idColumns, (string Table, string IdColumn)=>new{Table=Table, IdColumn=IdColumn}).Iter(x=> {
                                          	
                                          	// The comma-separated id list is rebuilt once for each
                                          	// table.
                                          	var ids2 = ids.JoinWithComma(true);
                                          	LightweightDataAccess.DataExtensions.NonQuery("DELETE FROM {0} WHERE {1} IN ({2})".With(x.Table,x.IdColumn,ids2), new DMakeDbCommandInfo(txn.Command));
                      });
		}
		
		public bool CreatePeriod(PeriodCreated periodCreated)
		{
			return doTransacted(txn => {
			   // periodsTable decides whether the new period goes to the planned columns or the
			   // actual columns.
			   createPeriod(txn, storageId(periodCreated.Parent), periodCreated.Item, periodsTable(periodCreated.Parent, periodCreated.GetPeriods(periodCreated.Parent)));
			});
		}
		
		void createPeriod(DbTransactionInfo txn, int idWorkItem, Period period, EPeriods periodType)
		{
			// Planned writes the Planned columns. Any other value writes the Actual columns.
			if( periodType == EPeriods.Planned ) {
				
				txn.Table(DataExtensions.DefaultTimeout).WrkWork
				.Update(PlannedStart : period.Start, PlannedEnd : period.End ).Where(idWork : idWorkItem);

				return;
			}

			txn.Table(DataExtensions.DefaultTimeout).WrkWork
				.Update(ActualStart : period.Start, ActualEnd : period.End ).Where(idWork : idWorkItem);
		}
		
		public bool UpdatePeriod(PeriodChanged periodChanged)
		{
			return doTransacted(txn => {
			              	// The same rule applies: Planned updates the Planned columns, and
			              	// anything else updates the Actual columns.
			              	var periodsTable2 = periodsTable(periodChanged.Parent, periodChanged.Periods);
			              	
			              	if( periodsTable2 == EPeriods.Planned ) {
							
								txn.Table(DataExtensions.DefaultTimeout).WrkWork
								.Update(PlannedStart : periodChanged.NewStart, PlannedEnd : periodChanged.NewEnd).Where(idWork : storageId(periodChanged.Parent));

								return;
							}
							              

							txn.Table(DataExtensions.DefaultTimeout).WrkWork
								.Update(ActualStart : periodChanged.NewStart, ActualEnd : periodChanged.NewEnd).Where(idWork : storageId(periodChanged.Parent));
			              	
			});
		}
	}
}
