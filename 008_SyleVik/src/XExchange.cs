/*
 * Static extension helpers read an exchange description held as XML. In it an exchange element
 * holds tables/table and dataUnits/unit elements, and each table holds column elements whose
 * attributes (name, previousNames, references, primary, identity, disabled, version) drive every
 * query here. Table lookups fall back from the current name to a unique previous name. Column
 * references define edges between tables: DirectedGraph.Paths walks them, and MakeCascadeSelectSql
 * turns a walked path into nested SQL subqueries. Several methods reach the table list through
 * xTable.Parent.Parent, so a table must sit two levels below the exchange element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using FLib;
using NData;
using NAlgorithms;
using NExtensions;

namespace SyleVik
{
  public static class XExchange
  {
    public static string StorageTableName(this XElement xTable)
    {
      // A storage_name that is blank or whitespace-only counts as absent, and the table's name is
      // used instead.
      var strStorageName = (Str)xTable.Str("storage_name");
      return strStorageName.IsEmptyOrWhiteSpace
        ? name(xTable)
        : (string)strStorageName;
    }
    public static string CdeTableName(this XElement xTable)
    {
      return name(xTable);
    }
    public static string StagingTableName(this XElement xTable)
    {
      return name(xTable);
    }
    public static IEnumerable<IList<XElement>> ReferencingPaths(this XElement xTable)
    {
      // Uses DirectlyReferencingTables as the edge function, so paths lead from this table toward
      // the tables whose columns point at it.
      return DirectedGraph.Paths(xTable, DirectlyReferencingTables);
    }
    public static IEnumerable<IList<XElement>> ReferencedPaths(this XElement xTable)
    {
      // Same walk in the other direction, following the tables this table's columns point at.
      return DirectedGraph.Paths(xTable, DirectlyReferencedTables);
    }

    private static System.Func<XElement, bool> makeBoolAttr(string strAttr)
    {
      // The flag reads true only when the attribute parses to the integer 1, so a value such as 2
      // reads false. This differs from IsParamsData and IsDisabled, which accept any non-zero
      // value.
      return xTable => xTable.SafeInt(strAttr).SelectOrFalse(n => n == 1);
    }

    // Smart strings
    public static string name(this XElement xElem)
    {
      return xElem.Str("name");
    }
    public static IEnumerable<string> nameAndPreviousNames(this XElement xElem)
    {
      // The current name comes first, then each comma-separated previous name as written. Split
      // does not trim, so "A, B" yields " B" with its leading space.
      return name(xElem).ToEnumerable().Concat(
        xElem.Str("previousNames").Split(','));
    }
    public static bool primary(this XElement xElem)
    {
      return makeBoolAttr("primary")(xElem);
    }
    public static bool identity(this XElement xElem)
    {
      return makeBoolAttr("identity")(xElem);
    }
    public static bool temporary(this XElement xElem)
    {
      return makeBoolAttr("temporary")(xElem);
    }
    public static bool extended(this XElement xElem)
    {
      return makeBoolAttr("extended")(xElem);
    }
    public static string primaveraName(this XElement xElem)
    {
      return xElem.Str("primaveraName");
    }
    public static IEnumerable<string> primaveraProject(this XElement xElem)
    {
      // A blank attribute gives an empty sequence, and the second argument is the result when
      // SafeStr yields no value.
      return xElem.SafeStr("primaveraProject")
        .Select(v => !string.IsNullOrWhiteSpace(v) ? v.Split(',') : new string[0],
        new string[0]);
    }
    public static Option<string> primaveraOrderBy(this XElement xElem)
    {
      return xElem.SafeStr("primaveraOrderBy");
    }
    // Dig up tables
    public static Option<XElement> Table(
      this XElement xExchange, string strTableName)
    {
      var xTable =
        xExchange.XPathSelectElement("tables/table[@name='{0}']"
        .With(strTableName));
      // An exact match on the current name wins over any match on a previous name.
      if (xTable != null)
      {
        return xTable.ToOption();
      }
      var xTablesWithOldName =
        xExchange.XPathSelectElements("tables/table[@previousNames]")
        .Where(xt => xt.Str("previousNames").Split(',').Contains(strTableName))
        .ToList();
      // A previous name resolves only when exactly one table lists it. If no table lists it, or
      // several do, the result is None.
      return xTablesWithOldName.Count == 1
        ? xTablesWithOldName[0].ToOption() 
        : None<XElement>.Value;
    }
    // Dig up a unit
    public static Option<XElement> Unit(
      XElement xExchange, string strUnitName)
    {
      // Returns None when no unit has that name.
      return Option.Create(xExchange.XPathSelectElement(
        "dataUnits/unit[@name='{0}']".With(strUnitName)), Option.IsNotNull);
    }
    // Find columns
    public static IEnumerable<XElement> ActualColumns(this XElement xTable)
    {
      // Keeps a column unless its disabled attribute equals 1.
      return xTable.XPathSelectElements(
        "column[not(@disabled) or @disabled != 1]");
    }
    public static IEnumerable<XElement> ActualColumns(
      this XElement xTable, int nImportSourceVersion)
    {
      // A version of 0 turns version filtering off. Otherwise columns without a version, or with a
      // version at or below it, are kept. With 3, a column at version 2 is kept and one at version
      // 4 is dropped.
      return xTable.XPathSelectElements(
        ("column[({0} = 0 or (not(@version) or @version <= {0})) and " +
        "(not(@disabled) or @disabled != 1)]").With(nImportSourceVersion));
    }
    public static IEnumerable<XElement> IdentityColumns(
      this XElement xTable)
    {
      return ActualColumns(xTable).Where(
        xc => xc.SafeInt("identity").ValueOr(0) == 1);
    }
    public static IEnumerable<XElement> IdentityColumns(
      this XElement xTable, int nCdeVersion)
    {
      return ActualColumns(xTable, nCdeVersion).Where(
        xc => xc.Int("identity", 0) == 1);
    }

    /// <summary>
    /// True if this table's row ids depends on a hierarchically
    /// self-referencing foreign key.
    /// </summary>
    public static bool HasHierarchicalIdentity(XElement xTable)
    {
      // The identity columns are put in an array once, so Any runs twice over the same snapshot. A
      // single guid-typed identity column makes the result false.
      var identityColumns = IdentityColumns(xTable).ToArray();
      return
        IsRecursiveHierarchy(xTable) &&
        identityColumns.Any() &&
        !identityColumns.Any(xc => xc.Str("type") == "guid");      
    }
    /// <summary>
    /// True if this is a param table
    /// </summary>
    public static bool IsParamValues(XElement xTable)
    {
      // The table named ParamTables is excluded even when it carries paramsData=1.
      return xTable.Int("paramsData") == 1
        && xTable.Int("temporary") != 1
        && xTable.Int("disabled") != 1
        && xTable.Str("name") != "ParamTables";
    }
    public static IEnumerable<XElement> PrimaryKeyColumns(
      this XElement xTable)
    {
      // Keeps columns whose primary attribute is the string '1' and that are not disabled.
      return xTable.XPathSelectElements(
        "column[@primary='1' and (not(@disabled) or @disabled != 1)]");
    }
    public static IEnumerable<XElement> PrimaryKeyColumns(
      this IEnumerable<XElement> columns)
    {
      return columns.Where(
        xc => primary(xc) && xc.Int("disabled", 0) != 1);
    }

    public static IEnumerable<XElement> ReferenceColumns(this XElement xTable)
    {
      // Matches any column that has a references attribute, even an empty one, whereas the
      // sequence overload below requires a non-empty value.
      return xTable.XPathSelectElements("column[@references]");
    }
    public static IEnumerable<XElement> ReferenceColumns(
      this IEnumerable<XElement> columns)
    {
      return columns.Where(xc => xc.Str("references", "") != "");
    }

    public static bool PrimaryKeyIsAllReferences(
      this IEnumerable<XElement> columns)
    {
      var nPkColsCount = columns.Count(xc => primary(xc));
      // True only when at least one primary key column exists and every primary column also
      // references a table. A link table with two primary columns that both reference tables gives
      // true, and a table with no primary columns gives false.
      return nPkColsCount != 0 && nPkColsCount == columns.Count(
        xc => primary(xc) && xc.Str("references", "") != "");
    }

    public static IEnumerable<string> ReadableIdentityColumns2(
      XElement xTable)
    {
      // Queries run in priority order: Caption, Name, FileName, then any column with an identity
      // attribute. Each query that matches adds its first column's name, so several names can come
      // back, with the most preferred first.
      return new[] { 
        "column[@name='Caption']",
        "column[@name='Name']",
        "column[@name='FileName']",
        "column[@identity]" }
      .Select(q => xTable.XPathSelectElements(q))
      .Where(xcs => xcs.Count() != 0)
      .Select(xcs => xcs.First().Str("name"));
    }
    public static IEnumerable<bool> GuidFlags(XElement xTable)
    {
      // Yields one flag per column in document order, disabled columns included.
      return from xc in xTable.XPathSelectElements("column")
             select xc.Str("type") == "guid";
    }

    /// <summary>
    /// Tables referenced by xTable.
    /// </summary>
    public static IEnumerable<XElement> DirectlyReferencedTables(
      this XElement xTable)
    {
      // The join pairs every other table with each of xTable's reference columns that names it. A
      // table referenced by two columns therefore appears twice.
      return from xt in xTable.Parent.Parent.XPathSelectElements(
               "tables/table[@name != '{0}']".With(xTable.Str("name")))
             join xc in xTable.XPathSelectElements(
               "column[@references]")
             on xt.Str("name") equals xc.Str("references")
             select xt;
    }
    public static IEnumerable<XElement> ExplicitlyReferencedTables(
      XElement xTable)
    {
      return xTable.Parent.Parent.XPathSelectElements(
        "tables/table[@name != '{0}']".With(xTable.Str("name")))
        .Where(delegate(XElement xt)
        {
          // Picks tables that list xTable through a referenced child element's table attribute,
          // rather than through a column reference.
          return xt.Elements("referenced").Any(xr =>
            xr.Str("table") == xTable.Str("name")); 
        });
    }

    /// <summary>
    /// Tables that directly reference xTable.
    /// </summary>
    public static IEnumerable<XElement> DirectlyReferencingTables(
      this XElement xTable)
    {
      // The predicate leaves out self-references (@references != ../@name), temporary tables and
      // disabled tables. Each referencing table appears once, however many columns point at
      // xTable.
      return xTable.Parent.Parent.XPathSelectElements(
        ("tables/table[column[@references = '{0}' and @references != ../@name] and (not(@temporary) or @temporary != 1)" +
        " and (not(@disabled) or @disabled != 1)]").With(xTable.Str("name")));
    }
    public static IEnumerable<XElement> ExplicitlyReferencingTables(
      this XElement xTable)
    {
      // Resolves each referenced entry through Table, so previous names also match. First requires
      // an exchange ancestor.
      return
        from xrefd in xTable.XPathSelectElements("referenced")
        select Table(
          xTable.Ancestors("exchange").First(),
          xrefd.Str("table")).ValueOrError();
    }

    /// <summary>
    /// Find column references between xReferenced and xReferencing.
    /// </summary>
    public static XElement ReferencingColumn(XElement xReferencing,
      XElement xReferenced)
    {
      // Returns the first matching column, or null when xReferencing has no column referencing
      // xReferenced.
      return xReferencing.XPathSelectElement("column[@references='{0}']"
        .With(xReferenced.Str("name")));
    }
    /// <summary>
    /// Find a table's recursive column reference.
    /// </summary>
    public static Option<XElement> RecursiveParentColumn(this XElement xTable)
    {
      return Option.Create(xTable.XPathSelectElement(
        "column[@references=../@name]"),
        Option.IsNotNull);
    }
    public static Option<XElement> RecursiveParentColumn(
      this IEnumerable<XElement> columns)
    {
      // Columns without a parent are skipped, since the self-reference test compares against the
      // parent table's name.
      return Option.Create(columns.FirstOrDefault(xc =>
        xc.Parent != null &&
        xc.Str("references") == name(xc.Parent)),
        Option.IsNotNull);
    }

    public static string GetDestinationHasDataSql(this XElement xExchange)
    {
      // For each unit whose checkData is absent or non-zero, the unit's first table yields one
      // COUNT query, and the queries are joined by UNION. Units with first tables A and B give
      // "SELECT COUNT(*) FROM A UNION SELECT COUNT(*) FROM B". Under UNION, equal counts merge
      // into one row.
      return xExchange.XPathSelectElements(
        "//dataUnits/unit[not(@checkData) or @checkData != 0]/table[position()=1]"
        ).Select(xTable => "SELECT COUNT(*) FROM {0}".With(xTable.Str("name")))
        .JoinWith(CollectionExtensions.Inf(" UNION "));
    }
    public static string SelectParamDefsSql(bool bHorizontal)
    {
      // bHorizontal true gives "IS NOT NULL", and false leaves "IS  NULL", which is still valid
      // SQL.
      return "SELECT Name FROM ParamDefs WHERE idParamTable IS {0} NULL"
        .With(bHorizontal ? "NOT" : "");
    }

    // Predicates
    public static bool IsParamsData(this XElement xElem)
    {
      // Any non-zero value counts as set, unlike makeBoolAttr, which needs exactly 1.
      return xElem.SafeInt("paramsData").Select(n => n != 0, false);
    }
    public static bool IsDisabled(this XElement xElem)
    {
      return xElem.SafeInt("disabled").Select(n => n != 0, false);
    }
    /// <summary>
    /// True if xTable is hierarchically self-referencing.
    /// </summary>
    public static bool IsRecursiveHierarchy(this XElement xTable)
    {
      return xTable.Elements("column").Any(xc =>
        xc.Str("references") == xTable.Str("name"));
    }
    public static bool IsRecursiveHierarchy(this IEnumerable<XElement> columns)
    {
      return columns.Any(xc =>
        xc.Parent != null &&
        xc.Str("references") == name(xc.Parent));
    }
    /// <summary>
    /// Gets columns referencing, and referenced by xTable.
    /// </summary>
    public static Option<Tuple<XElement, XElement>> GetRecursiveHierarchy(
      this XElement xTable)
    {
      // Returns None when no column references the table's own name. Otherwise it pairs the first
      // such column with the table's first primary key column, and First throws if the table has
      // no primary key.
      return Option.Create(
        xTable.Elements("column").Where(
          xc => xc.Str("references") == xTable.Str("name")),
        xParentRefColumns => Tuple.Create(
          xParentRefColumns.First(),
          PrimaryKeyColumns(xTable).First()),
        Option.IsNotEmpty);
    }
    // General helper methods
    public static IEnumerable<string> ColumnNames(this XElement xTable)
    {
      return ActualColumns(xTable).Select(xc => name(xc));
    }
    // Given a list of column names, find the corresponding configuration.
    internal static IEnumerable<XElement> ColumnDefinitions(
      XElement xTable, IEnumerable<string> columns)
    {
      // Disabled columns can match here. Requested names with no matching column are dropped, and
      // the rest keep the request order.
      return columns
        .Select(c => xTable
          .XPathSelectElements("column")
          .Where(xc => nameAndPreviousNames(xc).Contains(c)).FirstOrDefault())
        .Where(xc => xc != null);
    }
    internal static IEnumerable<T> DefinedColumns<T>(
      this IEnumerable<NumberedItem<string>> sourceColumns, 
      IEnumerable<XElement> xColumns,
      Func<NumberedItem<string>,XElement,T> selector)
    {
      // Each source item is paired with the first column whose current or previous name matches
      // it, and the selector receives both. Unmatched items are dropped.
      return sourceColumns.Select(
        nc => xColumns.Where(
          xc => nameAndPreviousNames(xc).Contains(nc.Item))
        .Select(xc=> new {nc, xc }).FirstOrDefault())
        .Where(c => c != null)
        .Select(c => selector(c.nc, c.xc));
    }
    /// <summary>
    /// The returned text is appended straight after the first table's IN clause in
    /// MakeCascadeSelectSql.
    /// </summary>
    public delegate FLib.Str DMakeCascadeSelectSqlAddWhere(FLib.Str tableName, FLib.Str referencingColumnName);
    // Nest each format string into the one before it.
    private static string sub(IList<string> list, int pos)
    {
      // Formats each entry with the result of nesting all later entries. For ["a {0}", "b {0}",
      // "v"], the last entry formats with "" to give "v", the middle gives "b v", and the first
      // gives "a b v".
      return pos >= list.Count
        ? ""
        : list[pos].With(sub(list, pos + 1));
    }
    // Make a sql select query for rows associated with tables along a path.
    public static string MakeCascadeSelectSql(DirectedGraph.Path<XElement> path,
      string strFilteringColumn, Option<string> filteringValues,
      DMakeCascadeSelectSqlAddWhere addWhere)
    {
      // Flattens the segments into one table list, keeping each table's segment direction. The
      // first table of every segment after the first is skipped, so segments [A,B] and [B,C] give
      // A, B, C.
      var path1 = path.Segments.SelectMany((seg, pos) =>
        seg.Subpath.Skip(pos == 0 ? 0 : 1).Select(xt => new
      {
        XTable = xt,
        seg.Forward
      })).ToList();
      // For each table except the last, two columns link it to the next table. When the next step
      // is forward, these are this table's column referencing the next table and the next table's
      // first primary key. When it is backward, they are this table's first primary key and the
      // next table's column referencing this table. The last table uses strFilteringColumn for
      // both.
      var path2 = (from t in path1.Select((xt, pos) => 
        new { Pos = pos, Forward = xt.Forward, Table = xt })
                  select new
                  {
                    t.Forward,
                    t.Pos,
                    ReferencedColumn = t.Pos + 1 < path1.Count
                      ? path1[t.Pos + 1].Forward
                      ? name(ReferencingColumn(path1[t.Pos].XTable, path1[t.Pos + 1].XTable))
                      : name(PrimaryKeyColumns(path1[t.Pos].XTable).First())
                      : strFilteringColumn,
                    ReferencingColumn = t.Pos + 1 < path1.Count
                      ? path1[t.Pos + 1].Forward
                      ? name(PrimaryKeyColumns(path1[t.Pos + 1].XTable).First())
                      : name(ReferencingColumn(path1[t.Pos + 1].XTable, path1[t.Pos].XTable))
                      : strFilteringColumn,
                    Table = t.Table.XTable
                  }).ToList();
      // The first table becomes "T.col IN ({0})" plus the addWhere text, where the doubled braces
      // leave {0} as a slot for sub. With filter values, each middle table becomes a SELECT whose
      // WHERE holds another {0} slot, and a forward last table is just "{0}", so the values land
      // directly in the slot before it. Without values, the plain SELECT has no slot and nesting
      // ends there. For a two-table forward path with values "1,2", the list becomes ["T.col IN
      // ({0})…", "{0}", "1,2"], which sub turns into "T.col IN (1,2)…".
      return sub(path2.Select(t => t.Pos != 0
        ? t != path2.Last() || !t.Forward
          ? filteringValues.Select(_ => "SELECT {0} FROM {1} WHERE {1}.{2} IN ({{0}})"
              .With(path2[t.Pos - 1].ReferencedColumn, name(t.Table), t.ReferencingColumn),
            "SELECT {0} FROM {1}".With(path2[t.Pos - 1].ReferencedColumn, name(t.Table)))
          : filteringValues.Select(_ => "{0}",
            "SELECT {0} FROM {1}".With(path2[t.Pos - 1].ReferencedColumn, name(t.Table)))
        : "{2}.{0} IN ({{0}}){1}"
            .With(t.ReferencingColumn, addWhere((Str)name(t.Table), (Str)t.ReferencingColumn), name(t.Table)))
        .Concat(filteringValues.SelectOrCalc(fv => new[] { fv }, () => new string[0]))
        .ToList(), 0);
    }

    public static HashSet<string> GetExcludedParameters(this XElement xExchange)
    {
      // Values are upper-cased and stored in a case-insensitive set, so lookups ignore case either
      // way.
      return xExchange.XPathSelectElements("tables/table[@name='ParamDefs']/exclude_value/param")
        .Select(xParam => xParam.Value.ToUpper())
        .ToHashSet(param => param, StringComparer.CurrentCultureIgnoreCase);
    }
  }
}
