/*
 * Lists what the current user can browse in the library: root folders and classifiers, objects
 * matching a catalog filter, a table view of those objects, the project-information object and a
 * file-type filter string. Object lists share one format, "UID/idObject/idObjectCategory/Name",
 * with any "/" in the name replaced by "^" so the four parts can be split back apart. The filtered
 * lists take their SQL from GetObjectsQuery or GetObjectsTableQuery, built from the filter item's
 * FullFilterInfo. They run it with the filter item's path parameters bound. Permission flags are
 * read separately into mbUserPermissions by CheckUserPermissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using SyleVik;
using System.DirectoryServices;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region user permissions
        /// <summary>
        /// Gets one bit mask for rights 1 to MAX_USER_PERMISSION and stores bit i as entry i. For
        /// example, mask 5 (binary 101) sets entries 0 and 2.
        /// </summary>
        protected void CheckUserPermissions()
        {
            // The array is replaced before the try block, so a failed call leaves every flag false
            // instead of keeping the earlier flags.
            mbUserPermissions = new bool[MAX_USER_PERMISSION];
            try
            {
                long mask1 = 0;
                SPOut(0).sysUserCheckPermissionRange(dbuser: mUserId, nFirstRight: 1, nLastRight: MAX_USER_PERMISSION).nRights.Out(ref mask1);
                for (int i = 0; i < MAX_USER_PERMISSION; i++)
                    mbUserPermissions[i] = (mask1 & (1 << i)) > 0;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }
        #endregion

        #region object enumeration
        /// <summary>
        /// Hands the lookup to the static CLibCatalogFilterItem.GetFilterFolder, adding this
        /// library and the current user id.
        /// </summary>
        CLibCatalogFilterItem GetFilterFolder(CLibCatalogFilterItem fltRoot, string strFolderName,
                                              bool bFilesFolders)
        {
            return CLibCatalogFilterItem.GetFilterFolder(fltRoot, this, strFolderName, bFilesFolders, mUserId);
        }
        /// <summary>
        /// Directories are added first and top-level classifiers after them, so all "F:" entries
        /// come before all "C:" entries. Parent id 0 selects classifiers with no parent, and each
        /// group is sorted by name by its own query.
        /// </summary>
        protected void GetRootFolders(ref List<string> folders, bool bFileFolders)
        {
            GetDirectories(ref folders, bFileFolders);
            GetClassifiers(ref folders, 0, bFileFolders);
        }
        void GetDirectories(ref List<string> folders, bool bFileFolders)
        {
            // Returns only top-level folders shared through a workgroup that contains the current
            // user. The distinct stops a folder from appearing twice when the user belongs to
            // several such groups.
            string strQry = string.Format(@"select distinct F.Name from Folders F, SysFolderWorkgroups WG, SysGroupUsers GU where idParentFolder is null AND F.idFolder=WG.idFolder AND WG.idSysGroup=GU.idSysGroup AND GU.idSysUser={0} order by Name", mUserId);
            if (bFileFolders)
                strQry = string.Format(@"select distinct F.Name from FileFolders F, SysFileFolderWorkgroups WG, SysGroupUsers GU where idParentFolder is null AND F.idFileFolder=WG.idFileFolder AND WG.idSysGroup=GU.idSysGroup AND GU.idSysUser={0} order by Name", mUserId);
            GetFoldersList(folders, strQry);
        }
        void GetFoldersList(List<string> folders, string strQry)
        {
            // The "F:" prefix lets callers tell directories apart from the "C:" classifier entries
            // in the same list.
            folders.AddRange(strQry.ToEnumerable<string>(Command,
                (row) => "F:" + row.GetString(0)));
        }
        void GetClassifiers(ref List<string> folders, int nParentID, bool bFileFolders)
        {
            var strQry = String.Format(@"select {0}, Name, FilterFrom, FilterWhere from {1} where idParentFolder ",
                                       bFileFolders ? "idFileClassifier" : "idClassifier",
                                       bFileFolders ? "FileClassifiers" : "Classifiers");
            // Parent id 0 means root classifiers, giving "idParentFolder is null". Any other id is
            // compared directly: 7 gives "idParentFolder =7 order by Name".
            if (nParentID == 0)
                strQry += "is null";
            else
                strQry += "=" + nParentID.ToString();
            strQry += " order by Name";

            using (DbCommandInfo cmd = CreateDbCommand(strQry))
            {
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        List<object> objs = new List<object>();
                        while (reader.Read())
                        {
                            int nID = reader.GetInt32(0);
                            string strName = reader.GetString(1);
                            string sFilterFrom = reader.GetString(2);
                            string sFilterWhere = reader.GetString(3);
                            // Each classifier row also loads that classifier's fields and tables
                            // while this reader is still open.
                            CLibClassifier clasRoot = new CLibClassifier(nID, strName, sFilterFrom, sFilterWhere,
                                                                         false, LoadClassifierFields(nID, bFileFolders),
                                                                         LoadClassifierTables(nID, bFileFolders));
                            // The filter is built through GetFilter with an objs list shared
                            // across rows, but only the classifier name ends up in the result.
                            CLibClassifierFilterItem rootFilter = new CLibClassifierFilterItem(null,
                                                nID, strName, clasRoot.GetFilter(objs, 0, "", this),
                                                clasRoot) {RootFilter = true};

                            folders.Add("C:" + rootFilter.mStrName);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
        }

        #endregion


        /// <summary>
        /// The column indexes let callers choose their own select layout. Each row becomes
        /// UID/id/category/name, with "/" in the name turned into "^" so the string still splits
        /// into exactly four parts. The filter item's path parameters are bound to the query.
        /// </summary>
        public List<string> QueryObjects(string strSqlQuery, int nGuidField, int nIdField, int nSysCatField,
                                         int nNameField, CLibCatalogFilterItem catId)
        {
            return strSqlQuery.ToEnumerable<string>(Connection.Command,
                row => row.GetValue(nGuidField) + "/" + row.GetValue(nIdField) + "/" +
                    row.GetValue(nSysCatField) + "/" + ((string)row.GetValue(nNameField)).Replace("/", "^"),
                    catId.FromOrEmpty(_ => _.GetPathParameters())
                ).ToList();
        }
        //для формирования дерева фильтра - получить несколько первых объектов
        public List<string> GetObjects(CLibCatalogFilterItem catId, PageData pageData)
        {
            // Without a catalog item no filter is applied, so the query covers every object the
            // user can see.
            Option<CADLibraryBase.FilterInfo> fi = catId == null ? None<FilterInfo>.Value : catId.FullFilterInfo;
            // The selected columns come in the order UID, id, category, name, matching the indexes
            // 0 to 3 passed to QueryObjects.
            string strQry = GetObjectsQuery("Objects", fi, FilterInfo.E.Auto, mUserId,
                                            "O.UID, O.idObject, O.idObjectCategory, O.Name", pageData,
                                            EGetObjectsQueryOrder.True, EObjectsQuerySort.Allow,
                                            IncludeSubobjects.False, "", "", IsLinkedObjectParam.False, false, true);
            return QueryObjects(strQry, 0, 1, 2, 3, catId);
        }

        /// <summary>
        /// With isAllObjects the query gets user id 0 instead of the current user. The one flag
        /// that differs from GetObjects is set to true.
        /// </summary>
        public List<string> GetExpertiseObjects(CLibCatalogFilterItem catId, PageData pageData, bool isAllObjects)
        {
            Option<CADLibraryBase.FilterInfo> fi = catId == null ? None<FilterInfo>.Value : catId.FullFilterInfo;
            string strQry = GetObjectsQuery("Objects", fi,
                                            FilterInfo.E.Auto,
                                            isAllObjects ? 0 : mUserId,
                                            "O.UID, O.idObject, O.idObjectCategory, O.Name", pageData,
                                            EGetObjectsQueryOrder.True, EObjectsQuerySort.Allow,
                                            IncludeSubobjects.False, "", "",
                                            IsLinkedObjectParam.False, true, true);
            return QueryObjects(strQry, 0, 1, 2, 3, catId);
        }
        /// <summary>
        /// A custom strFields must still put UID, id, category and name in the first four columns,
        /// because QueryObjects reads indexes 0 to 3.
        /// </summary>
        public List<string> GetObjects(CLibCatalogFilterItem catId, PageData pageData, IncludeSubobjects includeSubobjects,
                                       string strFields = "O.UID, O.idObject, O.idObjectCategory, O.Name")
        {
            Option<CADLibraryBase.FilterInfo> fi = catId == null ? None<FilterInfo>.Value : catId.FullFilterInfo;
            string strQry = GetObjectsQuery("Objects", fi, FilterInfo.E.Auto, mUserId, strFields, pageData,
                                            EGetObjectsQueryOrder.True, EObjectsQuerySort.Allow,
                                            includeSubobjects, "", "", IsLinkedObjectParam.False, false, true);
            return QueryObjects(strQry, 0, 1, 2, 3, catId);
        }
        /// <summary>
        /// Returns the object strings and, through resultTable, a grid whose first row holds the
        /// column captions. Each later row holds one object's column values.
        /// </summary>
        public List<string> GetObjectsTable(CLibCatalogFilterItem catId, PageData pageValue, int nCurrentUser,
                                            ref List<List<string>> resultTable)
        {
            IsLinkedObjectParam isLinkedObject = IsLinkedObjectParam.False;
            // Only classifier folders can carry linked-object parameters, and that flag changes
            // both the column set and the query.
            if (catId != null && catId.FolderType == FolderType.ftClassifier)
                isLinkedObject = ((CLibClassifierFilterItem)(catId)).mClassifier.HasLinkedObjectParams;
            //получить идентификаторы параметров колонок, которые необходимо показать в табличном просмотре директории
            List<CLibTableViewColumn> tableDef = GetCommonTableView(catId, isLinkedObject);
            // With no columns to show, the method returns null and leaves resultTable unchanged.
            if (tableDef == null || tableDef.Count == 0)
                return null;

            // Without a catalog item the query has no filter, no preferred expression, no
            // recursion and no subobjects. With one, all four come from the item.
            string strQry = catId == null ? GetObjectsTableQuery(tableDef, cstrObjectFields,
                    None<FilterInfo>.Value, FilterInfo.E.NoParam, nCurrentUser, pageValue, false, true,
                    IncludeSubobjects.False, isLinkedObject) :
                                GetObjectsTableQuery(tableDef, cstrObjectFields,
                    catId.FullFilterInfo, catId.PreferredFilterExpression, nCurrentUser, pageValue,
                    catId.IsRecursive, true, new IncludeSubobjects(catId.IsAllObjectsFolder), isLinkedObject);

            // A negative parameter id on the first column means that column shows the object name
            // instead of a parameter value.
            bool useName = tableDef[0].mIdParamDef < 0;
            var itemFirstRow = new List<string>();
            for (int j = 0; j < tableDef.Count; j++)
                itemFirstRow.Add(tableDef[j].mStrCaption);
            List<List<string>> table = new List<List<string>> { itemFirstRow };
            List<string> objects = new List<string>();

            NExtensions.CollectionExtensions.Iter(
                strQry.ToEnumerable<int>(Command, (IDataRecord reader, int ord) =>
                {
                    CLibObjectInfo objInfo = new CLibObjectInfo(reader, ord);
                    objects.Add(objInfo.UID + "/" + objInfo.idObject + "/" +
                                objInfo.idObjectCategory + "/" + objInfo.Name.Replace("/", "^"));
                    int nfieldCount = reader.FieldCount;
                    // The view columns are the last columns of the result. When the name is used,
                    // one fewer value is read from the reader. For example, FieldCount 10 with 4
                    // columns and useName gives a start of 7: the name plus fields 7, 8 and 9 fill
                    // four cells.
                    int currDataOrderInResult = reader.FieldCount - tableDef.Count + (useName ? 1 : 0);
                    var itemRow = new List<string>();
                    int currIndex = currDataOrderInResult;
                    if (useName)
                    {
                        itemRow.Add(objInfo.Name);
                        currIndex--;
                    }
                    for (int i = currDataOrderInResult; i < nfieldCount; i++)
                    {
                        object outStr;
                        // Database nulls become empty strings, so every row has one cell per
                        // caption.
                        if (!reader.IsDBNull(i))
                            outStr = reader.GetValue(i);
                        else 
                            outStr = "";
                        itemRow.Add(outStr.ToString());
                    }
                    table.Add(itemRow);
                    // The returned value is discarded; Iter only drives the enumeration so the
                    // rows get filled.
                    return 0;
                },
                catId.FromOrEmpty(_ => _.GetPathParameters())));
            resultTable = table;
            return objects;
        }
        /// <summary>
        /// Returns null when there is no connection or when no object matches. Otherwise it returns
        /// the first match.
        /// </summary>
        public CLibObjectInfo GetProjectObject()
        {
            if (!IsConnected)
                return null;

            // Looks for a top-level object in the structure-data category whose group parameter
            // holds the fixed text.
            string strQry = "select O.idObject, O.idParentObject, O.idObjectCategory, O.Name, \r\n\t                                O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder from Objects O \r\n\t                                inner join Parameters_STR RQT0 on O.idObject=RQT0.idObject " +
                string.Format("where O.idObjectCategory={0} AND RQT0.idParamDef = {1} ", StructureDataCategoryId, StructureDataGroupParamId) +
                "AND RQT0.Value='Информация проекта' AND O.idParentObject IS NULL";
            // Each row's position is passed as the second constructor argument of CLibObjectInfo.
            return strQry.ToEnumerable<IDataRecord>(Command, row => row)
                         .Select((row, i) => new CLibObjectInfo(row, i)).FirstOrDefault();
        }

        /// <summary>
        /// Builds alternating "label|pattern" pairs joined with "|". The first pair covers all
        /// registered types, their patterns joined by semicolons. Each type then follows in caption
        /// order, and "*.*" comes last. For example, extension "DWG" with caption X gives "X
        /// (*.dwg)|*.dwg".
        /// </summary>
        public string GetAllFileFilters()
        {
            try
            {
                Tuple<string, string>[] fileTypes = CurrentDbContext.QuerySet<Tuple<string, string>, Tuple<string, string>[]>(
                    db => db.FileTypes.OrderBy(Caption: true),
                    row => new Tuple<string, string>(row.Extension, row.Caption),
                    rows => rows.Select(ext => TupleExtensions.Tuple("*." + ext.Item1.ToLower(), ext.Item2)).ToArray());
                // Each tuple (pattern, caption) becomes (pattern, "caption (pattern)"). It is then
                // swapped and flattened so that each label comes before its pattern.
                return TupleExtensions.Tuple(fileTypes.Select(ext => ext.Item1).JoinWithSemicolon(false),
                        Common.Lang.Get("ZAREGISTRIROVANNYE", "Зарегистрированные типы файлов")).ToEnumerable()
                    .Concat(fileTypes)
                    .Concat(TupleExtensions.Tuple("*.*", Common.Lang.Get("VSE", "Все файлы")).ToEnumerable())
                    .Select(ext => TupleExtensions.Tuple(ext.Item1, "{0} ({1})".With(ext.Item2, ext.Item1)))
                    .Select(ext => ext.Swap())
                    .UnzipPairwise<string, string, string>()
                    .JoinWith(NExtensions.CollectionExtensions.Inf("|"));
            }
            catch (Exception e)
            {
                // On any failure the current transaction is rolled back and an empty filter string
                // is returned.
                RollbackTransaction();
                ReportError(e);
                return "";
            }
        }
    }
}
