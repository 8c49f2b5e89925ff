/*
 * Builds a lookup query for parameters that share a dependency, loads library definitions
 * (parameter definitions, object and file categories, icons) into the database, and lists the
 * files attached to an object. GetDependenciesQuery reads the definitions that share a dependency
 * group with one parameter. It then uses AppendParamTable to turn them into a single SELECT
 * DISTINCT over Objects. The category uploads run in two passes: a read-only pass resolves icon
 * and parameter names, and a transaction creates the categories only if every name resolved. The
 * upload methods wrap their writes in BeginTransaction, CommitTransaction and RollbackTransaction,
 * so one failure undoes the whole batch. Methods with a try block report failures through
 * ReportError or the returned LibOperationResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using FLib;
using System.Data;
using System.Runtime.Serialization.Json;
using IColl = System.Collections.IDictionary;
using LightweightDataAccess;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using CADLibKernel.Models;
using NExtensions;

using IKernelContext = LightweightDataAccess.DbContext;
namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region DependentParameters

        /// <summary>
        /// Fills dependentParameters with the other definitions in mParamDefId's dependency group
        /// and returns in strQry a query with one positional parameter, the master value. Rows are
        /// appended to the caller's list without clearing it. Returns false, with strQry left
        /// empty, when the group has no other members or an error is reported.
        /// </summary>
        public bool GetDependenciesQuery(int mParamDefId, List <Tuple<CLibParamDefInfo, Models.Parameter>> dependentParameters, out string strQry)
        {
            strQry = "";

            try
            {
                // The self-join on idDependency finds the group and excludes the master itself.
                // The derived table C orders the rows by the smallest ParamOrder each definition
                // has in any category, and the inner join to it drops definitions that have no
                // category.
                string strQryDetail = (@"
SELECT D0.idParamDef, D0.idType, D0.Name, D0.Caption, D0.idParamTable, D0.Size, D0.Readonly, D0.DefaultValue, D0.DefaultValueComment, 0, 0, 0, 0, D0.idDependency, PT.TableName 
    FROM ParamDefs D0 
    INNER JOIN ParamDefs D1 ON D0.idDependency = D1.idDependency 
    LEFT JOIN ParamTables PT ON D0.idParamTable = PT.idParamTable
    INNER JOIN (SELECT idParamDef, MIN(ParamOrder) ORD FROM ParamCategories GROUP BY idParamDef) C ON C.idParamDef = D0.idParamDef 
    WHERE D1.idParamDef = {0} AND D0.idParamDef <> {0}
    ORDER BY C.ORD").With(mParamDefId);

                using (DbCommandInfo dci = CreateDbCommand(strQryDetail, true))
                using (DbDataReader reader = dci.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Models.Parameter paramInfo;
                        // Column 4 is idParamTable. A definition stored in its own parameter table
                        // becomes a FastParameter built from that table's name in column 14;
                        // otherwise an ExtendedParameter is built on the source table chosen by
                        // the type in column 1.
                        if (!reader.IsDBNull(4))
                            paramInfo = new CADLibKernel.Models.FastParameter(reader.GetString(14), reader.GetString(2), reader.GetInt32(1), reader.GetInt32(0), reader.GetInt32(4), false);
                        else
                            paramInfo = new CADLibKernel.Models.ExtendedParameter(GetParamSrcTable(reader.GetInt32(1)), reader.GetInt32(1), reader.GetInt32(0), reader.GetString(2), false);

                        dependentParameters.Add(new CLibParamDefInfo(reader).Tuple(paramInfo));
                    }
                }
                if (dependentParameters.Count == 0)
                    return false;

                StringBuilder sb_selFrom = new StringBuilder("SELECT DISTINCT ");
                StringBuilder sb_paramTables = new StringBuilder(" FROM Objects O ");
                StringBuilder sb_paramWhere = new StringBuilder(" WHERE ");
                StringBuilder sb_orderBy = new StringBuilder(" ORDER BY ");
                // Shared across every AppendParamTable call below, so ShouldAddTable sees the
                // aliases already joined when it decides whether to add another join.
                Dictionary<int, string> ptableAliases = new Dictionary<int, string>();

                // The master parameter is joined first, with bMaster true, so its INNER JOIN
                // limits the result to objects that have a master value.
                Models.Parameter paramInfo0 = GetParamValuesTable(false, mParamDefId, false);

                string strCol0;
                string strTableAlias0;
                AppendParamTable(paramInfo0, true, sb_paramTables, ptableAliases, out strCol0, out strTableAlias0);

                // Despite its name, this flag is false only before the first dependent. It makes
                // every later column get a leading comma in both the select list and the ORDER BY.
                bool first = false;
                foreach (Tuple<CLibParamDefInfo, Models.Parameter> info in dependentParameters)
                {
                    string strCol;
                    string strTableAlias;

                    AppendParamTable(info.Item2, false, sb_paramTables, ptableAliases, out strCol, out strTableAlias);

                    if (first)
                    {
                        sb_selFrom.Append(", ");
                        sb_orderBy.Append(", ");
                    }
                    else
                        first = true;

                    sb_orderBy.Append(strCol);
                    sb_selFrom.Append(strCol);
                    sb_paramWhere.AppendFormat("({0} IS NOT NULL) AND ", strCol);
                }

                // The master condition ends the WHERE clause, which absorbs the trailing AND left
                // by the loop. For dependents A and B the result reads: SELECT DISTINCT a.x, b.y
                // FROM Objects O INNER JOIN … LEFT JOIN … WHERE (a.x IS NOT NULL) AND (b.y IS NOT
                // NULL) AND (m.z = ?) ORDER BY a.x, b.y.
                sb_paramWhere.AppendFormat("({0} = ?)", strCol0);
                sb_selFrom.Append(sb_paramTables);
                sb_selFrom.Append(sb_paramWhere);
                sb_selFrom.Append(sb_orderBy);
                strQry = sb_selFrom.ToString();
                return true;
            }
            catch (Exception x)
            {
                ReportError(x);
                return false;
            }
        }

        /// <summary>
        /// Appends a join for paramInfo's table when ShouldAddTable allows it and returns the
        /// qualified column to select. The master gets an INNER JOIN and dependents a LEFT JOIN.
        /// Whether or not a join was added, strCol uses the alias that ShouldAddTable handed back.
        /// </summary>
        void AppendParamTable(Models.Parameter paramInfo, bool bMaster, StringBuilder selFrom, Dictionary<int, string> paramTableAliases, out string strCol, out string strTableAlias)
        {
            strTableAlias = paramInfo.DependentParamTableAlias;
            if (paramInfo.ShouldAddTable(null, paramTableAliases, strTableAlias, out strTableAlias))
            {
                selFrom.Append(bMaster ? " INNER JOIN " : " LEFT JOIN ");
                selFrom.Append(paramInfo.MakeDependentParamFrom(strTableAlias));
            }
            strCol = "{0}.{1}".With(strTableAlias, paramInfo.MakeTableDataColumnName(paramInfo.ColumnName));
        }

        #endregion
        #region CADLibrary upload methods

        /// <summary>
        /// Creates each definition and its variants in one transaction; any exception rolls back
        /// every definition in the list and returns false.
        /// </summary>
        public bool UploadParamDefs(List<ParamDef> paramDefs)
        {
            try
            {
                BeginTransaction();

                foreach (ParamDef param in paramDefs)
                {
                    CLibParamDefInfo pdInfo = new CLibParamDefInfo(param);
                    CreateParamDef(pdInfo);

                    if (param.Variants != null && param.Variants.Count > 0)
                    {
                        List<CLibParamValue> pvList = new List<CLibParamValue>();
                        foreach (ParamDefVariant variant in param.Variants)
                            pvList.Add(new CLibParamValue(variant));

                        // Reads pdInfo.midParamDef after CreateParamDef has run on the same
                        // object, so the variants must be written after the definition.
                        UpdateParamDefVariants(pdInfo.midParamDef, pvList);
                    }
                }
                CommitTransaction();
            }
            catch (Exception x)
            {
                RollbackTransaction();
                ReportError(x);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates first and writes second. If any icon or parameter name is unknown, the result
        /// is opNeedsData with the missing names in Icons or ParamDefs, and nothing is written.
        /// </summary>
        public LibOperationResult UploadObjectCategories(List<ObjectCategory> categories)
        {
            LibOperationResult opres = new LibOperationResult();
            try
            {
                string strKey;
                opres.result = EObjectOperationResult.opSuccess;
                // Keys are upper-cased names, so each icon is looked up and reported missing at
                // most once, even if several categories use it. An id of zero or less counts as
                // missing.
                Dictionary<string, int> icons = new Dictionary<string, int>();

                foreach (ObjectCategory opc in categories)
                {
                    if (opc.icon.Length > 0)
                    {
                        strKey = opc.icon.ToUpper();
                        if (!icons.ContainsKey(strKey))
                        {
                            int nID = CurrentDbContext.QuerySingleOrDefault<int>((db) => db.Icons.Where(Name: Case.Insensitive(strKey))
                                                                                     , row => (int)row.idIcon, new QueryOptions() { Limit = opt.to_opt(1) });
                            icons.Add(strKey, nID);
                            if (nID <= 0)
                            {
                                if (opres.Icons == null)
                                    opres.Icons = new List<string>();
                                opres.Icons.Add(opc.icon);
                                opres.result = EObjectOperationResult.opNeedsData;
                            }
                        }
                    }

                    // Created anew for each category, so a name that is missing in two categories
                    // is reported twice. Within one category, a name listed in both
                    // DefaultParameters and TableRepresentation is looked up only once.
                    Dictionary<string, int> paramDefIds = new Dictionary<string, int>();
                    foreach (ParameterDefault opd in opc.DefaultParameters ?? new List<ParameterDefault>())
                    {
                        strKey = opd.name.ToUpper();
                        if (!paramDefIds.ContainsKey(strKey))
                        {
                            int nParamDefId = GetParamDefId(opd.name);
                            paramDefIds.Add(strKey, nParamDefId);
                            if (nParamDefId <= 0)
                            {
                                if (opres.ParamDefs == null)
                                    opres.ParamDefs = new List<string>();
                                opres.ParamDefs.Add(opd.name);
                                opres.result = EObjectOperationResult.opNeedsData;
                            }
                        }
                    }

                    if (opc.TableRepresentation != null)
                    {
                        foreach (string str in opc.TableRepresentation)
                        {
                            strKey = str.ToUpper();
                            if (!paramDefIds.ContainsKey(strKey))
                            {
                                int nParamDefId = GetParamDefId(str);
                                paramDefIds.Add(strKey, nParamDefId);
                                if (nParamDefId <= 0)
                                {
                                    if (opres.ParamDefs == null)
                                        opres.ParamDefs = new List<string>();
                                    opres.ParamDefs.Add(str);
                                    opres.result = EObjectOperationResult.opNeedsData;
                                }
                            }
                        }
                    }
                }

                if (opres.result != EObjectOperationResult.opSuccess)
                    return opres;

                // Reached only when every name resolved, so the icons[...] lookup below always
                // finds a key. A category without an icon gets icon id 0.
                BeginTransaction();

                foreach (ObjectCategory opc in categories)
                {

                    int nCatId = DoCreateCategory(opc.name, opc.caption, (opc.icon.Length > 0 ? icons[opc.icon.ToUpper()] : 0), opc.nameCalculation, opc.nameFormula);
                    if (opc.TableRepresentation != null && opc.TableRepresentation.Count > 0)
                        AddCatTableDefColumns(nCatId, opc.TableRepresentation);

                    if (opc.DefaultParameters != null && opc.DefaultParameters.Count > 0)
                        AddCatDefaultParameters(nCatId, opc.DefaultParameters);
                }

                CommitTransaction();
            }
            catch (Exception x)
            {
                RollbackTransaction();
                // Any exception, including one from the read-only pass, is returned as opFail with
                // the exception's message instead of being reported.
                opres.result = EObjectOperationResult.opFail;
                opres.message = x.Message;
            }

            return opres;
        }

        /// <summary>
        /// An unknown parameter name is skipped without any error, so default values for unresolved
        /// names are silently dropped.
        /// </summary>
        protected void AddDefaultParameter(int nCat, string strParamName, string strValue, string strComment)
        {
            long nDefId = GetParamDefId(strParamName);
            if (nDefId <= 0) return;

            CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParametersDefault.Insert(idObjectCategory: nCat, idParamDef: nDefId, Value: strValue, Comment: strComment);
        }
        /// <summary>
        /// Same lookup and silent skip as AddDefaultParameter, but writes to FileParametersDefault
        /// for a file category, with no comment column.
        /// </summary>
        protected void AddDefaultParameterFileCat(int nFileCat, string strParamName, string strValue)
        {
            long nDefId = GetParamDefId(strParamName);
            if (nDefId <= 0) return;

            CurrentDbContext.Table(DataExtensions.DefaultTimeout).FileParametersDefault.Insert(idFileCategory: nFileCat, idParamDef: nDefId, Value: strValue);
        }
        protected void AddCatDefaultParameters(int nCatId, List<ParameterDefault> list)
        {
            foreach (ParameterDefault item in list)
                AddDefaultParameter(nCatId, item.name, item.value, item.comment);
        }
        /// <summary>
        /// ColumnOrder counts only the names that resolve, so the numbering has no gaps: for ["A",
        /// "unknown", "B"], A gets 1 and B gets 2.
        /// </summary>
        protected void AddCatTableDefColumns(int nCat, List<string> tableParams)
        {
            int order = 1;
            foreach (string param in tableParams)
            {
                int nParamDefId = GetParamDefId(param);
                if (nParamDefId > 0)
                {
                    SP(0).spCatTableDefAddColumn(idObjectCategory: nCat, idParamDef: nParamDefId, ColumnOrder: order);
                    ++order;
                }
            }
        }

        /// <summary>
        /// Same two passes as UploadObjectCategories, but only icons are checked. Here an icon
        /// counts as missing only when its id is exactly 0.
        /// </summary>
        public LibOperationResult UploadFileCategories(List<FileCategory> categories)
        {
            LibOperationResult opres = new LibOperationResult();
            try
            {
                Dictionary<string, int> icons = new Dictionary<string, int>();
                opres.result = EObjectOperationResult.opSuccess;
                foreach (FileCategory opc in categories)
                {
                    if (opc.icon.Length > 0)
                    {
                        string strKey = opc.icon.ToUpper();
                        if (!icons.ContainsKey(strKey))
                        {
                            int nID = CurrentDbContext.QuerySingleOrDefault<int>((db) => db.Icons.Where(Name: Case.Insensitive(strKey)),
                                                                                          row => (int)row.idIcon, new QueryOptions() { Limit = opt.to_opt(1) });
                            icons.Add(strKey, nID);
                            if (nID == 0)
                            {
                                if (opres.Icons == null)
                                    opres.Icons = new List<string>();
                                opres.Icons.Add(opc.icon);
                                opres.result = EObjectOperationResult.opNeedsData;
                            }
                        }
                    }
                }

                if (opres.result != EObjectOperationResult.opSuccess)
                    return opres;

                BeginTransaction();

                foreach (FileCategory opc in categories)
                    DoAddFileCategory(opc.name, opc.caption, opc.isUnique, opc.isAutonomous, ((opc.icon.Length > 0) ? icons[opc.icon.ToUpper()] : 0));

                CommitTransaction();
            }
            catch (Exception x)
            {
                RollbackTransaction();
                opres.result = EObjectOperationResult.opFail;
                opres.message = x.Message;
            }

            return opres;
        }


        /// <summary>
        /// Inserts icons with consecutive ids starting at the value GetNewID returns for
        /// icons.Count. For example, with three icons and a start of 10, the ids are 10, 11 and 12.
        /// </summary>
        protected LibOperationResult UploadIcons(List<IconData> icons, List<int> resIds = null)
        {
            LibOperationResult ret = new LibOperationResult();

            try
            {
                BeginTransaction();

                int id = GetNewID("Icons", icons.Count);

                foreach (IconData icon in icons)
                {
                    ExecuteDbCommand("INSERT INTO Icons (idIcon, Name, ImageSmall, ImageLarge) VALUES (?, ?, ?, ?)", true,
                                            "@idIcon", id, "@Name", icon.name, "@ImageSmall", icon.ImageSmall, "@ImageLarge", icon.ImageLarge);

                    // Ids go into resIds in input order as each row is inserted, before the
                    // commit, so the list is filled even if a later insert fails and the batch is
                    // rolled back.
                    if (resIds != null)
                        resIds.Add(id);
                    ++id;
                }

                ret.result = EObjectOperationResult.opSuccess;
                CommitTransaction();
            }
            catch (Exception x)
            {
                RollbackTransaction();
                ret.result = EObjectOperationResult.opFail;
                ret.message = x.Message;
            }
            return ret;
        }

        /// <summary>
        /// Функция получает список файлов относящихся к объекту
        /// </summary>
        public List<string> GetObjectFiles(string strUID, bool bGetFileSize = false)
        {
            // On a query failure the error is reported and the entries read so far are returned,
            // so callers cannot tell a failure from an empty result.
            List<string> ret = new List<string>();
            try
            {
                // The size column wraps DATALENGTH and octet_length in comment markers labeled ms
                // and pg; read under plain SQL comment rules, the text yields DATALENGTH(Data) as
                // FileSize. The object is matched by UID through the ObjectFiles link table.
                using (var dci = CreateDbCommand
                    ("select F.UID, F.FileName {0} from Files F inner join ObjectFiles R on F.idFile = R.idFile inner join Objects O on R.idObject = O.idObject where O.UID = ?".With(bGetFileSize ? ", --/*ms\nDATALENGTH--*/\n/*pg octet_length--*/\n(Data) as FileSize" : string.Empty), true, "@UID", strUID))
                using (var reader = dci.ExecuteReader())
                    while (reader.Read())
                    {
                        // With sizes, each entry is UID/FileName/FileSize; without them,
                        // UID_FileName. Callers must split on the separator that matches the flag
                        // they passed.
                        if (bGetFileSize)
                            ret.Add(reader.GetValue(0) + "/" + reader.GetValue(1) + "/" + reader.GetValue(2));
                        else
                            ret.Add(reader.GetValue(0) + "_" + reader.GetValue(1));
                    }
            }
            catch (Exception x)
            {
                ReportError(x);
            }

            return ret;
        }
        #endregion
    }
}
