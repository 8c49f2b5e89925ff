/*
 * Writes an HTML report of objects grouped by category, optionally limited to the objects listed
 * in a filter table. A first query reads each category's parameter columns in column order. For
 * each category a second query, built by GetObjectParamsSelQuery2 or GetObjectParamsSelQuery,
 * selects one row per object with one value column per parameter, and WriteObjectRows writes those
 * rows. Categories are sorted by caption twice, once for the table of contents and once for the
 * tables, so the numeric anchors of both match.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Common;
using CSAppNative;
using FLib;
using LightweightDataAccess;
using NExtensions;
using IDataRecord = System.Data.IDataRecord;

namespace SyleVik;

public class TableColumnPair
{
    public Str TableName;
    public Str ColumnName;

    /// <summary>
    /// On MSSQL the filter table is read as a "#" temporary table; on PostgreSQL it is read by its
    /// plain name. Any other server type throws.
    /// </summary>
    public Str GetTableName(EServerType dbmsType) => dbmsType switch {
        EServerType.MSSQL => "#" + TableName,
        EServerType.PGSQL => TableName,
        _ => throw new InvalidOperationException(),
    };

    public override string ToString() => TableName + "." + ColumnName;
}

/// <summary>
/// Describes one parameter column of a category. A midParamTable of 0 marks a standard parameter
/// whose value is read from a Parameters_* table by idParamDef; any other value names a table whose
/// column mstrName holds the value. PublishObjects fills only the ids, name, caption and
/// mstrParamTable.
/// </summary>
class CLibParamDefInfo
{
    public int midParamDef;
    public int midType;
    public int midParamTable;

    public string mstrParamTable; // Таблица параметров в которой могут хранится значения типизированного параметра

    public string mstrName; // Имя колонки типизированного параметра
    public string mstrCaption;
    public int mnSize;
    public bool mbReadonly;
    public string mstrDefaultValue;
    public string mstrDefaultValueComment;
    public bool mbCatHidden; // Признак того, что параметр не будет отображаться в категории
    public bool mbCatReadOnly; // Признак того, что параметр будет отображаться в категории как read-only
    public int midDependency; // Зависит от параметра
    public int midMeasureUnitBase;
    public int midMeasureUnit;
    public int mnAccuracy; // Точность в десятичных знаках после запятой для вещественных чисел
    public int mnValueType;
}

public class ObjectPublisher
{

    /// <summary>
    /// Integer types read from Parameters_INT and real types from Parameters_DBL. Every other type
    /// code, including one not listed in either check, falls back to Parameters_STR.
    /// </summary>
    public static string GetParamSrcTable(int nParamDefType)
    {
        if (IsIntegerType(nParamDefType))
            return "Parameters_INT";
        if (IsRealType(nParamDefType))
            return "Parameters_DBL";
        return "Parameters_STR";
    }

    public static bool IsIntegerType(int nParamDefType)
    {
        switch (nParamDefType)
        {
            case (int)ParamTypes.I:
            case (int)ParamTypes.E:
            case (int)ParamTypes.IEnum:
                return true;
        }

        return false;
    }

    public static bool IsRealType(int nParamDefType)
    {
        switch (nParamDefType)
        {
            case (int)ParamTypes.F:
            case (int)ParamTypes.Edbl:
            case (int)ParamTypes.FEnum:
                return true;
        }

        return false;
    }

    public static bool IsNumericType(int nParamDefType) => IsIntegerType(nParamDefType) || IsRealType(nParamDefType);
    
    public static void PublishObjects(EServerType dbmsType, DMakeDbCommandInfo makeCommand, CHTMLReport report,
        optref<TableColumnPair> objectsFilterName)
    {
        // With no filter the condition is the always-true 1 = 1, so the where clause below stays
        // valid. With a filter on table T, column C, it becomes O.idObject in (select OO.C from T
        // OO) on PostgreSQL, and on MSSQL the table is read as #T.
        var objectsFilter = objectsFilterName.FromValue(f => (Str)("\r\nO.idObject in (select OO." + f.ColumnName +
            " from " + f.GetTableName(dbmsType) + " OO)"), (Str)"1 = 1");
        
        // The left joins keep a category that has no column definitions as one row with null
        // parameter fields. Ordering by category and then ColumnOrder keeps each category's
        // columns in display order after grouping.
        var objCatPsColumns = ("\r\n" + @"select OC.idObjectCategory, PD.idParamDef, PD.idType, PD.idParamTable, PD.Name, PD.Caption, OC.Caption, PT.TableName
    from ObjectCategories OC
    left join CatTableDefs CTD on OC.idObjectCategory = CTD.idObjectCategory
    left join ParamDefs PD on CTD.idParamDef = PD.idParamDef
    left join ParamTables PT on PD.idParamTable = PT.idParamTable
    where OC.idObjectCategory in (
        select distinct O.idObjectCategory 
            from Objects O
            where " + objectsFilter + @")
    order by OC.idObjectCategory, CTD.ColumnOrder;           
            ").ToEnumerable<KeyValuePair<int, Tuple<string, CLibParamDefInfo>>>(makeCommand,
                row =>
                {
                    var idObjectCategory = row.GetInt32(0);
                    var catCap = row.GetString(6);
                    // A null idParamDef marks a category without columns. It yields a null
                    // definition, which later selects the name-only layout.
                    var cpDef = !row.IsDBNull(1) ? new CLibParamDefInfo {
                        midParamDef = row.GetInt32(1),
                        midType = row.GetInt32(2),
                        midParamTable = row.IsDBNull(3) ? 0 : row.GetInt32(3),
                        mstrName = row.GetString(4),
                        mstrCaption = row.GetString(5),
                        mstrParamTable = row.IsDBNull(7) ? null : row.GetString(7),
                    } : null;

                    return new KeyValuePair<int, Tuple<string, CLibParamDefInfo>>(idObjectCategory,
                        Tuple.Create(catCap, cpDef));
                })
                .ToArray()
                .GroupBy(x => x.Key)
                .Select(g=>
                {
                    // All rows of a group share the category caption, so the first row's caption
                    // stands for the group. The group keeps its rows in source order, so the
                    // parameters passed on follow ColumnOrder.
                    var catCap = g.First().Value.Item1;      // category caption

                    var paramDefs = g.Select(gg => gg).ToArray();   // group params

                    // query text
                    var query = GetObjectParamsSelQuery2(dbmsType, g.Key,
                        paramsToSelect: g.Select(gg => gg.Value.Item2).ToList(), objectsFilterName, false);

                    // parmQuery is built with addObjectCondition false, so it selects every object
                    // of the category that passes the filter rather than one bound object id.
                    return new { catKey = g.Key, catCap, paramDefs, parmQuery = query };
                })
            .ToArray();

        // ToC...
        var nCat = 1;
        // Anchors are numbered 1, 2, 3 in caption order. The tables loop below repeats the same
        // stable sort over the same array with the same numbering, so each link reaches its table.
        foreach (var catCols in objCatPsColumns.OrderBy(q => q.catCap))
        {
            report.BeginTag("a", $"href=\"#{nCat}\"");
            report.WriteText(catCols.catCap);
            report.EndTag();
            report.EndLine();
            nCat++;
        }

        // Objects
        report.EndLine();
        var objCountAll = 0;
        nCat = 1;
        foreach (var catCols in objCatPsColumns.OrderBy(q => q.catCap))
        {
            // Table header
            report.BeginTable(1);
            report.BeginRow("class='tableheader'");
            // This id is the target of the matching table-of-contents link.
            report.BeginTag("em", $"id=\"{nCat}\"");
            report.BeginTag("strong");
            report.WriteText(catCols.catCap);
            report.EndTag();
            report.EndTag();
            report.EndLine();

            // Table columns
            if (catCols.paramDefs.Any() && catCols.paramDefs.All(p => p.Value.Item2 != null))
                catCols.paramDefs.Iter(pd => { report.WriteCell(pd.Value.Item2.mstrCaption); });
            else
                report.WriteBoldCell(Lang.Get("NAZVANIE_OBJEKTA", "Название объекта"));

            report.EndRow();

            // Table rows
            var objCount = WriteObjectRows(catCols.parmQuery, makeCommand, report);
            // objCountAll sums the per-category counts for the grand total written after the last
            // table.
            objCountAll += objCount;

            // count objects
            report.BeginTag("strong");
            report.WriteText("Объектов: " + objCount);
            report.EndTag();

            report.EndTable();
            report.EndLine();
            nCat++;
        }

        report.BeginTag("strong");
        report.WriteText("Всего объектов: " + objCountAll);
        report.EndTag();
    }

    /// <summary>
    /// Runs one category's query and writes one table row per record, with classes alternating
    /// even, odd, even from the first row. The command and reader are disposed when it returns.
    /// Returns the number of records written.
    /// </summary>
    private static int WriteObjectRows(string strQry, DMakeDbCommandInfo makeCommand, CHTMLReport report)
    {
        var objCount = 0;

        using (var parm2 = makeCommand(strQry))
        {
            using (var rs = parm2.ExecuteReader())
            {
                while (rs.Read())
                {
                    report.BeginRow("class='" + (objCount % 2 == 0 ? "even" : "odd") + "'");

                    // Column 0 (idObject) and the last column (the trailing O.Name) are skipped,
                    // so only the columns between them are shown. With three parameters FieldCount
                    // is 5 and i runs from 1 to 3; the name-only query idObject, Name, Name shows
                    // just column 1. Null values become empty cells.
                    for (int nCol = rs.FieldCount - 1, i = 1; i < nCol; i++)
                      if (rs.IsDBNull(i))
                          report.WriteCell(string.Empty);
                      else
                          report.WriteCell(rs.GetValue(i).ToString());

                    report.EndRow();

                    objCount++;
                }
            }
        }

        return objCount;
    }

    /// <summary>
    /// A full definition list goes to GetObjectParamsSelQuery. An empty list, or one holding a null
    /// as a category without columns produces, gets a query of idObject and Name twice; after
    /// WriteObjectRows drops the first and last columns, one name column remains. This fallback
    /// applies the category and filter conditions whatever addObjectCondition says.
    /// </summary>
    static string GetObjectParamsSelQuery2(EServerType dbmsType,
        int idObjectCategory,
        List<CLibParamDefInfo> paramsToSelect, optref<TableColumnPair> objectsFilterName,
        bool addObjectCondition = true)
    {
        if (paramsToSelect.Any() && paramsToSelect.All(p => p != null))
            return GetObjectParamsSelQuery(dbmsType,
                idObjectCategory, paramsToSelect, objectsFilterName, addObjectCondition);
        
        var objectsFilter = objectsFilterName.FromValue<Str>(f => $@"O.idObject in (select OO.{f.ColumnName} from {f.GetTableName(dbmsType)} OO)", 
            (Str)"1 = 1");
        
        return $@"select distinct O.idObject, O.Name, O.Name from Objects O where O.idObjectCategory = {idObjectCategory} AND ({objectsFilter})";
    }
    
    /// <summary>
    /// Builds the query in three buffers: sqlQuery1 holds the select list, sqlQuery2 the from part
    /// with one left join per value source, and sqlQuery3 the where part. They are joined at the
    /// end. The left joins keep objects that lack a value, giving null in that column.
    /// </summary>
    static string GetObjectParamsSelQuery(EServerType dbmsType,
        int idObjectCategory,
        List<CLibParamDefInfo> paramsToSelect, optref<TableColumnPair> objectsFilterName,
        bool addObjectCondition = true)
    {
        if (paramsToSelect.Count == 0)
            return "";
        
        var tiTables = new Dictionary<int, string>();
        
        var sqlQuery1 = new StringBuilder("select distinct O.idObject");
        var sqlQuery2 = new StringBuilder(" from Objects O ");

        var sqlQuery3 = new StringBuilder(" where ");

        foreach (var cpdInfo in paramsToSelect)
        {
            if (cpdInfo.midParamTable == 0)
            {
                // Стандартный параметр

                var paramSrcTable = GetParamSrcTable(cpdInfo.midType);
                var idParamDef = cpdInfo.midParamDef.ToString();
                // Each standard parameter gets its own derived table aliased V_<idParamDef>. For
                // an integer parameter 42 the join is left join (select idObject, Value from
                // Parameters_INT where idParamDef=42) V_42 on O.idObject=V_42.idObject, and the
                // selected column is V_42.Value.
                var paramValueAlias = "V_" + idParamDef;

                sqlQuery1.Append(", ");
                sqlQuery1.Append(paramValueAlias);
                sqlQuery1.Append(".Value");

                sqlQuery2.Append(" left join (select idObject, Value from ");
                sqlQuery2.Append(paramSrcTable);
                sqlQuery2.Append(" where idParamDef=");
                sqlQuery2.Append(idParamDef);
                sqlQuery2.Append(") ");
                sqlQuery2.Append(paramValueAlias);
                sqlQuery2.Append(" on O.idObject=");
                sqlQuery2.Append(paramValueAlias);
                sqlQuery2.Append(".idObject");

                continue;
            }

            // Типизированный параметр, информацию по которому необходимо искать в строке таблицы параметров

            var tiCatAlias = "D_" + cpdInfo.midParamTable;

            // Columns of a parameter table are read through the alias D_<midParamTable>, with the
            // column name in double quotes so it is used exactly as stored.
            sqlQuery1.Append(", ");
            sqlQuery1.Append(tiCatAlias);
            sqlQuery1.Append(".");
            sqlQuery1.Append("\"" + cpdInfo.mstrName + "\"");
            sqlQuery1.Append("");

            // Присоединяем таблицу параметров
            if (!tiTables.ContainsKey(cpdInfo.midParamTable)) // Если еще не присоединяли
            {
                // tiTables records the parameter tables already joined, so each is joined once
                // however many of its columns are selected. Two parameters in table 7 add two
                // columns under D_7 but only a single left join aliased D_7.
                var mstrParamTable = cpdInfo.mstrParamTable;

                tiTables.Add(cpdInfo.midParamTable, mstrParamTable); // Id таблицы параметров присоединенных параметров

                sqlQuery2.Append(" left join ");
                sqlQuery2.Append(mstrParamTable);
                sqlQuery2.Append(" ");
                sqlQuery2.Append(tiCatAlias);
                sqlQuery2.Append(" on O.idObject=");
                sqlQuery2.Append(tiCatAlias);
                sqlQuery2.Append(".idObject");
            }
        }

        // With addObjectCondition true the query is for a single object, given through a ?
        // placeholder that the caller must bind. Otherwise it takes every object of the category,
        // further limited by the filter table when one is given.
        if (addObjectCondition)
            sqlQuery3.Append("(O.idObject = ?)");
        else
            sqlQuery3.Append(objectsFilterName.FromValue<Str>(f => $"(O.idObjectCategory = {idObjectCategory} AND O.idObject in (select OO.{f.ColumnName} from {f.GetTableName(dbmsType)} OO))",
                (Str)$"(O.idObjectCategory = {idObjectCategory})"));

        // O.Name goes last so that WriteObjectRows can skip it while it stays in the select list,
        // which SELECT DISTINCT needs for ORDER BY O.Name.
        sqlQuery1.Append(", O.Name");

        sqlQuery1.Append(sqlQuery2);
        sqlQuery1.Append(sqlQuery3);

        sqlQuery1.AppendLine(" ORDER BY O.Name");

        return sqlQuery1.ToString();
    }

}
