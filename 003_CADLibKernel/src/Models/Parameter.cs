using System.Collections.Generic;
using System.Linq;
using SyleVik;

namespace CADLibKernel.Models
{
	/// <summary>
	/// Where the values of one parameter are kept, and the SQL fragments that reach them. Columns
	/// of a null or empty alias are written unqualified.
	/// </summary>
	public abstract class Parameter
	{
		static readonly string[] sNotExistsPredicates = { Common.Lang.Get("NE_ZADAN", "не задан"), "undefined" };

		public readonly string TableName;
		public readonly string ColumnName;
		public readonly int DataType;
		public readonly int ParamDefId;
		protected readonly string mParamName;
		protected readonly int mParamTableId;
		protected readonly bool mCommentMode;
		/// <summary>Table whose rows own the values: objects or files.</summary>
		protected readonly MainTableInfo mMain;

		protected Parameter(string strTableName, string strColumnName, int nDataType, int nParamDefId, string strParamName, int nParamTableId, bool bCommentMode, MainTableInfo main)
		{
			TableName = strTableName;
			ColumnName = strColumnName;
			DataType = nDataType;
			ParamDefId = nParamDefId;
			mParamName = strParamName;
			mParamTableId = nParamTableId;
			mCommentMode = bCommentMode;
			mMain = main;
		}

		/// <summary>Keys of the joined table in alias maps; a table whose row holds many parameters is joined once.</summary>
		protected virtual string TableKey => TableName + "#" + ParamDefId;
		protected virtual int TableId => -ParamDefId;
		public string DependentParamTableAlias => "DPT" + System.Math.Abs(ParamDefId);

		public bool ShouldAddTable(string strCondition, Dictionary<string, string> aliases, string strAlias, out string strTableAlias) => shouldAddTable(strCondition, aliases, TableKey, strAlias, out strTableAlias);
		public bool ShouldAddTable(string strCondition, Dictionary<int, string> aliases, string strAlias, out string strTableAlias) => shouldAddTable(strCondition, aliases, TableId, strAlias, out strTableAlias);

		/// <summary>A table already in the map is reused; a "not defined" condition reads the table in its own subquery.</summary>
		static bool shouldAddTable<T>(string strCondition, Dictionary<T, string> aliases, T key, string strAlias, out string strTableAlias)
		{
			if (aliases.TryGetValue(key, out strTableAlias))
				return false;
			strTableAlias = strAlias;
			if (sNotExistsPredicates.Contains(strCondition))
				return false;
			aliases.Add(key, strAlias);
			return true;
		}

		protected static string Prefix(string alias) => string.IsNullOrEmpty(alias) ? "" : alias + ".";
		/// <summary>Condition that holds where the parameter has a value.</summary>
		public abstract string GetLevelWhere(string alias);
		public virtual string MakeTableDataColumnName(string strColumnName) => strColumnName;
		protected abstract string CommentColumn { get; }

		/// <summary>Join of the value table to the main table, or to the linked object ORO.</summary>
		public virtual string MakeParamTableJoin(MainTableInfo main, string alias, IsLinkedObjectParam lop) =>
			$"{(lop ? "ORO" : main.TableAlias)}.{main.IdColumnName} = {alias}.{main.IdColumnName}";
		public List<string> MakeParamConditionWhere(MainTableInfo main, string alias) => new List<string> { MakeParamTableJoin(main, alias, IsLinkedObjectParam.False) };
		public string MakeParamCondition(string alias) => GetLevelWhere(alias);
		// Of the linked object ORO when lop is set.
		public string MakeNotExistsParamCondition(string alias, IsLinkedObjectParam lop = default(IsLinkedObjectParam)) =>
			$"NOT EXISTS (SELECT 1 FROM {TableName} {alias} WHERE {MakeParamTableJoin(mMain, alias, lop)} AND {GetLevelWhere(alias)})";

		public string MakeDependentParamFrom(string alias) => $"{TableName} {alias} ON {MakeParamTableJoin(mMain, alias, IsLinkedObjectParam.False)}";
		public string MakeAppendDataColumnFrom(string alias) => " LEFT JOIN " + MakeDependentParamFrom(alias) + " ";
		public string MakeFilesTableFrom(string alias) => MakeAppendDataColumnFrom(alias);

		string valueColumn(string alias) => Prefix(alias) + MakeTableDataColumnName(ColumnName);
		/// <summary>No row comes back when the object has no value.</summary>
		public string MakeGetParamValue(int idObject) => makeValueQuery(idObject.ToString());
		public string MakeObjectParameterValueQuery() => makeValueQuery("?");
		string makeValueQuery(string id) =>
			$"SELECT {valueColumn("P")} FROM {mMain.TableName} {mMain.TableAlias}, {TableName} P WHERE {mMain.TableAlias}.{mMain.IdColumnName} = {id} AND {MakeParamTableJoin(mMain, "P", IsLinkedObjectParam.False)} AND {GetLevelWhere("P")}";
		public string MakeGetAllParamValues() => $"SELECT DISTINCT {valueColumn(null)} FROM {TableName} WHERE {GetLevelWhere(null)}";
		/// <summary>Values with their comments.</summary>
		public string MakeParamDefValuesQuery() => $"SELECT DISTINCT {valueColumn(null)}, {CommentColumn} FROM {TableName} WHERE {GetLevelWhere(null)} ORDER BY {valueColumn(null)}";

		public CLibObjectParamsMap.CLibParamsMapItem MakeParameterMapItem() => new CLibObjectParamsMap.CLibParamsMapItem
		{
			mParamName = mParamName, mParamDefName = mParamName, mIdTable = mParamTableId, mIdParamDef = ParamDefId, IdType = DataType
		};
	}

	/// <summary>Parameter kept in a column of a parameter table, one row per object, with #COMMENT and #DEFINED columns beside it.</summary>
	public class FastParameter : Parameter
	{
		public FastParameter(string strTableName, string strColumnName, int nDataType, int nParamDefId, int nParamTableId, bool bCommentMode)
			: base(strTableName, strColumnName, nDataType, nParamDefId, strColumnName, nParamTableId, bCommentMode, new ObjectTableInfo()) { }
		protected override string TableKey => TableName;
		protected override int TableId => mParamTableId;
		public override string MakeTableDataColumnName(string strColumnName) => mCommentMode ? HParam.MakeComment(strColumnName) : HParam.MakeParamName(strColumnName);
		protected override string CommentColumn => HParam.MakeComment(ColumnName);
		public override string GetLevelWhere(string alias) => $"CAST({Prefix(alias)}{HParam.MakeDefined(ColumnName)} AS INT) = 1";
	}

	/// <summary>Parameter kept as rows (id, idParamDef, Value, Comment) of Parameters_STR/_INT/_DBL or FileParameters_STR.</summary>
	public class ExtendedParameter : Parameter
	{
		public ExtendedParameter(string strTableName, int nDataType, int nParamDefId, string strParamName, bool bCommentMode)
			: base(strTableName, "Value", nDataType, nParamDefId, strParamName, 0, bCommentMode,
				strTableName.StartsWith("File") ? (MainTableInfo)new FileTableInfo() : new ObjectTableInfo()) { }
		public override string MakeTableDataColumnName(string strColumnName) => mCommentMode ? "Comment" : strColumnName;
		protected override string CommentColumn => "Comment";
		public override string MakeParamTableJoin(MainTableInfo main, string alias, IsLinkedObjectParam lop) => base.MakeParamTableJoin(main, alias, lop) + " AND " + GetLevelWhere(alias);
		public override string GetLevelWhere(string alias) => $"{Prefix(alias)}idParamDef = {ParamDefId}";
	}

	/// <summary>Built-in parameter read from a column of the main table or of a table joined to it.</summary>
	public class SystemParameter : Parameter
	{
		readonly SysParamDef mDef;
		public SystemParameter(SysParamDef def, MainTableInfo main)
			: base(def.DbTableName(main), def.DbColumnName, def.DataType, def.Id, def.Name, 0, false, main) { mDef = def; }
		protected override string CommentColumn => "NULL";
		public override string MakeParamTableJoin(MainTableInfo main, string alias, IsLinkedObjectParam lop) => mDef.DbJoinClause?.Invoke(main, alias, lop) ?? base.MakeParamTableJoin(main, alias, lop);
		public override string GetLevelWhere(string alias) => $"{Prefix(alias)}{ColumnName} IS NOT NULL";
	}
}
