/*
 * Defines two row types of the cdeimport in-memory schema, each with its own table type. The first
 * type's rows list substitution columns; the second records, for each imported table, its counts
 * and versions plus staging details derived from them. Both row types provide the same four
 * renderings: a separator-joined line, a key attribute, an HTML property grid and a parenthesised
 * text form. Each nested TABLE exposes the row fields as "@"-named columns with getter delegates,
 * in the same order as its ColumnNames string. For cde_table_info rows, the constructor sets plain
 * fields to defaults and wires each derived field as a lazy value that reads the row and the
 * top-level CdeImport object on first use. Callers therefore need to fill table_name, version,
 * source_db_version, is_param_table and input_file_ref before any derived value is read.
 */
namespace SylaLia
{
    public partial class CdeImport
    {
        public partial class SCHEMA__cdeimport
        {
public partial class ROW__key_substitution_column: System.IEquatable<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>, CoSql.Runtime.IMemoryTableRow
{
/// <summary>
/// Joins column_name, exchange_data_type, is_nullable and default_value_sql in that order, each
/// converted to text and passed through FormatDumpTableCell. This order must stay in step with
/// TABLE.ColumnNames so dumped values line up under their headers.
/// </summary>
string CoSql.Runtime.IMemoryTableRow.SeparatedValues(string separator)
{
return CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.column_name))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.exchange_data_type))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.is_nullable))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.default_value_sql));
}
/// <summary>
/// Reports column_name as the row's key attribute, as a pair of the field name and its text form.
/// </summary>
System.Collections.Generic.KeyValuePair<string, string> CoSql.Runtime.IMemoryTableRow.DefaultAttribute() 
{ 
return new System.Collections.Generic.KeyValuePair<string, string>("column_name", SylaLia.CdeImport.StringConvertor.to_string(this.column_name)); }
string CoSql.Runtime.IMemoryTableRow.HtmlPropertyGrid() 
{
// Builds an HTML table with a header row and one row per field. Each value goes straight to
// FormatDumpTableCell without StringConvertor, unlike SeparatedValues.
return "<table class='propgrid'>"
+ "<tr class='propgridheader'><td>column name</td><td>value</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>column_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.column_name) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>exchange_data_type</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.exchange_data_type) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>is_nullable</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_nullable) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>default_value_sql</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.default_value_sql) + "</td></tr>"
+ "</table>";
}
/// <summary>
/// Produces one "(name value)" group per field with nothing between groups; for a column_name of
/// "code" the text starts "(column_name code)(exchange_data_type ".
/// </summary>
public override string ToString()
{
return "(column_name "
+ SylaLia.CdeImport.StringConvertor.to_string(this.column_name) + ")"
+ "(exchange_data_type "
+ SylaLia.CdeImport.StringConvertor.to_string(this.exchange_data_type) + ")"
+ "(is_nullable "
+ SylaLia.CdeImport.StringConvertor.to_string(this.is_nullable) + ")"
+ "(default_value_sql "
+ SylaLia.CdeImport.StringConvertor.to_string(this.default_value_sql) + ")";
}            public class TABLE : CoSql.Runtime.MemoryTable<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>
            {
/// <summary>
/// Column descriptors in field order, each named with a leading "@" and read through a GetValue
/// delegate that takes the matching field of a row. The is_nullable getter casts its value to
/// object because the delegate returns object.
/// </summary>
public readonly CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>[] columns = new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>[]
{
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>("@column_name") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column row){ return CoSql.Runtime.oper.access(row.column_name); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>("@exchange_data_type") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column row){ return CoSql.Runtime.oper.access(row.exchange_data_type); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>("@is_nullable") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column row){ return (object)(object)(CoSql.Runtime.oper.access(row.is_nullable)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column>("@default_value_sql") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__key_substitution_column row){ return CoSql.Runtime.oper.access(row.default_value_sql); } } 
};
/// <summary>
/// Registers the table with the MemoryTable base under schema "cdeimport" and table name
/// "key_substitution_column".
/// </summary>
public TABLE() : base("cdeimport", "key_substitution_column") 
{
}
/// <summary>
/// Returns the columns array itself, not a copy, so a caller that replaces its elements changes
/// this table's descriptors too.
/// </summary>
public CoSql.Runtime.TableColumn[] Columns() 
{  CoSql.Runtime.TableColumn[] result = this.columns;  return result; }
/// <summary>
/// Header line for dumps: the same four names and order as SeparatedValues, joined by the given
/// separator and without the "@" used in the column descriptors.
/// </summary>
public override string ColumnNames(string separator)
{
return "column_name"
+ separator + "exchange_data_type"
+ separator + "is_nullable"
+ separator + "default_value_sql";
            }
            }
}
public partial class ROW__cde_table_info: System.IEquatable<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>, CoSql.Runtime.IMemoryTableRow
{
/// <summary>
/// Key of the row. It is passed to find_exchange_table_info and is part of the staging table name,
/// so it must be set before those lazy values are first read.
/// </summary>
public string table_name;
public int row_count;
/// <summary>
/// Compared with the exchange table's max_version in the last step of the is_outdated test; starts
/// at 0.
/// </summary>
public int version;
/// <summary>
/// Tested against 0 in is_skipped: a table with this flag at 0 and no matching exchange table row
/// is skipped.
/// </summary>
public CoSql.Runtime.IntBool is_param_table;
/// <summary>
/// Optional version; when it has no value, the source-version step of the is_outdated test is left
/// out.
/// </summary>
public System.Nullable<int> source_db_version;
/// <summary>
/// The derived flags are computed once, on first read, from the fields as they are at that moment.
/// Later changes to version, source_db_version or the exchange row do not update them, because the
/// Lazy keeps its first result.
/// </summary>
public System.Lazy<CoSql.Runtime.IntBool> is_outdated;
public System.Lazy<CoSql.Runtime.IntBool> is_skipped;
/// <summary>
/// Staging table name, built on first read from the top-level prefix, table_name and the ordinal of
/// input_file_ref.
/// </summary>
public System.Lazy<string> param_staging_table_name;
public System.Lazy<string> columns_def;
/// <summary>
/// Create statement for the staging table, combining param_staging_table_name and columns_def.
/// </summary>
public System.Lazy<string> create_param_table_stmt;
/// <summary>
/// Plain reference to the input file row. It is null after construction and is read by
/// param_staging_table_name.
/// </summary>
public SylaLia.CdeImport.SCHEMA__cdeimport.ROW__input_file_info input_file_ref;
/// <summary>
/// Lazy lookup of the exchange table row matching table_name. It may yield null, which both
/// is_outdated and is_skipped test for.
/// </summary>
public System.Lazy<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info> x_table_ref;
/// <summary>
/// Equality is identity: two rows with equal field values are different unless they are the same
/// object. This explicit implementation is reached only through IEquatable.
/// </summary>
bool System.IEquatable<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>.Equals(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info other)
{
return object.ReferenceEquals(this, other);
}
/// <summary>
/// The static getters take the row as an argument, so they fit where a function of a row is
/// expected. Each reads through oper.access; for lazy fields it returns the plain value type
/// instead of the Lazy wrapper.
/// </summary>
public static string _table_name(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.table_name);
}
public static int _row_count(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.row_count);
}
public static int _version(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.version);
}
public static CoSql.Runtime.IntBool _is_param_table(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return (CoSql.Runtime.IntBool)(CoSql.Runtime.oper.access(row.is_param_table));
}
public static System.Nullable<int> _source_db_version(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.source_db_version);
}
public static CoSql.Runtime.IntBool _is_outdated(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.is_outdated);
}
public static CoSql.Runtime.IntBool _is_skipped(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.is_skipped);
}
public static string _param_staging_table_name(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.param_staging_table_name);
}
public static string _columns_def(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.columns_def);
}
public static string _create_param_table_stmt(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.create_param_table_stmt);
}
public static SylaLia.CdeImport.SCHEMA__cdeimport.ROW__input_file_info _input_file_ref(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.input_file_ref);
}
public static SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info _x_table_ref(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row)
{
return CoSql.Runtime.oper.access(row.x_table_ref);
}
/// <summary>
/// Instance forms of the same getters, reading this row's fields through oper.access in the same
/// way.
/// </summary>
public string _table_name()
{
return CoSql.Runtime.oper.access(this.table_name);
}
public int _row_count()
{
return CoSql.Runtime.oper.access(this.row_count);
}
public int _version()
{
return CoSql.Runtime.oper.access(this.version);
}
public CoSql.Runtime.IntBool _is_param_table()
{
return (CoSql.Runtime.IntBool)(CoSql.Runtime.oper.access(this.is_param_table));
}
public System.Nullable<int> _source_db_version()
{
return CoSql.Runtime.oper.access(this.source_db_version);
}
public CoSql.Runtime.IntBool _is_outdated()
{
return CoSql.Runtime.oper.access(this.is_outdated);
}
public CoSql.Runtime.IntBool _is_skipped()
{
return CoSql.Runtime.oper.access(this.is_skipped);
}
public string _param_staging_table_name()
{
return CoSql.Runtime.oper.access(this.param_staging_table_name);
}
public string _columns_def()
{
return CoSql.Runtime.oper.access(this.columns_def);
}
public string _create_param_table_stmt()
{
return CoSql.Runtime.oper.access(this.create_param_table_stmt);
}
public SylaLia.CdeImport.SCHEMA__cdeimport.ROW__input_file_info _input_file_ref()
{
return CoSql.Runtime.oper.access(this.input_file_ref);
}
public SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info _x_table_ref()
{
return CoSql.Runtime.oper.access(this.x_table_ref);
}
/// <summary>
/// Sets each plain field to its default and attaches a delegate to each derived field. The
/// delegates capture this row and __topLevel__, and read exchange_version,
/// staging_table_name_prefix, param_table_columns_def and find_exchange_table_info from that
/// object. Nothing lazy is evaluated here, so fields assigned after construction are seen on first
/// read.
/// </summary>
public ROW__cde_table_info(SylaLia.CdeImport __topLevel__)
{
// table_name starts null; it must be assigned before x_table_ref, columns_def or the staging name
// is read.
CoSql.Runtime.oper.Assign(ref this.table_name, CoSql.Runtime.oper.access((string)(null)));
// row_count and version both start at 0.
CoSql.Runtime.oper.Assign(ref this.row_count, (long)(CoSql.Runtime.oper.access((int)(0))));
CoSql.Runtime.oper.Assign(ref this.version, (long)(CoSql.Runtime.oper.access((int)(0))));
CoSql.Runtime.oper.Assign(ref this.is_param_table, CoSql.Runtime.oper.access(default(CoSql.Runtime.IntBool)));
// source_db_version starts with no value, so the source-version step of is_outdated stays out
// unless a caller sets it.
CoSql.Runtime.oper.Assign(ref this.source_db_version, CoSql.Runtime.oper.access(default(int?)));
// Yields 0 when no exchange row was found or it has no max_version. Otherwise it yields 1 when
// max_version is below the top-level exchange_version, then 1 when source_db_version has a value
// above max_version, then 1 when version is above max_version, and 0 otherwise. Example:
// max_version 5, exchange_version 5, no source_db_version and version 6 gives 5<5 false, source
// step skipped, then 5<6 true, so 1; with version 4 the result is 0.
this.is_outdated = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__is_outdated__v0 =
(CoSql.Runtime.IntBool)((!(CoSql.Runtime.oper.IsNull(CoSql.Runtime.oper.access(this.x_table_ref))) && (!(CoSql.Runtime.oper.IsNull(CoSql.Runtime.oper.access(this.x_table_ref.Value.max_version)))))?(((bool)(CoSql.Runtime.oper.lessthan((int?)(CoSql.Runtime.oper.access(this.x_table_ref.Value.max_version.Value)), (int?)(CoSql.Runtime.oper.access(__topLevel__.exchange_version))))?1:((!(CoSql.Runtime.oper.IsNull(CoSql.Runtime.oper.access(this.source_db_version))))&&((bool)(CoSql.Runtime.oper.lessthan((int)(CoSql.Runtime.oper.access(this.x_table_ref.Value.max_version.Value)), (int)(CoSql.Runtime.oper.access(this.source_db_version.Value))))))?1:((bool)(CoSql.Runtime.oper.lessthan((int)(CoSql.Runtime.oper.access(this.x_table_ref.Value.max_version.Value)), (int)(CoSql.Runtime.oper.access(this.version))))) ? 1 : 0)):0);
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__is_outdated__v0;} );
// Yields 1 when no exchange row was found and is_param_table is 0, then 1 when the found row's
// is_skipped is 1, then 1 when is_outdated is 1, and 0 otherwise. Reading it can force the
// exchange lookup and the is_outdated computation. Example: no match with is_param_table 1 fails
// the first two steps, and is_outdated is 0 without a row, so the result is 0.
this.is_skipped = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__is_skipped__v0 =
(CoSql.Runtime.IntBool)((CoSql.Runtime.oper.IsNull(CoSql.Runtime.oper.access(this.x_table_ref)) && ((bool)(CoSql.Runtime.oper.equals(CoSql.Runtime.oper.access(this.is_param_table), (int)(0))))?1:((!(CoSql.Runtime.oper.IsNull(CoSql.Runtime.oper.access(this.x_table_ref))))&&((bool)(CoSql.Runtime.oper.equals(CoSql.Runtime.oper.access(this.x_table_ref.Value.is_skipped), (int)(1)))))?1:((bool)(CoSql.Runtime.oper.equals(CoSql.Runtime.oper.access(this.is_outdated), (int)(1))))?1:0));
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__is_skipped__v0;} );
// Concatenates staging_table_name_prefix, "tt_", table_name, "_file" and the input file's ordinal.
// With prefix "stg_", table "orders" and ordinal 2 the name is "stg_tt_orders_file2".
// input_file_ref must be assigned before the first read, since the constructor leaves it null.
this.param_staging_table_name = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__param_staging_table_name__v0 =
(CoSql.Runtime.oper.access(__topLevel__.staging_table_name_prefix) + "tt_" + CoSql.Runtime.oper.access(this.table_name) + "_file" + CoSql.Runtime.oper.access(this.input_file_ref.ordinal).ToString());
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__param_staging_table_name__v0;} );
// Column definitions come from the top-level param_table_columns_def for this table_name and are
// computed once.
this.columns_def = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__columns_def__v0 =
(__topLevel__.param_table_columns_def(CoSql.Runtime.oper.access(this.table_name)));
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__columns_def__v0;} );
// Builds the create table statement from the staging name and columns_def, so reading it forces
// both lazy values. The text begins and ends with line breaks, and the column list sits on its own
// line inside the parentheses.
this.create_param_table_stmt = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__create_param_table_stmt__v0 =
(@"
create table " + CoSql.Runtime.oper.access(this.param_staging_table_name) + @"(
" + CoSql.Runtime.oper.access(this.columns_def) + @"
)
");
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__create_param_table_stmt__v0;} );
// input_file_ref starts null; a caller assigns it before the staging name is read.
CoSql.Runtime.oper.Assign(ref this.input_file_ref, CoSql.Runtime.oper.access((SylaLia.CdeImport.SCHEMA__cdeimport.ROW__input_file_info)(null)));
// Looks up the exchange row by table_name through find_exchange_table_info on the top-level
// cdeimport object. The Lazy caches the result, so a later change of table_name does not repeat
// the lookup.
this.x_table_ref = CoSql.Runtime.VarInit.CreateLazy(delegate() { var __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__x_table_ref__v0 =
(__topLevel__.cdeimport.find_exchange_table_info.invoke(CoSql.Runtime.oper.access(this.table_name)));
return __SylaLia_CdeImport_SCHEMA__cdeimport_ROW__cde_table_info__x_table_ref__v0;} );
}
/// <summary>
/// Dumps all twelve fields in declaration order, matching TABLE.ColumnNames. The lazy fields go
/// through the generic to_string overload that takes a Lazy.
/// </summary>
string CoSql.Runtime.IMemoryTableRow.SeparatedValues(string separator)
{
return CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.table_name))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.row_count))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.version))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.is_param_table))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.source_db_version))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<CoSql.Runtime.IntBool>(this.is_outdated))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<CoSql.Runtime.IntBool>(this.is_skipped))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<string>(this.param_staging_table_name))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<string>(this.columns_def))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<string>(this.create_param_table_stmt))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string(this.input_file_ref))
+ separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(SylaLia.CdeImport.StringConvertor.to_string<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info>(this.x_table_ref));
}
/// <summary>
/// Uses table_name as the row's key attribute.
/// </summary>
System.Collections.Generic.KeyValuePair<string, string> CoSql.Runtime.IMemoryTableRow.DefaultAttribute() 
{ 
return new System.Collections.Generic.KeyValuePair<string, string>("table_name", SylaLia.CdeImport.StringConvertor.to_string(this.table_name)); }
/// <summary>
/// HTML grid with one row per field; the lazy fields use the generic FormatDumpTableCell overload
/// that takes a Lazy.
/// </summary>
string CoSql.Runtime.IMemoryTableRow.HtmlPropertyGrid() 
{
return "<table class='propgrid'>"
+ "<tr class='propgridheader'><td>column name</td><td>value</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>table_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.table_name) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>row_count</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.row_count) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>version</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.version) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>is_param_table</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_param_table) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>source_db_version</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.source_db_version) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>is_outdated</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<CoSql.Runtime.IntBool>(this.is_outdated) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>is_skipped</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<CoSql.Runtime.IntBool>(this.is_skipped) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>param_staging_table_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<string>(this.param_staging_table_name) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>columns_def</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<string>(this.columns_def) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>create_param_table_stmt</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<string>(this.create_param_table_stmt) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>input_file_ref</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.input_file_ref) + "</td></tr>"
+ "<tr class='propgridrow'><td class='propname'>x_table_ref</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info>(this.x_table_ref) + "</td></tr>"
+ "</table>";
}
/// <summary>
/// Text form with one "(name value)" group per field in declaration order; the lazy fields go
/// through the generic to_string overload.
/// </summary>
public override string ToString()
{
return "(table_name "
+ SylaLia.CdeImport.StringConvertor.to_string(this.table_name) + ")"
+ "(row_count "
+ SylaLia.CdeImport.StringConvertor.to_string(this.row_count) + ")"
+ "(version "
+ SylaLia.CdeImport.StringConvertor.to_string(this.version) + ")"
+ "(is_param_table "
+ SylaLia.CdeImport.StringConvertor.to_string(this.is_param_table) + ")"
+ "(source_db_version "
+ SylaLia.CdeImport.StringConvertor.to_string(this.source_db_version) + ")"
+ "(is_outdated "
+ SylaLia.CdeImport.StringConvertor.to_string<CoSql.Runtime.IntBool>(this.is_outdated) + ")"
+ "(is_skipped "
+ SylaLia.CdeImport.StringConvertor.to_string<CoSql.Runtime.IntBool>(this.is_skipped) + ")"
+ "(param_staging_table_name "
+ SylaLia.CdeImport.StringConvertor.to_string<string>(this.param_staging_table_name) + ")"
+ "(columns_def "
+ SylaLia.CdeImport.StringConvertor.to_string<string>(this.columns_def) + ")"
+ "(create_param_table_stmt "
+ SylaLia.CdeImport.StringConvertor.to_string<string>(this.create_param_table_stmt) + ")"
+ "(input_file_ref "
+ SylaLia.CdeImport.StringConvertor.to_string(this.input_file_ref) + ")"
+ "(x_table_ref "
+ SylaLia.CdeImport.StringConvertor.to_string<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__exchange_table_info>(this.x_table_ref) + ")";
}            public class TABLE : CoSql.Runtime.MemoryTable<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>
            {
/// <summary>
/// Twelve column descriptors in field order, each named with a leading "@". Fields that are not
/// strings are cast to object for the object-returning getter, and lazy fields are read through
/// oper.access.
/// </summary>
public readonly CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>[] columns = new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>[]
{
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@table_name") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return CoSql.Runtime.oper.access(row.table_name); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@row_count") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.row_count)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@version") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.version)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@is_param_table") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.is_param_table)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@source_db_version") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.source_db_version)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@is_outdated") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)((CoSql.Runtime.oper.access(row.is_outdated))); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@is_skipped") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)((CoSql.Runtime.oper.access(row.is_skipped))); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@param_staging_table_name") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return CoSql.Runtime.oper.access(row.param_staging_table_name); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@columns_def") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return CoSql.Runtime.oper.access(row.columns_def); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@create_param_table_stmt") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return CoSql.Runtime.oper.access(row.create_param_table_stmt); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@input_file_ref") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.input_file_ref)); } } ,
new CoSql.Runtime.TableColumn<SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info>("@x_table_ref") { GetValue = delegate(SylaLia.CdeImport.SCHEMA__cdeimport.ROW__cde_table_info row){ return (object)(object)(CoSql.Runtime.oper.access(row.x_table_ref)); } } 
};
/// <summary>
/// Registers this table with the MemoryTable base under schema "cdeimport" as "cde_table_info".
/// </summary>
public TABLE() : base("cdeimport", "cde_table_info") 
{
}
/// <summary>
/// Returns the columns array itself rather than a copy.
/// </summary>
public CoSql.Runtime.TableColumn[] Columns() 
{  CoSql.Runtime.TableColumn[] result = this.columns;  return result; }
/// <summary>
/// Header names in the same order as SeparatedValues and the columns array, without the "@" prefix.
/// </summary>
public override string ColumnNames(string separator)
{
return "table_name"
+ separator + "row_count"
+ separator + "version"
+ separator + "is_param_table"
+ separator + "source_db_version"
+ separator + "is_outdated"
+ separator + "is_skipped"
+ separator + "param_staging_table_name"
+ separator + "columns_def"
+ separator + "create_param_table_stmt"
+ separator + "input_file_ref"
+ separator + "x_table_ref";
            }
            }
            }
            }
    }
}
