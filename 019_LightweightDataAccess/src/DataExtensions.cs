using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FLib;
using NExtensions;

namespace LightweightDataAccess
{
	/// <summary>
	/// Runs SQL text through command makers (DMakeDbCommandInfo / DMakeDbParamCommandInfo, which
	/// take name/value pairs), builds condition formats from filter values and adapts the one SQL
	/// text written for both servers to the server at hand.
	/// </summary>
	public static class DataExtensions
	{
		public const int DefaultTimeout = 36000;

		public static readonly IDictionary<EServerType, string> MasterDatabase = new Dictionary<EServerType, string> {
			{ EServerType.MSSQL, "master" }, { EServerType.PGSQL, "postgres" } };
		public static readonly IDictionary<EServerType, IEnumerable<string>> SystemDatabases = new Dictionary<EServerType, IEnumerable<string>> {
			{ EServerType.MSSQL, new[] { "master", "model", "msdb", "tempdb" } }, { EServerType.PGSQL, new[] { "postgres", "template0", "template1" } } };

		#region Errors

		/// <summary>
		/// Provider errors leave as DbCommandException carrying the debug info.
		/// </summary>
		public static T FromHandledExceptions<T>(Func<T> func, Str debugInfo)
		{
			try { return func(); }
			catch (DbException e) { throw new DbCommandException(Str.Empty, debugInfo, e); }
		}

		/// <summary>
		/// Runs the command (DbCommand, IDbCommand or DbCommandInfo); a provider error leaves as
		/// DbCommandException with the command text, noting when the server link was lost.
		/// </summary>
		public static R DetectLostDbmsLink<C, R>(this C command, Func<C, R> func)
		{
			try { return func(command); }
			catch (DbException e)
			{
				var cmd = command as IDbCommand ?? (command as DbCommandInfo)?.Command;
				var lost = cmd?.Connection != null && cmd.Connection.State != ConnectionState.Open;
				throw new DbCommandException(cmd?.CommandText, lost ? "connection lost" : Str.Empty, e);
			}
		}

		#endregion

		#region Filter values

		/// <summary>
		/// Condition format for a filter value: {0} is the column, {1} the parameter.
		/// </summary>
		public static string MakeConditionFmt(object value)
		{
			if (value == null || value == DBNull.Value) return "{0} IS NULL";
			if (value == Not.Null) return "{0} IS NOT NULL";
			if (value is Not) return "{0} <> {1}";
			if (value is Case) return "UPPER({0}) = {1}";
			if (value is Greater) return ((Greater)value).Strict ? "{0} > {1}" : "{0} >= {1}";
			if (value is Less) return ((Less)value).Strict ? "{0} < {1}" : "{0} <= {1}";
			return "{0} = {1}";
		}

		/// <summary>
		/// The value to bind for a filter value; a Case value is bound upper-cased.
		/// </summary>
		public static object SqlValue(this object value)
		{
			if (value is Case) return ((Case)value).Value?.ToUpper();
			if (value is Greater) return ((Greater)value).Value;
			if (value is Less) return ((Less)value).Value;
			if (value is Not) return ((Not)value).Value;
			return value;
		}

		public static bool IsDbNullOrNotNull(this object value) => value == DBNull.Value || value == Not.Null;
		public static bool IsNullOrDbNullOrNotNull(this object value) => value == null || value.IsDbNullOrNotNull();

		#endregion

		#region Typed SELECT

		public static TableNameDispatcher<T> MakeTableNameDispatcher<T>(DMakeDbCommandInfo makeCommand, Func<string, string> makeParameter,
			Func<DbCommand, string, object, DbParameter> addParameter, Func<dynamic, T> convertRow, QueryOptions options) =>
			makeTableNameDispatcher(makeCommand, makeParameter, addParameter, 1, r => convertRow(r[0]), options);

		public static TableNameDispatcher<T> MakeTableNameDispatcher<T>(DMakeDbCommandInfo makeCommand, Func<string, string> makeParameter,
			Func<DbCommand, string, object, DbParameter> addParameter, Func<dynamic, dynamic, T> convertRow, QueryOptions options) =>
			makeTableNameDispatcher(makeCommand, makeParameter, addParameter, 2, r => convertRow(r[0], r[1]), options);

		public static TableNameDispatcher<T> MakeTableNameDispatcher<T>(DMakeDbCommandInfo makeCommand, Func<string, string> makeParameter,
			Func<DbCommand, string, object, DbParameter> addParameter, Func<dynamic, dynamic, dynamic, T> convertRow, QueryOptions options) =>
			makeTableNameDispatcher(makeCommand, makeParameter, addParameter, 3, r => convertRow(r[0], r[1], r[2]), options);

		public static TableNameDispatcher<T> MakeTableNameDispatcher<T>(DMakeDbCommandInfo makeCommand, Func<string, string> makeParameter,
			Func<DbCommand, string, object, DbParameter> addParameter, Func<dynamic, dynamic, dynamic, dynamic, T> convertRow, QueryOptions options) =>
			makeTableNameDispatcher(makeCommand, makeParameter, addParameter, 4, r => convertRow(r[0], r[1], r[2], r[3]), options);

		/// <summary>
		/// The columns of each table are those the converter reads, found by running it once on
		/// name collectors; table t's column C is selected as "t{t}_C".
		/// </summary>
		static TableNameDispatcher<T> makeTableNameDispatcher<T>(DMakeDbCommandInfo makeCommand, Func<string, string> makeParameter,
			Func<DbCommand, string, object, DbParameter> addParameter, int tables, Func<object[], T> convertRow, QueryOptions options)
		{
			var collectors = Enumerable.Range(0, tables).Select(_ => new PropertyNamesCollector()).ToArray();
			convertRow(collectors);
			var columns = collectors.Select((c, t) => (IDictionary<string, string>)c.InvokedPropertyNames.ToDictionary(n => n, n => "t" + t + "_" + n)).ToArray();
			options = options ?? new QueryOptions();
			DMakeDbCommandInfo makeTimedCommand = text => {
				var cmd = makeCommand(text);
				options.Timeout.Do(t => cmd.Command.CommandTimeout = t);
				return cmd;
			};
			return new TableNameDispatcher<T>((table, join) => new SelectSyntaxDispatcher<T>(
				new SelectSyntaxInfo<T>(table, 0, columns, makeParameter, makeTimedCommand, addParameter, convertRow, options),
				null, SelectSyntaxDispatcher<T>.Syntax.Select, Empty<string>.Seq, Empty<object>.Array, join));
		}

		#endregion

		#region Runners

		public static int NonQuery(this string command, DMakeDbCommandInfo makeCommand, int timeout = DefaultTimeout, Str debugInfo = default(Str)) =>
			nonQuery(() => makeCommand(command), timeout, debugInfo);

		public static int NonQuery(this string command, DMakeDbParamCommandInfo makeCommand, int timeout = DefaultTimeout, params object[] varList) =>
			nonQuery(() => makeCommand(command, varList), timeout, Str.Empty);

		public static int NonQuery(this string command, DMakeDbParamCommandInfo makeCommand, int timeout, IEnumerable<object> nameValuePairs, Str debugInfo = default(Str)) =>
			nonQuery(() => makeCommand(command, nameValuePairs), timeout, debugInfo);

		/// <summary>
		/// A negative timeout keeps the provider's default.
		/// </summary>
		static int nonQuery(Func<DbCommandInfo> makeCommand, int timeout, Str debugInfo)
		{
			using (var cmd = makeCommand())
			{
				if (timeout >= 0)
					cmd.Command.CommandTimeout = timeout;
				return FromHandledExceptions(() => cmd.DetectLostDbmsLink(c => c.Command.ExecuteNonQuery()), debugInfo);
			}
		}

		public static object Scalar(this string command, DMakeDbCommandInfo makeCommand)
		{
			using (var cmd = makeCommand(command))
				return cmd.ExecuteScalar();
		}

		public static object Scalar2(this string command, DMakeDbParamCommandInfo makeCommand, params object[] parameters)
		{
			using (var cmd = makeCommand(command, parameters))
				return cmd.ExecuteScalar();
		}

		public static int ScalarInt(this string command, DMakeDbCommandInfo makeCommand) => Convert.ToInt32(command.Scalar(makeCommand));

		/// <summary>
		/// Rows are read lazily: the command runs on each enumeration and the row is valid only
		/// inside the function. The converter of the form without parameters takes IDataReader, so
		/// that a method group convertible to both makers picks the other form.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbCommandInfo command, Func<IDataReader, T> function) =>
			read(() => command(query), CommandBehavior.Default, (row, n) => function(row));

		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbParamCommandInfo command, Func<IDataRecord, T> function, params object[] parameters) =>
			read(() => command(query, parameters), CommandBehavior.Default, (row, n) => function(row));

		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbParamCommandInfo command, Func<IDataRecord, T> function, IEnumerable<object> parameters) =>
			read(() => command(query, parameters), CommandBehavior.Default, (row, n) => function(row));

		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbParamCommandInfo command, Func<IDataRecord, int, T> function, params object[] parameters) =>
			read(() => command(query, parameters), CommandBehavior.Default, function);

		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbParamCommandInfo command, Func<IDataRecord, int, T> function, IEnumerable<object> parameters) =>
			read(() => command(query, parameters), CommandBehavior.Default, function);

		public static IEnumerable<T> ToEnumerable<T>(this string query, DMakeDbParamCommandInfo command, CommandBehavior behavior, Func<IDataRecord, T> function, params object[] parameters) =>
			read(() => command(query, parameters), behavior, (row, n) => function(row));

		static IEnumerable<T> read<T>(Func<DbCommandInfo> makeCommand, CommandBehavior behavior, Func<IDataReader, int, T> function)
		{
			using (var cmd = makeCommand())
			using (var reader = cmd.ExecuteReader(behavior))
				for (int n = 0; reader.Read(); n++)
					yield return function(reader, n);
		}

		/// <summary>
		/// The field values of the current row; without withDbNull a NULL gives null.
		/// </summary>
		public static IEnumerable<object> ToEnumerable(this IDataRecord record, bool withDbNull) =>
			Enumerable.Range(0, record.FieldCount).Select(i => withDbNull || !record.IsDBNull(i) ? record.GetValue(i) : null).ToArray();

		/// <summary>
		/// Rows as dynamic records (record.Column, NULL as null); one record object serves all rows.
		/// </summary>
		public static IEnumerable<dynamic> ToDynamicEnumerable(this string command, DbContext context) => readDynamic(() => context.Command(command));

		public static IEnumerable<T> ToDynamicEnumerable<T>(this string command, DMakeDbParamCommandInfo makeCommand, Func<dynamic, T> convert, params object[] parameters) =>
			readDynamic(() => makeCommand(command, parameters)).Select(row => convert(row));

		public static IEnumerable<T> ToDynamicEnumerable<T>(this string command, DMakeDbParamCommandInfo makeCommand, Func<dynamic, T> convert, IEnumerable<object> parameters) =>
			readDynamic(() => makeCommand(command, parameters)).Select(row => convert(row));

		static IEnumerable<DynamicDataRecord> readDynamic(Func<DbCommandInfo> makeCommand)
		{
			using (var cmd = makeCommand())
			using (var record = new DynamicDataRecord(cmd.ExecuteReader()))
				while (record.Read())
					yield return record;
		}

		#endregion

		#region Temporary tables and triggers

		static EServerType serverType(DMakeDbCommandInfo makeCommand)
		{
			using (var cmd = makeCommand(string.Empty))
				return cmd.ServerType;
		}

		/// <summary>
		/// A temporary table is "#name" on SQL Server and a TEMP table on PostgreSQL.
		/// </summary>
		public static int CreateTempTable(this string tableName, bool isTemporary, string columnsDefinition, DMakeDbCommandInfo command)
		{
			var pg = serverType(command) == EServerType.PGSQL;
			return "CREATE {0}TABLE {1}{2} ({3})".With(isTemporary && pg ? "TEMP " : "", isTemporary && !pg ? "#" : "", tableName, columnsDefinition).NonQuery(command);
		}

		/// <summary>
		/// With isTemporary the name gets SQL Server's "#"; a name given with "#" is looked up in tempdb.
		/// </summary>
		public static int DropTempTableIfExists(this string tableName, bool isTemporary, DMakeDbCommandInfo command)
		{
			if (serverType(command) == EServerType.PGSQL)
				return "DROP TABLE IF EXISTS {0}".With(tableName).NonQuery(command);
			var name = (isTemporary ? "#" : "") + tableName;
			return "if object_id('{0}{1}') is not null drop table {1}".With(name.StartsWith("#") ? "tempdb.." : "", name).NonQuery(command);
		}

		public static int DropTriggerIfExists(this string tableName, string triggerName, DMakeDbCommandInfo command) =>
			(serverType(command) == EServerType.PGSQL
				? "DROP TRIGGER IF EXISTS {0} ON {1}"
				: "if object_id('{0}', 'TR') is not null drop trigger {0}").With(triggerName, tableName).NonQuery(command);

		#endregion

		#region Dialect

		static readonly Regex sDialectBlock = new Regex(@"--/\*ms\b|/\*pg\b");
		static readonly Regex sPgTokens = new Regex(@"(?<keep>'(?:[^']|'')*'|""(?:[^""]|"""")*""|\$(?<tag>[A-Za-z_]*)\$[\s\S]*?\$\k<tag>\$|--[^\n]*|/\*[\s\S]*?\*/)|(?<![\w@])@(?<var>[A-Za-z_]\w*)|#(?=[A-Za-z_])|(?<![\w\])])\[(?<name>[A-Za-z_][\w ]*)\]|(?<q>\?)");

		/// <summary>
		/// The code writes one SQL text for both servers: "--/*ms … */" holds SQL Server text (a
		/// line comment there, so it runs), "/*pg … */" PostgreSQL text (a comment on SQL Server).
		/// The block of the other server goes, and of this server's block only the text stays
		/// (the closing "--*/" leaves a harmless "--"). Blocks may hold nested comments. On
		/// PostgreSQL, outside string literals, quoted identifiers and dollar-quoted bodies, temp
		/// tables lose "#" (#tt_X -> tt_X) and variables "@" (@now -> now; parameters there are
		/// ":name"), and with needsAutoquoting T-SQL's [Name] becomes "name". The second flag is
		/// kept for callers and has no effect.
		/// </summary>
		public static string AdaptSyntax(this string sql, EServerType serverType, bool needsAutoquoting = false, bool reserved = false) =>
			adaptSyntax(sql, serverType, needsAutoquoting, null, null);

		/// <summary>
		/// AdaptSyntax that also hands each "@name" marker and each "?" placeholder found on
		/// PostgreSQL to the given functions, which return their text in the command.
		/// </summary>
		internal static string adaptSyntax(string sql, EServerType serverType, bool needsAutoquoting, Func<string, string> marker, Func<string> placeholder)
		{
			var pg = serverType == EServerType.PGSQL;
			var sb = new StringBuilder();
			int pos = 0;
			for (var m = sDialectBlock.Match(sql); m.Success; m = sDialectBlock.Match(sql, pos))
			{
				int end = commentEnd(sql, m.Index + m.Length - 4);
				sb.Append(sql, pos, m.Index - pos);
				if ((m.Value == "/*pg") == pg)
					sb.Append(sql, m.Index + m.Length, Math.Max(0, end - 2 - m.Index - m.Length));
				pos = end;
			}
			sb.Append(sql, pos, sql.Length - pos);
			if (!pg)
				return sb.ToString();
			return sPgTokens.Replace(sb.ToString(), t =>
				t.Groups["keep"].Success || t.Groups["name"].Success && !needsAutoquoting ? t.Value
				: t.Groups["name"].Success ? "\"" + t.Groups["name"].Value.ToLower() + "\""
				: t.Groups["var"].Success ? (marker?.Invoke(t.Groups["var"].Value) ?? t.Groups["var"].Value)
				: t.Groups["q"].Success ? (placeholder?.Invoke() ?? t.Value) : "");
		}

		/// <summary>
		/// The index after the "*/" closing the comment opened at start, nested comments counted.
		/// </summary>
		static int commentEnd(string sql, int start)
		{
			for (int i = start, depth = 0; i < sql.Length - 1; i++)
			{
				if (sql[i] == '/' && sql[i + 1] == '*') { depth++; i++; }
				else if (sql[i] == '*' && sql[i + 1] == '/') { i++; if (--depth == 0) return i + 1; }
			}
			return sql.Length;
		}

		#endregion
	}
}
