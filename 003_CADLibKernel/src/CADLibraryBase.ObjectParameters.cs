/*
 * Reads and writes the parameters attached to objects and files in the CAD library database.
 * Object parameters come from the typed tables Parameters_STR, Parameters_INT and Parameters_DBL
 * and then from per-object data tables linked through ObjectTablesMap. For those sources,
 * parameters whose categories are hidden for the current user (mUserId) are left out. File
 * parameters start with four system entries, followed by rows from FileParameters_STR. Writes go
 * through stored procedures inside a transaction. The queries are built as text, with ids and
 * names placed directly into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyleVik;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
    /// <summary>
    /// Common code for CADLibrary
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region QueryObject
        
        /// <summary>
        /// nObj holds either a numeric id or a Guid. The mapper builds the Element and an int from
        /// the object and its category row, and the pair is then given to DownloadElement. Returns
        /// null when no object matches.
        /// </summary>
        public Element GetObjectStructure( Either<long, Guid> nObj) {
            Tuple<Element, int> result = CurrentDbContext.QuerySingleOrDefault(db =>
            {
                // Select runs whichever lambda matches the side that Either holds, filtering
                // Objects by idObject or by UID. It then follows idObjectCategory to
                // ObjectCategories. These calls go through dynamic, so they are resolved only at
                // run time.
                return nObj.Select(id => ((dynamic) db).Objects().Where(idObject: id),
                        uid => ((dynamic) db).Objects().Where(UID: uid))
                    .idObjectCategory.idObjectCategory.ObjectCategories();
            }, (o, oc) =>
            {
                return CreateElement(o, oc);
            });
            // DownloadElement runs only when a row was found, so a missing object skips it and
            // yields null.
            if (result!=null) {
                DownloadElement(result.Item1, result.Item2);
            }
            return result?.Item1;
        }

        #endregion

        #region Parameters
        /// <summary>
        /// nUser is used only to resolve the UID. An id of 0 means the object was not found and
        /// gives an empty list rather than a query.
        /// </summary>
        public List<Parameter> GetObjectParameters(string strObjectUID, int nUser)
        {
            int nObj = (int)GetObjectIdByUID(strObjectUID, nUser);
            return nObj == 0 ? new List<Parameter>() : GetObjectParameters(nObj);
        }

        /// <summary>
        /// Runs inside doTrans so that the value update and the comment update are applied in the
        /// same transaction.
        /// </summary>
        public void SetObjectParameter(Guid objectUID, string paramName, string value, string comment)
        {
            doTrans(txn =>
            {
                setObjectParameter(objectUID, paramName, value, comment);
            });
        }

        /// <summary>
        /// A null value or a null comment means that part is left unchanged. If both are null, no
        /// procedure runs. The UID is resolved with user 0.
        /// </summary>
        private void setObjectParameter(Guid objectUID, string paramName, string value, string comment)
        {
            int nObj = (int)GetObjectIdByUID(objectUID.ToString(), 0);
            if(value!=null)
            {
                SP(0).spSetObjectParameterValueByName(idObject: nObj, paramName: paramName, value: value);
            }
            if (comment != null)
            {
                SP(0).spSetObjectParameterComment(idObject: nObj, paramName: paramName, comment: comment);
            }
        }
        /// <summary>
        /// The result always begins with four system parameters, in this order: name, category,
        /// type, modified time. Database rows follow them. An unknown GUID (id 0) returns an empty
        /// list.
        /// </summary>
        public List<Parameter> GetFileParameters(string strObjectUID, int nUser)
        {
            int nObj = GetFileIdByGUID(strObjectUID);
            var result = new List<Parameter>();
            if (nObj == 0)
                return result;
            string fileName;
            string fileType;
            string fileCategory;
            DateTime lastModified;
            GetFileSysParams(nObj, out fileName, out fileType, out fileCategory, out lastModified);
            result.Add(new Parameter(SYS_FILE_NAME, SYS_FILE_NAME_CAPTION, fileName, SYS_CATEGORY_NAME, ""));
            result.Add(new Parameter(SYS_FILE_CATEGORY, SYS_FILE_CATEGORY_CAPTION, fileCategory, SYS_CATEGORY_NAME, ""));
            result.Add(new Parameter(SYS_FILE_TYPE, SYS_FILE_TYPE_CAPTION, fileType, SYS_CATEGORY_NAME, ""));
            // The modification time is converted to local time and formatted with the current
            // culture's default DateTime format.
            result.Add(new Parameter(SYS_FILE_MODIFIED, SYS_FILE_MODIFIED_CAPTION, lastModified.ToLocalTime().ToString(), SYS_CATEGORY_NAME, ""));
            // No category list is passed, so file parameters from every category are returned,
            // with no per-user hiding.
            var sel = GetSelParamsQuery("FileParameters_STR", "idFile", nObj);
            using (var cmd = CreateDbCommand(sel.ToString()))
            {
                using (var q = cmd.ExecuteReader())
                {
                    while (q.Read())
                    {
                        // Column mapping from GetSelParamsQuery: 2 is D.Name, 1 is Caption, 3 is
                        // Value, 4 is the category name (defaulting to 'Общие'), and 12 is
                        // PT.Comment, with NULL turned into an empty string.
                        result.Add(new Parameter(q.GetString(2), q.GetString(1), q.GetValue(3).ToString(),
                            q.GetString(4), q.IsDBNull(12) ? "" : q.GetString(12)));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Only the typed tables are limited to the "Параметры проекта" category. The data-table
        /// pass that follows has no category filter. Results are appended in the order STR, INT,
        /// DBL, then data tables.
        /// </summary>
        public List<Parameter> GetProjectParameters()
        {
            int nObj = GetProjectObject().idObject;
            var neededParamCategories = new List<string> { "Параметры проекта" };
            var res = new List<Parameter>();
            DoGetObjectParameters(nObj, "Parameters_STR", res, neededParamCategories);
            DoGetObjectParameters(nObj, "Parameters_INT", res, neededParamCategories);
            DoGetObjectParameters(nObj, "Parameters_DBL", res, neededParamCategories);
            DoGetObjectParametersFromDataTables(nObj, res);
            return res;
        }
        /// <summary>
        /// Формирует текст запроса для выборки параметров из таблиц
        /// </summary>
        /// <param name="strParamsTable">Таблица-источник параметров (Parameters_INT, Parameters_STR,...)</param> 
        /// <param name="strKey">Ключ (idObject, idFile,...)</param> 
        /// <param name="nIdObject">Идентификатор объекта, для которого выбираются параметры</param>
        /// <param name="neededParamCategories">optional, если надо выбирать параметры только из категорий из данного списка</param>
        /// <returns>Текст запроса</returns>
        protected string GetSelParamsQuery(string strParamsTable, string strKey, int nIdObject, List<string> neededParamCategories = null)
        {
            // The column positions matter to callers that read by index: 0 key, 1 caption, 2 name,
            // 3 value, 4 category, 12 comment. Because ParamCategories is inner-joined, a
            // definition with no category row is dropped. A definition in two categories yields
            // two rows.
            string res = @"
SELECT PT." + strKey + @", D.Caption,
    D.Name, PT.Value, coalesce(C.Name, 'Общие'),
    D.idType, D.Readonly, D.idParamDef,
    coalesce(P.ParamOrder, 1), coalesce(C.CategoryOrder, 1), coalesce(C.IsReadOnly, 1), coalesce(C.IsHidden, 0), 
    PT.Comment, D.idDependency, D.Accuracy, MUB.SysName, MUC.SysName 

    FROM ParamDefs D 
    left join MeasureUnits MUB on D.idMeasureUnitBase = MUB.idMeasureUnit 
    left join MeasureUnits MUC on D.idMeasureUnit = MUC.idMeasureUnit
    inner /*left*/ join ParamCategories P on D.idParamDef = P.idParamDef 
    inner /*left*/ join ParamCategoryVW C on C.idParamCategory = P.idParamCategory
    inner join " + strParamsTable + @" PT on D.idParamDef = PT.idParamDef 
    WHERE PT." + strKey + @" = " + nIdObject.ToString() + @"  
";
            // Example: ["A", "B'C"] appends " and C.Name in ('A','B''C')". Single quotes are
            // doubled, and a null entry becomes ''. A null or empty list adds no condition.
            if (neededParamCategories != null && neededParamCategories.Count > 0)
            {
                res += " and C.Name in (";
                for (int i = 0; i < neededParamCategories.Count; i++)
                {
                    res += "'" + (neededParamCategories[i] ?? "").Replace("'", "''") + "'";
                    if (i < neededParamCategories.Count - 1) res += ",";
                }
                res += ")";
            }
            // The ORDER BY is appended last so that it follows any category condition added to the
            // WHERE clause.
            res += " ORDER BY D.Name, C.Name ";
            return res;
        }
        /// <summary>
        /// Same sequence as GetProjectParameters, but with no category restriction.
        /// </summary>
        public List<Parameter> GetObjectParameters(int nObj)
        {
            var res = new List<Parameter>();
            DoGetObjectParameters(nObj, "Parameters_STR", res);
            DoGetObjectParameters(nObj, "Parameters_INT", res);
            DoGetObjectParameters(nObj, "Parameters_DBL", res);
            DoGetObjectParametersFromDataTables(nObj, res);
            return res;
        }

        /// <summary>
        /// The first query lists, for each data table mapped to the object, the parameters stored
        /// in that table. The second step reads their values table by table.
        /// </summary>
        private void DoGetObjectParametersFromDataTables(long nObj, List<Parameter> res)
        {
            //группируем все таблицы из ParamTables, с которых брать параметры, и все подключенные к ним параметры
            Dictionary<string, List<Parameter>> tablesToQuery = new Dictionary<string, List<Parameter>>();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select T.TableName, P.Name, P.Caption, C.Name");
            sb.AppendLine("from ObjectTablesMap M inner join ParamTables T on M.idParamTable=T.idParamTable");
            sb.AppendLine("inner join ParamDefs P ON P.idParamTable=T.idParamTable");
            // Taking MIN(idParamCategory) per definition gives each parameter exactly one
            // category, so it appears once per table.
            sb.AppendLine("inner join (select idParamDef, MIN(idParamCategory) idParamCategory from ParamCategories group by idParamDef) PC on PC.idParamDef=P.idParamDef");
            sb.AppendLine("inner join ParamCategory C on C.idParamCategory=PC.idParamCategory");
            // IsHidden is summed over every group the user belongs to. Any group that hides the
            // category makes the sum non-zero and excludes the parameter. A parameter with no
            // group rows gets NULL and stays visible.
            sb.AppendLine(
                @"left join (SELECT PC.idParamDef, SUM(SGP.IsHidden) AS IsHidden
FROM ParamCategories AS PC INNER JOIN
SysGroupParamCategories AS SGP ON SGP.idParamCategory=PC.idParamCategory INNER JOIN
SysGroupUsers AS GU ON SGP.idSysGroup = GU.idSysGroup");
            sb.AppendFormat(" WHERE GU.idSysUser={0} GROUP BY PC.idParamDef) SP on SP.idParamDef=P.idParamDef ", mUserId);
            sb.AppendFormat(" where (SP.IsHidden=0 OR SP.IsHidden is NULL) AND idObject={0} ", nObj);
            // Sorting by table name keeps each table's rows together, so the prevTable check
            // creates one list per table. Without the sort, a table could reappear, and
            // Dictionary.Add would throw on the duplicate key.
            sb.AppendLine("order by T.TableName");
            using (var cmd = CreateDbCommand(sb.ToString()))
            {
                using (var q = cmd.ExecuteReader())
                {
                    List<Parameter> c_list = null;
                    string prevTable = "";
                    while (q.Read())
                    {
                        string table = q.GetString(0);
                        if (prevTable != table)
                        {
                            c_list = new List<Parameter>();
                            tablesToQuery.Add(table, c_list);
                            prevTable = table;
                        }
                        // The value and comment are left empty here. They are filled from the data
                        // table in the next step.
                        c_list.Add(new Parameter(q.GetString(1), q.GetString(2), "", q.GetString(3), ""));
                    }
                }
            }

            //запрашиваем параметры в каждой таблице
            foreach (var kvp in tablesToQuery)
            {
                // One query is issued per data table.
                DoGetObjectParametersFromDataTable(nObj, kvp.Key, kvp.Value, res);
            }
        }
        // strTable – sp_XXXX
        // list – список параметров из данной таблицы
        private void DoGetObjectParametersFromDataTable(long nObj, string strTable, List<Parameter> list, List<Parameter> res)
        {
            // The select holds idObject followed by three columns per parameter, generated by
            // HParam: MakeDefined, MakeParamName and MakeComment. Parameter k's columns therefore
            // start at index 1 + 3k.
            StringBuilder sb = new StringBuilder();
            sb.Append("select idObject");
            foreach(var v in list)
            {
                sb.AppendFormat(", {0}, {1}, {2}", HParam.MakeDefined(v.name), HParam.MakeParamName(v.name), HParam.MakeComment(v.name));
            }
            sb.AppendFormat(" from {0} where idObject={1}", strTable, nObj);
            try
            {
                using (var cmd = CreateDbCommand(sb.ToString()))
                {
                    using (var q = cmd.ExecuteReader())
                    {
                        // Only the first row for the object is read.
                        if (q.Read())
                        {
                            int i = 1;
                            for (int k = 0; k < list.Count; k++)
                            {
                                // A NULL flag column counts as 0.
                                var d = q.IsDBNull(i) ? 0 : q.GetValue(i);
                                // Example with two parameters where the first is undefined: i = 1
                                // reads 0 and jumps to 4. The second then reads its flag at 4, its
                                // value at 5 and its comment at 6.
                                if(d==null || d.ToString()=="0")
                                { 
                                    i=i+3;
                                    continue;
                                }
                               
                                i++;
                                var par_name = (q.IsDBNull(i)) ? "" : q.GetValue(i).ToString();
                                i++;
                                var comment = (q.IsDBNull(i)) ? "" : q.GetValue(i).ToString();
                                i++;
                                // Name, caption and category come from the first query. Value and
                                // comment come from this row.
                                res.Add(new Parameter(list[k].name, list[k].caption, par_name, list[k].category, comment));
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Errors are reported and swallowed. Parameters added before a failing column
                // remain in res.
                ReportError(e);
            }
        }
        /// <summary>
        /// Runs the batch query for a single id with the default Command factory. It then copies
        /// only that object's list, so an object with no rows adds nothing.
        /// </summary>
        private void DoGetObjectParameters(int nObj, string strParamTable, List<Parameter> res, List<string> neededParamCategories = null)
        {
            //Получаем параметры объекта и добавляем их в таблицу res
            var dict = new Dictionary<int, List<Parameter>>();
            doGetObjectsParameters(nObj.ToString(), strParamTable, Command, dict, neededParamCategories);
            if (dict.ContainsKey(nObj)) 
                res.AddRange(dict[nObj]);
        }

        /// <summary>
        /// The ids are joined with commas into an IN list, and one query runs per table on a shared
        /// native connection. Lists in res accumulate across tables. Errors are reported rather
        /// than rethrown, and tables read before the error keep their rows.
        /// </summary>
        public void
            doGetObjectsParameters(IEnumerable<int> objectIds, IEnumerable<string> paramTables,
                Dictionary<int, List<Parameter>> res,
                List<string> neededParamCategories = null)
        {
            try
            {
            
                WithNativeConnection(conn =>
                {
                    foreach (var paramTable in paramTables)
                    {
                        doGetObjectsParameters(objectIds.JoinWithComma(), paramTable,
                        cmd => conn.Command(cmd), res, neededParamCategories);

                    }
                });
            }
            catch(Exception e)
            {
                ReportError(e);
            }
        }
        /// <summary>
        /// Unlike GetSelParamsQuery, this version joins ParamCategory directly and hides categories
        /// per user, using the same summed-IsHidden rule as the data-table query. A definition in
        /// several categories produces one row per category.
        /// </summary>
        private void doGetObjectsParameters(string strObjectSelector, string strParamTable,
            DMakeDbCommandInfo makeCommand, Dictionary<int, List<Parameter>> res, List<string> neededParamCategories = null)
        {
            string neededParamCategoriesStr = "";
            if (neededParamCategories!=null  && neededParamCategories.Count > 0)
            {
                neededParamCategoriesStr += " and C.Name in (";
                for (int i = 0; i < neededParamCategories.Count; i++)
                {
                    neededParamCategoriesStr += "'" + (neededParamCategories[i] ?? "").Replace("'", "''") + "'";
                    if (i < neededParamCategories.Count - 1) neededParamCategoriesStr += ",";
                }
                neededParamCategoriesStr += ") ";
            }
            var strCmd = $@"
SELECT D.Name, D.Caption, PT.Value, C.Name, PT.Comment, PT.idObject 
    FROM ParamDefs D 
    INNER JOIN ParamCategories PC  ON D.idParamDef = PC.idParamDef 
    INNER JOIN ParamCategory C  ON C.idParamCategory = PC.idParamCategory 
    INNER JOIN {strParamTable} PT  ON PT.idParamDef = D.idParamDef 
    LEFT JOIN 
        (SELECT PC.idParamDef, SUM(SGP.IsHidden) AS IsHidden 
            FROM ParamCategories AS PC 
            INNER JOIN SysGroupParamCategories AS SGP  ON SGP.idParamCategory = PC.idParamCategory 
            INNER JOIN SysGroupUsers AS GU  ON SGP.idSysGroup = GU.idSysGroup 
            WHERE GU.idSysUser = {mUserId} 
            GROUP BY PC.idParamDef) SP 
        ON SP.idParamDef = D.idParamDef 
    WHERE (SP.IsHidden = 0 OR SP.IsHidden is NULL) AND PT.idObject IN ({strObjectSelector}) {neededParamCategoriesStr}
    ORDER BY D.Name, C.Name";
            using (var cmd = makeCommand(strCmd))
            {
                using (var q = cmd.ExecuteReader())
                {
                    while (q.Read())
                    {
                        List<Parameter> c_list = null;
                        // The first row for an object creates its list. Later rows, including rows
                        // from other tables in the same res, are appended to it.
                        if (!res.TryGetValue(q.GetInt32(5), out c_list))
                        {
                            res.Add(q.GetInt32(5), c_list = new List<Parameter>());
                        }
                        // Value and comment go through ToString, so a database NULL (DBNull)
                        // becomes an empty string.
                        c_list.Add(new Parameter(q.GetString(0), q.GetString(1), q.GetValue(2).ToString(),
                            q.GetString(3), q.GetValue(4).ToString()));
                    }
                }
            }
        }
        #endregion

        #region category
        public List<CLibParamCategoryInfo> GetParamCategories()
        {
            // Uses the default Command factory. The overload below accepts another one.
            return getParamCategories(Command);
        }
        public List<CLibParamCategoryInfo> getParamCategories(DMakeDbCommandInfo makeCommand)
        {
            // Returns the categories visible to mUserId. A category is dropped when the IsHidden
            // sum over the user's groups is non-zero. Categories with no group settings are kept.
            // The rows are ordered by category id.
            String strCmd = $@"
SELECT PCW.idParamCategory, PCW.Name, PCW.CategoryOrder
FROM ParamCategory PCW
LEFT JOIN 
(SELECT PC.idParamCategory, SUM(SGP.IsHidden) AS IsHidden 
    FROM ParamCategories AS PC 
    INNER JOIN SysGroupParamCategories AS SGP ON SGP.idParamCategory = PC.idParamCategory 
    INNER JOIN SysGroupUsers AS GU ON SGP.idSysGroup = GU.idSysGroup 
    WHERE GU.idSysUser = {mUserId}
    GROUP BY PC.idParamCategory) SP 
        ON PCW.idParamCategory = SP.idParamCategory
WHERE (SP.IsHidden = 0 OR SP.IsHidden is NULL)
ORDER BY PCW.idParamCategory
";
            var res = new List<CLibParamCategoryInfo>();
            using (var cmd = makeCommand(strCmd))
            using (var q = cmd.ExecuteReader())
            {
                while (q.Read())
                {
                    // Reads id from column 0, name from column 1 and order from column 2. GetInt32
                    // requires CategoryOrder to be non-NULL.
                    res.Add(new CLibParamCategoryInfo(q.GetString(1))
                    {
                        idParamCategory = q.GetInt32(0),
                        idCategoryOrder = q.GetInt32(2),
                    });
                }
            }
            return res;
        }
        #endregion
    }
}
