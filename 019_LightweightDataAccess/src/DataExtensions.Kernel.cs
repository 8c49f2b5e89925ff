using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NExtensions;

namespace LightweightDataAccess
{
	public partial class DbConnectionInfo
	{
		// Completes a procedure name into the call text NonQuery runs: "exec name" / "select name()".
		public string SpSuffix => ServerType == EServerType.PGSQL ? "()" : "";
	}

	// Runners the kernel (003) calls on a connection.
	public static class KernelDataExtensions
	{
		public static int NonQuery(this DbConnectionInfo conn, string sql) => sql.NonQuery(conn.CommandBy());

		// Runs sql, or without it the procedure call in the command's text, and returns the open reader.
		public static IDataReader NonQuery(this DbConnectionInfo conn, DbCommandInfo command, string sql, IEnumerable<object> args)
		{
			command.CommandText = sql != null ? sql.AdaptSyntax(conn.ServerType) : (conn.ServerType == EServerType.PGSQL ? "select " : "exec ") + command.CommandText;
			addArgs(command, args);
			return command.ExecuteReader();
		}

		public static IEnumerable<T> Query<T>(this DbConnectionInfo conn, string sql, DbCommandInfo command, IEnumerable<object> args, Func<IDataRecord, T> convert)
		{
			command.CommandText = sql.AdaptSyntax(conn.ServerType);
			addArgs(command, args);
			using (command)
			using (var reader = command.ExecuteReader())
				while (reader.Read())
					yield return convert(reader);
		}

		public static void Fill2<T>(this DbConnectionInfo conn, string sql, Func<IDataRecord, T> rows, Action<IEnumerable<T>> Fill) =>
			Fill(sql.ToEnumerable(conn.Command, rows).ToList());

		public static IEnumerable<T> FromSqlScript<T>(this DbConnectionInfo conn, string sql, Func<dynamic, T> convert) =>
			sql.ToDynamicEnumerable(conn.Command, convert);

		// Rows of a two-column query as a map from the first column to the second.
		public static Dictionary<string, string> LoadTestQuery(this DbConnectionInfo conn, string query) =>
			query.ToEnumerable(conn.Command, r => new KeyValuePair<string, string>(r.GetString(0), r.IsDBNull(1) ? null : r.GetValue(1).ToString()))
				.ToDictionary(kv => kv.Key, kv => kv.Value);

		static void addArgs(DbCommandInfo command, IEnumerable<object> args)
		{
			var a = args.ToArray();
			for (int i = 0; i + 1 < a.Length; i += 2)
				command.AddParameter(a[i].ToString(), a[i + 1]);
		}
	}
}
