/*
 * Builds the SQL that browses a classifier's folder tree. build assembles FROM and WHERE from the
 * stored filter, the optional link tables and one value table per level. GetLevelQuery wraps that
 * into a query for the distinct values of the next level. GetFilter produces a FilterInfo in three
 * forms: named @p parameters, ? placeholders and inline literals. Fields lists the level
 * parameters in order and can be reloaded with ReloadFields. mTables seeds the alias map that
 * every build starts from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FLib;
using NExtensions;

namespace CADLibKernel
{
	// Classifier: folders by the values of its fields, level i by field i-1, under the filter FilterFrom/FilterWhere.
	// A path value "$$NULL$$" stands for objects without a value at that level. With fields of linked
	// objects the filter joins the links itself (RO, to the linked object ORO).
	public class CLibClassifier
	{
		public class CLibParamDef
		{
			public int mParamID;
			public int mDataType;
			public string mSysName;
			public string mCaption;
			public IsLinkedObjectParam IsLinkedObjectParam;
			public opt<idObjectRelationType> idObjectRelationType;

			public CLibParamDef(int nParamID, int nDataType, string strSysName, string strCaption, IsLinkedObjectParam isLinkedObjectParam, opt<idObjectRelationType> relationType)
			{
				mParamID = nParamID;
				mDataType = nDataType;
				mSysName = strSysName;
				mCaption = strCaption;
				IsLinkedObjectParam = isLinkedObjectParam;
				idObjectRelationType = relationType;
			}
		}

		/// <summary>
		/// Matched only against strings, and case-insensitively through ToUpper.
		/// </summary>
		const string NullValue = "$$NULL$$";
		/// <summary>
		/// A null filter part is stored as "", so build can always trim it and test it.
		/// </summary>
		readonly string mFilterFrom, mFilterWhere;
		readonly Dictionary<string, string> mTables;

		public string Name { get; set; }
		public int ClassifierId { get; }
		public bool IsFileMode { get; }
		public IList<CLibParamDef> Fields { get; private set; }
		public int MaxLevel => Fields.Count;
		public CLibParamDef this[int i] => Fields[i];
		public IsLinkedObjectParam HasLinkedObjectParams => new IsLinkedObjectParam(Fields.Any(f => f.IsLinkedObjectParam));

		public CLibClassifier(int id, string name, string strFilterFrom, string strFilterWhere, bool bFileMode, IList<CLibParamDef> fields, Dictionary<string, string> tables)
		{
			ClassifierId = id;
			Name = name;
			mFilterFrom = strFilterFrom ?? "";
			mFilterWhere = strFilterWhere ?? "";
			IsFileMode = bFileMode;
			Fields = fields;
			mTables = tables;
		}

		public void ReloadFields(CADLibraryBase lib)
		{
			Fields = lib.LoadClassifierFields(ClassifierId, IsFileMode);
		}

		public static IEnumerable<object> RemoveNullClassifierValue(IEnumerable<object> values) => values.Where(v => !isNull(v));
		static bool isNull(object v) => v is string s && s.ToUpper() == NullValue;

		// Filter of the folder at level with the value, under the values of the levels above it; level 0 is the classifier itself.
		public CADLibraryBase.FilterInfo GetFilter(List<object> values, int level, object value, CADLibraryBase lib)
		{
			// The path is the values of the levels above, followed by this level's value. For
			// example, values [a,b,c] at level 2 with value x gives [a,x]. Level 0 yields an empty
			// path, leaving only the stored filter.
			var path = level > 0 ? values.Take(level - 1).Concat(new[] { value }).ToList() : new List<object>();
			string column;
			Dictionary<string, string> aliases = null;
			// build runs three times over the same path and differs only in how values are
			// written. aliases keeps the map from the last run.
			Func<Func<int, object, string>, string> make = param => build(path, false, lib, param, out column, out aliases);
			return new CADLibraryBase.FilterInfo(make((i, v) => "@p" + i), make((i, v) => "?"), make((i, v) => literal(v)), aliases, HasLinkedObjectParams);
		}

		public CADLibraryBase.FilterInfo GetFilterOthers(List<object> values, int level, CADLibraryBase lib) => GetFilter(values, level, NullValue, lib);

		// Distinct values of the level below the path; "?" stands for each path value other than "$$NULL$$".
		public string GetLevelQuery(List<object> path, CADLibraryBase lib)
		{
			// IsFileMode selects which main table, alias and root condition the query uses.
			var main = CADLibraryBase.MainTableInfo[IsFileMode];
			string column;
			Dictionary<string, string> aliases;
			string filter = build(path, true, lib, (i, v) => "?", out column, out aliases);
			// filter already begins with the FROM continuation and " where ", so the root
			// condition is appended with AND.
			return $"SELECT DISTINCT {column} FROM {main.TableName} {main.TableAlias}{filter} AND {main.RootCondition} ORDER BY {column}";
		}

		string build(IList<object> values, bool bSelectNext, CADLibraryBase lib, Func<int, object, string> param, out string column, out Dictionary<string, string> aliases)
		{
			var main = CADLibraryBase.MainTableInfo[IsFileMode];
			aliases = new Dictionary<string, string>(mTables);
			string from = mFilterFrom;
			var where = new List<string> { mFilterWhere.Trim() };
			// A trailing AND in the stored condition is removed so joining the conditions cannot
			// produce "AND AND".
			if (where[0].EndsWith("AND", StringComparison.OrdinalIgnoreCase))
				where[0] = where[0].Remove(where[0].Length - 3).Trim();
			if (HasLinkedObjectParams)
			{
				from += ", ObjectsRelations RO, Objects ORO";
				where.Add($"{main.TableAlias}.{main.IdColumnName} = RO.idObject1 AND ORO.idObject = RO.idObject2");
			}
			column = null;
			// With bSelectNext the loop covers one extra level, whose column becomes the selected
			// column. Fields therefore needs at least that many entries.
			for (int i = 0, nParam = 0; i < values.Count + (bSelectNext ? 1 : 0); i++)
			{
				var field = Fields[i];
				var p = lib.GetParamValuesTable(IsFileMode, field.mParamID);
				// Only path values can be "$$NULL$$"; the extra selected level never is.
				bool bNull = i < values.Count && isNull(values[i]);
				string alias;
				// A value table and its join are added only when ShouldAddTable returns true, with
				// "CLS" plus the level as the proposed alias.
				if (p.ShouldAddTable(bNull ? "undefined" : null, aliases, "CLS" + i, out alias))
				{
					from += ", " + p.TableName + " " + alias;
					where.Add(p.MakeParamTableJoin(main, alias, field.IsLinkedObjectParam));
				}
				if (field.IsLinkedObjectParam)
					field.idObjectRelationType.Do(rt => where.Add("RO.idRelType = " + rt));
				column = alias + "." + p.MakeTableDataColumnName(p.ColumnName);
				where.Add(bNull ? p.MakeNotExistsParamCondition(alias, field.IsLinkedObjectParam) : i < values.Count ? column + " = " + param(nParam++, values[i]) : p.MakeParamCondition(alias));
			}
			// An empty stored condition is dropped before the parts are joined.
			return from + " where " + where.Where(w => w != "").JoinWith(" AND ");
		}

		/// <summary>
		/// Strings, dates and GUIDs are quoted with inner quotes doubled, so O'Neil becomes
		/// 'O''Neil'. Invariant culture keeps 1.5 as 1.5 rather than 1,5.
		/// </summary>
		static string literal(object v) => v is string || v is DateTime || v is Guid
			? "'" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("'", "''") + "'"
			: Convert.ToString(v, CultureInfo.InvariantCulture);
	}

	public static class CLibClassifierExtensions
	{
		/// <summary>
		/// Extension form of the same filter, for chaining on any sequence of values.
		/// </summary>
		public static IEnumerable<object> RemoveNullClassifierValue(this IEnumerable<object> values) => CLibClassifier.RemoveNullClassifierValue(values);
	}
}
