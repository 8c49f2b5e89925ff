/*
 * Opens an ODBC connection and adapts it to IConnection, which dbhandle uses to build commands,
 * data adapters and parameters. ODBC binds parameters by position, so this adapter uses only the
 * positional form of each statement: CreateCommand ignores the named text, and AddParameters
 * ignores the named list.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;

namespace CoSql.Runtime
{
	public static class OdbcDatabase
	{
		/// <summary>
		/// The connection is opened before the handle is built, so a failed open throws and no
		/// handle exists. Any nonzero set_default makes the new handle the process-wide default.
		/// </summary>
		public static dbhandle connect(string conn_str, string dbms_type = "mssql", int set_default = 1)
		{
			OdbcConnection conn = new(conn_str);
			var LOG = NLog.LogManager.GetCurrentClassLogger();
			LOG.Debug("connecting '{0}'", dbhandle.MaskConnectionString(conn_str));
			conn.Open();
			LOG.Debug("successfully connected '{0}'", dbhandle.MaskConnectionString(conn_str));
			return new dbhandle(new CoOdbcConnection(conn), dbms_type, set_default != 0);
		}
	}
	
	public class CoOdbcConnection : IConnection
	{
		private readonly OdbcConnection conn;

		public CoOdbcConnection(OdbcConnection conn) => this.conn = conn;

		public DbConnection InnerConnection => conn;

		/// <summary>
		/// The timeout is given in seconds.
		/// </summary>
		public DbCommand CreateCommand(string named_params_cmd, string positional_params_cmd) => 
			new OdbcCommand(positional_params_cmd, conn) { CommandTimeout = 300 };
		
		public DbDataAdapter CreateAdapter(DbCommand cmd) => new OdbcDataAdapter((OdbcCommand) cmd);
		
		public void AddParameter(DbCommand cmd, string name, object value) => ((OdbcCommand)cmd).Parameters.AddWithValue(name, value);

		public void AddParameters(DbCommand cmd, IList<KeyValuePair<string, object>> named_params, IList<KeyValuePair<string, object>> positional_params)
		{
			var c = ((OdbcCommand) cmd);
			// List order must match the order of the placeholders in the positional text, because
			// ODBC matches values by position, not by name.
			foreach (var pair in positional_params)
			{
				c.Parameters.AddWithValue(pair.Key, pair.Value);
			}
		}
	}
}
