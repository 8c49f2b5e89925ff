/*
 * Builds SQL filter text for catalog queries over the Objects table and wraps it in
 * CLibCatalogFilterItem objects. The CreateFilter variants and CreateFilterWithLinked start from a
 * " where " clause and let BuildFilter append terms through GenerateCondition. They then close the
 * clause with a root-only or neutral term, and the resulting filter is the from-list text followed
 * by the where text. Linked-object conditions add aliased copies of Objects and the relation
 * tables; the hierarchical kind also prepends a temp-table script. CreateFilterItem parses one
 * text condition into a CLibFilterItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.DirectoryServices;
using System.Runtime.InteropServices;

using SylaLia;
using SyleVik;
using FLib;
using NLog;
using NExtensions;
using CADLibKernel.Models;
using LightweightDataAccess;

using ExternalFunctionCallContext = System.Tuple<string, string>;

namespace CADLibKernel
{

    public partial class CADLibraryBase : IObjectTreeQuery
    {
        // *******************************************'
        // 'Generic form connectivity
        // *******************************************'
        private void AddTableParamsSearchConditions(StringBuilder strFrom, string strUpText, bool bWholeWordOnly)
        {
            // Both locals are captured by ProcessRows and read again after the query, because the
            // last table's OR-list is never flushed by a table change and must be written out by
            // the caller.
            StringBuilder sbSubCondition = null;
            var strTableCurrent = "";

            // Rows arrive ordered by table id, so each table's parameters are contiguous; a change
            // of id flushes the finished table as a union branch. Example: rows (1,T1,A),
            // (1,T1,B), (2,T2,C) write "union select idObject from T1 where (A…) OR (B…)" here and
            // leave T2's list pending.
            void ProcessRows(IEnumerable<Tuple<int, string, string>> rows)
            {
                int nTablePrev = -1;
                foreach (var row in rows)
                {
                    int nTableCurrent = row.Item1;
                    if (nTablePrev != nTableCurrent)
                    {
                        if (sbSubCondition != null)
                        { // Next table begin
                            strFrom.Append("union select idObject from ");
                            strFrom.Append(strTableCurrent);
                            strFrom.Append(" where ");
                            strFrom.Append(sbSubCondition);
                        }
                        sbSubCondition = new StringBuilder("");
                        nTablePrev = nTableCurrent;
                        strTableCurrent = row.Item2; // TableName;
                    }
                    else
                    {
                        // Parameters of the same table are ORed, so an object row matches if any
                        // one of its text parameters matches.
                        sbSubCondition.Append(" OR ");
                    }
                    // ---This param 
                    var strParamName = row.Item3;  // ParamName

                    sbSubCondition.Append("(");
                    // Each term pairs the text match with the parameter's defined flag being true,
                    // so rows whose value is not defined never match.
                    AddTextSearchCondition(sbSubCondition, HParam.MakeParamName(strParamName), strUpText, bWholeWordOnly, false);
                    sbSubCondition.Append("AND ");
                    sbSubCondition.Append((string)HParam.MakeDefined(strParamName));
                    sbSubCondition.Append(" = ");
                    sbSubCondition.Append(((DbContext)Connection).MakeDbBool(true));
                    sbSubCondition.Append(")");
                }
            }
            try
            {
                // The ordering by idParamTable is what lets ProcessRows detect table boundaries
                // with a single previous-id variable.
                CurrentDbContext.QuerySet<Tuple<int, string, string>>(
                    db => db.ParamDefs().idParamTable.idParamTable.ParamTables().OrderBy(idParamTable: true),
                    (pd, pt) => new Tuple<int, string, string>(pt.idParamTable, pt.TableName, pd.Name),
                    ProcessRows
                );
                // Null here means the query returned no rows, so no union branch is added.
                if (sbSubCondition != null)
                {
                    strFrom.Append("union select idObject from ");
                    strFrom.Append(strTableCurrent);
                    strFrom.Append(" where ");
                    strFrom.Append(sbSubCondition);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported, not rethrown; strFrom keeps any branches already
                // appended.
                ReportError(ex);
            }
        }

        /// <summary>
        /// Builds a catalog filter that can be nested under a parent folder's filter, with resType
        /// deciding whether only top-level objects are kept.
        /// </summary>
        public CLibCatalogFilterItem CreateFilter(List<CLibFilterItem> flt, CLibCatalogFilterItem parent, EResultSetType resType, bool isFullFilter = true)
        {
            string strTableList = "";
            string resFilter = " where ";
            if (parent != null)
            {
                // The parent's full or core filter becomes the derived table INH_FILTER, so
                // results are limited to objects the parent already selects.
                strTableList = $", (select distinct O.idObject from Objects O {(isFullFilter ? parent.FullFilter : parent.CoreFilter)}) INH_FILTER";
                resFilter = resFilter + "(O.idObject=INH_FILTER.idObject) AND ";
            }
            BuildFilter(MainTableInfo[false], 0, 0, flt, null, ref strTableList, ref resFilter,
                InheritCatalogConditions, GenerateCondition);

            // These result types add no closing term, so a trailing connector is cut. Example: "
            // where (O.idObject=INH_FILTER.idObject) AND " becomes " where
            // (O.idObject=INH_FILTER.idObject)".
            if (resType == EResultSetType.rsAll || resType == EResultSetType.rsMainWithSubs)
            {
                if (resFilter.Substring(resFilter.Length - 4, 4).ToUpper() == "AND ")
                {
                    resFilter = resFilter.Remove(resFilter.Length - 4);
                }
            }
            else
            {
                // Other result types keep only objects without a parent object.
                resFilter += "(O.idParentObject is null)";
            }
            // The item is always typed rsMain; IsAllObjectsFolder is set only for rsAll, and the
            // parent's path values are carried along.
            return new CLibCatalogFilterItem(null, 0, "", strTableList + resFilter, 0, false, eFolderFlags.None, EResultSetType.rsMain, 0)
            {
                IsAllObjectsFolder = resType == EResultSetType.rsAll,
                ParentParamsValues = (parent != null) ? parent.GetPathValues(false).ToArray() : null
            };
        }

        /// <summary>
        /// Builds a filter where IN conditions are matched against string parameter values through
        /// a join to Parameters_STR aliased PT, and all other conditions go through BuildFilter.
        /// </summary>
        public CLibCatalogFilterItem CreateFilterParameters(List<CLibFilterItem> conditions, int idParent, int nUser)
        {
            string resFilter = " where ";
            string strTableAlias = "PT";
            string strTableList = $", Parameters_STR {strTableAlias} ";

            var conditionsWhere = new List<string>();

            ObjectTableInfo ti = (ObjectTableInfo)MainTableInfo[false];
            // Trim and ToUpper let " in " or "In" count as the IN operator.
            var matrixConditions = conditions.Where(x => x.mStrCondition.Trim().ToUpper() == "IN").ToList();
            conditions = conditions.Except(matrixConditions).ToList();

            BuildFilter(ti, 0, 0, conditions, null, ref strTableList, ref resFilter, InheritCatalogConditions, GenerateCondition);

            if (matrixConditions.Count > 0)
            {
                // PT rows are tied to the main object row by the main table's id column, then
                // restricted to the listed parameter definitions.
                conditionsWhere.Add("{0}.{1} = {2}.{1}".With(strTableAlias, ti.IdColumnName, ti.TableAlias));
                conditionsWhere.Add("{0}.idParamDef IN ({1})".With(strTableAlias, String.Join(", ", matrixConditions.Select(x => x.nParamID).ToArray())));
                // Conditions are grouped by their value column, and each group becomes one IN list
                // with quotes doubled. Example: two conditions on one parameter with values A and
                // O'B give "PT.<column> IN('A', 'O''B')".
                System.Collections.Generic.List<string> conjConditions = matrixConditions.GroupBy(
                    lfi =>
                    {
                        // The key selector looks the parameter up once per condition to get its
                        // value column name.
                        Models.Parameter param = DoGetParamValuesTable(paramDefs => paramDefs.Where(idParamDef: lfi.nParamID), false);
                        return param.MakeTableDataColumnName(param.ColumnName);
                    },
                    lfi => lfi.mStrValue,
                    (key, rs) => $"{strTableAlias}.{key}" + " IN('" + String.Join("', '", rs.Select(v => v?.Replace("'", "''")).ToArray()) + "')").ToList();
                conjConditions.ForEach(x => conditionsWhere.Add(x));
            }
            // The parent condition is always added, so the where list is never empty.
            conditionsWhere.Add(ti.GetParentCondition(idParent));
            resFilter += conditionsWhere.JoinWithAnd();
            return new CLibCatalogFilterItem(null, 0, "", strTableList + resFilter, 0, false, eFolderFlags.None, EResultSetType.rsMain, nUser);
        }

        public CLibCatalogFilterItem CreateFilter(List<CLibFilterItem> conditions, bool bIncludeChildren = false, int nUser = 0)
        {
            // Children are included only when bIncludeChildren is set, and the same flag marks the
            // item as the all-objects folder.
            CreateFilterString(out string resFrom, out string resWhere, conditions, bIncludeChildren);

            return new CLibCatalogFilterItem(null, 0, "", resFrom + resWhere, 0, false, eFolderFlags.None, EResultSetType.rsMain, nUser) { IsAllObjectsFolder = bIncludeChildren };
        }


        /// <summary>
        /// Adds a one-step relation of the named type between the main object O and a second
        /// Objects copy; a blank relation type name adds nothing.
        /// </summary>
        void AddDirectLinkedCondition(LinkedObjectConditions linkedCondition, int nAliasIndex, StringBuilder strResFrom, StringBuilder strResWhere)
        {
            if (string.IsNullOrWhiteSpace(linkedCondition.RelationTypeName))
            {
                return;
            }
            string aliasPrefix = $"REL{nAliasIndex}_";
            if (linkedCondition.Conditions != null && linkedCondition.Conditions.Count > 0)
            {
                // The prefix is passed through so inner conditions use their own aliases. Renaming
                // " O." moves their object references onto the linked copy, and "where" becomes
                // "AND" so they join the main clause.
                CreateFilterString(out string fromInner, out string whereInner, linkedCondition.Conditions, true, aliasPrefix);
                whereInner = whereInner.Replace("where", "AND");
                whereInner = whereInner.Replace(" O.", $" {aliasPrefix}O.");
                strResFrom.Append(fromInner);
                strResWhere.Append(whereInner);
            }
            strResFrom.AppendFormat(", Objects {0}O, ObjectsRelationTypes {0}LinkTypes, ObjectsRelations {0}Links", aliasPrefix);
            // The relation type is matched by name with quotes doubled, and its id ties the link
            // rows to that type.
            strResWhere.AppendFormat("AND ({0}LinkTypes.Name='{1}') AND ({0}Links.idRelType={0}LinkTypes.idRelationType) ", aliasPrefix, linkedCondition.RelationTypeName.Replace("'", "''"));

            // LinkedObjectAtRight puts the main object in idObject1 and the linked object in
            // idObject2; otherwise the roles swap.
            if (linkedCondition.LinkedObjectAtRight)
            {
                strResWhere.AppendFormat("AND ({0}Links.idObject1=O.idObject) AND ({0}Links.idObject2={0}O.idObject) ", aliasPrefix);
            }
            else
            {
                strResWhere.AppendFormat("AND ({0}Links.idObject2=O.idObject) AND ({0}Links.idObject1={0}O.idObject) ", aliasPrefix);
            }
        }

        /// <summary>
        /// Unlike the direct form, the linked object may be any descendant of an object matching
        /// the inner conditions. A temp table built by a recursive query holds those ids.
        /// </summary>
        void AddHierarchicalLinkedCondition(LinkedObjectConditions linkedCondition, int nAliasIndex, StringBuilder strResFrom, StringBuilder strResWhere)
        {
            // 1. Create temporary table with object IDs
            // 2. Empty the result
            // 3. Insert Object IDs in temporary table
            // 4. Query object/object link category
            // 5. Add object conditions to query, if they are not empty

            // http://stackoverflow.com/questions/13188244/recursive-hierarchical-subtree-query-in-sql-server

            if (string.IsNullOrWhiteSpace(linkedCondition.RelationTypeName))
            {
                return;
            }
            string aliasPrefix = $"REL{nAliasIndex}_";
            string fromInner = "";
            string whereInner = "";
            if (linkedCondition.Conditions != null && linkedCondition.Conditions.Count > 0)
            {
                CreateFilterString(out fromInner, out whereInner, linkedCondition.Conditions, true);
                whereInner = whereInner.Replace("where", "AND");
            }
            var sbSql = new StringBuilder();
            sbSql.AppendFormat($@"

--/*ms
if object_id('tempdb..#tt_{aliasPrefix}O') is not null
    drop table #tt_{aliasPrefix}O; --*/

/*pg
drop table if exists tt_{aliasPrefix}O; --*/


create

/*pg
temp --*/

table

--/*ms
#tt_{aliasPrefix}O --*/

/*pg
tt_{aliasPrefix}O --*/

 (idObject int NOT NULL primary key);

"
);
            sbSql.Append($@"
WITH 
/*pg
recursive --*/

ObjectsTree(idObject, idParentObject) AS (
"); // Inner query from main only
            // "(5=5)" is a neutral term so the inner where text, which starts with AND, can follow
            // it; without inner conditions every object seeds the tree.
            sbSql.AppendFormat(@"
SELECT O.idObject, O.idParentObject from Objects O{0} where (5=5){1}", fromInner, whereInner);
            // The recursive member walks down to children through idParentObject, adding every
            // descendant of the seed objects.
            sbSql.Append($@"
UNION ALL
SELECT O.idObject, O.idParentObject
    FROM Objects O INNER JOIN ObjectsTree ON O.idParentObject=ObjectsTree.idObject)
"); // End of inner query from main only
            sbSql.AppendFormat($@"
insert into 

--/*ms
#tt_{aliasPrefix}O --*/

/*pg
tt_{aliasPrefix}O --*/

SELECT DISTINCT idObject from ObjectsTree;

");
            // SYS_QUERY_INIT_END closes the setup script, and the script is inserted at the very
            // start of the from text.
            sbSql.Append(SYS_QUERY_INIT_END + Environment.NewLine);

            strResFrom.Insert(0, sbSql);
            strResFrom.AppendFormat($@", 

Objects {aliasPrefix}O, 

--/*ms
#tt_{aliasPrefix}O --*/

/*pg
tt_{aliasPrefix}O --*/

{aliasPrefix}OSel, 

ObjectsRelationTypes {aliasPrefix}LinkTypes, ObjectsRelations {aliasPrefix}Links");
            // The linked object copy is restricted to ids in the temp table; the relation type is
            // matched by name as in the direct form.
            strResWhere.AppendFormat("AND ({0}O.idObject={0}OSel.idObject) AND ({0}LinkTypes.Name='{1}') AND ({0}Links.idRelType={0}LinkTypes.idRelationType) ", aliasPrefix, linkedCondition.RelationTypeName.Replace("'", "''"));
            if (linkedCondition.LinkedObjectAtRight)
            {
                strResWhere.AppendFormat($"AND ({aliasPrefix}Links.idObject1=O.idObject) AND ({aliasPrefix}Links.idObject2={aliasPrefix}O.idObject) ");
            }
            else
            {
                strResWhere.AppendFormat($"AND ({aliasPrefix}Links.idObject2=O.idObject) AND ({aliasPrefix}Links.idObject1={aliasPrefix}O.idObject) ");
            }
        }
        /// <summary>
        /// With no linked conditions, the result is the plain CreateFilter with user 0.
        /// </summary>
        public CLibCatalogFilterItem CreateFilterWithLinked(List<CLibFilterItem> mainConditions, bool bMainIncludeChildren, IEnumerable<LinkedObjectConditions> linkedObjectsConditions)
        {
            if (linkedObjectsConditions == null || !linkedObjectsConditions.Any())
            {
                return CreateFilter(mainConditions, bMainIncludeChildren);
            }

            var sb = new StringBuilder();
            var sbWhere = new StringBuilder();
            CreateFilterString(out string from, out string where, mainConditions, bMainIncludeChildren);
            sb.Append(from);
            sbWhere.Append(where);
            int nAliasIndex = 0;
            foreach (var dir in linkedObjectsConditions)
            {
                if (dir.IncludeLinkedChildren)
                {
                    AddHierarchicalLinkedCondition(dir, nAliasIndex, sb, sbWhere);
                }
                else
                {
                    AddDirectLinkedCondition(dir, nAliasIndex, sb, sbWhere);
                }
                // The index advances even when a condition with a blank relation type is skipped,
                // so each processed condition still gets a distinct REL prefix.
                nAliasIndex++;
            }
            // The from text, including any prepended scripts, is followed by the combined where
            // text.
            var strCatalogFilter = sb.Append(sbWhere).ToString();
            return new CLibCatalogFilterItem(null, 0, "", strCatalogFilter, 0, false, eFolderFlags.None, EResultSetType.rsMain, 0) { IsAllObjectsFolder = bMainIncludeChildren };
        }

        /// <summary>
        /// strTablesPrefix reaches only GenerateCondition, through the wrapper lambda, so the
        /// generated conditions can use prefixed aliases.
        /// </summary>
        public void CreateFilterString(out string strResFrom, out string strResWhere, List<CLibFilterItem> conditions, bool bIncludeChildren = false, string strTablesPrefix = "")
        {
            strResFrom = "";
            strResWhere = " where ";
            BuildFilter(MainTableInfo[false], 0, 0, conditions, null, ref strResFrom, ref strResWhere,
                InheritCatalogConditions, (CLibFilterItem _1, Models.Parameter _2, int _3, bool _4, bool _5, bool _6, bool _7, Dictionary<string, string> _8) => GenerateCondition(_1, _2, _3, _4, _5, _6, _7, _8, strTablesPrefix));

            // The closing term completes the clause: "(1=1)" keeps all objects, while the other
            // branch keeps only objects without a parent.
            if (bIncludeChildren)
            {
                strResWhere = strResWhere + "(1=1)";
            }
            else
            {
                strResWhere = strResWhere + "(O.idParentObject is null)";
            }
        }

        /// <summary>
        /// Parses a condition such as "[Max Size] &gt;= 10" or "name like abc%" into a parameter
        /// id, operator and value. Empty or all-space input gives null.
        /// </summary>
        private CLibFilterItem CreateFilterItem(string c)
        {
            int i;
            int len;
            string strParamName = "";
            bool bIsBuiltInParam = false;
            bool bValIsUsed;
            string strOperator = "", strValue;
            long nParamID = 0;

            c = c.TrimStart(' ');
            if (c.Length == 0)
            {
                return null;
            }
            len = c.Length;
            // A bracketed name takes every character up to "]", so it may hold spaces; built-in
            // names are recognized only when not bracketed.
            if (c[0] == '[')
            {
                for (i = 1; i < len && c[i] != ']'; i++)
                {
                    strParamName += c[i];
                }
                i++;
            }
            else
            {
                i = 0;
                if (!char.IsLetter(c[i]))
                {
                    throw new Exception("Invalid Parameter Name");
                }
                for (; i < len && (char.IsLetterOrDigit(c[i]) || (c[i] == '_')); i++)
                {
                    strParamName += c[i];
                }
                // Built-in names are matched case-insensitively and get the negative ids -1 to -4
                // in place of a ParamDefs lookup.
                if (strParamName.ToLower() == "name")
                {
                    bIsBuiltInParam = true;
                    nParamID = -1;
                }
                else if (strParamName.ToLower() == "category")
                {
                    bIsBuiltInParam = true;
                    nParamID = -2;
                }
                else if (strParamName.ToLower() == "user")
                {
                    bIsBuiltInParam = true;
                    nParamID = -3;
                }
                else if (strParamName.ToLower() == "modified")
                {
                    bIsBuiltInParam = true;
                    nParamID = -4;
                }
            }
            for (; i < len && char.IsWhiteSpace(c[i]); i++)
            {
            }
            bValIsUsed = true;

            // An operator is either a run of "=", "<" and ">" characters, taken as written, or a
            // word.
            if (((c[i] == '=') || (c[i] == '<') || (c[i] == '>')))
            {
                for (strOperator += c[i++]; i < len && ((c[i] == '=') || (c[i] == '<') || (c[i] == '>')); i++)
                {
                    strOperator += c[i];
                }
            }
            else if (char.IsLetter(c[i]))
            {
                for (strOperator += c[i++]; i < len && char.IsLetter(c[i]); i++)
                {
                    strOperator += c[i];
                }
                strOperator = strOperator.ToLower();
                // Besides "like", only PRED_EXISTS_INTERNATIONAL is accepted, and only for
                // non-built-in parameters; it takes no value.
                if (strOperator != "like")
                {
                    if (!bIsBuiltInParam && (strOperator == PRED_EXISTS_INTERNATIONAL))
                    {
                        bValIsUsed = false;
                    }
                    else
                    {
                        throw new Exception("Invalid operation");
                    }
                }
            }
            else
            {
                throw new Exception("Invalid operation");
            }
            if (bValIsUsed)
            {
                for (; i < len && char.IsWhiteSpace(c[i]); i++)
                {
                }
                // The value is the rest of the text after the operator and spaces, with quotes
                // doubled.
                strValue = c.Substring(i);
                strValue = strValue.Replace("'", "''");
            }
            else
            {
                strValue = "";
            }
            if (!bIsBuiltInParam)
            {
                strParamName = strParamName.Replace("'", "''");
            }
            if (!bIsBuiltInParam)
            {
                // The name is matched case-insensitively against ParamDefs; a result of zero or
                // less is treated as not found.
                nParamID = SelectSingleLong(
                    "select idParamDef from ParamDefs where Upper(Name)='" + strParamName.ToUpper() + "'");
                if (nParamID <= 0)
                {
                    throw new Exception("Invalid Parameter Name");
                }
            }
            return new CLibFilterItem((int)nParamID, strOperator, strValue);
        }

        /// <summary>
        /// Dispatches date conversion by server type; any type other than MSSQL and PGSQL throws
        /// InvalidOperationException.
        /// </summary>
        internal static string ConvertDateValueToSql(EServerType dbmsType, string strVal)
        {
            switch (dbmsType)
            {
                case EServerType.MSSQL:
                    return ConvertDateValueToTSql(strVal);

                case EServerType.PGSQL:
                    return ConvertDateValueToPgSql(strVal);

                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
