// Stand-in for the outside "Dependencies/FlexDriver" component (not available): only the members that
// 003_CADLibKernel/src/org.FENSATEC.CADLib.Base.cs calls. Database runs them on a LightweightDataAccess DbContext.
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
		readonly DbContext mDb;
		public Database(DbContext db) { mDb = db; }
		public IEnumerable<T> Select<T>(Func<dynamic, object> query, Func<dynamic, dynamic, dynamic, T> convert) => mDb.QuerySet(query, convert, rows => rows.ToList());
		public void DataRead(Action<IDataRecord> read, string sql) => sql.ToEnumerable(new DMakeDbCommandInfo(mDb.Command), r => { read(r); return 0; }).Count();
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
