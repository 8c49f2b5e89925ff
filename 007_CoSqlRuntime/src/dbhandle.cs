/*
 * Holds one open database connection with its DBMS kind and runs statements through it. A static
 * field keeps the default handle. SqlCommandInfo carries one variant per DBMS, each with named and
 * positional text and parameters. FromCommand and ExecuteQuery choose a variant by dbms_type and
 * leave it to the IConnection to use the named or the positional form. nonquery, LOAD__nonquery
 * and ExecuteTrivialNonQuery run raw text with no parameters.
 */
namespace CoSql.Runtime
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using NLog;
	using Value = System.Int32;

	public class dbhandle
	{
		/// <summary>
		/// Shared by all callers. Whichever handle was set last is the default.
		/// </summary>
		public static dbhandle current;

		public int dbms_type;

		public readonly IConnection Connection;
		private Logger LOG = NLog.LogManager.GetCurrentClassLogger();

		public dbhandle(IConnection conn, string dbms_type, bool set_default)
		{
			Connection = conn;
			// The number chosen here, less one, selects the command variant in FromCommand and
			// ExecuteQuery, so these numbers must match the order of SqlCommandInfo.Variants.
			this.dbms_type = dbms_type.ToLower() switch
				{"mssql"  => 1,
				 "pgsql"  => 2,
				 "sqlite" => 3,
				 _        => throw new ArgumentException("Invalid DBMS type: " + dbms_type) };
			if (set_default) SetCurrent(this);
		}

		public static void SetCurrent(dbhandle h) => current = h;

		/// <summary>
		/// Replaces the values of password or pwd keys with asterisks before logging. If the string
		/// cannot be parsed, a fixed placeholder is returned so that the raw text is never logged.
		/// </summary>
		internal static string MaskConnectionString(string connString)
		{
			try
			{
				var builder = new DbConnectionStringBuilder { ConnectionString = connString };
				foreach (var key in new[] { "password", "pwd" })
					if (builder.ContainsKey(key)) builder[key] = "*****";
				return builder.ConnectionString;
			}
			catch (ArgumentException) { return "(connection string)"; }
		}

		public static int nonquery(dbhandle h, string commandText)
		{
			// Builds the command straight from the inner connection, bypassing IConnection, so the
			// 300-second ODBC timeout does not apply here.
			using var cmd = h.Connection.InnerConnection.CreateCommand();
			cmd.CommandText = commandText;
			return cmd.ExecuteNonQuery();
		}
		
		// ReSharper disable once InconsistentNaming
		public static IEnumerable<int> LOAD__nonquery(dbhandle h, string commandText)
		{
			using var cmd = h.Connection.InnerConnection.CreateCommand();
			cmd.CommandText = commandText;
			return new[] {cmd.ExecuteNonQuery()};
		}
		
		
		public static void disconnect(dbhandle h)
		{
			// Read before Dispose so that the same masked string is logged both before and after
			// closing. The static default is left pointing at this handle.
			var connString = h.Connection.InnerConnection.ConnectionString;
			h.LOG.Debug("disconnecting '{0}'", MaskConnectionString(connString));
			h.Connection.InnerConnection.Dispose();
			h.LOG.Debug("disconnected '{0}'", MaskConnectionString(connString));
		}

		public void AddParameter(DbCommand cmd, string name, object value) =>
			Connection.AddParameter(cmd, name, value);
		
		public void WithCommand(SqlCommandInfo commandInfo, Action<DbCommand> action)
		{
			// The action's result is discarded by returning a constant.
			FromCommand(commandInfo, cmd => { action(cmd); return 0; });
		}
		public T FromCommand<T>(SqlCommandInfo commandInfo, Func<DbCommand, T> action)
		{
			// dbms_type runs from 1 to 3, so the index runs from 0 to 2. Variants needs at least
			// dbms_type entries or this throws.
			var variant = commandInfo.Variants[dbms_type - 1];
			using var cmd = Connection.CreateCommand(variant.Named.Text, variant.Positional.Text);
			LOG.Trace(cmd.CommandText);
			Connection.AddParameters(cmd, variant.Named.Parameters, variant.Positional.Parameters);
			// The command is disposed when this returns, so the action must not keep it.
			return action(cmd);
		}
		public int ExecuteTrivialNonQuery(string commandText)
		{
			// The same text serves as both the named and the positional form, because no
			// parameters are bound.
			using var cmd = Connection.CreateCommand(commandText, commandText);
			return cmd.ExecuteNonQuery();
		}

		public void ExecuteNonQuery(SqlCommandInfo commandInfo) =>
			WithCommand(commandInfo, cmd => cmd.ExecuteNonQuery());

		public void ExecuteQuery(SqlCommandInfo commandInfo, Action<CoDataTable> processResult)
		{
			var variant = commandInfo.Variants[dbms_type - 1];
			using var cmd = Connection.CreateCommand(variant.Named.Text, variant.Positional.Text);
			Connection.AddParameters(cmd, variant.Named.Parameters, variant.Positional.Parameters);
			using var adapter = Connection.CreateAdapter(cmd);
			var dataTable = new System.Data.DataTable();
			LOG.Trace(cmd.CommandText);
			// Runs the query and buffers every row before the callback runs. The callback
			// therefore gets a complete in-memory table, and the command and adapter are disposed
			// only after it returns.
			adapter.Fill(dataTable);
			processResult(new CoDataTable(dataTable));
		}
	}
}
