/*
 * Manages database users, backup and restore, the lists of script files used to create, upgrade
 * and exchange databases, and the reading of library objects and their parameters from the Objects
 * table. User changes run inside rollbackOnError. Backup and restore failures roll back the
 * current transaction and go to ReportError. Each script list is taken from a named group in
 * mDbScriptNames when that group has entries, and otherwise from virtual defaults that subclasses
 * can override. Object reads turn rows into CLibObjectInfo through DataExtensions on the shared
 * Command, or through a native connection with a temporary table parameter for batches of IDs or
 * UIDs. ExpandObjectHierarchy keeps appending children to the list it walks, then loads parameters
 * for every collected object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

using LightweightDataAccess;
using SyleVik;

using FLib;
using NData;
using System.Data.SqlTypes;
using NExtensions;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Creates the user through the sysUserAdd procedure and takes the int in the first column
        /// of the first row, or 0 when no row comes back, as the new id. It then writes any extra
        /// properties onto that user's SysUsers row.
        /// </summary>
        public int AddUserToDatabase(string strUserName, Option<string> password, IEnumerable<KeyValuePair<string, string>> props)
        {
            return rollbackOnError(() =>
            {
                // With no password, null is sent and the user is flagged as a Windows user. With a
                // password, its value is sent and the flag is false.
                int userID = ((IEnumerable<int>)SP<int>(row => (int)row[0]).sysUserAdd(dbuser: strUserName, password: password.Select(p => p, null), is_windows_user: !password.HasValue)).FirstOrDefault();

                // Parameters are name/value pairs in the order of the ? placeholders, with the id
                // last to match the WHERE. For example, props {("Email","x")} give
                // ["@Email","x","@idSysUser",id].
                object[] parameters = props.SelectMany(p => new object[] { "@" + p.Key, p.Value }).Concat(new object[] {"@idSysUser", userID }).ToArray();

                // Skipped when there are no props, since the SET list would be empty. Property
                // keys are written into the SQL text as column names. Read as plain SQL, the
                // marker comments leave the dbo schema in place and hide public inside a block
                // comment.
                if (props.Any())
                DataExtensions.NonQuery($@"UPDATE 
                        --/*ms
                        dbo --*/
                        /*pg
                        public --*/
                        .SysUsers SET {props.Select(p => p.Key + " = ?").JoinWithComma()} WHERE idSysUser = ?", Command, varList: parameters);

                return userID;
            }, 0);
        }

        /// <summary>
        /// Drops the user by id through the sysUserDrop procedure inside rollbackOnError, which
        /// supplies the bool result.
        /// </summary>
        public bool DropUser(int nIdUser, string strLogin)
        {
            return rollbackOnError(() =>
            {
                SP(0).sysUserDrop(dbuser: nIdUser);
            });
        }
        /// <summary>
        /// Hook called only after the BACKUP statement returns without error; it does nothing by
        /// default.
        /// </summary>
        protected virtual void ReportBackupComplete()
        {
        }

        public virtual void BackupDatabase(string strFile)
        {
            try
            {
                // Closing brackets in the database name are doubled inside [ ] and single quotes
                // in the path are doubled inside the literal. A null path gives an empty literal.
                // WITH FORMAT makes SQL Server write a new media set, overwriting any existing
                // backup headers in the file.
                DataExtensions.NonQuery("BACKUP DATABASE [" + Dbcp.Database.ToString().Replace("]", "]]") + "] TO DISK='" + strFile?.Replace("'", "''") + "' WITH FORMAT", Command);
                ReportBackupComplete();
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
            }
        }

        /// <summary>
        /// Returns true only when the restore and the later createDatabase call both succeed.
        /// Failures in disconnecting or restoring are reported; a failure in createDatabase only
        /// gives false.
        /// </summary>
        public bool RestoreDatabase(string strDatabase, string strFile)
        {
            // The parameters are copied before disconnecting, so the master connection and the
            // follow-up use the settings in effect when the method was called.
            DbConnectParameters dbcp = Dbcp;

            try
            {
                // Closes this object's own connection first, because SQL Server cannot restore
                // over a database that is in use.
                Disconnect(true, true);

                withMaster(dbcp, conn =>
                {
                    // Resets the backup file's attributes to Normal, clearing flags such as
                    // read-only, before the server reads it.
                    File.SetAttributes(strFile, FileAttributes.Normal);
                    conn.NonQuery("RESTORE DATABASE [" + strDatabase.Replace("]", "]]") + "] FROM DISK='" + strFile.Replace("'", "''") + "'");
                });

                // The five connection values passed to the callback are not used. The callback
                // runs createDatabase under the native connection type and reports completion. Any
                // exception there becomes false without going to ReportError.
                return dbcp.FromParameters((h, p, d, u, w) =>
            {
                try
                {
                    withConnectionType(EConnectionType.native, c => createDatabase(strDatabase));
                    ReportRestoreComplete(strDatabase);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the group exists and has at least one name, and then appends
        /// those names in their stored order. An empty group counts as missing, so callers fall
        /// back to their defaults.
        /// </summary>
        private bool getScripts(string strScriptGroup, List<string> scripts)
        {
            bool bRes = mDbScriptNames.TryGet(strScriptGroup).SelectOrFalse(names => names.Any());

            if (bRes)
                scripts.AddRange(mDbScriptNames[strScriptGroup]);

            return bRes;
        }

        /// <summary>
        /// A configured InitDb group replaces the built-in list. InitInetDb names, when present,
        /// are always appended after whichever list was used.
        /// </summary>
        protected void GetDatabaseCreationScripts(List<string> scripts)
        {
            if (!getScripts("InitDb", scripts))
            {
                doGetDatabaseCreationScripts(scripts);
            }

            getScripts("InitInetDb", scripts);
        }

        /// <summary>
        /// The first script depends on the server type. The rest are the same for both servers and
        /// are added in this fixed sequence.
        /// </summary>
        protected virtual void doGetDatabaseCreationScripts(List<string> scripts)
        {
            scripts.Add(Dbcp.ServerType == EServerType.PGSQL ? "initDatabase_pgsql.sql" : "initDatabase_mssql.sql");
            scripts.Add("init20_paramdefs.sql");
            scripts.Add("init30_files.sql");
            scripts.Add("init45_folders.sql");
            scripts.Add("init50_changelog.sql");
            scripts.Add("init55_undo.sql");
            scripts.Add("init60_copyobj.sql");
            scripts.Add("init95_version.sql");
        }

        public void GetUpgradeInfo(List<string> scripts)
        {
            if (!getScripts("UpgradeDb", scripts))
            {
                doGetUpgradeInfo(scripts);
            }
        }

        protected virtual void doGetUpgradeInfo(List<string> scripts)
        {
            scripts.Add("UpgradeInfo.xml");
        }

        /// <summary>
        /// Convenience overload that builds a new list and fills it through the overload below.
        /// </summary>
        public List<string> GetExchangeInfo()
        {
            var scripts = new List<string>();
            GetExchangeInfo(scripts);
            return scripts;
        }

        public void GetExchangeInfo(List<string> scripts)
        {
            if (!getScripts("ExchangeDb", scripts))
            {
                doGetExchangeInfo(scripts);
            }
        }

        public virtual void doGetExchangeInfo(List<string> scripts)
        {
            scripts.Add("Exchange.xml");
        }

        protected virtual void ReportRestoreComplete(string strDatabase)
        {
        }

        /// <summary>
        /// The base version reports success without doing anything, so RestoreDatabase returns true
        /// unless a subclass override fails or throws.
        /// </summary>
        protected virtual bool createDatabase(string strMDB)
        {
            return true;
        }

        protected virtual bool ConfirmDataOverwrite()
        {
            return true;
        }

        /// <summary>
        /// Without a catalog filter item, the filter selects top-level objects, those with no
        /// parent.
        /// </summary>
        protected string GetObjectsFilter(CLibCatalogFilterItem catId)
        {
            return catId?.FullFilter ?? "O.idParentObject is null";
        }

        /// <summary>
        /// The filter text is inserted straight after the FROM clause and followed by AND, so it
        /// must end in a condition that can be extended. Returns true when the object passes the
        /// filter. Errors, including a null catRoot, roll back, are reported and give false.
        /// </summary>
        protected bool FilterItem(CLibObjectInfo cLibObjectInfo, CLibCatalogFilterItem catRoot)
        {
            try
            {
                object oRes = DataExtensions.Scalar2("select O.idObject from Objects O " + catRoot.FullFilter +
                               " AND (O.idObject = ?)", Command,
                               "@idObject", cLibObjectInfo.idObject);

                return (oRes != null) && (oRes != DBNull.Value);
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// Same check as above, for a file row matched on F.idFile.
        /// </summary>
        protected bool FilterItem(CLibFileInfo fileInfo, CLibCatalogFilterItem catRoot)
        {
            try
            {
                object oRes = DataExtensions.Scalar2("select F.idFile from Files F " + catRoot.FullFilter +
                               " AND (F.idFile = ?)", Command,
                               "@idFile", fileInfo.midFile);

                return (oRes != null) && (oRes != DBNull.Value);
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// Ids of zero or below return null without querying. An id with no matching row also gives
        /// null.
        /// </summary>
        public CLibObjectInfo GetLibraryObject(int nId)
        {
            return nId > 0 ? DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.idObject = ?",
                command: Command,
                function: row => new CLibObjectInfo(row), parameters: new object[] { "@idObject", nId }).FirstOrDefault() : null;
        }

        /// <summary>
        /// Returns null, never an empty array, when the category name is unknown or no object
        /// matches. Non-administrators see rows with idSysStatus 1 and rows with idSysStatus 3 that
        /// belong to the current user.
        /// </summary>
        public CLibObjectInfo[] GetLibraryObjectsByCategory(string strObjectSysCatName)
        {
            int idObjectSysCat = GetObjectCategoryId(strObjectSysCatName);
            if (idObjectSysCat < 1)
                return null;

            string strFilt = "";
            if (!IsCurrentUserAdministrator)
                strFilt += "and ((idSysStatus=1) or (idSysStatus = 3 and idSysUser = ?))";

            CLibObjectInfo[] res = DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.idObjectCategory = ? " + strFilt, Command,
                row => new CLibObjectInfo(row),
                "@idObjectCategory", idObjectSysCat, "@idUser", CurrentUser
                ).ToArray();
            return res.Any() ? res : null;
        }

        /// <summary>
        /// Looks up by UID and returns null when no object has it.
        /// </summary>
        public CLibObjectInfo GetLibraryObject(Guid guid)
        {
            return DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.UID = ?", Command,
                row => new CLibObjectInfo(row),
                "@uid", guid
                ).FirstOrDefault();
        }

        /// <summary>
        /// Virtual hooks for subclasses. The base versions return the plain object, or the passed
        /// object unchanged.
        /// </summary>
        public virtual CLibObjectInfo GetLibraryCustomObject(int nId)
        {
            return GetLibraryObject(nId);
        }

        public virtual CLibObjectInfo GetLibraryCustomObject(CLibObjectInfo objectInfo)
        {
            return objectInfo;
        }

        /// <summary>
        /// The UIDs are streamed into a temporary table that is joined to Objects; it is named
        /// ObjectUIDs on PostgreSQL and #ObjectUIDs otherwise. Because the join has no DISTINCT, a
        /// UID given twice returns its object twice. Row order comes from the server, not from the
        /// input.
        /// </summary>
        public List<CLibObjectInfo> GetLibraryObjects(IEnumerable<Guid> objectUIDs)
        {
            return FromNativeConnection(conn =>
            {
                var result = new List<CLibObjectInfo>();

                conn.WithTableParams(() =>
                {
                    conn.Fill2<CLibObjectInfo>(
                        "SELECT o.idObject, idParentObject, idObjectCategory, Name, idSysStatus, idSysUser, ModifiedDate, o.idElementLocal, o.UID FROM --/*ms\r\ndbo. --*/\r\nObjects o " +
                        "INNER JOIN " + (Dbcp.ServerType == EServerType.PGSQL ? "ObjectUIDs" : "#ObjectUIDs") + " ou ON ou.ObjectUID = o.UID",
                                                 rows: row => new CLibObjectInfo(row),
                                                 Fill: records => result.AddRange(records));
                }, new TableParam("ObjectUIDs", new[] { "ObjectUID UNIQUEIDENTIFIER NOT NULL" }, null, new GuidSeqDataReader(objectUIDs), deleteTable: true));
                
                return result;
            });
        }

        /// <summary>
        /// Unlike the UID lookup, this uses IN, so repeated ids still return each object once.
        /// </summary>
        public List<CLibObjectInfo> GetLibraryObjects(IEnumerable<int> objectsIDs)
        {
            return FromNativeConnection(conn =>
                {
                    var result = new List<CLibObjectInfo>();

                    string strQry;

                    // PostgreSQL reads the table parameter by its plain name, SQL Server as the
                    // temporary table #ObjectsIDs.
                    if (Dbcp.ServerType == EServerType.PGSQL)
                        strQry = @"SELECT idObject, idParentObject, idObjectCategory, Name, 
                            idSysStatus, idSysUser, ModifiedDate, idElementLocal, UID 
                            FROM Objects WHERE idObject IN (SELECT idObject FROM ObjectsIDs)";
                    else
                        strQry = @"SELECT idObject, idParentObject, idObjectCategory, Name, 
                            idSysStatus, idSysUser, ModifiedDate, idElementLocal, UID 
                            FROM Objects WHERE idObject IN (SELECT idObject FROM #ObjectsIDs)";

                    conn.WithTableParams(() =>
                    {
                        conn.Fill2<CLibObjectInfo>(strQry,
                            rows: row => new CLibObjectInfo(row),
                            Fill: records => result.AddRange(records));
                    }, new TableParam("ObjectsIDs", new[] { "idObject int NOT NULL" }, null, new IntSeqDataReader(objectsIDs), deleteTable: true));
                    
                    return result;
                }
            );
        }

        /// <summary>
        /// The recursive CTE starts at the given object and adds children level by level. The root
        /// is included in the result. Ids of zero or below give an empty sequence. The rows are
        /// read at once into an array.
        /// </summary>
        public IEnumerable<CLibObjectInfo> GetLibraryObjectHerarchy(int nParentId)
        {
            return nParentId <= 0
                ? Empty<CLibObjectInfo>.Seq
                : DataExtensions.ToEnumerable(@"
with /*pg RECURSIVE --*/
CT(idObject, idParentObject, idObjectCategory, Name, idSysStatus, idSysUser, ModifiedDate, idElementLocal, UID) as 
(
    select RO.idObject, RO.idParentObject, RO.idObjectCategory, RO.Name, RO.idSysStatus, RO.idSysUser, RO.ModifiedDate, RO.idElementLocal, RO.UID 
        from Objects RO 
        where RO.idObject=? 

    union all 

    select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID 
        from Objects O 
        inner join CT on O.idParentObject = CT.idObject) 

    select idObject, idParentObject, idObjectCategory, Name, idSysStatus, idSysUser, ModifiedDate, idElementLocal, UID from CT",
            command: Command,
            function: row => new CLibObjectInfo(row), parameters: new object[] { "@idRoot", nParentId }).ToArray();
        }

        /// <summary>
        /// Children are ordered by nElementOrder with idObject as the tiebreak. num + 1 gives each
        /// child its 1-based position in that order.
        /// </summary>
        public IEnumerable<CLibObjectInfo> GetChildObjects(CLibObjectInfo parent)
        {
            return DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.idParentObject = ? order by nElementOrder, idObject", Command,
                (row,num) => new CLibObjectInfo(row,num + 1), "@idParentObject", parent.idObject).ToArray();
        }

        public IEnumerable<int> GetChildObjects(int parentObjectId)
        {
            return DataExtensions.ToEnumerable("select idObject from Objects O where O.idParentObject = ? order by nElementOrder, idObject",
                Command,
                row => row.GetInt32(0),
                "@idParentObject", parentObjectId).ToArray();
        }

        /// <summary>
        /// Appends only the direct children of root; ExpandObjectHierarchy repeats this to go
        /// deeper.
        /// </summary>
        public void DoExpandObjectHierarchy(CLibObjectInfo root, List<CLibObjectInfo> objects)
        {
            DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.idParentObject = ? order by nElementOrder, idObject",
                Command, (row,num) => new CLibObjectInfo(row,num + 1), "@idParentObject", root.idObject).Iter(objects.Add);
        }

        /// <summary>
        /// Each child's path is its parent's path plus "_" and its 1-based position. For example,
        /// the third child of path "1" gets "1_3".
        /// </summary>
        protected void DoExpandObjectHierarchy(CLibCSVExportObject root, List<CLibCSVExportObject> objects)
        {
            DataExtensions.ToEnumerable("select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O where O.idParentObject = ? order by nElementOrder, idObject",
                Command, (row,num) => new CLibCSVExportObject(root.mStrPath + "_" + (num + 1), new CLibObjectInfo(row)), "@idParentObject", root.idObject).Iter(objects.Add);
        }

        /// <summary>
        /// Each pass expands only the entries added by the pass before. For example, [A] becomes
        /// [A,B,C] after pass 1, and pass 2 expands only indexes 1 and 2. The loop stops when a
        /// pass adds nothing, and then parameters are loaded for every entry, including the
        /// starting ones.
        /// </summary>
        protected void ExpandObjectHierarchy(List<CLibCSVExportObject> objects)
        {
            int count;
            int oldCount = 0;
            do
            {
                count = objects.Count;
                for (int i = oldCount; i < count; i++)
                    DoExpandObjectHierarchy(objects[i], objects);
                oldCount = count;
            }
            while (count != objects.Count);

            foreach (CLibCSVExportObject o in objects)
                GetCSVExportObjectParameters(o);
        }

        /// <summary>
        /// Table-based values are added first, then string, integer and double values, so res
        /// follows that order.
        /// </summary>
        protected void GetObjectParamValues(int nIdObject, List<CLibObjectParamValue> res)
        {
            GetObjectTblParameters(nIdObject, res);
            GetObjectExtParameters(nIdObject, db => db.Parameters_STR(), res);
            GetObjectExtParameters(nIdObject, db => db.Parameters_INT(), res);
            GetObjectExtParameters(nIdObject, db => db.Parameters_DBL(), res);
        }

        private void GetCSVExportObjectParameters(CLibCSVExportObject o)
        {
            GetObjectParamValues(o.idObject, o.mParameters);
        }

        private void GetObjectTblParameters(int nIdObject, List<CLibObjectParamValue> res)
        {
            foreach(var pr in GetObjectDataTables(nIdObject))
                GetObjectTblParameters(nIdObject, pr.Key, pr.Value, res);
        }

        /// <summary>
        /// Each parameter definition adds three columns in this order: a defined flag, the value
        /// from the MakeParamName column, and the MakeComment column. With two definitions there
        /// are six columns, and an undefined first one moves col from 0 to 3.
        /// </summary>
        private void GetObjectTblParameters(int nIdObject, int idTable, string tableName, List<CLibObjectParamValue> res)
        {
            List<CLibParamDefInfo> pds = GetParamDefsForTable(idTable, false);
            // Tables with no parameter definitions are skipped without a query.
            if (pds.Count == 0)
                return;
            string strTails = pds.SelectMany(pd => new string[] { HParam.MakeDefined(pd.mstrName), HParam.MakeParamName(pd.mstrName), HParam.MakeComment(pd.mstrName) }).JoinWithComma();

            string strQry = "SELECT {0} FROM {1} WHERE idObject = {2}".With(strTails, tableName, nIdObject);
            using (DbCommandInfo cmd = CreateDbCommand(strQry, true))
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    // Only the object's first row is read; with no row, nothing is added.
                    if(reader.Read())
                    {
                        // Any exception, such as a null flag that cannot be read as a bool, stops
                        // reading the row. Values added before it stay in res.
                        try
                        {
                            int col = 0;
                            foreach (CLibParamDefInfo pd in pds)
                            {
                                if (!reader.GetBoolean(col))
                                {
                                    col += 3;
                                    continue;
                                }
                                col++;
                                object param = reader.GetValue(col);
                                col++;
                                object paramname = reader.GetValue(col) ?? string.Empty;
                                col++;
                                res.Add(new CLibObjectParamValue(pd.mstrName, pd.mstrCaption, param.ToString(), paramname.ToString()));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
        }
    }
}
