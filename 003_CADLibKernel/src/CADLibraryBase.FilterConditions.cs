/*
 * Builds SQL text for catalog filters and saves a folder's filter to the database.
 * makeIndirectWhere and the two Generate…Condition methods turn one filter item on a built-in
 * attribute into a ConditionInfo. The ConditionInfo holds comma-style FROM additions and a list of
 * WHERE conditions, and lookup tables are joined through an id column. The returned Included flags
 * are passed back in by callers so a lookup table already in the FROM list is not joined again.
 * DoUpdateCatalog runs inside one transaction: it clears the folder's stored filter rows, rebuilds
 * them and computes the folder's FROM/WHERE text, stores it with DoUpdateClassifierFilters,
 * reindexes, refreshes subfolders and then commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using NData;
using FLib;
using System.Data.Common;

using LightweightDataAccess;

using CoSql;
using SyleVik;

using NExtensions;

using NBuild;

using System.Windows.Forms;
using System.Drawing.Design;
using System.Linq.Expressions;

namespace CADLibKernel {
    public partial class CADLibraryBase : IObjectTreeQuery {
        #region Свойства



        #endregion Свойства

        #region private Методы

        #endregion private Методы

        #region protected Методы

        #region Фильтры
        #region Работа со справочниками

        /// <summary>
        /// Returns a pair: Item1 is null or a FROM fragment such as ", FileTypes FT ", and Item2
        /// holds the WHERE conditions. An "=" operator is resolved to an id through a lookup query.
        /// Any other operator compares the display column of the joined table. The LIKE/NOT LIKE
        /// form (the Either's second side) compares upper-cased text.
        /// </summary>
        private Tuple<string, List<string>> makeIndirectWhere(string strMainTableAlias, string strRefTableName, string strRefTableAlias, string strRefIdColumnName, string strRefDisplayColumnName, bool bRefTableIncluded, Either<string, bool> condition, string strValue)
        {
            // Single quotes are doubled so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil. This happens before the caption check below, so that check
            // sees the escaped text.
            strValue = strValue.Replace("'", "''");

            if (condition.IsFirst)
            {
                string strOperator = condition.FirstOrError;

                if (strOperator == "=")
                {
                    // The structure-data caption skips the lookup and maps straight to
                    // StructureDataCategoryId.
                    if (strValue == SYS_CAT_STRUCTURE_DATA_CAPTION)
                    {
                        return Tuple.Create<string, List<string>>(null,
                                                                  "({0}.{1} = {2})".With(strMainTableAlias,
                                                                                         strRefIdColumnName,
                                                                                         StructureDataCategoryId).
                                                                                         ToEnumerable().ToList());
                    }
                    else
                    {
                        // LIKE is used without added wildcards, so the value itself is the
                        // pattern. ExecuteScalar keeps only the first row's id.
                        string strQuery = "SELECT {0} FROM {1} WHERE {2} LIKE '{3}'".With(strRefIdColumnName, strRefTableName,
                                                                                          strRefDisplayColumnName, strValue);
                        using (DbCommandInfo dci = CreateDbCommand(strQuery))
                        {
                            object objRef = dci.Command.ExecuteScalar();
                            // No match or NULL gives 0, so the condition becomes e.g.
                            // "(F.idFileType = 0)". The cast assumes the id column returns an int.
                            int nRef = (objRef == null || objRef == DBNull.Value) ? 0 : (int)objRef;

                            return Tuple.Create<string, List<string>>(null,
                                                                      "({0}.{1} = {2})".With(strMainTableAlias,
                                                                                             strRefIdColumnName, nRef).ToEnumerable().ToList());
                        }
                    }
                }
                else
                {
                    // For these operators a join is needed, unless the caller reports the table as
                    // already joined.
                    string strJoinSQL = null;
                    List<string> conds = new List<string>();

                    //bRefTableIncluded = true - если таблица уже подключена, например, в задаче о создании структурированных объектов
                    //если таблица еще не подключена, надо подключить
                    if (!bRefTableIncluded)
                    {
                        strJoinSQL = ", {0} {1} ".With(strRefTableName, strRefTableAlias);
                        // Links the lookup alias to the main table through the same id column
                        // name, e.g. "(FT.idFileType = F.idFileType)".
                        conds.Add("({0}.{1} = {2}.{1})".With(strRefTableAlias, strRefIdColumnName, strMainTableAlias));
                    }

                    // PRED_IN delegates building the value list to getPredInCondition. Any other
                    // operator string is inserted as given, e.g. "(FC.Caption <> 'Drawings')".
                    if (condition.FirstOrError == PRED_IN)
                        conds.Add("{0}.{1} IN ( {2} )".With(strRefTableAlias, strRefDisplayColumnName, getPredInCondition(strValue)));
                    else
                        conds.Add("({0}.{1} {2} '{3}')".With(strRefTableAlias,
                                                strRefDisplayColumnName,
                                                strOperator,
                                                strValue));

                    return Tuple.Create(strJoinSQL, conds);
                }
            }
            else
            {
                // LIKE/NOT LIKE branch: it joins the lookup table the same way as above when it is
                // not yet included.
                string strJoinSQL = null;
                List<string> conds = new List<string>();

                //bRefTableIncluded = true - если таблица уже подключена, например, в задаче о создании структурированных объектов
                //если таблица еще не подключена, надо подключить
                if (!bRefTableIncluded)
                {
                    strJoinSQL = ", {0} {1} ".With(strRefTableName, strRefTableAlias);
                    conds.Add("({0}.{1} = {2}.{1})".With(strRefTableAlias, strRefIdColumnName, strMainTableAlias, ""));
                }

                // Both sides are upper-cased, so matching ignores case. True selects LIKE and
                // false selects NOT LIKE, e.g. "abc" with NOT LIKE gives "(UPPER (SU.Name) NOT
                // LIKE 'ABC')".
                conds.Add("(UPPER ({0}.{1}) {2} LIKE '{3}')".With(strRefTableAlias,
                                   strRefDisplayColumnName,
                                   condition.SecondOrError ? "" : "NOT",
                                   strValue.ToUpper()));

                return Tuple.Create(strJoinSQL, conds);
            }
        }

        /// <summary>
        /// Builds the condition for one file filter item, keyed by negative nParamID: -10 name, -11
        /// type, -12 category, -13 date. File columns use alias "F". Any other id returns a
        /// ConditionInfo with only nTableID set.
        /// </summary>
        protected ConditionInfo GenerateFileSysCondition(CLibFilterItem lfi, bool bTypeIncluded, bool bCategoryIncluded, bool
bUserIncluded, int nTableId)
        {
            ConditionInfo cond = new ConditionInfo() { nTableID = nTableId };

            // PRED_LIKE, PRED_NOT_LIKE or any casing of "like" become the bool side, which is true
            // except for PRED_NOT_LIKE. Every other condition string is kept as an operator.
            Either<string, bool> condition = lfi.mStrCondition == PRED_LIKE || lfi.mStrCondition == PRED_NOT_LIKE || lfi.mStrCondition.ToLower() == "like"
                          ? Either.ToSecond<string, bool>(lfi.mStrCondition != PRED_NOT_LIKE) : Either.ToFirst<string, bool>(lfi.mStrCondition);

            switch (lfi.nParamID)
            {
                case -10: // Имя файла
                    cond.strWhere.Add(makeDirectWhere("F",
                                                      "FileName",
                                                      condition,
                                                      lfi.mStrValue));
                    break;

                case -11: // тип файла
                    Tuple<string, List<string>> tplFT = makeIndirectWhere("F",
                                                       "FileTypes", "FT", "idFileType", "Caption", bTypeIncluded,
                                                       condition, lfi.mStrValue);
                    // The FROM fragment is appended only when a new join was produced. The flag
                    // stays true once set, so the caller can pass it to the next item and avoid a
                    // second join of FileTypes.
                    if (tplFT.Item1 != null)
                        cond.strFrom += tplFT.Item1;
                    cond.strWhere.AddRange(tplFT.Item2);
                    cond.bTypeIncluded = tplFT.Item1 != null || bTypeIncluded;
                    break;

                case -12: // категория файла
                    Tuple<string, List<string>> tplFC = makeIndirectWhere("F",
                                       "FileCategories", "FC", "idFileCategory", "Caption", bCategoryIncluded,
                                       condition, lfi.mStrValue);
                    if (tplFC.Item1 != null)
                        cond.strFrom += tplFC.Item1;
                    cond.strWhere.AddRange(tplFC.Item2);
                    cond.bCategoryIncluded = tplFC.Item1 != null || bCategoryIncluded;
                    break;
                // The date filter takes its alias from MainTableInfo[true] instead of "F", with no
                // prefix.
                case -13: // дата добавления/создания

                    cond.strWhere.Add(lfi.GetDateFilterExpression(Dbcp.ServerType, MainTableInfo[true].TableAlias, ""));
                    break;
            }

            return cond;

        }

        /// <summary>
        /// поля condition LIKE, NOT contains - значения 0 или 1
        /// </summary>
        protected ConditionInfo GenerateSysCondition(CLibFilterItem lfi, bool bCategoryIncluded, bool bStatusIncluded, bool bUserIncluded, int nTableId, string strTablesPrefix = "")
        {
            // Object counterpart of GenerateFileSysCondition: -1 name, -2 category, -3 user, -4
            // date, -5 status. strTablesPrefix is prepended to every alias, e.g. prefix "X" gives
            // "XO" and "XOC".
            ConditionInfo cond = new ConditionInfo() { nTableID = nTableId };

            Either<string, bool> condition = lfi.mStrCondition == PRED_LIKE || lfi.mStrCondition == PRED_NOT_LIKE || lfi.mStrCondition.ToLower() == "like"
                          ? Either.ToSecond<string, bool>(lfi.mStrCondition != PRED_NOT_LIKE) : Either.ToFirst<string, bool>(lfi.mStrCondition);

            string strMainTableId = "O";

            // Items reached through an object relation point at the linked-object alias, e.g.
            // nTableId 2 gives "OL2".
            if (lfi.idObjectRelationType.HasValue)
            {
                strMainTableId = "OL" + nTableId.ToString();
            }

            switch (lfi.nParamID)
            {
                case -1:
                    string tmpCond = makeDirectWhere(strTablesPrefix + strMainTableId,
                                                     "Name",
                                                     condition,
                                                     lfi.mStrValue);
                    cond.strWhere.Add(tmpCond);
                    break;
                case -2:
                    Tuple<string, List<string>> tplOC = makeIndirectWhere(strTablesPrefix + strMainTableId,
                                                       "ObjectCategories", strTablesPrefix + "OC", "idObjectCategory", "Caption", bCategoryIncluded,
                                                       condition, lfi.mStrValue);
                    if (tplOC.Item1 != null)
                        cond.strFrom += tplOC.Item1;
                    cond.strWhere.AddRange(tplOC.Item2);
                    cond.bCategoryIncluded = tplOC.Item1 != null || bCategoryIncluded;
                    break;
                case -3:
                    Tuple<string, List<string>> tplSU = makeIndirectWhere(strTablesPrefix + strMainTableId,
                                                       "SysUsers", strTablesPrefix + "SU", "idSysUser", "Name", bUserIncluded,
                                                       condition, lfi.mStrValue);
                    if (tplSU.Item1 != null)
                        cond.strFrom += tplSU.Item1;
                    cond.strWhere.AddRange(tplSU.Item2);
                    cond.bUserIncluded = tplSU.Item1 != null || bUserIncluded;
                    break;
                case -4:

                    // Without a relation, the date filter uses MainTableInfo[false]'s alias, not
                    // "O". The prefix is handed to GetDateFilterExpression rather than prepended
                    // here.
                    strMainTableId = lfi.idObjectRelationType.HasValue ? "OL" + nTableId.ToString() : MainTableInfo[false].TableAlias;
                    cond.strWhere.Add(lfi.GetDateFilterExpression(Dbcp.ServerType, strMainTableId, strTablesPrefix));
                    break;

                case -5:
                    Tuple<string, List<string>> tplSS = makeIndirectWhere(strTablesPrefix + strMainTableId,
                                      "SysStatuses", strTablesPrefix + "SS", "idSysStatus", "Caption", bStatusIncluded,
                                      condition, lfi.mStrValue);
                    if (tplSS.Item1 != null)
                        cond.strFrom += tplSS.Item1;
                    cond.strWhere.AddRange(tplSS.Item2);
                    cond.bStatusIncluded = tplSS.Item1 != null || bStatusIncluded;
                    break;
            }

            // For relations, the linked-object table and its joining conditions are added.
            // nTableID is then advanced so the next related item gets its own alias: an item built
            // with OL2 returns nTableID 3.
            if (lfi.idObjectRelationType.HasValue)
            {
                //только для отношений между объектами каталога - не для отношения иерархии объектов каталога
                cond.strFrom += AddLinkedObjectTableToFrom(nTableId);
                cond.strWhere.AddRange(AddLinkedObjectTableToWhere(lfi.idObjectRelationType.ToString(), nTableId));
                cond.nTableID = nTableId + 1;
            }

            return cond;
        }
        #endregion

        #region Фильтры для файлового хранилища

        /// <summary>
        /// File-storage variant: it writes to FileClassifiers and reindexes with
        /// spIndexFileFolderClassifiers.
        /// </summary>
        protected void UpdateFileClassifierFilters(int nCatalogID, string strFrom, string strWhere)
        {
            DoUpdateClassifierFilters(db => db.FileClassifiers, (opd, caty) => opd.spIndexFileFolderClassifiers(idFolder: caty), nCatalogID, strFrom, strWhere);
        }
        #endregion
        #region Условия выборки из классификации
        /// <summary>
        /// Stores the filter text in every row of the chosen classifier table whose idParentFolder
        /// is nCatalogID, then runs the given index procedure for that folder. The delegates choose
        /// between the object tables and the file tables.
        /// </summary>
        protected void DoUpdateClassifierFilters(Func<dynamic, dynamic> clsTable, DIndexFolders indexFolders, int nCatalogID, string strFrom, string strWhere)
        {
            clsTable(CurrentDbContext.Table(DataExtensions.DefaultTimeout)).Update(FilterFrom: strFrom, FilterWhere: strWhere).Where(idParentFolder: nCatalogID);

            indexFolders(SP(0), nCatalogID);
        }

        protected void UpdateClassifierFilters(int nCatalogID, string strFrom, string strWhere)
        {
            DoUpdateClassifierFilters(db => db.Classifiers, (sp, caty) => sp.spIndexFolderClassifiers(idFolder: caty), nCatalogID, strFrom, strWhere);
        }
        #endregion


        #region Фильтр для основного окна

        /// <summary>
        /// Runs spDirectoryUpdate through doTrans. The in-memory caption changes only when doTrans
        /// returns true, so a failed update leaves the item as it was.
        /// </summary>
        public void UpdateDirectory(CLibCatalogFilterItem catSelected, string strSysName, string strCaption, string strNotes)
        {
            if (doTrans(txn => txn.SP(DataExtensions.DefaultTimeout).spDirectoryUpdate(dir: catSelected.nDirectory, sysname: strSysName, caption: strCaption, notes: strNotes)))
            {
                catSelected.mStrName = strCaption;
            }
        }

        /// <summary>
        /// Same as UpdateDirectory but calls spFileDirectoryUpdate for file directories.
        /// </summary>
        public void UpdateFileDirectory(CLibCatalogFilterItem catSelected, string strSysName, string strCaption, string strNotes)
        {
            if (doTrans(txn => txn.SP(DataExtensions.DefaultTimeout).spFileDirectoryUpdate(dir: catSelected.nDirectory, sysname: strSysName, caption: strCaption, notes: strNotes)))
            {
                catSelected.mStrName = strCaption;
            }
        }

        /// <summary>
        /// Saves a folder's filter conditions. Table and column names plus the classifier and index
        /// delegates select object or file storage, and bIsFile chooses which folder update and
        /// subfolder refresh run.
        /// </summary>
        protected void DoUpdateCatalog(bool bFileMode, string strFolders, string strIdFolder, string strFilterSource, string strIdFilterSourceKey, Func<dynamic, dynamic> clsTable, DIndexFolders indexFolders, bool bIsFile, CLibCatalogFilterItem catSelected, List<CLibFilterItem> conditions, EResultSetType resultSetType)
        {
            try
            {
                BeginTransaction();

                // strFrom and strWhere are filled through ref by UpdateFolder or UpdateFileFolder,
                // then stored by DoUpdateClassifierFilters.
                string strFrom = "";
                string strWhere = "";

                string strNoFilter = "";

                //Удалить все переменные
                strNoFilter = String.Format("delete from {0} where {1}={2}",
                    strFilterSource, strIdFolder, catSelected.nCatID);

                using (DbCommandInfo dci = CreateDbCommand(strNoFilter))
                {
                    dci.ExecuteNonQuery();
                    // The same command object is reused. A missing row or NULL parent gives parent
                    // id 0.
                    dci.CommandText = String.Format("select idParentFolder from {0} where {1}={2}",
                                                                 strFolders, strIdFolder, catSelected.nCatID);
                    object oidParentFolder = dci.ExecuteScalar();
                    int nidParentFolder = (oidParentFolder == null || oidParentFolder == DBNull.Value) ? 0 : (int)oidParentFolder;

                    // Filter rows are recreated before the folder filter is computed. Both steps
                    // share the open transaction, so a later failure also undoes the delete.
                    CreateFilterSource(bFileMode, strFilterSource, strIdFilterSourceKey, strIdFolder, conditions, catSelected.nCatID);
                    if (bIsFile)
                    {
                        //условия выборки по файлам
                        catSelected.CoreFilter = UpdateFileFolder(catSelected.nCatID, catSelected.mStrName, nidParentFolder, 0, conditions, ref strFrom, ref strWhere);
                        catSelected.RootFilter = false;
                    }
                    else
                    {
                        //условия выборки по объектам
                        catSelected.CoreFilter = UpdateFolder(catSelected.nCatID, catSelected.mStrName, nidParentFolder, 0, conditions, resultSetType, ref strFrom, ref strWhere);
                        catSelected.RootFilter = false;
                        catSelected.ResultSetType = resultSetType;
                        // Only the object path wraps CoreFilter with
                        // AddStructureObjectsExcludeToWhere.
                        catSelected.CoreFilter = AddStructureObjectsExcludeToWhere(catSelected.CoreFilter);
                    }
                }

                //индексация классификаторов
                DoUpdateClassifierFilters(clsTable, indexFolders, catSelected.nCatID, strFrom, strWhere);
                // Subfolders are refreshed after the folder's own classifier filter and index have
                // been written.
                if (bIsFile) UpdateFileSubfolderFilters(catSelected.nCatID);
                else UpdateSubfolderFilters(catSelected.nCatID, catSelected.ResultSetType);
                CommitTransaction();

            }
            catch (Exception e)
            {
                // Any exception in any step rolls back the whole transaction and is reported, not
                // rethrown. CoreFilter, RootFilter and ResultSetType already assigned on
                // catSelected keep their new values.
                RollbackTransaction();
                ReportError(e);
            }
        }

        /// <summary>
        /// Object-mode call: it uses the Folders and FilterSource tables with the Classifiers table
        /// and spIndexFolderClassifiers, the same pairing as UpdateClassifierFilters.
        /// </summary>
        public void UpdateCatalog(CLibCatalogFilterItem catSelected, List<CLibFilterItem> conditions, EResultSetType resultSetType)
        {
            DoUpdateCatalog(false, "Folders", "idFolder", "FilterSource", "idFilterSource", db => db.Classifiers, (sp, caty) => sp.spIndexFolderClassifiers(idFolder: caty), false, catSelected, conditions, resultSetType);
        }

        #endregion Фильтр для основного окна
        #region Фильтр для файлов
        #endregion Фильтр для файлов
        #endregion Фильтры
        #endregion Методы
    }

}
