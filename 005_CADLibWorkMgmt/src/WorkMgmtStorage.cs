/*
 * Stores and loads work-management data for projects through a database connection that is fetched
 * from a supplied provider on each access. Read methods run SQL on the current connection and turn
 * each row into a type the caller picks, through a converter of dynamic rows. Most of these reads
 * are limited to one project. Write methods run inside a transaction, either through doTransacted
 * or an equivalent inline try block, so a failure rolls back and then goes to the listener if one
 * is set, or is rethrown if not. In-memory work items are linked to their database ids by a
 * dictionary keyed on each item's creation fact, and child-level queries use it to find the
 * parent's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using LightweightDataAccess;
using CymeVia;
using NExtensions;
using CADLibWorkMgmt.Facts;

namespace CADLibWorkMgmt
{
  public partial class WorkMgmtStorage : IStorage, IDisposable
  {
    public const int MinimumPeriodId = 101;

    /// <summary>
    /// Called again on every database access, so the connection in use can change between calls;
    /// IsOpen reports whether the provider currently yields one.
    /// </summary>
    private readonly Func<Option<DbConnectionInfo>> mConn;
    private readonly IListener mListener;

    /// <summary>
    /// Shared by all instances and filled once by the static constructor; only the Work entry is
    /// added here.
    /// </summary>
    private static Dictionary<EWorkMgmtObject, string> sTables = new Dictionary<EWorkMgmtObject, string>();
    private static Dictionary<EWorkMgmtObject, string> sIdColumns = new Dictionary<EWorkMgmtObject, string>();
    // mapping between our items and storage
    private readonly Dictionary<object, int> mItemIds = new Dictionary<object, int>();

    static WorkMgmtStorage()
    {
      sTables.Add(EWorkMgmtObject.Work, "WrkWork");
      sIdColumns.Add(EWorkMgmtObject.Work, "idWork");
    }

    public WorkMgmtStorage(Func<Option<DbConnectionInfo>> conn, IListener listener)
    {
      mConn = conn;
      mListener = listener;
    }

    private DbConnectionInfo getConn() { return mConn().ValueOrError(); }
    /// <summary>
    /// Items are looked up by their CreationFact object, not by the item itself; the Dictionary
    /// indexer throws when the item was never mapped, and Add in mapToStorageId throws when the
    /// same fact is mapped twice.
    /// </summary>
    private int storageId(IWorkItem item) { return mItemIds[item.CreationFact]; }
    private void mapToStorageId(IWorkItem item, int nId) { mItemIds.Add(item.CreationFact, nId); }
    private void unmapStorageId(IWorkItem item) { mItemIds.Remove(item.CreationFact); }
    private bool isItemMapped(IWorkItem item) { return mItemIds.ContainsKey(item.CreationFact); }

    /// <returns>true iff the action succeeded.</returns>
    private bool doTransacted(Action<DbTransactionInfo> action)
    {
      bool bSucceeded = false;
      using (DbTransactionInfo txn = getConn().BeginTransaction())
      {
        try
        {
          // bSucceeded is set only after Commit, so an exception thrown by the action or by Commit
          // itself leads to rollback and a false result.
          action(txn);
          txn.Commit();
          bSucceeded = true;
        }
        catch (Exception e)
        {
          txn.Rollback();
          // With a listener the error is reported and swallowed, and the method returns false;
          // without one the original exception propagates after the rollback.
          if (mListener != null)
            mListener.OnError(e);
          else
            throw;
        }
      }
      return bSucceeded;
    }

    public bool IsOpen { get { return mConn().HasValue; } }

    public void WithConnection(Action<DbConnectionInfo> action) { action(getConn()); }

    public IEnumerable<T> EnumWorks<T>(Project proj, Func<dynamic, T> convert)
    {
      // The recursive CTE starts from the project's root works (no parent) at depth 0 and adds
      // each level of children joined on idParentWork. Ordering by Depth then SeqNum returns all
      // roots before any child, so a parent row always comes before its children, and siblings
      // come in SeqNum order. The single ? placeholder is positional and is bound from the
      // idProject pair.
      return @"

;WITH 
/*pg
recursive --*/
WorkTree(Depth, SeqNum, idWork, idParentWork, ShortName, Name, PercentComplete, PlannedStart, PlannedEnd, ActualStart, ActualEnd) AS
(
    SELECT 0 as Depth, SeqNum, idWork, idParentWork, ShortName, Name, PercentComplete, PlannedStart, PlannedEnd, ActualStart, ActualEnd
        FROM WrkWork 
        WHERE idParentWork is null and idProject = ?
    
    UNION ALL
    
    SELECT WorkTree.Depth + 1, W.SeqNum, W.idWork, W.idParentWork, W.ShortName, W.Name, W.PercentComplete, W.PlannedStart,  W.PlannedEnd, W.ActualStart, W.ActualEnd
      FROM WrkWork W 
      INNER JOIN WorkTree ON W.idParentWork = WorkTree.idWork

) SELECT idWork, idParentWork, ShortName, Name, PercentComplete, PlannedStart, PlannedEnd, ActualStart, ActualEnd 
        FROM WorkTree 
        ORDER BY Depth, SeqNum

"
              .ToDynamicEnumerable(getConn().Command, convert, "@idProject".Pair(proj.idProject.Value));
    }


    public IEnumerable<T> EnumObjects<T>(Project project, Func<dynamic, T> convert)
    {
      return @"
SELECT OW.idWork, O.idObject, O.Name 
    FROM WrkObjectWork OW 
    INNER JOIN Objects O ON OW.idObject = O.idObject
    inner join WrkWork w on w.idWork = OW.idWork
    where w.idProject=?
"
    .ToDynamicEnumerable(getConn().Command, convert, "@idProject".Pair(project.idProject.Value));
    }

    /// <summary>
    /// Not filtered by project: every row of SysUsers is returned, sorted by Alias.
    /// </summary>
    public IEnumerable<T> EnumResources<T>(Func<dynamic, T> convert)
    {
      return @"
SELECT R.idSysUser, R.Name, R.Alias, R.Mail 
    FROM SysUsers R 
    ORDER BY R.Alias"
        .ToDynamicEnumerable(getConn().Command, convert);
    }

    public IEnumerable<T> EnumResourceAssignments<T>(Project project, Func<dynamic, T> convert)
    {
      return @"
SELECT WR.idWork, R.idSysUser, R.Name 
    FROM WrkWorkResource WR 
    inner join WrkWork w on w.idWork = WR.idWork
    INNER JOIN SysUsers R ON R.idSysUser = WR.idResource
    where w.idProject=?
"
        .ToDynamicEnumerable(getConn().Command, convert, "@idProject".Pair(project.idProject.Value));
    }

    /// <summary>
    /// Filtered through the predecessor's project only, so a dependency is returned whenever its
    /// predecessor work belongs to the project.
    /// </summary>
    public IEnumerable<T> EnumDependencies<T>(Project project, Func<dynamic, T> convert)
    {
      return @"
SELECT idPredecessor, predDate, idSuccessor, succDate 
    FROM WrkDepend d
    inner join WrkWork w on w.idWork = d.idPredecessor
    where w.idProject=?
"
        .ToDynamicEnumerable(getConn().Command, convert, "@idProject".Pair(project.idProject.Value));
    }

    private IEnumerable<T> enumWeekends<T>(Func<dynamic, T> convert)
    {
      // The command factory ignores the parameter argument, since these queries take none.
      return "SELECT StartDate, EndDate, Weekday FROM WrkWeekend"
          .ToDynamicEnumerable((s, p) => getConn().Command(s), convert);
    }

    private IEnumerable<T> enumHolidays<T>(Func<dynamic, T> convert)
    {
      return "SELECT StartDate, EndDate, Day, Month FROM WrkHoliday"
          .ToDynamicEnumerable((s, p) => getConn().Command(s), convert);
    }

    public bool CreateProject(Str caption, ref idProject idProject)
    {
      long id = 0;

      if (doTransacted(txn =>
          {
            // The id comes from a stored procedure before the insert and is narrowed to int for
            // the returned idProject.
            txn.SPOut(DataExtensions.DefaultTimeout).spGetNextWrkProjectId().id.Out(ref id);
            txn.Table(DataExtensions.DefaultTimeout).WrkProject.Insert(idProject: id, UID: Guid.NewGuid(), Caption: caption.ToString());
          }
      ))
      {
        // idProject is assigned only after the transaction commits; on failure the caller's value
        // is left as it was.
        idProject = new idProject((int)id);
        return true;
      }

      return false;
    }
    public bool RenameProject(idProject idProject, Str newCaption)
    {
      return doTransacted(txn =>
        {
          txn.Table(DataExtensions.DefaultTimeout).WrkProject.Update(Caption: newCaption.ToString()).Where(idProject: idProject.Value);
        }
      );
    }

    public bool DeleteProject(idProject idProject)
    {

      return doTransacted(txn =>
        {
          txn.Table(DataExtensions.DefaultTimeout).WrkProject.Delete(idProject: idProject.Value);
        }
      );
    }
      
    private void CreateSuccesorPair(DbTransactionInfo txn, int idPredecessor, int predDate, int idSuccessor, int succDate)
    {
      // The int flags become database booleans: any non-zero value counts as true, so 2 and 1 both
      // store true and 0 stores false.
      object[] paramArray = new object[] {idPredecessor, txn.MakeDbBool(predDate != 0), idSuccessor, txn.MakeDbBool(succDate != 0)};
      // Builds one ? placeholder per element of paramArray, four here, matching the column list in
      // order.
      nonQuery(txn, "INSERT INTO WrkDepend(idPredecessor ,predDate ,idSuccessor ,succDate)  VALUES ({0})".With(CollectionExtensions.Inf("?").Take(paramArray.Count()).JoinWithComma(true)), paramArray);
    }

    /// <summary>
    /// Uses the same rollback-and-report handling as doTransacted, but gives the caller no success
    /// result.
    /// </summary>
    public void DbCreateWrkDeapend(int idPredecessor, int predDate, int idSuccessor, int succDate)
    {

      using (DbTransactionInfo txn = getConn().BeginTransaction())
      {
        try
        {
          CreateSuccesorPair(txn, idPredecessor, predDate, idSuccessor, succDate);
          txn.Commit();

        }
        catch (Exception e)
        {
          txn.Rollback();
          if (mListener != null)
            mListener.OnError(e);
          else
            throw;
        }
      }
    }

    private void createWork1(DbTransactionInfo txn, Project prj, out int workId, int workPrntId, string sWorkName, int seqId, DateTime start, DateTime finish, string code = "code")
    {
      long id = 0;
      // workId is set from the stored procedure before the insert, so the out value is already
      // assigned if the insert then fails.
      txn.SPOut(DataExtensions.DefaultTimeout).spGetNextWrkWorkId().id.Out(ref id);
      workId = (int)id;

      // Names longer than 145 characters are cut; a 200-character name keeps its first 145.
      if (sWorkName.Length > 145)
        sWorkName = sWorkName.Substring(0, 145);

      // A parent id of 0 means a root work and is stored as NULL, which is what EnumWorks and
      // insertSeqNumBefore test for to find the project's top level.
      int? prntId = workPrntId != 0 ? workPrntId : (int?)null;


      // start and finish fill both the planned and the actual columns, so a new work begins with
      // identical planned and actual ranges.
      object[] paramArr = new object[] {
              /*1*/prj.idProject.Value,
              /*2*/prntId,
              /*3*/id,
              /*4*/seqId,
              /*5*/code,
              /*6*/sWorkName,
              /*7*/Guid.NewGuid(),
              /*8*/start,
              /*9*/finish,
              /*10*/start,
              /*11*/finish                      
          };

      nonQuery(txn, @"INSERT INTO WrkWork (idProject, idParentWork, idWork, SeqNum, ShortName, Name, Guid, PlannedStart, PlannedEnd, ActualStart, ActualEnd) VALUES ({0})"
          .With(CollectionExtensions.Inf("?").Take(paramArr.Count()).JoinWithComma(true)), paramArr);
    }

    public bool CreateWorkBD(Project prj, out int workId, int workPrntId, string sWorkName, int seqId, DateTime start, DateTime finish, string code = "code")
    {
      bool succeeded = false;
      using (DbTransactionInfo txn = getConn().BeginTransaction())
      {
        try
        {
          createWork1(txn, prj, out workId, workPrntId, sWorkName, seqId, start, finish, code);
          txn.Commit();
          return true;
        }
        catch (Exception e)
        {
          txn.Rollback();
          if (mListener != null)
            mListener.OnError(e);
          else
            throw;
        }
      }
      // Reached only after an error went to the listener; workId is reset to 0 and false is
      // returned.
      workId = 0;
      return succeeded;
    }

    /// <summary>
    /// The new work takes the number of the item it goes before, or follows the last item of its level.
    /// </summary>
    int insertSeqNumBefore(DbTransactionInfo txn, Either<Project, IWorkItem> parent, Option<IWorkItem> insertBefore)
    {
      // When insertBefore is given, the position goes to insertSeqNum as that item's SeqNum minus
      // one; inserting before an item numbered 4 passes 3.
      if (insertBefore.HasValue)
        return insertSeqNum(txn, parent, (getSeqNum(txn, insertBefore.ValueOrError()) - 1).ToOption());
      // Otherwise the work goes after its last sibling: the largest SeqNum at that level plus one,
      // or 1 when the level is empty, because COALESCE turns the missing maximum into 0. Siblings
      // numbered 1, 2 and 5 give 6. A project parent selects the root works, and an item parent is
      // resolved to its storage id, so that item must already be mapped.
      return Convert.ToInt32(parent.Select(
        proj => "SELECT COALESCE(MAX(SeqNum), 0) + 1 FROM WrkWork WHERE idProject = ? AND idParentWork IS NULL".Scalar2(new DMakeDbParamCommandInfo(txn.Command), "@P1", proj.idProject.Value),
        item => "SELECT COALESCE(MAX(SeqNum), 0) + 1 FROM WrkWork WHERE idParentWork = ?".Scalar2(new DMakeDbParamCommandInfo(txn.Command), "@P1", storageId(item))));
    }

    public bool CreateWork(ItemCreated<Work> workCreated, Option<IWorkItem> insertBefore, DateTime planned, DateTime actual)
    {
      // The sequence number is computed inside the same transaction as the insert, and both
      // DateTimes are cut to their date part, so 14:30 on a day is stored as midnight of that day.
      return doTransacted(txn => createWork(txn, workCreated, insertSeqNumBefore(txn, workCreated.InitialParent, insertBefore), planned.Date, actual.Date));
    }
  }
}
