/*
 * The constructor must run first. It fills the column types, the exchange tables and their columns
 * from the exchange XML, and the fixed key substitution columns. read_cde then adds one
 * input_file_info row per file and drives the reading routine. The other members build column
 * definitions and value readers from this metadata and copy a table's rows into its staging table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using CoSql.Runtime;
using NExtensions;
using SyleVik;
using SylaLia.IO;

namespace SylaLia
{
	/// <summary>
	/// Reads CDE files into staging tables of dest_conn: the cdeimport tables describe the exchange
	/// (exchange_*), the files read (input_file_info, cde_*) and the columns kept (read_column_info).
	/// </summary>
	public partial class CdeImport
	{
		public readonly SCHEMA__cdeimport cdeimport;
		public readonly dbhandle dest_conn;
		public readonly string staging_table_name_prefix;
		public readonly int? exchange_version;
		readonly HashSet<string> createdTables = new HashSet<string>();

		public CdeImport(dbhandle dest_conn, XElement xExchange, string staging_table_name_prefix)
		{
			this.dest_conn = dest_conn;
			this.staging_table_name_prefix = staging_table_name_prefix;
			exchange_version = xExchange.Int("version");
			cdeimport = new SCHEMA__cdeimport(this);
			// Adds one row per value of the column data type enum, with SqlType entries 0 and 1 as
			// the mssql and pgsql names.
			foreach (DataExchangeColumn.EColumnDataType code in Enum.GetValues(typeof(DataExchangeColumn.EColumnDataType)))
			{
				var type = DataExchangeColumnType.FromDataTypeCode((int)code);
				cdeimport.cde_column_type.Add(new SCHEMA__cdeimport.ROW__cde_column_type(this) {
					type_code = (int)code, mssql_name = type.SqlType[0], pgsql_name = type.SqlType[1], sqldb_type = (int)type.SqlDbType, exchange_type = type.XmlType });
			}
			foreach (var xt in xExchange.Elements("tables").Elements("table"))
			{
				cdeimport.exchange_table_info.Add(new SCHEMA__cdeimport.ROW__exchange_table_info(this) {
					table_name = xt.name(), is_param_table = new IntBool(xt.extended()), max_version = xt.SafeInt("maxVersion").Select(v => (int?)v, null),
					is_disabled = new IntBool(XExchange.IsDisabled(xt)) });
				foreach (var xc in XExchange.ActualColumns(xt))
					cdeimport.exchange_column_info.Add(new SCHEMA__cdeimport.ROW__exchange_column_info(this) {
						table_name = xt.name(), column_name = xc.name(), exchange_data_type = xc.Str("type"), is_primary_key = new IntBool(xc.primary()),
						is_nullable = new IntBool(xc.Int("nullable", 1) != 0), default_value_sql = xc.Str("default", "null"),
						references_table = xc.Str("references", null) });
			}
			// Every staging table gets these six columns. Names starting with is_ are NOT NULL
			// with default 0, and the rest are nullable with default null. Example:
			// is_key_conflict becomes NOT NULL DEFAULT 0.
			foreach (var k in new[] { "idNew", "idNewIdentity", "idNewKey", "is_identity_conflict", "is_key_conflict", "idParentNew" })
				cdeimport.key_substitution_column.Add(new SCHEMA__cdeimport.ROW__key_substitution_column(this) {
					column_name = k, exchange_data_type = "int", is_nullable = new IntBool(!k.StartsWith("is_")), default_value_sql = k.StartsWith("is_") ? "0" : "null" });
		}

		/// <summary> Reads the files in order; each gets its input_file_info row. </summary>
		public void read_cde(IEnumerable<string> paths)
		{
			foreach (var path in paths)
			{
				// Ordinals are 1-based and keep counting across calls: after one earlier file, two
				// more get 2 and 3.
				var ifi = new SCHEMA__cdeimport.ROW__input_file_info(this) { ordinal = cdeimport.input_file_info.Count + 1, path = path };
				cdeimport.input_file_info.Add(ifi);
				// Iter enumerates the sequence to its end, so each file is fully processed before
				// the next starts.
				cde.LOAD__with_cde_stream(ifi, cdeimport.read_cde.invoke).Iter();
			}
		}

		string type_name(SCHEMA__cdeimport.ROW__cde_column_type type)
		{
			// dbms_type 2 picks pgsql_name; any other value picks mssql_name.
			return dest_conn.dbms_type == 2 ? type.pgsql_name : type.mssql_name;
		}

		public Type clr_type(int type_code) { return DataExchangeColumnType.FromDataTypeCode(type_code).SystemType; }

		/// <summary> Reads a value whose presence byte has been read. </summary>
		public DStreamReader reader(int type_code) { return (s, v) => DataExchangeColumnType.FromDataTypeCode(type_code).mReadStream(s, v); }

		/// <summary>
		/// The type is looked up by code on every call of the returned delegate, not once.
		/// </summary>
		public DValueGetter value_getter(int type_code) { return (r, n, v) => DataExchangeColumnType.FromDataTypeCode(type_code).GetValue(r, n, v); }

		/// <summary> Staging columns of an exchange table: its columns, then the key substitution columns. </summary>
		public string columns_def(string table_name)
		{
			// Exchange columns are always nullable and unquoted; the key columns follow, typed by
			// exchange type name. Example: idNew becomes idNew, the int type name, then NULL
			// DEFAULT null. Lines are joined with a comma and CRLF.
			return cdeimport.exchange_column_info.Where(c => c.table_name == table_name && !c.is_disabled)
				.Select(c => "{0} {1} NULL".With(c.column_name, type_name(c.type_ref.Value)))
				.Concat(cdeimport.key_substitution_column.Select(k => "{0} {1} {2}NULL DEFAULT {3}".With(
					k.column_name, type_name(cdeimport.find_cde_column_type2.invoke(k.exchange_data_type)), k.is_nullable ? "" : "NOT ", k.default_value_sql)))
				.JoinWith(",\r\n");
		}

		/// <summary> Staging columns of a parameter table: every column its file lists. </summary>
		public string param_table_columns_def(string table_name)
		{
			// Names are double-quoted, matching the quoted names in the INSERT for parameter
			// tables.
			return cdeimport.cde_column_info.Where(c => c.table_name == table_name)
				.Select(c => "\"{0}\" {1} NULL".With(c.column_name, type_name(c.type_ref.Value))).JoinWith(",\r\n");
		}

		public int primary_key_column_count(string table_name)
		{
			return cdeimport.exchange_column_info.Count(c => c.table_name == table_name && c.is_primary_key);
		}

		public IntBool single_pk_column_is_ref(string table_name)
		{
			// True when any primary-key column of the table references another table; the key
			// column count is not checked.
			return new IntBool(cdeimport.exchange_column_info.Any(c => c.table_name == table_name && c.is_primary_key && c.references_table != null));
		}

		/// <summary> Reads the table's rows; kept tables get them inserted into their staging table. </summary>
		public void read_table_data(dbhandle h, ImportTableStream stream, SCHEMA__cdeimport.ROW__cde_table_info table)
		{
			var columns = cdeimport.cde_column_info.Where(c => c.table_ref == table).OrderBy(c => c.ordinal).ToList();
			var rows = new ImportTableStreamReader2(stream, table, columns);
			if (table.is_skipped.Value)
			{
				// A skipped table's row_count records are still consumed, so the stream is left at
				// the next table.
				for (int i = 0; i < table.row_count; i++)
					rows.SkipRecord();
				return;
			}
			var target = table.is_param_table ? table.param_staging_table_name.Value : table.x_table_ref.Value.staging_table_name.Value;
			// HashSet.Add returns false for a name seen before, so each staging table is created
			// once per CdeImport; parameter staging tables are not created here.
			if (!table.is_param_table && createdTables.Add(target))
				dbhandle.nonquery(h, table.x_table_ref.Value.create_table_stmt.Value);
			// First throws InvalidOperationException if a read column has no matching file column.
			var read = cdeimport.read_column_info.Where(r => r.cde_table_ref == table).Select(r => columns.First(c => c.column_name == r.column_name)).ToList();
			var insert = "INSERT INTO " + target + " (" + read.Select(c => table.is_param_table ? c.column_name.Quote() : c.column_name).JoinWithComma(true) + ") VALUES ({0})";
			// Both command texts go to CreateCommand: one with named markers @p0, @p1 and so on,
			// and one with a question mark per column.
			using (var cmd = h.Connection.CreateCommand(insert.With(read.Select((c, i) => "@p" + i).JoinWithComma(true)), insert.With(read.Select(c => "?").JoinWithComma(true))))
				while (rows.Read())
				{
					// Parameters are rebound for each row, and values are taken by ordinal minus
					// one.
					cmd.Parameters.Clear();
					for (int i = 0; i < read.Count; i++)
						h.AddParameter(cmd, "@p" + i, rows.GetValue(read[i].ordinal - 1));
					cmd.ExecuteNonQuery();
				}
		}

		public static class StringConvertor
		{
			/// <summary>
			/// Null gives null. The Lazy overload forces the value only when the Lazy itself is not
			/// null.
			/// </summary>
			public static string to_string(object value) { return value == null ? null : value.ToString(); }
			public static string to_string<T>(Lazy<T> value) { return value == null ? null : to_string(value.Value); }
		}

		public partial class SCHEMA__cdeimport
		{
			public readonly ROW__input_file_info.TABLE input_file_info = new ROW__input_file_info.TABLE();
			public readonly ROW__cde_table_info.TABLE cde_table_info = new ROW__cde_table_info.TABLE();
			public readonly ROW__cde_column_info.TABLE cde_column_info = new ROW__cde_column_info.TABLE();
			public readonly ROW__read_column_info.TABLE read_column_info = new ROW__read_column_info.TABLE();
			public readonly ROW__cde_column_type.TABLE cde_column_type = new ROW__cde_column_type.TABLE();
			public readonly ROW__exchange_table_info.TABLE exchange_table_info = new ROW__exchange_table_info.TABLE();
			public readonly ROW__exchange_column_info.TABLE exchange_column_info = new ROW__exchange_column_info.TABLE();
			public readonly ROW__key_substitution_column.TABLE key_substitution_column = new ROW__key_substitution_column.TABLE();
			public readonly ROUTINE__read_cde read_cde;
			public readonly ROUTINE<string, ROW__exchange_table_info> find_exchange_table_info;
			public readonly ROUTINE<string, ROW__cde_column_type> find_cde_column_type2;

			/// <summary>
			/// The find routines close over this instance's tables, so they see rows added later.
			/// </summary>
			public SCHEMA__cdeimport(CdeImport __topLevel__)
			{
				read_cde = new ROUTINE__read_cde(__topLevel__);
				// FirstOrDefault returns null when no row matches; with duplicate names, the first
				// row added wins.
				find_exchange_table_info = new ROUTINE<string, ROW__exchange_table_info>(name => exchange_table_info.FirstOrDefault(t => t.table_name == name));
				find_cde_column_type2 = new ROUTINE<string, ROW__cde_column_type>(type => cde_column_type.FirstOrDefault(t => t.exchange_type == type));
			}

			public ROW__cde_column_type find_cde_column_type(int type_code)
			{
				return cde_column_type.FirstOrDefault(t => t.type_code == type_code);
			}

			public class ROUTINE<TArg, TResult>
			{
				readonly Func<TArg, TResult> function;
				public ROUTINE(Func<TArg, TResult> function) { this.function = function; }
				public TResult invoke(TArg arg) { return function(arg); }
			}

			public partial class ROUTINE__read_cde
			{
				readonly CdeImport __topLevel__;
				public ROUTINE__read_cde(CdeImport __topLevel__) { this.__topLevel__ = __topLevel__; }
			}
		}
	}
}
