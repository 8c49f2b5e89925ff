/*
 * Creates parameter definitions, clears deleted objects and project checkout marks, deletes
 * objects and files in bulk, and moves data between libraries by import and export. Queries run
 * either on the library's open transaction (mTransaction) or on a native connection, and most
 * write paths go through rollbackOnError, doTrans or an explicit Begin/Commit/Rollback so a
 * failure leaves no partial change. After a successful import, folders are rebuilt in a
 * transaction and dmParamDefs is reloaded. The same folder rebuild follows an export into the
 * destination library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;

using System.Data.Common;
using SyleVik;

using LightweightDataAccess;
using SylaLia;
using NData;

using CADLibKernel.DataModels;
using Dependency;
using NLog;
using NExtensions;
using NBuild;

namespace CADLibKernel {
   using System.Xml.Linq;
   using SyleVik;

   public partial class CADLibraryBase : IObjectTreeQuery {
    #region Parameter Definitions Utility Functions
    /// <summary>
    /// With bCheck false no lookup is made and a new definition is always inserted. Otherwise an
    /// existing definition found by case-insensitive name is returned as is. A new one gets an
    /// upper-cased name, idType 1 and Size 1. Its category is found or created, then a
    /// ParamCategories row links the two.
    /// </summary>
    public int EnsureParamExists(string strAttrName, string strCaption, string categoryDefault, bool bCheck) {
      object id = null;
      if (bCheck)
        id = CurrentDbContext.QuerySingleOrDefault(
            db => db.ParamDefs.Where(Name: Case.Insensitive(strAttrName)),
            row => row.idParamDef);

      // An existing definition returns here, so it is never linked to categoryDefault.
      if (id != null)
        return (int)id;

      // The id comes from GetNewID before the insert, so it is already known for the
      // ParamCategories link row below.
      var nidParamDef = GetNewID("ParamDefs");
      CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamDefs.Insert(
          idParamDef: nidParamDef,
          idType: 1,
          Name: strAttrName.ToUpper(),
          Caption: strCaption,
          Size: 1,
          Readonly: false,
          DefaultValue: "");

      // The category is matched case-insensitively but, unlike the definition name, is created
      // with its name exactly as passed.
      id = CurrentDbContext.QuerySingleOrDefault(
          db => db.ParamCategory.Where(Name: Case.Insensitive(categoryDefault)),
          row => row.idParamCategory);
      int idParamCategory;
      if (id == null) {
        idParamCategory = GetNewID("ParamCategory");
        CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamCategory.Insert(
            idParamCategory: idParamCategory,
            Name: categoryDefault);
      } else {
        idParamCategory = (int)id;
      }

      CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamCategories.Insert(
          idParamCategory: idParamCategory,
          idParamDef: nidParamDef);
      return nidParamDef;
    }
    #endregion

    #region Object tree query Operations
    public event ObjectNameChangedEventHandler OnObjectNameChanged;

    /// <summary>
    /// Runs spCleanObjects with a 3600 timeout and returns what rollbackOnError reports.
    /// </summary>
    public virtual bool CleanDeletedObjects() {
      return rollbackOnError(() => {
        SP(3600).spCleanObjects();
      });
    }

    public virtual void CleanFileBlock() {
      // Deleting the values of these four checkout parameters releases the checkout mark of every
      // file at once.
      ExecuteNonResultQuery("delete from FileParameters_STR where idParamDef in (Select idParamDef from ParamDefs where  Name='PROJECT_CHECKOUT_DATE' or Name='PROJECT_CHECKOUT_GUID' or Name='PROJECT_CHECKOUT_USER' or Name='PROJECT_CHECKOUT_USER_ID')", 0);
    }

    public virtual void CleanCoordGridBlock() {
      // Removes every row of CustomLocks, not only those of the current user.
      ExecuteNonResultQuery("delete from CustomLocks", 0);
    }

    public virtual void CleanFileBlock(int idFile) {
      // Same four checkout parameters as the overload without arguments, limited to one file.
      ExecuteNonResultQuery("delete from FileParameters_STR where idParamDef in (Select idParamDef from ParamDefs where  Name='PROJECT_CHECKOUT_DATE' or Name='PROJECT_CHECKOUT_GUID' or Name='PROJECT_CHECKOUT_USER' or Name='PROJECT_CHECKOUT_USER_ID') and idFile = " + idFile.ToString(), 0);
    }

    /// <summary>
    /// Returns the id of the CLProjectDoc file whose PROJECT_CHECKOUT_GUID value equals the
    /// upper-cased GUID, or 0 if none matches. Read as plain SQL, TOP 1 stays active and the LIMIT
    /// 1 block is commented out.
    /// </summary>
    public virtual int GetFileBlocked(Guid objectGuid) {
      string strSQL =
      @"
SELECT 

--/*ms
TOP 1
--*/

COALESCE (FP.idFile, 0) from FileParameters_STR FP join ParamDefs PD on FP.idParamDef = PD.idParamDef and PD.Name = 'PROJECT_CHECKOUT_GUID' 
join Files F on FP.idFile = F.idFile
join FileCategories FC on F.idFileCategory = FC.idFileCategory
where FP.Value = '{0}' 
and FC.SysName = 'CLProjectDoc'

/*pg
LIMIT 1
--*/

".With(objectGuid.ToString().ToUpper());

      // Runs on the open transaction when there is one, so an uncommitted checkout is visible,
      // otherwise on the plain connection.
      object r = strSQL.Scalar(cmd =>
          mTransaction != null ? mTransaction.Command(cmd) : mConnection.Command(cmd));

      // No matching row gives null, reported as 0.
      if (r == null)
        return 0;
      return Convert.ToInt32(r);
    }

    /// <summary>
    /// The ids are bulk-copied into tt_DeletedRootObjects, and spDeleteObjects reads them and
    /// returns one int per row, collected as the deleted root ids. On any error the transaction is
    /// rolled back, the error reported and null returned, so callers must tell null from an empty
    /// list.
    /// </summary>
    public virtual List<int> DeleteObjects(IEnumerable<CLibObjectInfo> objects) {
      return FromNativeConnection(conn => {
        using (var txn = conn.BeginTransaction()) {
          try {
            var resultDeletedRoots = new List<int>();
            txn.WithTableParams(() => {
              using (var cmd = txn.Command("spDeleteObjects")) {
                // A CommandTimeout of 0 lets the procedure run without a time limit.
                cmd.Command.CommandTimeout = 0;
                cmd.Command.CommandType = CommandType.StoredProcedure;
                using (var reader = cmd.ExecuteReader()) {
                  while (reader.Read())
                    resultDeletedRoots.Add(reader.GetInt32(0));
                }
              }
            }, new TableParam(
                "tt_DeletedRootObjects",
                columnsDef: new[] { "idObject int not null" },
                rows: new IntSeqDataReader(objects.Select(obj => obj.idObject)),
                useBulkCopy: true));
            // Commit comes only after the reader has been read to the end.
            txn.Commit();
            return resultDeletedRoots;
          } catch (Exception e) {
            txn.Rollback();
            ReportError(e);
            return null;
          }
        }
      });
    }

    public virtual void DeleteObject(CLibObjectInfo mActiveObject) {
      doTrans(_ => {
        DeleteObject(mActiveObject.idObject);
      });
    }

    /// <summary>
    /// File ids are bulk-copied into tt_DeletedFiles, and spDeleteFiles runs against them within
    /// one doTrans.
    /// </summary>
    public void DeleteFiles(IEnumerable<int> files) {
      doTrans(txn => {
        WithTableParams(
            () => {
              txn.SP(DataExtensions.DefaultTimeout).spDeleteFiles();
            },
            new TableParam(
                "tt_DeletedFiles",
                columnsDef: new[] { "idFile INT NOT NULL" },
                rows: new IntSeqDataReader(files),
                useBulkCopy: true));
      });
    }

    public void RemoveAllParams(CLibObjectInfo mActiveObject) => rollbackOnError(() => {
      RemoveAllParams(mActiveObject.idObject);
    });

    public void RemoveAllParams(CLibFileInfo file) => rollbackOnError(() => {
      RemoveAllFileParams(file.midFile);
    });
    #endregion

    #region Импорт/экспорт

    /// <summary>
    /// Показывает, что прототип библиотеки пуст
    /// </summary>
    public bool IsEmptyDatabase() {
      var dataExchange = new DataExchange(GetScriptsDir(), GetExchangeInfo());
      var result = true;
      try {
        // DataExchange.IsEmptyDatabase reads through mTransaction, so the transaction must be
        // started first.
        BeginTransaction();
        // If the check throws, result is set to false, so a failed check never reports the library as empty.
        result = dataExchange.IsEmptyDatabase(mTransaction);
        CommitTransaction();
      } catch (Exception e) {
        result = false;
        RollbackTransaction();
        ReportError(e);
      }

      return result;
    }

    /// <summary>
    /// Empty by default; derived classes can act on the destination transaction after an import.
    /// </summary>
    protected virtual void PostImportAction(
        DbTransactionInfo txnDestination,
        ImportParameters iparams,
        ImportConflictResolution icr,
        DReportExchangeProgress reportProgress) { }

    /// <summary>
    /// After an import: the folders rebuilt and the parameter definitions read again.
    /// </summary>
    public virtual void PostImportAction() {
      // The rebuild is committed before dmParamDefs.Load re-reads the definitions.
      BeginTransaction();
      RebuildFolders();
      CommitTransaction();
      dmParamDefs.Load();
    }

    private DbConnection CreateConnection() => new SqlConnection(GetConnectionStringSQL());

    public bool IsImporting => mDBImporting;

    /// <param name="bMerge">Объединить изменения с существующей базой без очистки имеющихся в ней данных</param>
    public virtual bool ImportDatabaseFromStream(
        string[] path,
        bool bMerge,
        ImportParameters iparams,
        DResolveConflicts resolveConflicts,
        DReportExchangeProgress reportProgress) {
      // If the exchange import reports false, the method returns false with no folder rebuild and
      // no reload. A cancel is rethrown after the importing flag is cleared and the transaction
      // rolled back. Any other error is reported and returns false.
      try {
        var bImpRes = true;
        var dataExchange = new DataExchange(GetScriptsDir(), GetExchangeInfo());

        WithNativeConnection(conn => {
          bImpRes = dataExchange.ImportExchangeFromStream(conn, path, bMerge, iparams, resolveConflicts, reportProgress);
        });

        if (!bImpRes)
          return false;

        // Blocks the calling thread for two seconds between the import and the folder rebuild.
        Thread.Sleep(2000);

        BeginTransaction();
        RebuildFolders();
        CommitTransaction();

        dmParamDefs.Load();

        return true;
      } catch (ImportCanceledException) {
        mDBImporting.Value = false;
        RollbackTransaction();
        throw;
      } catch (Exception e) {
        mDBImporting.Value = false;
        RollbackTransaction();
        ReportError(e);
        return false;
      }
    }

    /// <summary>
    /// An empty selection returns false at once. Any open transaction on either library is rolled
    /// back first, so uncommitted work on both sides is discarded. The data is written through the
    /// destination's native connection, and the destination's folders are rebuilt only when the
    /// export succeeds.
    /// </summary>
    public bool ExportObjects(List<CLibObjectInfo> sel, CADLibraryBase destinationLibrary, DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress) {
      if (sel.Count == 0)
        return false;

      RollbackTransaction();
      destinationLibrary.RollbackTransaction();
      var bResult = false;
      try {
        var dataExchange = new DataExchange(GetScriptsDir(), GetExchangeInfo(), Dbcp);

        destinationLibrary.WithNativeConnection(tconn => {
          bResult = dataExchange.ExportObjects(tconn, sel, resolveConflicts, reportProgress);
        });
        if (bResult)
          destinationLibrary.RebuildFolders();

        return bResult;
      } catch (Exception e) {
        destinationLibrary.RollbackTransaction();
        RollbackTransaction();
        ReportError(e);
        return false;
      }
    }
    #endregion

    /// <summary>
    /// CreateSchemas and update Param logging triggers
    /// </summary>
    protected void createHParamLoggingTriggers() {
      // No triggers are created or updated while the change log is disabled.
      if (ChangeLog.DisableChangeLog)
        return;

      // Each schema gets its own ParameterStorageBuild, keyed by the schema's name and its "id"
      // attribute. The merged exchange and a fresh schema list are passed as delegates, so they
      // are queried only when the build calls them.
      foreach (XElement schema in ExtendedTable.QuerySchemas(Command, FLib.None<string>.Value)) {
        var build = new ParameterStorageBuild(
            () => DataExchange.MakeMergedExchange(GetScriptsDir(), GetExchangeInfo()),
            () => ExtendedTable.QuerySchemas(Command, FLib.None<string>.Value).ToList(),
            RebuildFolders) {
          library = CurrentDbContext,
          makeCommand = Command,
          ParamTableName = XExchange.name(schema),
          idParamTable = schema.Int("id")
        };
        build.Execute(build.UpdateLoggingTriggers);
      }
    }

  }



}
