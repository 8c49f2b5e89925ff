/*
 * Turns catalog filter conditions into SQL FROM and WHERE text, and also looks up parameter names
 * and reserves new row ids. BuildFilter, in its object or file form, first finds the catalog's
 * directory by climbing the folder chain with InheritCatalogConditions. On the way up it collects
 * each folder's stored conditions. Then, for each condition, it gets the parameter description
 * from GetParamValuesTable and passes it to a generate-condition delegate that returns join tables
 * and predicates. A table counter and four "already joined" flags carry from one condition to the
 * next, and GetCatalogFilter or GetFileCatalogFilter later closes the trailing AND.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using CADLibKernel.Models;
using SylaLia;
using SyleVik;
using LightweightDataAccess;
using NExtensions;
using Parameter = CADLibKernel.Models.Parameter;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		/// <summary>
		/// System parameters are resolved from the in-memory list and the rest from ParamDefs. In
		/// both cases an unknown id yields an empty string, not null.
		/// </summary>
		public string GetParameterName(int nParamDefId, bool bReturnCaption)
		{
			if (SystemParameters.IsSystemParameter(nParamDefId))
			{
				return SystemParameters.Instance.Params.Where(p => p.Id == nParamDefId).Select(p => bReturnCaption ? p.Caption : p.Name).FirstOrDefault() ?? "";
			}
			return bReturnCaption
				? (CurrentDbContext.QuerySingleOrDefault<string>(db => db.ParamDefs.Where(idParamDef: nParamDefId), row => row.Caption) ?? "")
				: (CurrentDbContext.QuerySingleOrDefault<string>(db => db.ParamDefs.Where(idParamDef: nParamDefId), row => row.Name) ?? "");
		}
		/// <summary>
		/// Calls the per-table stored procedure spGetNext&lt;table&gt;Id. For PostgreSQL it is
		/// called through a select that returns the value; other ODBC connections and OLE DB read
		/// it from an output parameter. When reserving a block, the returned value is treated as
		/// the last id of the block. For example, nReserveCount 5 and a returned 105 give 101, and
		/// the caller owns 101..105.
		/// </summary>
		public int GetNewID(string strTable, int nReserveCount = 1)
		{
			if (Dbcp.ServerType == EServerType.PGSQL)
			{
				// PostgreSQL functions are called with a select, so the argument list is appended
				// in parentheses below.
				using (DbCommandInfo postgresInfo = CreateDbCommand("select spGetNext" + strTable + "Id"))
				{
					postgresInfo.Command.CommandType = CommandType.StoredProcedure;
					if (nReserveCount > 1)
					{
						((System.Data.Odbc.OdbcCommand)postgresInfo.Command).Parameters.AddWithValue("@nCount", nReserveCount);
						postgresInfo.CommandText = postgresInfo.CommandText + "(?)";
					}
					else
					{
						postgresInfo.CommandText = postgresInfo.CommandText + "()";
					}
					object res = postgresInfo.ExecuteScalar();
					// The function result is read as long and narrowed to int on return.
					long newId = (long)res;
					if (nReserveCount > 1)
					{
						newId -= (nReserveCount - 1);
					}
					return (int)newId;
				}
			}
			if (Dbcp.UseOdbc)
			{
				using (DbCommandInfo odbcInfo = CreateDbCommand("spGetNext" + strTable + "Id ?"))
				{
					odbcInfo.Command.CommandType = CommandType.StoredProcedure;
					// ODBC placeholders are positional, so the output id parameter must be added
					// before the count parameter to match "?, ?".
					System.Data.Odbc.OdbcParameter odbcParam = ((System.Data.Odbc.OdbcCommand)odbcInfo.Command).Parameters.Add("@id", (object)OleDbType.Integer);
					odbcParam.Direction = ParameterDirection.Output;
					if (nReserveCount > 1)
					{
						odbcInfo.CommandText = odbcInfo.CommandText + ", ?";
						((System.Data.Odbc.OdbcCommand)odbcInfo.Command).Parameters.AddWithValue("@nCount", nReserveCount);
					}
					odbcInfo.ExecuteScalar();
					int newId = (int)odbcParam.Value;
					if (nReserveCount > 1)
					{
						newId -= (nReserveCount - 1);
					}
					return newId;
				}
			}
			// The OLE DB path has no placeholders in the text; the parameters bind in the order
			// they are added.
			using (DbCommandInfo oleDbInfo = CreateDbCommand("spGetNext" + strTable + "Id"))
			{
				oleDbInfo.Command.CommandType = CommandType.StoredProcedure;
				OleDbParameter param = ((OleDbCommand)oleDbInfo.Command).Parameters.Add("@id", OleDbType.Integer);
				param.Direction = ParameterDirection.Output;
				if (nReserveCount > 1)
				{
					((OleDbCommand)oleDbInfo.Command).Parameters.AddWithValue("@nCount", nReserveCount);
				}
				oleDbInfo.ExecuteScalar();
				int newId = (int)param.Value;
				if (nReserveCount > 1)
				{
					newId -= (nReserveCount - 1);
				}
				return newId;
			}
		}
		/// <summary>
		/// Object catalogs use the Folders/FilterSource tables, and file catalogs use the
		/// FileFolders/FileFilterSource tables.
		/// </summary>
		protected int InheritCatalogConditions(int nParentCatalog, List<CLibFilterItem> conditions)
		{
			return InheritCatalogConditions(strFoldersTable: "Folders", strFoldersKey: "idFolder", strDirectoryColumn: "idDirectory", strFilterSourceTable: "FilterSource", nParentCatalog: nParentCatalog, conditions: conditions);
		}
		protected int InheritFileCatalogConditions(int nParentCatalog, List<CLibFilterItem> conditions)
		{
			return InheritCatalogConditions(strFoldersTable: "FileFolders", strFoldersKey: "idFileFolder", strDirectoryColumn: "idFileDirectory", strFilterSourceTable: "FileFilterSource", nParentCatalog: nParentCatalog, conditions: conditions);
		}
		/// <summary>
		/// Walks up the folder tree recursively. If a folder has a directory, its id is returned at
		/// once. Otherwise the folder's stored conditions are added to conditions, and the walk
		/// moves to idParentFolder. For example, folder 7 without a directory under folder 3 with
		/// directory 12 adds folder 7's conditions and returns 12.
		/// </summary>
		protected int InheritCatalogConditions(string strFoldersTable, string strFoldersKey, string strDirectoryColumn, string strFilterSourceTable, int nParentCatalog, List<CLibFilterItem> conditions)
		{
			// Ends the climb; zero means no directory was found above.
			if (nParentCatalog <= 0)
			{
				return 0;
			}
			int newParentCatalog;
			// One command object is reused for up to three queries. The ids are formatted directly
			// into the SQL text.
			using (DbCommandInfo dbi = CreateDbCommand(string.Format("select {0} from {1} where {2}={3}", (object)strDirectoryColumn, (object)strFoldersTable, (object)strFoldersKey, (object)nParentCatalog)))
			{
				object val = dbi.Command.ExecuteScalar();
				if (val != null && val != DBNull.Value)
				{
					// Once a directory is found the climb stops, so this folder's own filter rows
					// are not read.
					return Convert.ToInt32(val);
				}
				dbi.Command.CommandText = string.Format("select idParameter, Condition, Value from {0} where {1}={2}", (object)strFilterSourceTable, (object)strFoldersKey, (object)nParentCatalog);
				using (DbDataReader reader = dbi.Command.ExecuteReader())
				{
					while (reader.Read())
					{
						CLibFilterItem item = new CLibFilterItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2));
						// Conditions already present, including ones passed in by the caller, are
						// not added twice.
						if (!conditions.Contains(item))
						{
							conditions.Add(item);
						}
					}
				}
				dbi.Command.CommandText = string.Format("select idParentFolder from {0} where {1}={2}", (object)strFoldersTable, (object)strFoldersKey, (object)nParentCatalog);
				object oParentCatalog = dbi.Command.ExecuteScalar();
				// A missing parent becomes 0, which makes the next call return 0.
				newParentCatalog = ((oParentCatalog == null || oParentCatalog == DBNull.Value) ? 0 : ((int)oParentCatalog));
			}
			return InheritCatalogConditions(strFoldersTable, strFoldersKey, strDirectoryColumn, strFilterSourceTable, newParentCatalog, conditions);
		}
		/// <summary>
		/// Appends to the caller's strFrom and strWhere. When nDirectory is 0, the directory and
		/// any inherited conditions come from the catalog chain first. Each WHERE piece ends with "
		/// AND ", so the result must be finished by GetCatalogFilter or GetFileCatalogFilter.
		/// </summary>
		protected void BuildFilter(MainTableInfo main, int nParentCatalog, int nDirectory, List<CLibFilterItem> conditions, Dictionary<string, string> tableAliases, ref string strFrom, ref string strWhere, Func<int, List<CLibFilterItem>, int> inheritCatalogConditions, Func<CLibFilterItem, Models.Parameter, int, bool, bool, bool, bool, Dictionary<string, string>, ConditionInfo> generateCondition)
		{
			if (nDirectory == 0)
			{
				nDirectory = inheritCatalogConditions (nParentCatalog, conditions);
			}
			if (nDirectory != 0)
			{
				strFrom = strFrom + ", {0} DIR ".With (main.DirectoryTableName);
				// Restricts the main table to rows linked to the directory through the DIR alias.
				strWhere = strWhere + "(DIR.{0} = {1}.{0}) AND (DIR.{2} = {3}) AND ".With (main.IdColumnName, (object)main.TableAlias, (object)main.IdDirectoryColumnName, (object)nDirectory);
			}
			bool bTypeIncluded = false;
			bool bCategoryIncluded = false;
			bool bStatusIncluded = false;
			bool bUserIncluded = false;
			int nTableID = 0;
			// A null map is replaced by a local one. Aliases are then still shared between this
			// call's conditions, but the caller never sees them.
			if (tableAliases == null)
			{
				tableAliases = new Dictionary<string, string>();
			}
			foreach (CLibFilterItem item in conditions)
			{
				// The main table type picks file or object parameter lookup.
				Models.Parameter paramInfo = GetParamValuesTable (main is FileTableInfo, item.nParamID);
				ConditionInfo cInfo = generateCondition (item, paramInfo, nTableID, bTypeIncluded, bCategoryIncluded, bStatusIncluded, bUserIncluded, tableAliases);
				strFrom = strFrom + cInfo.strFrom;
				if (cInfo.strWhere.Count > 0)
				{
					// Empty fragments are dropped and the rest are parenthesised, joined with AND,
					// and followed by " AND ". The item may rewrite the text before it is
					// appended.
					string sPreCondition = cInfo.strWhere.Where (FLib.Func.Not<string>(string.IsNullOrEmpty)).Select (where => "({0})".With (@where)).JoinWithAnd() + " AND ";
					strWhere = strWhere + item.UpdateObjectCondition(item, sPreCondition);
				}
				// Carrying the counter and flags forward gives later conditions distinct aliases
				// and tells them which shared tables are already joined.
				nTableID = cInfo.nTableID;
				bTypeIncluded = bTypeIncluded || cInfo.bTypeIncluded;
				bCategoryIncluded = bCategoryIncluded || cInfo.bCategoryIncluded;
				bStatusIncluded = bStatusIncluded || cInfo.bStatusIncluded;
				bUserIncluded = bUserIncluded || cInfo.bUserIncluded;
			}
		}
		protected void BuildFilter(int nParentCatalog, int nDirectory, List<CLibFilterItem> conditions, Dictionary<string, string> dataTables, ref string strFrom, ref string strWhere)
		{
			BuildFilter (MainTableInfo[false], nParentCatalog, nDirectory, conditions, dataTables, ref strFrom, ref strWhere, InheritCatalogConditions, GenerateCondition);
		}
		protected void BuildFileFilter(int nParentCatalog, int nDirectory, List<CLibFilterItem> conditions, Dictionary<string, string> dataTables, ref string strFrom, ref string strWhere)
		{
			BuildFilter (MainTableInfo[true], nParentCatalog, nDirectory, conditions, dataTables, ref strFrom, ref strWhere, InheritFileCatalogConditions, GenerateFileCondition);
		}
		/// <summary>
		/// Removes a trailing "and" in any case, but only when a space or punctuation mark comes
		/// before it. For example, "F where (a=1) AND " becomes "F where (a=1) ".
		/// </summary>
		protected string GetFileCatalogFilter(string strFrom, string strWhere)
		{
			string result = string.Format("{0} where {1}", (object)strFrom, (object)strWhere.TrimEnd());
			if (result.Length > 4 && result.Substring(result.Length - 3).ToLower() == "and" && (char.IsPunctuation(result[result.Length - 4]) || char.IsWhiteSpace(result[result.Length - 4])))
			{
				return result.Remove(result.Length - 3);
			}
			return result;
		}
		/// <summary>
		/// strFrom should end in whitespace, because "where" is appended directly.
		/// </summary>
		protected string GetCatalogFilter(string strFrom, string strWhere, EResultSetType resultSetType = EResultSetType.rsMain)
		{
			// The main result set keeps only top-level objects. Other sets end with the
			// always-true 0 = 0 predicate, which absorbs the trailing AND.
			if (EResultSetType.rsMain == resultSetType)
			{
				return strFrom + "where " + strWhere + " (O.idParentObject is null)";
			}
			return strFrom + "where " + strWhere + " (0 = 0)";
		}
		protected ConditionInfo GenerateCondition(CLibFilterItem lfi, Models.Parameter paramInfo, int nTableID, bool bTypeIncluded, bool bCategoryIncluded, bool bStatusIncluded, bool bUserIncluded, Dictionary<string, string> tableAliases)
		{
			return GenerateCondition (lfi, paramInfo, nTableID, bTypeIncluded, bCategoryIncluded, bStatusIncluded, bUserIncluded, tableAliases, strTablesPrefix: string.Empty);
		}
		/// <summary>
		/// A positive nParamID is a regular parameter; zero or negative ids are handled as system
		/// conditions.
		/// </summary>
		protected ConditionInfo GenerateCondition(CLibFilterItem lfi, Models.Parameter paramInfo, int nTableID, bool bTypeIncluded, bool bCategoryIncluded, bool bStatusIncluded, bool bUserIncluded, Dictionary<string, string> tableAliases, string strTablesPrefix)
		{
			if (lfi.nParamID > 0)
			{
				// Regular parameter
				return GenerateParamCondition (MainTableInfo[false], lfi, paramInfo, nTableID, tableAliases, strTablesPrefix);
			}
            
			// System condition
			return GenerateSysCondition(lfi, bCategoryIncluded, bStatusIncluded, bUserIncluded, nTableID, strTablesPrefix);
		}
		/// <summary>
		/// Unlike the object version, this passes the type flag on and leaves out the status flag.
		/// </summary>
		protected ConditionInfo GenerateFileCondition(CLibFilterItem lfi, Models.Parameter paramInfo, int nTableID, bool bTypeIncluded, bool bCategoryIncluded, bool bStatusIncluded, bool bUserIncluded, Dictionary<string, string> tableAliases)
		{
			if (lfi.nParamID > 0)
			{
				return GenerateParamCondition (MainTableInfo[true], lfi, paramInfo, nTableID, tableAliases);
			}
			return GenerateFileSysCondition (lfi, bTypeIncluded, bCategoryIncluded, bUserIncluded, nTableID);
		}
		/// <summary>
		/// The alias is prefix + "PT" + nTableID, unless ShouldAddTable supplies another one
		/// through tableAliases. The join and its predicates are added only when ShouldAddTable
		/// asks for them. After that, the predicate is built according to the condition kind.
		/// </summary>
		protected ConditionInfo GenerateParamCondition(MainTableInfo main, CLibFilterItem lfi, Models.Parameter paramInfo, int nTableID, Dictionary<string, string> tableAliases, string strTablesPrefix = "")
		{
			ConditionInfo result = new ConditionInfo();
			string strTable = strTablesPrefix + "PT" + nTableID;
			string alias;
			if (paramInfo.ShouldAddTable(lfi.mStrCondition, tableAliases, strTable, out alias))
			{
				result.strFrom = ", " + paramInfo.TableName + " " + alias + " ";
				List<string> tableWhere = paramInfo.MakeParamConditionWhere(main, alias);
				if (lfi.idObjectRelationType.HasValue)
				{
					// A relation type makes the parameter belong to a linked object, so the
					// relation and linked-object tables are joined.
					result.strFrom += AddLinkedObjectTableToFrom(nTableID);
					tableWhere.AddRange(AddLinkedObjectTableToWhere(lfi.idObjectRelationType.ToString(), nTableID));
				}
				result.strWhere.AddRange(tableWhere);
			}
			// Non-numeric values are treated as text: they are quoted and their single quotes are
			// doubled.
			bool bConvertToUpper = !IsNumericType(paramInfo.DataType);
			if (lfi.mStrCondition == PRED_EXISTS || lfi.mStrCondition == PRED_EXISTS_INTERNATIONAL)
			{
				result.strWhere.Add(paramInfo.MakeParamCondition(alias));
			}
			else if (lfi.mStrCondition == PRED_NOT_EXISTS || lfi.mStrCondition == PRED_NOT_EXISTS_INTERNATIONAL)
			{
				result.strWhere.Add(paramInfo.MakeNotExistsParamCondition(alias));
			}
			else if (lfi.mStrCondition == PRED_IN || lfi.mStrCondition == PRED_IN_INTERNATIONAL || lfi.mStrCondition == PRED_IN_INTERNATIONAL_NO_PARSE)
			{
				bool param_InInternationalNoParse = lfi.mStrCondition == PRED_IN_INTERNATIONAL_NO_PARSE;
				string sCaption = "{0}.{1}".With(alias, paramInfo.MakeTableDataColumnName(paramInfo.ColumnName));
				string sItems = "";
				if (param_InInternationalNoParse)
				{
					// The no-parse form inserts the value into IN (...) exactly as given.
					sItems = lfi.mStrValue;
				}
				else
				{
					// Items are separated by "|||". In numeric values, commas become dots and
					// semicolons become ", ". For example, numeric "1,5|||" becomes "1.5,null",
					// and text "it's|||x" becomes "'it''s','x'".
					string sVal = bConvertToUpper ? lfi.mStrValue.Replace("'", "''") : lfi.mStrValue.Replace(",", ".").Replace(";", ", ");
					string[] list = sVal.Split(new[] { "|||" }, StringSplitOptions.None);
					foreach (string s in list)
					{
						if (sItems.Length > 0)
						{
							sItems += ",";
						}
						sItems += bConvertToUpper ? s.Quote('\'') : (s != "" ? s : "null");                                
					}
				}
				result.strWhere.Add(sCaption + " IN (" + sItems + ") ");
			}
			else
			{
				// For other kinds, mStrCondition is placed between column and value as the SQL
				// operator. LIKE and NOT LIKE on text upper-case both sides, so the match ignores
				// case.
				bool param_Like = lfi.mStrCondition == PRED_LIKE || lfi.mStrCondition == PRED_NOT_LIKE;
				string sCaption = "{0}.{1}".With(alias, paramInfo.MakeTableDataColumnName(paramInfo.ColumnName));
				string sVal = bConvertToUpper ? lfi.mStrValue.Replace("'", "''") : lfi.mStrValue;
				result.strWhere.Add((bConvertToUpper && param_Like ? "UPPER({0})".With(sCaption) : sCaption) + (param_Like ? (lfi.mStrCondition != PRED_NOT_LIKE ? " LIKE " : " NOT LIKE ") : lfi.mStrCondition) + (bConvertToUpper ? (param_Like ? sVal.ToUpper() : sVal).Quote('\'') : sVal));
			}
			// The counter always advances, even when no table was joined.
			result.nTableID = nTableID + 1;
			return result;
		}
		/// <summary>
		/// The aliases OR&lt;n&gt; and OL&lt;n&gt; use the same counter as the parameter table, so
		/// they are unique per condition.
		/// </summary>
		protected string AddLinkedObjectTableToFrom(int nTableID)
		{
			string strFrom = ", ObjectsRelations " + " OR" + nTableID + ", Objects " + " OL" + nTableID + " ";
			return strFrom;
		}
		protected List<string> AddLinkedObjectTableToWhere(string relType, int nTableID)
		{
			// Links the main object through the relation's idObject1 to the linked object in
			// idObject2. The relation type is inserted into the SQL as text.
			string sParentRelation = string.Format("O.idObject = OR{0}.idObject1", (object)nTableID);
			string sChildRelation = string.Format("OL{0}.idObject = OR{0}.idObject2", (object)nTableID);
			string sRelationType = string.Format("OR{0}.idRelType = {1}", (object)nTableID, (object)relType);
			return new List<string> { sParentRelation, sChildRelation, sRelationType };
		}
		protected Models.Parameter GetFileParamsTable(int nParamId, bool bCommentMode)
		{
			// All file parameters are read from the single FileParameters_STR table.
			return new ExtendedParameter("FileParameters_STR", 1, nParamId, null, bCommentMode);
		}
		public Models.Parameter GetParamValuesTable(bool bFileMode, int nParamId, bool bCommentMode=false)
		{
			MainTableInfo main = MainTableInfo[bFileMode];
			// System parameters are wrapped from the in-memory list, for files as well as objects.
			if (bFileMode)
			{
				if (SystemParameters.IsSystemParameter(nParamId))
				{
					return new SystemParameter(SystemParameters.Instance.Params.First(p => p.Id == nParamId), main);
				}
				return GetFileParamsTable(nParamId, bCommentMode);
			}
			if (SystemParameters.IsSystemParameter(nParamId))
			{
				return new SystemParameter(SystemParameters.Instance.Params.First(p => p.Id == nParamId), main);
			}
			// Regular object parameters are resolved from ParamDefs by id.
			return DoGetParamValuesTable(paramDefs => paramDefs.Where(idParamDef: nParamId), bCommentMode);
		}
		/// <summary>
		/// In file mode the name is first turned into an id. In object mode ParamDefs is matched by
		/// name ignoring case. Neither path checks for system parameters.
		/// </summary>
		public Models.Parameter GetParamValuesTable(bool bFileMode, string strParamId, bool bComment=false)
		{
			if (bFileMode)
			{
				return GetFileParamsTable(GetParamDefId(strParamId), bComment);
			}
			return DoGetParamValuesTable(paramDefs => paramDefs.Where(Name: Case.Insensitive(strParamId)), bComment);
		}
	}
}
