/*
 * Builds SQL text for listing and counting catalog objects and files, and runs the object queries
 * through Command. The public entry points take a catalog folder and resolve four things from it:
 * its filter, the filter expression, the linked-object mode, and whether nested objects count.
 * They then hand off to the protected string builders, and a recursive folder is first wrapped in
 * a WITH clause from DeclareRecursiveCTD. The builders share one scheme: an empty filter becomes
 * WHERE 1 = 1 so later clauses join with AND, ObjectCategories is added unless the filter brings
 * it, and user visibility, paging, search and ordering come last. The table-view queries wrap an
 * unpaged inner query in a derived table named O or F and join parameter value tables onto it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;

using NData;
using FLib;
using NExtensions;
using LightweightDataAccess;

namespace CADLibKernel
{
    using CADLibKernel.Models;

    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region GetObjectsList
        //Список объектов, загружается целиком со всей информацией 
        public List<CLibObjectInfo> GetObjectsListForAllUsers(CLibCatalogFilterItem catId, bool bOrderByName = true)
        {
        	// Passes user 0 and forces the linked-object mode off, unlike GetObjectsList below.
        	// The path parameters of catId (none when catId is null) bind to the query's
        	// parameters. Any failure goes through ReportError and the method returns null rather
        	// than an empty list, so callers must check for null.
        	try
            {
                var rv = GetObjectsQuery(
                   catId,
                   CADLibraryBase.FilterInfo.E.Auto,
                   cstrObjectFields,
                   0,
                   PageData.Default,
                   bOrderByName ? EGetObjectsQueryOrder.True : EGetObjectsQueryOrder.False,
                   EObjectsQuerySort.Allow,
                   "",
                   "",
                   (IsLinkedObjectParam.eValue)IsLinkedObjectParam.False)
                        .ToEnumerable(
                            Command,
                            (row, ord) => new CLibObjectInfo(row, ord),
                            catId.FromOrEmpty(c => c.GetPathParameters())).ToList(); 
                return rv;
            }
            catch (Exception e)
            {
                ReportError(e);
                return null;
            }
        }

        //Список объектов, загружается целиком со всей информацией 
        public List<CLibObjectInfo> GetObjectsList(CLibCatalogFilterItem catId, bool bOrderByName = true)
        {
            try
            {
                // Same query as above, but visibility is checked for mUserId. With
                // IsLinkedObjectParam Auto, the relation join is added only when catId is a
                // classifier folder whose classifier has linked-object parameters.
                var rv = GetObjectsQuery(
                    catId,
                    CADLibraryBase.FilterInfo.E.Auto,
                    cstrObjectFields,
                    mUserId,
                    PageData.Default,
                    bOrderByName ? EGetObjectsQueryOrder.True : EGetObjectsQueryOrder.False,
                    EObjectsQuerySort.Allow,
                    "",
                    "",
                    IsLinkedObjectParam.eValue.Auto
                    ).ToEnumerable(Command,
                            (row, ord) => new CLibObjectInfo(row, ord),
                            catId.FromOrEmpty(c => c.GetPathParameters())).ToList();
                return rv;
            }
            catch (Exception e)
            {
                ReportError(e);
                return null;
            }
        }

        public List<CLibObjectInfo> GetObjectsList(string strQuery, object[] parms = null)
        {
            // Runs caller-supplied SQL as it is, mapping each row to CLibObjectInfo with parms as
            // query parameters. There is no try/catch here, unlike the overloads above, so errors
            // reach the caller.
            var rv = strQuery.ToEnumerable(Command, (row, ord) => new CLibObjectInfo(row, ord), parms).ToList();
            return rv;
        }

        //Колличество записей для заданной папки фильтра
        public int GetObjectsListCount(CLibCatalogFilterItem catId)
        {
            try
            {
                // Single() requires the count query to return exactly one row. A recursive folder
                // makes GetObjectsCountQuery throw NotImplementedException, which ends in the
                // catch below, so such folders report 0.
                var rv = GetObjectsCountQuery(catId,
                    CADLibraryBase.FilterInfo.E.Auto,
                    mUserId,
                    "",
                    ""
                    ).ToEnumerable(Command, 
                                    row => row.GetInt32(0),
                                    catId.FromOrEmpty(c => c.GetPathParameters())).Single();
                return rv;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            return 0;
        }
        #endregion

        #region GetObjectQuery
        /// <summary>
        /// Core object query builder. strAddFrom is placed right after the objects table alias O,
        /// and strAddWhere right after the generated WHERE condition, so they must start with a
        /// join or comma and with AND respectively. distinct false is used when the result is
        /// wrapped in an outer SELECT DISTINCT.
        /// </summary>
        protected string GetObjectsQuery(string strObjectsTable, Option<FilterInfo> filterInfo, FilterInfo.E filterExpr, int nCurrentUser,
                string strFieldsToSelect, PageData pageData, EGetObjectsQueryOrder eOrder,  EObjectsQuerySort eSort, IncludeSubobjects bUseAllObjects
                , string strAddFrom, string strAddWhere,
                IsLinkedObjectParam isLinkedObjectParam, bool isExpertise = false, bool distinct = true)
        {
            StringBuilder sb = new StringBuilder("SELECT ");
            if (distinct)
            {
                sb.Append("DISTINCT ");
            }
            if (pageData.PageSize > 0)
            {
                sb.AppendFormat(
            #region
            @"
                 --/*ms
                 TOP ({0}) 
                 --*/
                 ", pageData.PageSize);
            #endregion
            }


            string q = string.Empty;
            // Without filter info the filter is empty; otherwise the indexer picks the filter text
            // for filterExpr.
            string strFilter = filterInfo.Select(fi => fi[filterExpr], ""); ;

            //вырезаем системные кавычки если они есть
            if (strFilter.LastIndexOf(SYS_QUERY_INIT_END) > 0)
            {
                // When the filter holds SYS_QUERY_INIT_END after position 0, everything before its
                // last occurrence is a preamble that must come before SELECT. It is inserted at
                // the start of the builder, and only the text after the marker stays as the
                // filter. A marker at position 0 is not split off.
                var iSys_end = strFilter.LastIndexOf(SYS_QUERY_INIT_END);
                q = strFilter.Substring(0, iSys_end);
                strFilter = strFilter.Remove(0, iSys_end + SYS_QUERY_INIT_END.Length);
                sb.Insert(0, q + Environment.NewLine);
            }

            // An empty filter becomes WHERE 1 = 1, and a bare WHERE gets 1 = 1 appended just
            // below, so every later condition can be added with a leading AND.
            if (strFilter.Trim() == "")
            { strFilter = @"
                WHERE";
            }
            if (strFilter.Trim().ToUpper() == "WHERE")
            { strFilter += " 1 = 1 "; }

            // ObjectCategories OC is listed in FROM only when the filter does not bring it. A
            // filter whose ParamTableAliases has an ObjectCategories entry, or whose text already
            // names ObjectCategories OC or [ObjectCategories] OC, would otherwise declare the
            // alias OC twice.
            string strObjectCategoriesTableNameWhereClause = filterInfo.Select(fi =>  fi.ParamTableAliases.SafeValue("ObjectCategories").Select(_ => "", "ObjectCategories OC, "), "ObjectCategories OC, ");
            if (strFilter.Contains(@"ObjectCategories OC") || strFilter.Contains(@"[ObjectCategories] OC"))
                strObjectCategoriesTableNameWhereClause = "";

            // With IncludeSubobjects true every matching object is returned; otherwise only
            // objects with no parent. Both forms join O to OC by category.
            string strRootObjectsCondition = bUseAllObjects.Value
                                    ? @"
                O.idObjectCategory = OC.idObjectCategory"
                                    : @"
                O.idParentObject IS NULL AND O.idObjectCategory = OC.idObjectCategory";

            //сортировка
            if (eOrder == EGetObjectsQueryOrder.True)
            {
                // Natural ordering: two computed columns split O.Name into a trailing number and
                // the rest, so Item9 sorts before Item10. For Bolt12 in the SQL Server form,
                // reverse gives 21tloB and the first non-digit is at 3, so LastDigits = 12 and
                // NameWoLastDigits = left(Name, 6 - 3 + 1) = Bolt. An all-digit name has no
                // non-digit, so LastDigits is 0 and the whole name is kept.
                strFieldsToSelect += ", ";

                //		ms-sql                          | postgres
                //------------------------------------------------------------------
                // numDigts               |     Name_wo_dgts
                // --/*ms                 |     /*pg
                strFieldsToSelect += @"
                --/*ms
                    case patindex('%[^0-9]%', reverse(O.Name)) when 0 then 0 ELSE
                    cast(reverse(left(reverse(O.Name), patindex('%[^0-9]%', reverse(O.Name)) - 1)) as int) END  as LastDigits,

                    case patindex('%[^0-9]%', reverse(O.Name)) when 0 then O.Name ELSE
                    left(O.Name, len(O.Name) - patindex('%[^0-9]%', reverse(O.Name)) + 1) END as NameWoLastDigits
                --*/";

                // The PostgreSQL form gets the same two columns with regular expressions,
                // defaulting LastDigits to 0 when the name has no trailing digits.
                strFieldsToSelect += @"
                /*pg
                (case when O.Name similar to '%([0-9]+\Z)' then regexp_replace (O.Name, '([0-9]+\Z)', '') else O.Name end) as NameWoLastDigits,
                cast (coalesce(substring(O.Name from '([0-9]+\Z)'), '0') AS integer) as LastDigits -- */";

                strFieldsToSelect += Environment.NewLine;
            }

            // After the field list, FROM is assembled in this order: linked-object tables if
            // needed, ObjectCategories OC when required, the objects table as O, strAddFrom, then
            // the WHERE text. With filter info, the WHERE is the filter plus AND root condition,
            // and the root condition is skipped when the filter has its own ObjectCategories
            // alias. Without filter info, the WHERE is the root condition alone.
            sb.AppendFormat(
        @" 
                {0}
            
            FROM ",
            strFieldsToSelect
            );

            // The relation join is added only if it is requested and the filter is not itself
            // marked as handling linked objects. Without filter info, SelectOrFalse yields false,
            // so the join is added. Its condition is appended to strAddWhere so it lands after the
            // main WHERE.
            if ((bool)isLinkedObjectParam)
            {
                if (!filterInfo.SelectOrFalse(fi => (bool)fi.IsLinkedObjectParam))
                {
                    sb.AppendFormat(@" 
                ObjectsRelations RO, 
                Objects ORO, /* oro4849 */ ");
                    strAddWhere += " AND ((O.idObject = RO.idObject1)AND(ORO.idObject = RO.idObject2))";
                }
            }

            //FROM
            //{2} - доп таблицы. 
            //сведения об их имени и условии содержатся в фильтре strFilter и strAddFrom соотвественно.

            sb.AppendFormat(
            @"
                {3} 
                {1} O 
                {2}",
                strFieldsToSelect,
                strObjectsTable,
                strAddFrom + " " + filterInfo.Select(fi => strFilter + fi.ParamTableAliases.SafeValue("ObjectCategories")
                                                                            .Select(_ => "", "\r\n                AND " + strRootObjectsCondition),
                                                             "\r\n                WHERE " + strRootObjectsCondition) + strAddWhere,
                strObjectCategoriesTableNameWhereClause);


            //все, кроме администратора, видят удаленные в режиме read-only
            if (isExpertise)
            {                
                // In expertise mode only rows with idSysStatus 3 are returned: all of them for
                // user 0, otherwise only those whose idSysUser is the current user.
                if (nCurrentUser == 0)
                {
                    sb.AppendFormat(@"
                    AND (O.idSysStatus = 3)");
                }
                else
                {
                    sb.AppendFormat(@"
                    AND ((O.idSysUser = {0}) AND (O.idSysStatus = 3))", nCurrentUser);
                }
            }
            else
            if (!canUserSeeAllObjects(nCurrentUser))
            {
                // Users rejected by canUserSeeAllObjects see their own objects of any status, and
                // other users' objects only when idSysStatus is below 3.
                sb.AppendFormat(@"
                AND ((O.idSysUser = {0}) OR (O.idSysStatus < 3))", nCurrentUser);
            }

            //для поиска необходимо добавлять следующее условие
            if (eOrder == EGetObjectsQueryOrder.True || eOrder == EGetObjectsQueryOrder.Manual)
            {
                // Paging and search conditions apply only with ordering True or Manual. A set page
                // direction adds the boundary condition that PageData builds from name and id.
                if (pageData.PageDir != EPageDir.Unset)
                {
                    sb.AppendFormat(@"
                AND ({0})", pageData.MakeWhereClause("O.Name", "O.idObject")
                );
                }
            }

            //для поиска необходимо добавлять следующее условие
            if (eOrder == EGetObjectsQueryOrder.True || eOrder == EGetObjectsQueryOrder.Manual)
            {
                    // The search text is applied only on a request with no page direction and
                    // non-empty search text.
                    if (pageData.PageDir == EPageDir.Unset && pageData.searchText != "")
                    {
                        sb.AppendFormat(@"
                AND ({0})", pageData.AddSearchQuery("O.Name", pageData.searchText)
                );
                }
            }

            // Name ordering uses the computed NameWoLastDigits and LastDigits columns, with
            // O.idObject as the last key. Otherwise, if sorting is allowed, rows follow parent and
            // element order. Manual with Disallow leaves out ORDER BY, which SQL Server rejects in
            // a derived table without TOP; GetObjectsTableQuery relies on this.
            if (eOrder == EGetObjectsQueryOrder.True)
            {
                sb.AppendLine(pageData.MakeOrderByClauseWithDigits("NameWoLastDigits", "LastDigits", "O.idObject"));
            }
            else if (eSort == EObjectsQuerySort.Allow)
            {
                sb.AppendLine(pageData.MakeOrderByClause("O.idParentObject", "O.nElementOrder"));
            }

            if (pageData.PageSize > 0)
            {
                sb.AppendFormat(
            #region
        @"
                /*pg
                LIMIT {0} --*/
                ", pageData.PageSize);
            #endregion
            }

            return sb.ToString();
        }

        /// <summary>
        /// Count counterpart of GetObjectsQuery. It has the same filter defaults, category join,
        /// root condition and visibility rule, but no SYS_QUERY_INIT_END preamble, relation join,
        /// expertise mode, paging or ordering.
        /// </summary>
        protected string GetObjectsCountQuery(string strObjectsTable, Option<FilterInfo> filterInfo, FilterInfo.E filterExpr, int nCurrentUser,
                bool bUseAllOjects, string strAddFrom, string strAddWhere)
        {
            StringBuilder sb = new StringBuilder();

            string strFilter = filterInfo.Select(fi => fi[filterExpr], ""); ;
            if (strFilter.Trim() == "")
            { strFilter = "WHERE"; }
            if (strFilter.Trim().ToUpper() == "WHERE")
            { strFilter += " 1 = 1 "; }

            string strObjectCategoriesTableNameWhereClause = filterInfo.Select(fi => fi.ParamTableAliases.SafeValue("ObjectCategories").Select(_ => "", "ObjectCategories OC, "), "ObjectCategories OC, ");

            if (strFilter.Contains(@"ObjectCategories OC") || strFilter.Contains(@"[ObjectCategories] OC"))
                strObjectCategoriesTableNameWhereClause = "";

            string strRootObjectsCondition = bUseAllOjects
                                    ? "O.idObjectCategory = OC.idObjectCategory"
                                    : "O.idParentObject IS NULL AND O.idObjectCategory = OC.idObjectCategory";

            //FROM
            //{2} - доп таблицы. 
            //сведения об их имени и условии содержатся в фильтре strFilter и strAddFrom соотвественно.

            sb.AppendFormat(
@" SELECT Count(*) FROM {2} {0} O {1}",
                strObjectsTable, // 0
                strAddFrom + " " + filterInfo.Select(fi => strFilter + fi.ParamTableAliases.SafeValue("ObjectCategories")
                                                                                .Select(_ => "", " AND " + strRootObjectsCondition),
                                                           "WHERE " + strRootObjectsCondition) + strAddWhere,
                strObjectCategoriesTableNameWhereClause
                );

            //Остальные пользователи видят только готовые файлы  
            if (!canUserSeeAllObjects(nCurrentUser))
            {
                // Same visibility rule as GetObjectsQuery outside expertise mode, so count and
                // list agree for the same user and filter.
                sb.AppendFormat(" AND ((O.idSysUser = {0}) OR (O.idSysStatus < 3))", nCurrentUser);
            }

            return sb.ToString();
        }

        /// <summary>
        /// FROM lists FileTypes FT, then FileCategories FC unless the filter supplies it, then
        /// strAddFrom, then the files table as F followed by the filter. The filter must therefore
        /// begin with WHERE, and strAddFrom, which sits between FC and F, has to begin with a
        /// comma.
        /// </summary>
        protected string GetFilesQuery(string strFilesTable, string strFilter, int nCurrentUser, string strFieldsToSelect, PageData pageData,
            EGetObjectsQueryOrder eOrder, string strAddFrom, string strAddWhere)
        {
            StringBuilder sb = new StringBuilder("SELECT DISTINCT ");

            if (pageData.PageSize > 0)
            {
                sb.AppendFormat(
            #region
            @"
                 --/*ms
                 TOP ({0}) 
                 --*/
                ", pageData.PageSize);
            #endregion
            }

            sb.Append(strFieldsToSelect);

            // A filter that is just the root condition of MainTableInfo[true] is dropped and
            // treated like an empty one.
            if (strFilter.Trim() == "" || strFilter.Trim() == MainTableInfo[true].RootCondition)
            { strFilter = "WHERE"; }

            if (strFilter.Trim().ToUpper() == "WHERE")
            { strFilter += " 1 = 1 "; }

            sb.Append(" FROM FileTypes FT ");
            if (!(strFilter.Contains(@"FileCategories FC") || strFilter.Contains(@"[FileCategories] FC")))
            {
                sb.Append(", FileCategories FC");
            }
            sb.Append(strAddFrom);
            //FROM
            //{2} - доп таблицы. 
            //сведения об их имени и условии содержатся в фильтре strFilter и strAddFrom соотвественно.

            sb.AppendFormat(", {0} F ", strFilesTable);
            if (strFilter != null && strFilter.Length > 0)
            {
                sb.Append(strFilter);
            }
            // The category and type joins follow the filter and extend its WHERE with AND.
            sb.Append(" AND FC.idFileCategory = F.idFileCategory AND FT.idFileType = F.idFileType ");
            
            sb.Append(strAddWhere);

            //для поиска необходимо добавлять следующее условие
            if (pageData.PageSize > 0)
            {
                // Unlike the object query, the page boundary is added only when a page size is
                // set, and there is no search condition.
                if (eOrder == EGetObjectsQueryOrder.True || eOrder == EGetObjectsQueryOrder.Manual)
                {
                    if (pageData.PageDir != EPageDir.Unset)
                    {
                        sb.AppendFormat(" AND ({0})", pageData.MakeWhereClause("F.FileName", "F.idFile")
                    );
                    }
                }
            }
            // Files are ordered by file name, with idFile as the second key, only for
            // EGetObjectsQueryOrder.True; Manual adds the boundary but no ORDER BY.
            if (eOrder == EGetObjectsQueryOrder.True)
            {
                sb.Append(pageData.MakeOrderByClause("F.FileName", "F.idFile"));
            }

            if (pageData.PageSize > 0)
            {
                sb.AppendFormat(
            #region
            @"
                /*pg
                LIMIT {0} --*/
                ", pageData.PageSize);
            #endregion
            }

            return sb.ToString();
        }

        /// <summary>
        /// Подготавливает SQL-запрос 
        /// </summary>
        /// <param name="catId">Идентификатор папки текущего каталога</param>
        /// <param name="nUserId">Идентификатор пользовтеля</param>
        /// <param name="pageData">Описыватель страницы - источник выборки</param>
        /// <param name="bOrder">Отсортировать по имени файла</param>
        /// <returns></returns>
        public string GetFilesQuery(CLibCatalogFilterItem catId, FilterInfo.E filterExpr, string strFieldsToSelect, int nUser, PageData pageData, 
            EGetObjectsQueryOrder eOrder, string strAddFrom, string strAddWhere)
        {
            // A folder whose full filter is exactly " where " (any case) carries no condition, so
            // it is treated like a missing folder. The inner builder then turns the empty filter
            // into WHERE 1 = 1. This overload reads from the Files table in both branches.
            if (catId == null || catId.GetFullFilter(filterExpr).Equals(" where ", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFilesQuery("Files", 
                    "",
                    nUser,
                    strFieldsToSelect,
                    pageData,
                    eOrder,
                    strAddFrom,
                    strAddWhere);
            }
            else
            {
                return GetFilesQuery("Files",
                    catId.GetFullFilter(filterExpr),
                    nUser,
                    strFieldsToSelect,
                    pageData,
                    eOrder,
                    strAddFrom,
                    strAddWhere);
            }
        }

        /// <summary>
        /// Подготавливает SQL-запрос 
        /// </summary>
        /// <param name="catId">Идентификатор папки текущего каталога</param>
        /// <param name="nUserId">Идентификатор пользовтеля</param>
        /// <param name="pageData">Описыватель страницы - источник выборки</param>
        /// <param name="bOrder">Отсортировать по имени файла</param>
        /// <returns></returns>
        protected string GetFilesQuery(CLibCatalogFilterItem catId, FilterInfo.E filterExpr, int nUser, PageData pageData, bool bOrder = true, string strAddFrom = "", string strAddWhere = "")
        {
            // Same as the public overload, but it selects cstrFileFields and maps bOrder to True
            // or False ordering.
            if (catId == null || catId.GetFullFilter(filterExpr).Equals(" where ", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetFilesQuery("Files", 
                    "",
                    nUser, 
                    cstrFileFields, 
                    pageData, 
                    bOrder ? EGetObjectsQueryOrder.True : EGetObjectsQueryOrder.False, 
                    strAddFrom, 
                    strAddWhere);
            }
            else
            {
                return GetFilesQuery("Files",
                    catId.GetFullFilter(filterExpr),
                    nUser, 
                    cstrFileFields, 
                    pageData, 
                    bOrder ? EGetObjectsQueryOrder.True : EGetObjectsQueryOrder.False, 
                    strAddFrom, 
                    strAddWhere);
            }
        }
        #endregion

        #region Member functions
       
        /// <summary>
        /// Подготавливает SQL-запрос 
        /// </summary>
        /// <param name="catId">Идентификатор папки текущего каталога</param>
        /// <param name="nUserId">Идентификатор пользовтеля</param>
        /// <param name="pageData">Описыватель страницы - источник выборки</param>
        /// <param name="bOrder">Отсортировать по имени объекта</param>
        /// <returns></returns>
        public string GetObjectsQuery(CLibCatalogFilterItem catId, FilterInfo.E filterExpr, string strFieldsToSelect, PageData pageData
            , EGetObjectsQueryOrder eOrder, EObjectsQuerySort eSort, string strAddFrom, string strAddWhere)
        {
            // Convenience overload: user 0 for the visibility check and no relation join.
            return GetObjectsQuery(catId, filterExpr, strFieldsToSelect, 0, pageData, eOrder, eSort, strAddFrom, strAddWhere, (IsLinkedObjectParam.eValue)IsLinkedObjectParam.False);
        }

        /// <summary>
        /// Подготавливает SQL-запрос
        /// </summary>
        /// <param name="catId">Идентификатор папки текущего каталога</param>
        /// <param name="nUserId">Идентификатор пользовтеля</param>
        /// <param name="pageData">Описыватель страницы - источник выборки</param>
        /// <param name="bOrder">Отсортировать по имени объекта</param>
        /// <returns></returns>
        public string GetObjectsQuery(CLibCatalogFilterItem catId, FilterInfo.E filterExpr, string strFieldsToSelect, int nUser, PageData pageData,
                                        EGetObjectsQueryOrder eOrder
            , EObjectsQuerySort eSort, string strAddFrom
            , string strAddWhere
            , IsLinkedObjectParam.eValue isLinkedObjectParam
            )
        {

            // Resolves the linked-object mode. Auto asks the classifier of a classifier folder
            // whether it has linked-object parameters; for any other folder, or a null catId, lo
            // keeps its default value. Explicit True or False is mapped directly.
            IsLinkedObjectParam lo = default(IsLinkedObjectParam);
            if (isLinkedObjectParam == IsLinkedObjectParam.eValue.Auto)
            {
                if (catId != null && catId.FolderType == FolderType.ftClassifier)
                {
                    lo = ((CLibClassifierFilterItem)catId).mClassifier.HasLinkedObjectParams;
                }
            }
            else
            {
                lo = (isLinkedObjectParam == IsLinkedObjectParam.eValue.True) ? IsLinkedObjectParam.True :
                    IsLinkedObjectParam.False;
            }

            // Without a folder the query covers the whole Objects table, top-level objects only,
            // with no filter.
            if (catId == null)
            {
                return
                GetObjectsQuery("Objects",
                    None<FilterInfo>.Value, 
                    filterExpr,
                    nUser,
                    strFieldsToSelect,
                    pageData,
                    eOrder,
                    eSort,
                    IncludeSubobjects.False,
                    strAddFrom,
                    strAddWhere,
                    lo,
                    false);
            }
            else
            {
                // A recursive folder is answered from a CTE built from catId.FullFilter. The outer
                // query reads CTD_OBJECTS with no further filter and with sorting allowed;
                // strAddFrom, strAddWhere, eSort and filterExpr are not passed on. The WITH clause
                // must precede the SELECT, so both are written into one builder.
                if (catId.IsRecursive)
                {
                    StringBuilder strQuery = new StringBuilder();
                    DeclareRecursiveCTD(catId.FullFilter, "CTD_OBJECTS", strQuery, false);
                    string objectsQuery = GetObjectsQuery("CTD_OBJECTS",
                        None<FilterInfo>.Value, 
                        FilterInfo.E.Auto,  
                        nUser,
                        strFieldsToSelect,
                        pageData,
                        eOrder,
                        EObjectsQuerySort.Allow,  
                        IncludeSubobjects.True,
                        "",
                        "",
                        lo,
                        false);
                    strQuery.Append(objectsQuery);
                    return strQuery.ToString();
                }
                else
                {
                    // Plain folder: its filter info is used, and for Auto its preferred filter
                    // expression. Nested objects are included for an all-objects folder or any
                    // result set other than rsMain; otherwise only top-level objects match.
                    var rv = GetObjectsQuery("Objects",
                        catId.FullFilterInfo,
                        filterExpr == FilterInfo.E.Auto ? catId.PreferredFilterExpression : filterExpr,
                        nUser,
                        strFieldsToSelect,
                        pageData,
                        eOrder,
                        eSort,
                         new IncludeSubobjects(catId.IsAllObjectsFolder || catId.ResultSetType != EResultSetType.rsMain),
                        strAddFrom,
                        strAddWhere,
                        lo,
                        false);
                    return rv;
                }
            }
        }

        /// <summary>
        /// Подготавливает SQL-запрос 
        /// </summary>
        /// <param name="catId">Идентификатор папки текущего каталога </param>
        /// <param name="nUserId">Идентификатор пользовтеля</param>
        /// <returns></returns>
        public string GetObjectsCountQuery(CLibCatalogFilterItem catId, FilterInfo.E filterExpr, int nUser, string strAddFrom = "", string strAddWhere = "")
        {
            string strQuery;
            if (catId == null)
            {

                strQuery = GetObjectsCountQuery("Objects", None<FilterInfo>.Value, filterExpr, nUser, false, strAddFrom, strAddWhere);
            }
            else
            {
                if (catId.IsRecursive)
                {
                    // The exception is thrown before any SQL is built.
                    throw new NotImplementedException("Рекурсивный подсчёт количества объектов каталога пока не реализован");
                }
                // Uses the same filter, filter expression and nested-object rule as the
                // non-recursive branch of GetObjectsQuery.
                strQuery = GetObjectsCountQuery("Objects", catId.FullFilterInfo,
                                                filterExpr == FilterInfo.E.Auto ? catId.PreferredFilterExpression : filterExpr, 
                                                nUser, catId.IsAllObjectsFolder || catId.ResultSetType != EResultSetType.rsMain, strAddFrom, strAddWhere);
            }
            return strQuery;
        }

        /// <summary>
        /// Выполняет запрос на выборку, используемую в представлении в виде таблицы
        /// </summary>
        /// <param name="colList">Выбираемые столбцы</param>
        /// <param name="filter">Фильтр</param>
        /// <param name="bOrder">Отсортировать по имени объекта</param>
        /// <returns></returns>
        protected string GetObjectsTableQuery(List<CLibTableViewColumn> tableDef, string strObjectColumns, 
            Option<FilterInfo> filterInfo, FilterInfo.E filterType, int nCurrentUser, PageData pageData, bool bRecursive, bool bOrdered, IncludeSubobjects bNotOnlyRoot,
            IsLinkedObjectParam isLinkedObjectParam)
        {
            // Table-view query: an outer SELECT DISTINCT of strObjectColumns plus one column per
            // parameter, over a derived table O that holds the filtered objects, with parameter
            // tables joined after it. The row cap and ordering are applied on the outer query
            // only.
            StringBuilder strQuery = new StringBuilder();

            string strDataTable;
            // For a recursive view the WITH clause goes first and the inner query reads
            // CTD_OBJECTS. The same filter is then applied again to the CTE rows by the inner
            // query.
            if (bRecursive)
            {
                DeclareRecursiveCTD(filterInfo.Select(fi => fi[filterType], ""), "CTD_OBJECTS", strQuery, false);
                strDataTable = "CTD_OBJECTS";
            }
            else
            {
                strDataTable = "Objects";
            }

            strQuery.Append("select distinct /*cl-5928*/ ");

            if (pageData.PageSize > 0)
            {
                strQuery.AppendFormat(
        #region
             @"
                 --/*ms
                 TOP ({0}) 
                 --*/
                 ", pageData.PageSize);
        #endregion
            }


            strQuery.Append(strObjectColumns);

            StringBuilder strXFrom = new StringBuilder(" from (");

            // The inner query gets a PageData with size 0 but the same boundary and direction, so
            // it keeps the boundary condition without TOP or LIMIT. Manual order with sorting
            // disallowed leaves it without ORDER BY, and distinct false leaves de-duplication to
            // the outer SELECT DISTINCT.
            var objectsQuery = GetObjectsQuery(strDataTable,
                        filterInfo,
                        filterType, nCurrentUser,
                        "O.*",
                        new PageData(0, pageData.Boundary, pageData.PageDir),
                        EGetObjectsQueryOrder.Manual,
                        EObjectsQuerySort.Disallow,
                        bNotOnlyRoot, "", "",
                        isLinkedObjectParam, false, false);
            strXFrom.Append(objectsQuery);
            strXFrom.Append(") O ");

            // Parameter columns go onto the select list, and their joins onto strXFrom, before
            // strXFrom is appended, so the select list is complete before FROM.
            TableAppendDataColumns(tableDef, strQuery, strXFrom);
            strQuery.Append(strXFrom);

            // Outer ordering by name with idObject as the second key.
            if (bOrdered)
            {
                strQuery.AppendLine(pageData.MakeOrderByClause("O.Name", "O.idObject"));
            }

            if (pageData.PageSize > 0)
            {
                strQuery.AppendFormat(
        #region
        @"
                /*pg
                LIMIT {0} --*/
                ", pageData.PageSize);
                #endregion
            }

            return strQuery.ToString();
        }

        /// <summary>
        /// Adds one PARAM_ column, named by the column's system name, for each non-system parameter
        /// column. Each column proposes alias TVT plus its index (column 2 gets TVT2), and indexes
        /// of skipped columns are not reused. ShouldAddTable, with the shared alias map, decides
        /// whether a join must be written and returns through TA the alias the column reads from.
        /// </summary>
        protected void TableAppendDataColumns(List<CLibTableViewColumn> columnDefs, StringBuilder strQuery, StringBuilder strXFrom)
        {
            Dictionary<string, string> mAliasMap = new Dictionary<string, string>();

            for (int i = 0; i < columnDefs.Count; i++)
            {
                Models.Parameter pFrom = GetParamValuesTable(false, columnDefs[i].mIdParamDef, false);

                // System parameters get no join and no PARAM_ column.
                if (pFrom is SystemParameter) continue;

                string TA = "TVT" + i;

                if (pFrom.ShouldAddTable(null, mAliasMap, TA, out TA))
                {
                    strXFrom.Append(" " + pFrom.MakeAppendDataColumnFrom(TA) + " ");
                }

                strQuery.AppendFormat(", {0}.{1} AS PARAM_{2}", TA, pFrom.MakeTableDataColumnName(pFrom.ColumnName), columnDefs[i].mStrSysName);
            }
        }

        /// <summary>
        /// Выполняет запрос на выборку, используемую в представлении в виде таблицы
        /// </summary>
        /// <param name="colList">Выбираемые столбцы</param>
        /// <param name="filter">Фильтр</param>
        /// <param name="nCurrentUser">Идентификатор текущего пользователя</param>
        /// <param name="nExtFields">Количество добавленных столбцов параметров</param>
        /// <returns></returns>
        protected string GetFilesTableQuery(List<CLibTableViewColumn> tableDef, string strFilter, int nCurrentUser, PageData pageData, out int nExtFields)
        {
            // The inner GetFilesQuery selects FC.idIcon and FC.Caption, which the outer query
            // reads back as F.idIcon and F.Caption. FileTypes is joined again outside for the
            // caption and extension. nExtFields counts the parameter columns appended after the
            // fixed ones, skipping system parameters.
            nExtFields = 0;

            string strDataTable = "Files";
            string strModFilter = strFilter;

            StringBuilder strQuery = new StringBuilder("SELECT DISTINCT ");

            strQuery.Append(@"F.idFile, F.idFileType, F.idFileCategory, F.FileName, F.ModifiedDate, F.UID");
            // FileType is built as Caption (Extension); concatenation is + on SQL Server and || on
            // PostgreSQL, and the SQL Server side gives Extension a fixed collation with COLLATE.
            strQuery.Append(
            @", F.idIcon, F.Caption as Category, FT.Caption 
            --/*ms
            + --*/
            /*pg
            || --*/
            
            ' (' 
            
            --/*ms
            + --*/
            /*pg
            || --*/
            
            FT.Extension 
            
            --/*ms
            COLLATE Cyrillic_General_CI_AS + --*/
            /*pg
            || --*/
            
            ')' AS FileType");

            StringBuilder strXFrom = new StringBuilder(" FROM (");
            
            // Ordered paging is requested from the inner query only when a page size is set, so
            // its TOP, boundary and ORDER BY choose the page rows.
            var filesQuery = GetFilesQuery(strDataTable,
                strModFilter,
                nCurrentUser,
                "F.idFile, F.idFileType, F.idFileCategory, F.FileName, F.ModifiedDate, F.UID, FC.idIcon, F.isExternal, F.URL, FC.Caption"
                ,
                pageData,
                (pageData.PageSize > 0) ? EGetObjectsQueryOrder.True : EGetObjectsQueryOrder.False, "", "");
            strXFrom.Append(filesQuery);
            
            strXFrom.Append(") F INNER JOIN FileTypes FT ON F.idFileType = FT.idFileType ");
            
            Dictionary<string, string> mAliasMap = new Dictionary<string, string>();

            for (int i = 0; i < tableDef.Count; i++)
            {
                Models.Parameter pFrom = GetParamValuesTable(true, tableDef[i].mIdParamDef, false);
                if (pFrom is SystemParameter) continue;

                string TA = "TVT" + i;

                if (pFrom.ShouldAddTable(null, mAliasMap, TA, out TA))
                {
                    strXFrom.Append(pFrom.MakeFilesTableFrom(TA));
                }

                strQuery.AppendFormat(", {0}.{1}", TA, pFrom.MakeTableDataColumnName(pFrom.ColumnName));
                ++nExtFields;
            }

            // The page rows are sorted again outside: a Prev page comes back in descending name
            // order, any other direction ascending.
            return strQuery.ToString() + strXFrom.ToString() + " ORDER BY F.FileName " + (pageData.PageDir == EPageDir.Prev ? "DESC" : "ASC");
        }

        /// <summary>
        /// Writes WITH name(columns) as (anchor union all step) into sbCTD. The anchor selects
        /// cstrObjectFields for the objects matching strFilter, or the top-level objects when the
        /// filter is empty. Each step joins Objects to rows already in the CTE.
        /// </summary>
        protected static void DeclareRecursiveCTD(string strFilter, string strCTDName, StringBuilder sbCTD, bool bReverse)
        {
            if (strFilter.Trim() == "")
            { strFilter = "WHERE"; }

            if (strFilter.Trim().ToUpper() == "WHERE")
            { strFilter += " O.idParentObject IS NULL "; }

            // PostgreSQL needs RECURSIVE for a self-referencing CTE, while SQL Server does not
            // accept the word, so it sits in the pg-only block.
            sbCTD.AppendFormat("WITH");
            sbCTD.Append(@"
/*pg
recursive
--*/
");
            // The column list uses cstrObjectFieldsUnqualified while both SELECTs use
            // cstrObjectFields, so the two constants must name the same columns in the same order.
            sbCTD.AppendFormat(" {0}(", strCTDName);
            sbCTD.Append(cstrObjectFieldsUnqualified);
            sbCTD.Append(") as (");
            sbCTD.AppendFormat("select {0} from Objects O ", cstrObjectFields);
            if (strFilter.Length == 0)
            {
                sbCTD.Append("where O.idParentObject is null");
            }
            else
            {
                sbCTD.Append(strFilter);
            }
            // UNION ALL keeps duplicates when two collected objects share an ancestor; the
            // DISTINCT in the queries built on this CTE in this class removes them.
            sbCTD.Append(" union all ");
            sbCTD.AppendFormat("select {0} from Objects O inner join {1} ", cstrObjectFields, strCTDName);
            // With bReverse false, each step adds the parent of a row already collected, so the
            // CTE holds the matched objects and all their ancestors. bReverse true adds children
            // and walks downward. Every caller here passes false.
            if (bReverse)
            {
                sbCTD.Append("on O.idParentObject=CTD_OBJECTS.idObject");
            }
            else
            {
                sbCTD.Append("on O.idObject=CTD_OBJECTS.idParentObject");
            }
            sbCTD.AppendLine(") ");
        }
        #endregion
    }
}
