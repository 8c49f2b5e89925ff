/*
 * Reads parameter-table metadata and writes object names and parameter values through the
 * library's stored-procedure helper and current database context. Batch renames and multi-object
 * parameter writes run inside a transaction. The batch writes and the raw query runner catch any
 * exception, roll back, report it and return false or 0, so callers check the return value.
 * Renames update the cached object info only after the database write, then raise
 * OnObjectNameChanged for each renamed object.
 */
using SyleVik;
using FLib;
using NData;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.XPath;
using LightweightDataAccess;
using DependencyCollections;

namespace CADLibKernel
{
    // ==============================================================================================================
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        // ==============================================================================================================

        // --------------------------------------------------------------------------------
        protected Dictionary<int, string> GetObjectDataTables(int nIdObject)
        {
            // Each row of spGetObjectTables becomes an id/table-name pair; the call is dynamic, so
            // the result is cast to an enumerable before it is turned into a dictionary.
            dynamic rows = SP<KeyValuePair<int, string>>(row => new KeyValuePair<int, string>(row.idParamTable, row.TableName))
                .spGetObjectTables(idObject: nIdObject);
            // The result is disposed once the dictionary is built; a repeated idParamTable would
            // make ToDictionary throw.
            using (rows)
            {
                return ((IEnumerable<KeyValuePair<int, string>>)rows)
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }
        protected Dictionary<int, string> GetObjectDataTables(CLibObjectInfo obj) { return GetObjectDataTables(obj.idObject); }

        // --------------------------------------------------------------------------------
        public List<CLibParamDefInfo> GetParamDefsForTable(int idTable, bool bUploadExtendedData)
        {
            // The rows are materialized into a list before UpdateExtendedData runs, so the
            // extended-data pass works on complete objects.
            var defs = ((IEnumerable<CLibParamDefInfo>)SP<CLibParamDefInfo>(row => new CLibParamDefInfo(row, true))
                .spGetParamDefsForTable(idTable: idTable)).ToList();

            if (bUploadExtendedData)
            {
                defs.Iter(p => p.UpdateExtendedData(this));
            }

            return defs;
        }

        // --------------------------------------------------------------------------------
        public void GetParamValuesTableProperties(int nTableId, out string strName, out string strCaption)
        {
            // Both outputs start empty, so an unknown table id yields "" for name and caption.
            strName = "";
            strCaption = "";
            var props = CurrentDbContext.QuerySingleOrDefault(db => db.ParamTables.Where(idParamTable: nTableId),
                row => new Tuple<string, string>(row.TableName, row.TableDescription));
            if (props != null)
            {
                strName = props.Item1;
                strCaption = props.Item2;
            }
        }

        // --------------------------------------------------------------------------------
        public void SetObjectName(int nIdObject, string strName)
        {
            CLibObjectInfo obj = GetLibraryObject(nIdObject);
            // Nothing happens when the object is not found or already has this name, so no UPDATE
            // runs and no change event fires.
            if (obj == null || obj.Name == strName) return;
            // The database is written first; if this throws, the cached name and the event are
            // left untouched.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Update(Name: strName).Where(idObject: nIdObject);
            obj.Name = strName;
            if (OnObjectNameChanged != null) OnObjectNameChanged(this, obj);
        }

        // --------------------------------------------------------------------------------
        public bool ExecuteNonResultQuery(string strQry, int nTimeOut = 0)
        {
            try
            {
                using (var q = CreateDbCommand(strQry, true))
                {
                    // A timeout of zero or less keeps this unlimited value; for example nTimeOut
                    // 60 replaces it with 60 seconds.
                    q.Command.CommandTimeout = Int32.MaxValue; // override the default timeout of 30sec
                    if (nTimeOut > 0)
                    {
                        q.Command.CommandTimeout = nTimeOut;
                    }
                    q.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception exc)
            {
                // Any failure rolls back the current transaction, is reported, and turns into a
                // false result.
                RollbackTransaction();
                ReportError(exc);
                return false;
            }
        }

        //---------------------------------------------------------------------------------------
        // Имя выбранного объекта/группы объектов изменяется
        public bool SetObjectName(List<CLibObjectInfo> sel, string strName)
        {
            // A single selection goes through UpdateObjectName instead of the temp-table batch.
            if (sel.Count == 1)
            {
                return UpdateObjectName(sel[0], strName, true);
            }
            else
            {
                try
                {
                    BeginTransaction();
                    // The query is lazy and runs twice, once to fill the temp table and once in
                    // Iter; both passes see the same objects because in-memory names change only
                    // inside Iter.
                    var objs = from o in sel where o.Name != strName select o;

                    // The ids to rename are loaded into the temporary table tt_Object, so one
                    // UPDATE covers the whole selection.
                    WithTableParams(() =>
                        "UPDATE Objects SET Name = ? WHERE idObject IN (select idObject from #tt_Object)"
                        .NonQuery(new DMakeDbParamCommandInfo(Command), DataExtensions.DefaultTimeout, new object[] { "@Name", strName }),
                      new TableParam("tt_Object", new[] { "idObject int not null" }, new IntSeqDataReader(objs.Select(o => o.idObject)), true));
                    objs.Iter(obj => {
                        obj.Name = strName;
                        if (OnObjectNameChanged != null) OnObjectNameChanged(this, obj);
                    });
                    CommitTransaction();
                    return true;
                }
                catch (Exception exc)
                {
                    RollbackTransaction();
                    ReportError(exc);
                    return false;
                }
            }
        }

        // --------------------------------------------------------------------------------
        public int SetParameter(List<CLibObjectInfo> sel, string strParam, string strDefCaption, string strDefCat, object strValue)
        {
            // определяем идентификатор параметра
            var idParam = EnsureParamExists(strParam, strDefCaption, strDefCat, true);
            // System parameters and an id of 0 return at once, and no values are written.
            if (SystemParameters.IsSystemParameter(idParam) || idParam == 0)
            {
                return idParam;
            }

            try
            {
                BeginTransaction();
                // проходим по всем объектам и добавляем параметр
                foreach (var obj in sel)
                {
                    // All objects are written in one transaction, so a failure on any object rolls
                    // back the whole selection.
                    DoSetParameter(obj.idObject, strParam, strValue);
                }

                CommitTransaction();
                return idParam;
            }
            catch (Exception exc)
            {
                RollbackTransaction();
                ReportError(exc);
                // Failure returns 0, the same value as a parameter that could not be ensured.
                return 0;
            }
        }

        // --------------------------------------------------------------------------------
        private string GetParamDataTable(int nTable)
        {
            // When no ParamTables row matches nTable, the default value comes back instead of a
            // name.
            string strTableName = CurrentDbContext.QuerySingleOrDefault(
                db => db.ParamTables.Where(idParamTable: nTable),
                row => (string)row.TableName);
            return strTableName;
        }
    } // CADLibraryBase
}
