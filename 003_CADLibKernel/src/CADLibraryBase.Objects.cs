/*
 * Writes an object's name and parameter values into the database and attaches, uploads or replaces
 * files that belong to library objects. SetObjectParameters splits a parameter map by table:
 * ordinary data tables get one row per object with three columns per parameter, and extended
 * tables get one row per object and parameter definition, written through a table parameter. The
 * public file methods each open a transaction, call a Do… helper, then commit or roll back. On an
 * exception they report it and return false or 0 instead of throwing. actionNameCurrent is passed
 * by reference so the replace choice made for one object carries over to the next calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyleVik;
using FLib;
using LightweightDataAccess;
using NData;
using NExtensions;
using File = System.IO.File;

namespace CADLibKernel
{
    /// <summary>
    /// Содержит методы, связанные с объектами библиотеки: удаление, вставка, очистка параметров
    /// </summary>
    public partial class CADLibraryBase 
    {

        /// <summary>
        /// Создает параметры объекта на основании параметров маппинга
        /// </summary>
        /// <param name="nIdObject">ObjectId созданного объекта</param>
        /// <param name="mMap">Параметры созданного объекта</param>
        public void SetObjectParameters(int nIdObject, CLibObjectParamsMap mMap, bool bAddNullValues=false)
        {
            // The name is written only when the map flags it as changed, so an untouched name is
            // not rewritten.
            if (mMap.mbNameChanged)
                SetObjectName(nIdObject, mMap.mstrName);

            // Each data table is written with one statement, keyed by table name; an empty list is
            // skipped inside SetObjectTableParams.
            foreach (KeyValuePair<string, List<CLibObjectParamsMap.CLibParamsMapItem>> kvp in mMap.mDataParams)
                SetObjectTableParams(nIdObject, kvp.Key, kvp.Value, bAddNullValues);

            // Extended tables with no items are skipped here because SetObjectExtendedParams reads
            // list[0] without checking for an empty list.
            foreach (KeyValuePair<string, List<CLibObjectParamsMap.CLibParamsMapItem>> kvp in mMap.mExtendedParams)
                if (kvp.Value.Any())
                    SetObjectExtendedParams(nIdObject, kvp.Key, kvp.Value, bAddNullValues);
        }

        /// <summary>
        /// Устанавливает параметры объекта в соответствующей таблице
        /// </summary>
        /// <param name="nIdObject">Идентификатор объекта</param>
        /// <param name="strTableName">Имя таблицы, куда ставим параметры</param>
        /// <param name="list">Параметры, которые нужно установить</param>
        /// <param name="bAddNullValues">Флаг добавления значений NULL</param>
        private void SetObjectTableParams(int nIdObject, string strTableName, List<CLibObjectParamsMap.CLibParamsMapItem> list, bool bAddNullValues)
        {
            // An empty list would build an INSERT or UPDATE with no parameter columns, so it
            // returns before touching the database.
            if (list.Count == 0)
                return;
            // The table id is taken from the first item, so every item in the list is expected to
            // belong to the same parameter table.
            int nIdTable = list[0].mIdTable;
            string strUpdate;
            // A missing row yields a result of 0 or less, which selects INSERT; an existing row
            // selects UPDATE. For example, a table T, object 5 and one parameter A give INSERT
            // INTO T (idObject, A's value, comment and defined columns) VALUES (5, ?, ?, ?).
            bool bNeedToAdd = SelectSingleLong(string.Format("select idObject from {0} where idObject={1}", strTableName, nIdObject)) <= 0;

            if (bNeedToAdd)
                strUpdate = "INSERT INTO " + strTableName + " (idObject" +
                    list.Select(p => ", " + HParam.MakeParamName(p.mParamName) + ", " + HParam.MakeComment(p.mParamName) + ", " + HParam.MakeDefined(p.mParamName)).JoinWithSpace() +
                    ") VALUES (" + nIdObject.ToString() + list.Select(p => ", ?, ?, ?").JoinWithSpace() + ")";
            else
                strUpdate = "UPDATE " + strTableName + " set " + list.Select(p => HParam.MakeParamName(p.mParamName) + "=?, " + HParam.MakeComment(p.mParamName) + "=?, " + HParam.MakeDefined(p.mParamName) + "=?").JoinWithComma(true) + " where idObject=" + nIdObject.ToString();
            // The array pairs each placeholder name with its value, in the same order as the
            // columns above. For parameter A it yields "@A", value, "@A_Comment", comment,
            // "@A_Defined", true. Null values and comments become DBNull, and the defined flag is
            // always set to true.
            object[] parValues = list.SelectMany(p => new[] { "@" + p.mParamName, p.Value ?? (object)DBNull.Value, 
                                                              "@" + p.mParamName + "_Comment", p.Comment ?? (object)DBNull.Value, 
                                                              "@" + p.mParamName + "_Defined", true }).ToArray();
            ExecuteDbCommand(strUpdate, true, parValues);

            // The object-to-table link is added only when the row was newly inserted, so an update
            // never creates a duplicate mapping entry.
            if (bNeedToAdd) 
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).ObjectTablesMap.Insert(idObject: nIdObject, idParamTable: nIdTable);
        }

        /// <summary>
        /// Устанавливает доп. параметры объекта в таблице
        /// </summary>
        private void SetObjectExtendedParams(int nIdObject, string strTable, List<CLibObjectParamsMap.CLibParamsMapItem> list, bool bAddNullValues)
        {
            string strValue = null,
                strComment = null,
                strTableParam = null;

            // The Value column type of the table parameter follows the first item's type: int,
            // float, or a 440-character string whose type name depends on the server. Mixed types
            // in one list are all loaded into that one column type.
            int nFirstType = list[0].IdType;
            if (IsIntegerType(nFirstType))
                strValue = "Value int";
            else if (IsRealType(nFirstType))
                strValue = "Value float";
            else
                switch (Dbcp.ServerType)
                {
                    case EServerType.MSSQL:
                        strValue = "Value nvarchar(440)";
                        break;
                    case EServerType.PGSQL:
                        strValue = "Value varchar(440)";
                        break;
                }

            // MSSQL names the table with a leading # (a session temporary table in SQL Server),
            // while PostgreSQL uses the plain tt_ name. The SQL below refers to the table by these
            // names.
            switch (Dbcp.ServerType)
            {
                case EServerType.MSSQL:
                    strComment = "Comment nvarchar(max)";
                    strTableParam = "#tt_" + strTable;
                    break;
                case EServerType.PGSQL:
                    strComment = "Comment varchar";
                    strTableParam = "tt_" + strTable;
                    break;
            }

            // The rows are replaced in two steps. First, every existing row whose (idObject,
            // idParamDef) pair appears in the table parameter is deleted. Then all rows are
            // inserted again from it. As written, the text reads as the MSSQL form (DELETE … FROM
            // … inner join). The pg-marked comment blocks hold the PostgreSQL DELETE … USING form.
            WithTableParams(() =>
                {
                    ("\r\nDELETE FROM " + strTable + "\r\n/*pg\r\n    stp1 --*/\r\n\r\n\r\n    --/*ms\r\n    from --*/\r\n\r\n    /*pg\r\n    using --*/\r\n    \r\n    " +
                     strTableParam + " stp2\r\n    inner join " + strTable + " on stp2.idObject = " + strTable + ".idObject AND  stp2.idParamDef=" + strTable + ".idParamDef\r\n       \r\n\r\n" +
                     "    /*pg\r\n        where\r\n        stp1.idObject = stp2.idObject AND  stp1.idParamDef = stp2.idParamDef \r\n    --*/\r\n\r\n    ").NonQuery(Command);
                    ("\r\nINSERT INTO " + strTable + "(idObject, idParamDef, Value, Comment) \r\n    SELECT idObject, idParamDef, Value, Comment FROM " + strTableParam).NonQuery(Command);
                }, new TableParam("tt_" + strTable, new List<string>
                    {
                        "idObject INT NOT NULL", "idParamDef INT NOT NULL", strValue, strComment
                    }, new TupleSeqDataReader(4, from it in list select new object[] { nIdObject, it.mIdParamDef, it.Value, it.Comment }), true));
        }

        /// <summary>
        /// Присоединяет файл к выбранным объектам.
        /// </summary>
        /// <param name="nIdFile">Идентификатор файла.</param>
        /// <param name="activeObjects">Объекты, к которым нужно прикрепить файл.</param>
        /// <param name="fra">Метод выбора стратегии отсоединения(перезаписи\дополнения) файла по категории.</param>
        /// <param name="pa">Метод прогресса.</param>
        /// <param name="data">Дополнительные данные.</param>
        /// <returns>true при успешном присоединении, false при ошибке.</returns>
        public bool AttachFileToObjects(int nIdFile, IEnumerable<CLibObjectInfo> activeObjects, GetFileReplaceAction fra, ProgressAction pa, object data,
                                        ref EFileReplaceAction actionNameCurrent)
        {
            try
            {
                // The name lookup and the attach run in one transaction, so a failed attach leaves
                // no partial links.
                BeginTransaction();

                string strFileName =
                    (string)
                    CurrentDbContext.QueryFirstOrDefault<string>(db => db.Files.Where(idFile: nIdFile), row => (string)row.FileName);
                // The category is found by going from this file's category to the file's row, so
                // the attach uses the category the file already has.
                if (!DoAttachFileToObjects(nIdFile, activeObjects, strFileName, db => db.FileCategories().idFileCategory.idFileCategory.Files().Where(idFile: nIdFile), fra,
                                           ref actionNameCurrent, pa, data))
                {
                    RollbackTransaction();
                    return false;
                }

                // Files left with no owner after the attach are cleaned up before commit, inside
                // the same transaction.
                DoRemoveUnusedFiles();

                CommitTransaction();

                return true;
            }
            catch (Exception exc)
            {
                // Any exception rolls back, is reported and ends in false rather than reaching the
                // caller.
                RollbackTransaction();
                ReportError(exc);
            }

            return false;
        }

        public bool AttachFileToObjects(int nIdFile, IEnumerable<CLibObjectInfo> activeObjects, GetFileReplaceAction fra, ProgressAction pa, object data)
        {
            // The overload starts from Leave and throws away whatever action was chosen during the
            // attach.
            EFileReplaceAction actionNameCurrent = EFileReplaceAction.Leave;
            return AttachFileToObjects(nIdFile, activeObjects, fra, pa, data, ref actionNameCurrent);
        }

        public bool ReplaceFileContents(int nIdFile, byte[] fileBytes, string strNewName = null)
        {
            try
            {
                BeginTransaction();
                // Without a new name, only the Data column of the Files row with this idFile is
                // overwritten, under the open transaction. With a name, DoReplaceFile updates the
                // name as well. This overload does not check DoReplaceFile's result.
                if (strNewName == null)
                    DoUploadFile(fileBytes, "Files", "Data", "idFile", nIdFile, mTransaction.Transaction);
                else
                    DoReplaceFile(nIdFile, strNewName, fileBytes);
                CommitTransaction();
                return true;
            }
            catch (Exception exc)
            {
                RollbackTransaction();
                ReportError(exc);
            }

            return false;
        }

        public bool ReplaceFileContents(int nIdFile, string strPath)
        {
            try
            {
                BeginTransaction();

                byte[] data;
                string strName;
                // The name and bytes come from the file on disk. A result of 0 or less from
                // DoReplaceFile means nothing was replaced, and the whole change is rolled back.
                ReadFileForUpload(strPath, out strName, out data);
                if (DoReplaceFile(nIdFile, strName, data) <= 0)
                {
                    RollbackTransaction();
                    return false;
                }

                CommitTransaction();
                return true;
            }
            catch (Exception exc)
            {
                RollbackTransaction();
                ReportError(exc);
            }

            return false;
        }


        public int UploadFile(List<CLibObjectInfo> activeObjects, string strCat, Either<string, byte[]> urlOrData, string strFileName, GetFileReplaceAction fra,
                              Dictionary<int, CLibParamValue> parametersDefault, ref EFileReplaceAction actionNameCurrent)
        {
            try
            {
                // Objects with an id below 1 are removed from the caller's own list before
                // anything else. The removal stays even if the upload fails.
                if (activeObjects != null)
                    activeObjects.RemoveAll(s => s.idObject < 1);

                BeginTransaction();

                // A file id of 0 or less means creation failed, and the method returns 0 with
                // nothing committed.
                int nFile = DoCreateFile(strFileName, strCat, urlOrData); 
                if (nFile <= 0)
                {
                    RollbackTransaction();
                    return 0;
                }

                // Параметры по умолчанию
                if (parametersDefault != null)
                {
                    // Both columns are declared nullable so that default parameters without a
                    // value or comment can still be loaded. Each dictionary key becomes an
                    // idParamDef row for the new file.
                    string strValueType = null,
                           strCommentType = null;
                    switch (Dbcp.ServerType)
                    {
                        case EServerType.MSSQL:
                            strValueType = "Value nvarchar(440) null";
                            strCommentType = "Comment nvarchar(max) null";
                            break;
                        case EServerType.PGSQL:
                            strValueType = "Value varchar(440) null";
                            strCommentType = "Comment varchar null";
                            break;
                    }
                    // Only the INSERT is needed here because the file was just created and has no
                    // rows in FileParameters_STR yet.
                    WithTableParams(() =>
                        {
                            ("\r\nINSERT INTO FileParameters_STR (idParamDef, idFile, Value, Comment) SELECT idParamDef, idFile, Value, Comment \r\n    FROM \r\n" +
                             "    --/*ms\r\n    #tt_FileParameters_STR --*/\r\n    \r\n    /*pg\r\n    tt_FileParameters_STR --*/\r\n\r\n    ").NonQuery(Command);
                        }, new TableParam("tt_FileParameters_STR", new List<string>(new [] { "idParamDef int not null", "idFile int not null", strValueType, strCommentType}),
                           new TupleSeqDataReader(4, parametersDefault.Select(kvp => new object[] { kvp.Key, nFile, kvp.Value.mValue, kvp.Value.mstrComment })), true));
                }


                // The attach step is skipped when no valid objects remain, and the file is still
                // committed and its id returned.
                if (activeObjects != null && activeObjects.Count > 0)
                {
                    string strCatParam = strCat.Replace("'", "''");
                    // The category is matched on SysName case-insensitively. A false result rolls
                    // back the file creation as well, so the method returns 0.
                    if (!DoAttachFileToObjects(nFile, activeObjects, strFileName, db => db.FileCategories.Where(SysName: Case.Insensitive(strCatParam)), fra,
                                           ref actionNameCurrent, null, null))
                    {
                        RollbackTransaction();
                        return 0;
                    }
                }


                CommitTransaction();
                // On success, the result is the id of the newly created file.
                return nFile;
            }
            catch (Exception exc)
            {
                RollbackTransaction();
                ReportError(exc);
            }

            return 0;
        }

        public int UploadFile(List<CLibObjectInfo> activeObjects, string strCat, string strFilePath, eAddFileMode addFileMode, GetFileReplaceAction fra,
                              Dictionary<int, CLibParamValue> parametersDefault, ref EFileReplaceAction actionNameCurrent)
        {
            try
            {
                byte[] fileBytes;
                string strFileName = null;
                Either<string, byte[]> urlOrData = null;
                // Embedded mode reads the file's bytes and name and uploads the contents. Any
                // other mode stores only the path as a link and keeps the name taken from that
                // path.
                if (addFileMode == eAddFileMode.Embedded)
                {
                    ReadFileForUpload(strFilePath, out strFileName, out fileBytes);
                    urlOrData = Either.ToSecond<string, byte[]>(fileBytes);
                }
                else
                {
                    strFileName = Path.GetFileName(strFilePath);
                    urlOrData = Either.ToFirst<string, byte[]>(strFilePath);                    
                }

                // The transaction is opened inside the called overload. An exception while reading
                // the file is only reported here, with no transaction to roll back.
                return UploadFile(activeObjects, strCat, urlOrData, strFileName, fra, parametersDefault, ref actionNameCurrent);
            }
            catch (Exception exc)
            {
                ReportError(exc);
            }

            return 0;
        }
    }
}
