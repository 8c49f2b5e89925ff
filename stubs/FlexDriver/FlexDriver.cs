// Stand-in for the outside "Dependencies/FlexDriver" component (not available): only the members that
// 003_CADLibKernel/src/org.FENSATEC.CADLib.Base.cs calls. Database runs them on a LightweightDataAccess DbContext
// (a library sets DefaultDb to its own when it connects). FlexDriver's dictionary (paramdef, paramcategory) is
// made of the library's definitions there, as the columns of its table 'ParamDefs'.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LightweightDataAccess;

namespace FlexDriver
{
	public class Database
	{
		public static Database DefaultDb;
		readonly Func<DbContext> mDb;
		public Database(Func<DbContext> db) { mDb = db; }
		public IEnumerable<T> Select<T>(Func<dynamic, object> query, Func<dynamic, dynamic, dynamic, T> convert) => mDb().QuerySet(query, convert, rows => rows.ToList());
		public void DataRead(Action<IDataRecord> read, string sql) =>
			(Dictionary + sql).ToEnumerable(new DMakeDbCommandInfo(mDb().Command), r => { read(r); return 0; }).Count();

		const string Dictionary = @"WITH paramdef AS (SELECT Name AS idparamdef, Name AS name, coalesce(Caption, Name) AS title, idType AS data_type,
	Size AS char_length, CAST(1 AS smallint) AS ""null"", coalesce(DefaultValue, '') AS default_value, '' AS constraint_expression FROM ParamDefs),
paramcategory AS (SELECT D.Name AS idparamdef, 'ParamDefs' AS idparamcategory,
	coalesce((SELECT min(T.ColumnOrder) FROM CatTableDefs T WHERE T.idParamDef = D.idParamDef), 0) AS columnorder FROM ParamDefs D)
";
	}
}

namespace Dependencies
{
	public class ObjectCategory { public string idObjectCategory; }

	public class ParamDef
	{
		public readonly string Name, Title, DefaultValue, Constraint;
		public readonly int DataType, CharLength;
		public readonly bool Null;
		public ParamDef(string name, string title, int dataType, int charLength, bool isNull, string defaultValue, string constraint)
		{
			Name = name; Title = title; DataType = dataType; CharLength = charLength; Null = isNull; DefaultValue = defaultValue; Constraint = constraint;
		}
	}

	public class ParamDefCategory
	{
		public readonly string Name;
		public readonly int CategoryOrder, ParamOrder;
		public ParamDefCategory(string name, int categoryOrder, int paramOrder) { Name = name; CategoryOrder = categoryOrder; ParamOrder = paramOrder; }
	}
}
