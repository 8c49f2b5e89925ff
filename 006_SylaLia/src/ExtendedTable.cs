/*
 * Describes parameter tables as exchange schemas, either as raw XElement trees or through the
 * X_exchange wrapper classes, which add each built table to the exchange's "main" table group.
 * QuerySchemas reads ParamTables joined to ParamDefs and groups the rows per table. It emits a
 * table with the idObject key column, followed by one value/#DEFINED/#COMMENT column triplet for
 * each parameter definition that has a name. QuerySchema narrows this to one table by name and
 * falls back to GetDefaultSchema when nothing matches, and the side of the Either tells the two
 * cases apart. GetBaseColumns works the other way: from a list of column names in this layout it
 * picks the idObject position and the value columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SylaLia
{
    using SyleVik.XmlWrappers;

    public static class ExtendedTable
    {
        /// <summary>
        /// Schema for a table not yet registered in ParamTables: the name doubles as the caption,
        /// the extended and logging flags are set, and idObject is the only column, so the table
        /// starts with no parameter columns.
        /// </summary>
        public static XElement GetDefaultSchema(string strTableName)
        {
            return new XElement("table",
                        new XAttribute("name", strTableName),
                        new XAttribute("caption", strTableName),
                        new XAttribute("paramsData", "1"),
                        new XAttribute("paramValues", "1"),
                        new XAttribute("extended", "1"),
                        new XAttribute("logging", "1"),
                        idObjectColumn);
        }

        /// <summary>
        /// Same default schema built on the exchange wrappers; it is appended to the first table
        /// group whose group is "main", so First throws InvalidOperationException when the exchange
        /// has no such group.
        /// </summary>
        public static X_exchange.X_tables.X_table GetDefaultSchema(X_exchange exchange, string strTableName)
        {
            var xtable = exchange.tables.First(ts => ts._.group == "main").table.Add(null);
            xtable._.name = strTableName;
            xtable._.caption = strTableName;
            xtable._.paramsData = "1";
            xtable._.paramValues = "1";
            xtable._.extended = "1";
            xtable._.logging = "1";
            InitializeIdObjectColumn(xtable.column.Add(null));

            return xtable;
        }

        /// <summary>
        /// Mapping table whose composite primary key is idParamDef plus idObject, both marked
        /// primary and referencing ParamDefs and Objects; the table is flagged with
        /// excludeFromExport.
        /// </summary>
        public static XElement CreateHParametersMapping(string strMapTableName)
        {
            return new XElement("table",
                        new XAttribute("name", strMapTableName),
                        new XAttribute("caption", strMapTableName),
                        new XAttribute("excludeFromExport", "1"),
                        idParamDefColumn,
                        idObjectColumn);
        }

        /// <summary>
        /// The where text replaces the {0} placeholder, and an empty option substitutes "", which
        /// leaves no filter and returns every parameter table. With the LEFT OUTER JOIN, a table
        /// with no ParamDefs still yields one row whose ParamDefs columns are NULL; those become
        /// empty options, the Name filter drops them, and the schema keeps only idObject. ORDER BY
        /// keeps each table's rows together and GroupBy keeps first-seen order, so tables come out
        /// by ascending idParamTable.
        /// </summary>
        public static IEnumerable<XElement> QuerySchemas(DMakeDbCommandInfo makeCommand, Option<string> where)
        {
            // The argument where must start with a WHERE statement and filter on table columns from ParamTables T            
            // Returns { table with columns {Name, IdType, Caption, IdParamDefn} }

            return ("SELECT T.idParamTable, T.TableName, T.TableDescription, D.Name, D.idType, D.Caption, D.idParamDef FROM ParamTables T\r\n" +
                    "LEFT OUTER JOIN ParamDefs D\r\n" +
                    "ON T.idParamTable = D.idParamTable\r\n" +
                    "{0}\r\n" +
                    "ORDER BY T.idParamTable\r\n").With(where.ValueOr(""))
                                                 .ToEnumerable(makeCommand, row => row)
                    .GroupBy(row => new { IdParamTable = row.GetInt32(0) },
                             row => new 
                                    { 
                                        TableName = row.GetString(1),
                                        TableDescription = row.GetString(2),
                                        Name = Option.Create<string, int>(3, row.GetString, r => !row.IsDBNull(r)),
                                        IdType = Option.Create<int, int>(4, row.GetInt32, r => !row.IsDBNull(r)),
                                        Caption = Option.Create<string, int>(5, row.GetString, r => !row.IsDBNull(r)),
                                        IdParamDef = Option.Create<int, int>(6, row.GetInt32, r => !row.IsDBNull(r))
                                    },
                             (key, columns) => new 
                                    {
                                        IdParamTable = key.IdParamTable, 
                                        TableName = columns.First().TableName,
                                        TableDescription = columns.First().TableDescription,
                                        Columns = (from c in columns 
                                                   where c.Name.HasValue 
                                                   select new 
                                                         { 
                                                             // Only rows from a matched ParamDefs row reach this
                                                             // point, so the type, caption and id options are
                                                             // read as filled.
                                                             Name = c.Name.ValueOrError(), 
                                                             IdType = c.IdType.ValueOrError(), 
                                                             Caption = c.Caption.ValueOrError(),
                                                             IdParamDef = c.IdParamDef.ValueOrError()
                                                         })
                                                   .ToList()
                                    })
                    .ToList()
                    .Select(t => new XElement("table",
                                    new XAttribute("id", t.IdParamTable),
                                    new XAttribute("name", t.TableName),
                                    new XAttribute("caption", t.TableDescription),
                                    new XAttribute("paramsData", "1"),
                                    new XAttribute("paramValues", "1"),
                                    new XAttribute("extended", "1"),
                                    new XAttribute("logging", "1"),
                                    new XElement[] { idObjectColumn }
                                        .Concat(t.Columns.SelectMany(c => MakeColumnTriplet(idParamDef: c.IdParamDef,
                                                                                    strName: c.Name,
                                                                                    strType: columnType(c.IdType))))));
        }

        /// <summary>
        /// Same query, but it builds wrapper tables. The final Select is deferred and adds a new
        /// table to the exchange each time the result is enumerated, so callers should materialize
        /// the sequence once.
        /// </summary>
        public static IEnumerable<X_exchange.X_tables.X_table> QuerySchemas(X_exchange exchange, DMakeDbCommandInfo makeCommand, Option<string> where)
        {
            // The argument where must start with a WHERE statement and filter on table columns from ParamTables T            
            // Returns { table with columns {Name, IdType, Caption, IdParamDefn} }

            return ("SELECT T.idParamTable, T.TableName, T.TableDescription, D.Name, D.idType, D.Caption, D.idParamDef FROM ParamTables T\r\n" +
                    "LEFT OUTER JOIN ParamDefs D\r\n" +
                    "ON T.idParamTable = D.idParamTable\r\n" +
                    "{0}\r\n" +
                    "ORDER BY T.idParamTable\r\n").With(where.ValueOr(""))
                                                 .ToEnumerable(makeCommand, row => row)
                    .GroupBy(row => new { IdParamTable = row.GetInt32(0) },
                             row => new 
                             { 
                                 TableName = row.GetString(1),
                                 TableDescription = row.GetString(2),
                                 Name = Option.Create<string, int>(3, row.GetString, r => !row.IsDBNull(r)),
                                 IdType = Option.Create<int, int>(4, row.GetInt32, r => !row.IsDBNull(r)),
                                 Caption = Option.Create<string, int>(5, row.GetString, r => !row.IsDBNull(r)),
                                 IdParamDef = Option.Create<int, int>(6, row.GetInt32, r => !row.IsDBNull(r))
                             },
                             (key, columns) => new 
                             {
                                 IdParamTable = key.IdParamTable, 
                                 TableName = columns.First().TableName,
                                 TableDescription = columns.First().TableDescription,
                                 Columns = (from c in columns 
                                             where c.Name.HasValue 
                                             select new 
                                             { 
                                                 Name = c.Name.ValueOrError(), 
                                                 IdType = c.IdType.ValueOrError(), 
                                                 Caption = c.Caption.ValueOrError(),
                                                 IdParamDef = c.IdParamDef.ValueOrError()
                                             })
                                             .ToList()
                             })
                    .ToList()
                    .Select(t =>
                    {
                        // Each grouped table is appended to the "main" group and then filled in;
                        // the numeric id is stored as its decimal string.
                        var xt = exchange.tables.First(ts => ts._.group == "main").table.Add(null);
                        xt._.id = t.IdParamTable.ToString();
                        xt._.name = t.TableName;
                        xt._.caption = t.TableDescription;
                        xt._.paramsData = "1";
                        xt._.paramValues = "1";
                        xt._.extended = "1";
                        xt._.logging = "1";
                        InitializeIdObjectColumn(xt.column.Add(null));
                        // MakeColumnTriplet is a lazy iterator that adds columns only while it is
                        // enumerated, so the inner Iter() is what actually appends the three
                        // columns to xt.
                        t.Columns
                            .Iter(c => MakeColumnTriplet(xt,
                                                         idParamDef: c.IdParamDef,
                                                         strName: c.Name,
                                                         strType: columnType(c.IdType))
                                      .Iter());
                        return xt;
                    });
        }

        /// <summary>
        /// Apostrophes in the name are doubled so it fits inside the quoted SQL literal, and both
        /// sides are upper-cased for a case-insensitive match; for example, A'B becomes
        /// UPPER('A''B'). The first side of the Either holds a table found in ParamTables, and the
        /// second holds the default schema when nothing matched.
        /// </summary>
        public static Either<XElement, XElement> QuerySchema(DMakeDbCommandInfo makeCommand, string strTableName)
        {
            var tables = QuerySchemas(makeCommand, "WHERE UPPER(T.TableName) = UPPER('{0}')".With((strTableName ?? "").Replace("'", "''")).ToOption());

            return tables.Count() == 0
                ? GetDefaultSchema(strTableName).ToSecond<XElement>()
                : tables.First().ToFirst<XElement>();
        }

        /// <summary>
        /// Exchange-wrapper variant with the same quoting and the same Either sides; when no table
        /// matches, the default table is the one added to the exchange.
        /// </summary>
        public static Either<X_exchange.X_tables.X_table, X_exchange.X_tables.X_table> QuerySchema(X_exchange exchange, DMakeDbCommandInfo makeCommand, string strTableName)
        {
            // With the X_exchange overload, the deferred Select is run once into a list, so a
            // matched table is added to the exchange only once.
            var tables = QuerySchemas(exchange, makeCommand, "WHERE UPPER(T.TableName) = UPPER('{0}')".With((strTableName ?? "").Replace("'", "''")).ToOption()).ToList();

            return tables.Count() == 0
                ? GetDefaultSchema(exchange, strTableName).ToSecond<X_exchange.X_tables.X_table>()
                : tables.First().ToFirst<X_exchange.X_tables.X_table>();
        }

        /// <summary>
        /// Number pairs each name with its position, and the idObject position is found without
        /// regard to case; First throws when no column has that name. Suffix matching upper-cases
        /// the name, so for idObject, Width, Width#defined and Width#COMMENT only Width is
        /// returned, keeping its original position number.
        /// </summary>
        public static Tuple<int, List<NumberedItem<string>>> GetBaseColumns(IEnumerable<string> columns)
        {
            // Returns idObject, list of columns excluding "idObject", "#DEFINED", and "#COMMENT" columns

            int idObjectIndex = columns.Number().First(c => c.Item.EqualsNoCase("idObject")).Number;
            var suffixes = new[] { "DEFINED", "COMMENT" };
            return Tuple.Create(idObjectIndex,
                                columns.Number()
                                       .Where(c => c.Number != idObjectIndex && !suffixes.Any(s => c.Item.ToUpper().EndsWith("#" + s)))
                                       .ToList());
        }

        /// <summary>
        /// Shared template for the idObject key column (int, primary, references Objects, not
        /// nullable) that the XElement overloads embed in their tables; LINQ to XML copies an
        /// element that already has a parent when it is added to another one.
        /// </summary>
        public static readonly XElement idObjectColumn
            = MakeColumn(idParamDef: null, name: "idObject", type: "int", primary: true, references: "Objects", nullable: false);

        public static readonly XElement idParamDefColumn
            = MakeColumn(idParamDef: null, name: "idParamDef", type: "int", primary: true, references: "ParamDefs", nullable: false);

        /// <summary>
        /// Translates a ParamDefs idType into the type name written in the column's type attribute.
        /// </summary>
        private static string columnType(int idType)
        {
            return DataExchangeColumnType.FromParamDefType(idType).XmlType;
        }

        /// <summary>
        /// Lazy iterator that yields three columns sharing the same idParamDef: the value column
        /// (nullable, with the given type), its #DEFINED bit column (not nullable) and its #COMMENT
        /// memo column (nullable, with trimEndNull). With idParamDef 7 and name Width, the names
        /// are Width, Width#DEFINED and Width#COMMENT; GetBaseColumns relies on these suffixes.
        /// </summary>
        public static IEnumerable<XElement> MakeColumnTriplet(int? idParamDef, string strName, string strType)
        {
            yield return MakeColumn(idParamDef: idParamDef, name: strName, type: strType, nullable: true);
            yield return MakeColumn(idParamDef: idParamDef, name: strName + "#DEFINED", type: "bit", nullable: false);
            yield return MakeColumn(idParamDef: idParamDef, name: strName + "#COMMENT", type: "memo", nullable: true, trimEndNull: true);
        }

        /// <summary>
        /// Wrapper variant in which each yield adds a column to xtable, so nothing is added until
        /// the sequence is enumerated, and enumerating it twice adds six columns.
        /// </summary>
        public static IEnumerable<X_exchange.X_tables.X_table.X_column> MakeColumnTriplet(X_exchange.X_tables.X_table xtable, int? idParamDef, string strName, string strType)
        {
            yield return InitializeColumn(xtable.column.Add(null), idParamDef: idParamDef, name: strName, type: strType, nullable: true);
            yield return InitializeColumn(xtable.column.Add(null), idParamDef: idParamDef, name: strName + "#DEFINED", type: "bit", nullable: false);
            yield return InitializeColumn(xtable.column.Add(null), idParamDef: idParamDef, name: strName + "#COMMENT", type: "memo", nullable: true, trimEndNull: true);
        }

        /// <summary>
        /// Each argument left null omits its attribute, and booleans are written as "1" or "0".
        /// Because nullable defaults to true, callers get nullable="1" unless they pass false or
        /// null; for example, MakeColumn(name: "x", type: "bit", nullable: false) gives &lt;column
        /// name="x" type="bit" nullable="0" /&gt;.
        /// </summary>
        public static XElement MakeColumn(int? idParamDef = null, string name = null, string type = null, bool? primary = null, 
            string references = null, bool? nullable = true, bool? trimEndNull = null)
        {
            var list = new List<XAttribute>();
            if (idParamDef != null)
                list.Add(new XAttribute("idParamDef", idParamDef.Value));
            if (name != null)
                list.Add(new XAttribute("name", name));
            if (type != null)
                list.Add(new XAttribute("type", type));
            if (primary != null)
                list.Add(new XAttribute("primary", primary.Value ? "1" : "0"));
            if (references != null)
                list.Add(new XAttribute("references", references));
            if (nullable != null)
                list.Add(new XAttribute("nullable", nullable.Value ? "1" : "0"));
            if (trimEndNull != null)
                list.Add(new XAttribute("trimEndNull", trimEndNull.Value ? "1" : "0"));
            return new XElement("column", list);
        }

        /// <summary>
        /// Gives a wrapper column the same settings as idObjectColumn.
        /// </summary>
        public static X_exchange.X_tables.X_table.X_column InitializeIdObjectColumn(X_exchange.X_tables.X_table.X_column column)
        {
            return InitializeColumn(column, name: "idObject", type: "int", primary: true, references: "Objects", nullable: false);
        }

        /// <summary>
        /// Mirrors MakeColumn on an existing wrapper column: a null argument leaves its property
        /// untouched instead of omitting it, values are stored as strings, and the same column is
        /// returned for chaining.
        /// </summary>
        public static X_exchange.X_tables.X_table.X_column InitializeColumn (X_exchange.X_tables.X_table.X_column column, int? idParamDef = null, string name = null, string type = null, bool? primary = null, 
            string references = null, bool? nullable = true, bool? trimEndNull = null)
        {
            if (idParamDef != null)
                column._.idParamDef = idParamDef.Value.ToString();
            if (name != null)
                column._.name = name;
            if (type != null)
                column._.type = type;
            if (primary != null)
                column._.primary = primary.Value ? "1" : "0";
            if (references != null)
                column._.references = references;
            if (nullable != null)
                column._.nullable = nullable.Value ? "1" : "0";
            if (trimEndNull != null)
                column._.trimEndNull = trimEndNull.Value ? "1" : "0";

            return column;
        }
    }
}
