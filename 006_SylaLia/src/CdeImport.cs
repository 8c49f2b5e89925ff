/*
 * Reads a stream of table blocks into in-memory tables of a partial CdeImport, then hands each
 * table's data to read_table_data on dest_conn. The stream holds a database version, then repeated
 * table blocks, and each block has table info, column info and the table data. The version read is
 * stored on the matching input_file_info row. Each table is recorded in cde_table_info, its
 * columns in cde_column_info, and the columns to read in read_column_info. Reading stops when the
 * stream runs out. ROW__input_file_info is the row type for the input file table, with its
 * accessors and dump formats.
 */
using System;
using System.Linq;
using NLog;
using NExtensions;
using NData;
using NAlgorithms;
using NBuild;
using CoSql.Runtime;
using System.Collections.Generic;


namespace SylaLia {
public partial class CdeImport {

public partial class SCHEMA__cdeimport  {

public partial class ROUTINE__read_cde  {
	
	/// <summary>
	/// Reads one input file described by ifi from stream. All rows it records are shared through
	/// __topLevel__, so rows from earlier calls stay visible to the scans below.
	/// </summary>
	public void invoke(SCHEMA__cdeimport.ROW__input_file_info ifi, IO.ImportTableStream stream) {
		string input_file_name = null;
		int? input_db_version = default(int?);
		string table_name = null;
		int table_version = 0;
		int row_count = 0;
		IntBool is_param_table = default(IntBool);
		SCHEMA__cdeimport.ROW__cde_table_info current_table = null;
		;
		// Every local is reset to its empty value before the try, so any value set later comes
		// from this stream only.
		input_file_name = ((string)(CoSql.Runtime.oper.access((string)null)));
		input_db_version = ((int?)(CoSql.Runtime.oper.access(default(int?))));
		table_name = ((string)(CoSql.Runtime.oper.access((string)null)));
		table_version = (int)((int)(0));
		row_count = (int)((int)(0));
		is_param_table = ((IntBool)(CoSql.Runtime.oper.access(default(IntBool))));
		current_table = ((SCHEMA__cdeimport.ROW__cde_table_info)(CoSql.Runtime.oper.access((SCHEMA__cdeimport.ROW__cde_table_info)null)));
		// The only normal way out of the loop below is through this try: its catch turns end of
		// stream into a return.
		try {
			// If the stream is already empty, this read ends the routine before any row is
			// touched.
			CoSql.Runtime.oper.Assign<int>(ref input_db_version,(object)(cde.read_db_version(stream)));
{var TABLE_make_table_x_sig0858829259 = CoSql.Runtime.oper.LOAD__make_table<SCHEMA__cdeimport.ROW__input_file_info>(new SCHEMA__cdeimport.ROW__input_file_info[] {(SCHEMA__cdeimport.ROW__input_file_info)(CoSql.Runtime.oper.access(ifi))});
var CURSOR_make_table_x_sig0858829259 = CoSql.Runtime.CoCursor.Create(TABLE_make_table_x_sig0858829259, ()=>TABLE_make_table_x_sig0858829259.First());
CURSOR_make_table_x_sig0858829259.Cursor = CURSOR_make_table_x_sig0858829259.Table.GetEnumerator();
while (CURSOR_make_table_x_sig0858829259.Cursor.MoveNext()) {
CURSOR_make_table_x_sig0858829259.Row = CURSOR_make_table_x_sig0858829259.Cursor.Current;
CURSOR_make_table_x_sig0858829259.HasRows = true;
CURSOR_make_table_x_sig0858829259.Join = true;
// The one-row table is built from ifi, so this sets input_file_name to ifi.path.
input_file_name = ((string)(CoSql.Runtime.oper.access(CURSOR_make_table_x_sig0858829259.Row.path)));
}
}
{SCHEMA__cdeimport.ROW__input_file_info.TABLE TABLEDATA = 
__topLevel__.cdeimport.input_file_info;
// Walks the shared input_file_info table by index rather than through an enumerator, and changes
// rows in place.
var CURSOR = CoSql.Runtime.CoCursor.Create(TABLEDATA, ()=>TABLEDATA.First());
for (int trow = 0; trow < CURSOR.Table.Count; trow++) {
CURSOR.Row = CURSOR.Table[trow];
// Every row whose path equals ifi.path gets the version just read, including duplicates of that
// path; rows with other paths keep theirs.
if (CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR.Row.path))),((string)(CoSql.Runtime.oper.access(input_file_name)))))
{

CoSql.Runtime.oper.Assign<int>(ref CURSOR.Row.db_version,(object)(CoSql.Runtime.oper.access(input_db_version)));
}
}
}
// The condition is always true. Each pass reads one table block, and the loop ends only when a
// read throws.
while (CoSql.Runtime.oper.equals((int)(0),(int)(0)))
{
{var TABLE_table_info_sig01687576789 = cde.LOAD__table_info(stream);
// The table header comes from the stream. If several rows come back, the last one sets the locals.
// If none come back, the locals keep the previous pass's values.
var CURSOR_table_info_sig01687576789 = CoSql.Runtime.CoCursor.Create(TABLE_table_info_sig01687576789, ()=>TABLE_table_info_sig01687576789.First());
CURSOR_table_info_sig01687576789.Cursor = CURSOR_table_info_sig01687576789.Table.GetEnumerator();
while (CURSOR_table_info_sig01687576789.Cursor.MoveNext()) {
CURSOR_table_info_sig01687576789.Row = CURSOR_table_info_sig01687576789.Cursor.Current;
CURSOR_table_info_sig01687576789.HasRows = true;
CURSOR_table_info_sig01687576789.Join = true;
table_name = ((string)(CoSql.Runtime.oper.access(CURSOR_table_info_sig01687576789.Row.table_name)));
table_version = (int)((int)(CoSql.Runtime.oper.access((int)(CURSOR_table_info_sig01687576789.Row.version))));
row_count = (int)((int)(CoSql.Runtime.oper.access((int)(CURSOR_table_info_sig01687576789.Row.row_count))));
CoSql.Runtime.oper.Assign(ref is_param_table,CoSql.Runtime.oper.access((bool)(CURSOR_table_info_sig01687576789.Row.is_param_table)));
}
}
// Builds the table's record from the header values. The int version and row count are widened to
// long to fit the row's fields.
SCHEMA__cdeimport.ROW__cde_table_info table_row = new SCHEMA__cdeimport.ROW__cde_table_info(__topLevel__);
CoSql.Runtime.oper.Assign(ref table_row.table_name,((string)(CoSql.Runtime.oper.access(table_name))));
CoSql.Runtime.oper.Assign(ref table_row.version,((long)(CoSql.Runtime.oper.access(table_version))));
CoSql.Runtime.oper.Assign(ref table_row.row_count,((long)(CoSql.Runtime.oper.access(row_count))));
CoSql.Runtime.oper.Assign(ref table_row.is_param_table,((IntBool)(CoSql.Runtime.oper.access(is_param_table))));
// Tags the table with the file's version and with ifi, so later steps can tell which file a table
// came from.
CoSql.Runtime.oper.Assign<int>(ref table_row.source_db_version,(object)(CoSql.Runtime.oper.access(input_db_version)));
CoSql.Runtime.oper.Assign<SCHEMA__cdeimport.ROW__input_file_info>(ref table_row.input_file_ref,(object)(CoSql.Runtime.oper.access(ifi)));
SCHEMA__cdeimport.ROW__cde_table_info added_table_row = table_row;
// The row must be in cde_table_info before the scan below, because that scan looks the table up
// there by name.
__topLevel__.cdeimport.cde_table_info.Add((SCHEMA__cdeimport.ROW__cde_table_info)(CoSql.Runtime.oper.access(added_table_row)));
{
// Finds the row for table_name in the shared table. That table also holds tables from earlier
// passes and earlier files.
var TABLE_cde_table_info_x_sig02144150629 = __topLevel__.cdeimport.cde_table_info;
var CURSOR_cde_table_info_x_sig02144150629 = CoSql.Runtime.CoCursor.Create(TABLE_cde_table_info_x_sig02144150629, ()=>TABLE_cde_table_info_x_sig02144150629.First());
CURSOR_cde_table_info_x_sig02144150629.Cursor = CURSOR_cde_table_info_x_sig02144150629.Table.GetEnumerator();
while (CURSOR_cde_table_info_x_sig02144150629.Cursor.MoveNext()) {
CURSOR_cde_table_info_x_sig02144150629.Row = CURSOR_cde_table_info_x_sig02144150629.Cursor.Current;
CURSOR_cde_table_info_x_sig02144150629.HasRows = true;
CURSOR_cde_table_info_x_sig02144150629.Join = true;
if (CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR_cde_table_info_x_sig02144150629.Row.table_name))),((string)(CoSql.Runtime.oper.access(table_name)))))
{

// When more than one row has this name, the last one enumerated wins, because the assignment runs
// for each match.
CoSql.Runtime.oper.Assign<SCHEMA__cdeimport.ROW__cde_table_info>(ref current_table,(object)(CoSql.Runtime.oper.access(CURSOR_cde_table_info_x_sig02144150629.Row)));
}
}
}
{var TABLE_column_info_sig1862097486 = cde.LOAD__column_info(stream);
// Column metadata for the current block follows its table header in the stream. Each column
// becomes a cde_column_info row.
var CURSOR_column_info_sig1862097486 = CoSql.Runtime.CoCursor.Create(TABLE_column_info_sig1862097486, ()=>TABLE_column_info_sig1862097486.First());
CURSOR_column_info_sig1862097486.Cursor = CURSOR_column_info_sig1862097486.Table.GetEnumerator();
while (CURSOR_column_info_sig1862097486.Cursor.MoveNext()) {
CURSOR_column_info_sig1862097486.Row = CURSOR_column_info_sig1862097486.Cursor.Current;
CURSOR_column_info_sig1862097486.HasRows = true;
CURSOR_column_info_sig1862097486.Join = true;
// For example, a column with ordinal 3 and type code 7 is stored as 3 and 7 as long values,
// together with the current table_name.
SCHEMA__cdeimport.ROW__cde_column_info column_row = new SCHEMA__cdeimport.ROW__cde_column_info(__topLevel__);
CoSql.Runtime.oper.Assign(ref column_row.ordinal,((long)(CoSql.Runtime.oper.access((int)(CURSOR_column_info_sig1862097486.Row.ordinal)))));
CoSql.Runtime.oper.Assign(ref column_row.table_name,((string)(CoSql.Runtime.oper.access(table_name))));
CoSql.Runtime.oper.Assign(ref column_row.column_name,((string)(CoSql.Runtime.oper.access(CURSOR_column_info_sig1862097486.Row.column_name))));
CoSql.Runtime.oper.Assign(ref column_row.type_code,((long)(CoSql.Runtime.oper.access((int)(CURSOR_column_info_sig1862097486.Row.type_code)))));
// Links the column row to the table record found above, not just by name, so later code can reach
// the table directly.
CoSql.Runtime.oper.Assign<SCHEMA__cdeimport.ROW__cde_table_info>(ref column_row.table_ref,(object)(CoSql.Runtime.oper.access(current_table)));
SCHEMA__cdeimport.ROW__cde_column_info added_column_row = column_row;
__topLevel__.cdeimport.cde_column_info.Add((SCHEMA__cdeimport.ROW__cde_column_info)(CoSql.Runtime.oper.access(added_column_row)));
}
}
// is_param_table is compared with 1. A param table reads all of its columns and gets its table
// created in the destination. Any other table reads only the columns listed in
// exchange_column_info.
if (CoSql.Runtime.oper.equals(CoSql.Runtime.oper.access(is_param_table),1))
{
{SCHEMA__cdeimport.ROW__cde_column_info.TABLE TABLE_cde_column_info_c_sig1250112759 = __topLevel__.cdeimport.cde_column_info;
// Scans all recorded columns, because cde_column_info holds the columns of every table read so
// far. The name check then keeps only those of the current table.
var CURSOR_cde_column_info_c_sig1250112759 = CoSql.Runtime.CoCursor.Create(TABLE_cde_column_info_c_sig1250112759, ()=>TABLE_cde_column_info_c_sig1250112759.First());
CURSOR_cde_column_info_c_sig1250112759.Cursor = CURSOR_cde_column_info_c_sig1250112759.Table.GetEnumerator();
while (CURSOR_cde_column_info_c_sig1250112759.Cursor.MoveNext()) {
CURSOR_cde_column_info_c_sig1250112759.Row = CURSOR_cde_column_info_c_sig1250112759.Cursor.Current;
CURSOR_cde_column_info_c_sig1250112759.HasRows = true;
CURSOR_cde_column_info_c_sig1250112759.Join = true;
if (CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig1250112759.Row.table_name))),((string)(CoSql.Runtime.oper.access(table_name)))))
{
// Each matching column becomes a column to read, tied to current_table through cde_table_ref.
SCHEMA__cdeimport.ROW__read_column_info read_column_row = new SCHEMA__cdeimport.ROW__read_column_info(__topLevel__);
CoSql.Runtime.oper.Assign(ref read_column_row.table_name,((string)(CoSql.Runtime.oper.access(table_name))));
CoSql.Runtime.oper.Assign(ref read_column_row.column_name,((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig1250112759.Row.column_name))));
CoSql.Runtime.oper.Assign<SCHEMA__cdeimport.ROW__cde_table_info>(ref read_column_row.cde_table_ref,(object)(CoSql.Runtime.oper.access(current_table)));
SCHEMA__cdeimport.ROW__read_column_info added_read_column_row = read_column_row;
__topLevel__.cdeimport.read_column_info.Add((SCHEMA__cdeimport.ROW__read_column_info)(CoSql.Runtime.oper.access(added_read_column_row)));
}
}
}
{var TABLE_make_table_t_sig342903887 = CoSql.Runtime.oper.LOAD__make_table<SCHEMA__cdeimport.ROW__cde_table_info>(new SCHEMA__cdeimport.ROW__cde_table_info[] {(SCHEMA__cdeimport.ROW__cde_table_info)(CoSql.Runtime.oper.access(current_table))});
// Runs current_table's create_param_table_stmt on dest_conn. This happens before read_table_data
// is called with the same connection.
var CURSOR_make_table_t_sig342903887 = CoSql.Runtime.CoCursor.Create(TABLE_make_table_t_sig342903887, ()=>TABLE_make_table_t_sig342903887.First());
CURSOR_make_table_t_sig342903887.Cursor = CURSOR_make_table_t_sig342903887.Table.GetEnumerator();
while (CURSOR_make_table_t_sig342903887.Cursor.MoveNext()) {
CURSOR_make_table_t_sig342903887.Row = CURSOR_make_table_t_sig342903887.Cursor.Current;
CURSOR_make_table_t_sig342903887.HasRows = true;
CURSOR_make_table_t_sig342903887.Join = true;
{var TABLE_nonquery_sig342903887 = CoSql.Runtime.dbhandle.LOAD__nonquery(CoSql.Runtime.oper.access<CoSql.Runtime.dbhandle>(__topLevel__.dest_conn),((string)(CoSql.Runtime.oper.access(CURSOR_make_table_t_sig342903887.Row.create_param_table_stmt))));
var CURSOR_nonquery_sig342903887 = CoSql.Runtime.CoCursor.Create(TABLE_nonquery_sig342903887, ()=>TABLE_nonquery_sig342903887.First());
CURSOR_nonquery_sig342903887.Cursor = CURSOR_nonquery_sig342903887.Table.GetEnumerator();
while (CURSOR_nonquery_sig342903887.Cursor.MoveNext()) {
CURSOR_nonquery_sig342903887.Row = CURSOR_nonquery_sig342903887.Cursor.Current;
CURSOR_nonquery_sig342903887.Join = true;
}
}
}
}
}
else
{
{SCHEMA__cdeimport.ROW__cde_column_info.TABLE TABLE_cde_column_info_c_sig01331258206 = __topLevel__.cdeimport.cde_column_info;
// This is a nested scan, not a lookup. Each recorded column is checked against every
// exchange_column_info row.
var CURSOR_cde_column_info_c_sig01331258206 = CoSql.Runtime.CoCursor.Create(TABLE_cde_column_info_c_sig01331258206, ()=>TABLE_cde_column_info_c_sig01331258206.First());
CURSOR_cde_column_info_c_sig01331258206.Cursor = CURSOR_cde_column_info_c_sig01331258206.Table.GetEnumerator();
while (CURSOR_cde_column_info_c_sig01331258206.Cursor.MoveNext()) {
CURSOR_cde_column_info_c_sig01331258206.Row = CURSOR_cde_column_info_c_sig01331258206.Cursor.Current;
CURSOR_cde_column_info_c_sig01331258206.HasRows = true;
CURSOR_cde_column_info_c_sig01331258206.Join = true;
{SCHEMA__cdeimport.ROW__exchange_column_info.TABLE TABLE_exchange_column_info_x_sig01331258206 = __topLevel__.cdeimport.exchange_column_info;
var CURSOR_exchange_column_info_x_sig01331258206 = CoSql.Runtime.CoCursor.Create(TABLE_exchange_column_info_x_sig01331258206, ()=>TABLE_exchange_column_info_x_sig01331258206.First());
CURSOR_exchange_column_info_x_sig01331258206.Cursor = CURSOR_exchange_column_info_x_sig01331258206.Table.GetEnumerator();
while (CURSOR_exchange_column_info_x_sig01331258206.Cursor.MoveNext()) {
CURSOR_exchange_column_info_x_sig01331258206.Row = CURSOR_exchange_column_info_x_sig01331258206.Cursor.Current;
CURSOR_exchange_column_info_x_sig01331258206.HasRows = true;
// A column counts only if exchange_column_info has a row with the same table_name and column_name.
// Columns absent from it are not read.
if (CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR_exchange_column_info_x_sig01331258206.Row.table_name))),((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig01331258206.Row.table_name))))&&CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR_exchange_column_info_x_sig01331258206.Row.column_name))),((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig01331258206.Row.column_name)))))
{
CURSOR_exchange_column_info_x_sig01331258206.Join = true;
// The outer scan covers columns from all tables read so far. This check keeps only the current
// table's columns, so earlier tables are not read again.
if (CoSql.Runtime.oper.equals(((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig01331258206.Row.table_name))),((string)(CoSql.Runtime.oper.access(table_name)))))
{
SCHEMA__cdeimport.ROW__read_column_info exchange_read_column_row = new SCHEMA__cdeimport.ROW__read_column_info(__topLevel__);
CoSql.Runtime.oper.Assign(ref exchange_read_column_row.table_name,((string)(CoSql.Runtime.oper.access(table_name))));
CoSql.Runtime.oper.Assign(ref exchange_read_column_row.column_name,((string)(CoSql.Runtime.oper.access(CURSOR_cde_column_info_c_sig01331258206.Row.column_name))));
CoSql.Runtime.oper.Assign<SCHEMA__cdeimport.ROW__cde_table_info>(ref exchange_read_column_row.cde_table_ref,(object)(CoSql.Runtime.oper.access(current_table)));
SCHEMA__cdeimport.ROW__read_column_info added_exchange_read_column_row = exchange_read_column_row;
__topLevel__.cdeimport.read_column_info.Add((SCHEMA__cdeimport.ROW__read_column_info)(CoSql.Runtime.oper.access(added_exchange_read_column_row)));
}
}
}
}
}
}
}
// Reads the block's data rows from stream into dest_conn, driven by current_table. The next loop
// pass then expects the next table header.
__topLevel__.read_table_data(CoSql.Runtime.oper.access<CoSql.Runtime.dbhandle>(__topLevel__.dest_conn), stream, ((SCHEMA__cdeimport.ROW__cde_table_info)(CoSql.Runtime.oper.access(current_table))));
}
}
catch (Exception ex) {
// The match is by exact type name, so only EndOfStreamException itself ends the import quietly; a
// subclass would be rethrown. The exception can come from any read, including read_table_data in
// the middle of a table.
if (CoSql.Runtime.oper.equals(((string)(ex.GetType().FullName)),"System.IO.EndOfStreamException"))
{
// End of stream is the normal finish, and the rows added so far remain in the shared tables.
return ;
}
else
{
// Every other failure is rethrown with its stack intact, again leaving the rows added before it in
// place.
throw;
}
;
}
}
}


/// <summary>
/// One row per input file. It holds a position, the file path, and the database version that
/// read_cde fills in after reading the stream.
/// </summary>
public class ROW__input_file_info : System.IEquatable<ROW__input_file_info>, CoSql.Runtime.IMemoryTableRow {
	
	public int ordinal;
	public string path;
	public int? db_version;
	/// <summary>
	/// Uses ==, so two rows are equal only when they are the same instance; equal field values
	/// alone do not count.
	/// </summary>
	bool IEquatable<ROW__input_file_info>.Equals(ROW__input_file_info other) {
		return this==other;
	}
	
	/// <summary>
	/// The static accessors take the row as an argument, and the instance ones below read the same
	/// fields. Both pass each value through oper.access.
	/// </summary>
	public static int _ordinal(ROW__input_file_info row) { return ((int)(CoSql.Runtime.oper.access((int)(CoSql.Runtime.oper.access(row.ordinal))))); }
	public static string _path(ROW__input_file_info row) { return ((string)(CoSql.Runtime.oper.access((string)(CoSql.Runtime.oper.access(row.path))))); }
	public static int? _db_version(ROW__input_file_info row) { return ((int?)(CoSql.Runtime.oper.access((int?)(CoSql.Runtime.oper.access(row.db_version))))); }
	
	public int _ordinal() { return ((int)(CoSql.Runtime.oper.access((int)(CoSql.Runtime.oper.access(ordinal))))); }
	public string _path() { return ((string)(CoSql.Runtime.oper.access((string)(CoSql.Runtime.oper.access(path))))); }
	public int? _db_version() { return ((int?)(CoSql.Runtime.oper.access((int?)(CoSql.Runtime.oper.access(db_version))))); }
	
	/// <summary>
	/// A new row starts with ordinal 0, a null path and no db_version. It stays that way until it
	/// is assigned or updated by read_cde.
	/// </summary>
	public ROW__input_file_info(CdeImport __topLevel__) {

		CoSql.Runtime.oper.Assign(ref ordinal,((long)(CoSql.Runtime.oper.access((int)(0)))));
		CoSql.Runtime.oper.Assign(ref path,((string)(CoSql.Runtime.oper.access((string)null))));
		CoSql.Runtime.oper.Assign<int>(ref db_version,(object)(CoSql.Runtime.oper.access(default(int?))));
	}
	/// <summary>
	/// Joins the three values in column order. For example, with separator "," a row (1, "a.cde",
	/// 5) gives the cells for 1, a.cde and 5 with commas between them.
	/// </summary>
	string CoSql.Runtime.IMemoryTableRow.SeparatedValues(string separator) {
		return MemoryTable.FormatDumpTableCell((string)(StringConvertor.to_string(ordinal)))+separator+MemoryTable.FormatDumpTableCell((string)(StringConvertor.to_string(path)))+separator+MemoryTable.FormatDumpTableCell((string)(StringConvertor.to_string(db_version)));
	}
	/// <summary>
	/// ordinal serves as the row's identifying attribute, given as its name and its text value.
	/// </summary>
	KeyValuePair<string,string> CoSql.Runtime.IMemoryTableRow.DefaultAttribute() {
		return new KeyValuePair<string, string>("ordinal",StringConvertor.to_string(ordinal));
	}
	/// <summary>
	/// Builds an HTML table with a header row and one name/value row for each of the three fields.
	/// </summary>
	string CoSql.Runtime.IMemoryTableRow.HtmlPropertyGrid() {
		return "<table class='propgrid'>"+"<tr class='propgridheader'><td>column name</td><td>value</td></tr>"+"<tr class='propgridrow'><td class='propname'>ordinal</td><td class='propvalue'>"+MemoryTable.FormatDumpTableCell((int)(ordinal))+"</td></tr>"+"<tr class='propgridrow'><td class='propname'>path</td><td class='propvalue'>"+MemoryTable.FormatDumpTableCell((string)(path))+"</td></tr>"+"<tr class='propgridrow'><td class='propname'>db_version</td><td class='propvalue'>"+MemoryTable.FormatDumpTableCell((int?)(db_version))+"</td></tr>"+"</table>";
	}
	public override string ToString() {
		// The ?? "" lets a null path or db_version print as empty. For example, a new row prints
		// "(ordinal 0)(path )(db_version )".
		return "(ordinal "+(StringConvertor.to_string(ordinal)??"")+")"+"(path "+(StringConvertor.to_string(path)??"")+")"+"(db_version "+(StringConvertor.to_string(db_version)??"")+")";
	}
	
	/// <summary>
	/// The in-memory table for these rows, registered under schema "cdeimport" and name
	/// "input_file_info".
	/// </summary>
	public class TABLE : MemoryTable<ROW__input_file_info> {
		public TABLE() : base("cdeimport","input_file_info") {
		}
		
		/// <summary>
		/// Column descriptors carry an "@" prefix and read each field through oper.access, in the
		/// same order as SeparatedValues.
		/// </summary>
		public readonly TableColumn<ROW__input_file_info>[] columns = (
			new TableColumn<ROW__input_file_info>[] {(new TableColumn<ROW__input_file_info>("@ordinal")
				{GetValue = (row => (object)(CoSql.Runtime.oper.access((int)(CoSql.Runtime.oper.access(row.ordinal))))), }),(new TableColumn<ROW__input_file_info>("@path")
				{GetValue = (row => (object)(CoSql.Runtime.oper.access((string)(CoSql.Runtime.oper.access(row.path))))), }),(new TableColumn<ROW__input_file_info>("@db_version")
				{GetValue = (row => (object)(CoSql.Runtime.oper.access((int?)(CoSql.Runtime.oper.access(row.db_version))))), })}
		
		
		);
		/// <summary>
		/// Returns the same column array each time, typed as the non-generic TableColumn.
		/// </summary>
		public TableColumn[] Columns() {
			TableColumn[] t = columns;
			return t;
		}
		
		/// <summary>
		/// Names are given without the "@" prefix and in dump order. For example, with separator
		/// "," this gives "ordinal,path,db_version".
		/// </summary>
		public override string ColumnNames(string separator) {
			return "ordinal"+separator+"path"+separator+"db_version";
		}
	}
	
}
}

}
}
