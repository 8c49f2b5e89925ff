/*
 * Opens a SQL Server connection through SqlClient and adapts it to IConnection for dbhandle. This
 * adapter uses the named form of each statement: CreateCommand takes the named text and
 * AddParameters binds only the named list, matching values to placeholders by name. connect always
 * records the DBMS kind as mssql.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace CoSql.Runtime
{
	public static class sqlclient
	{
		public static dbhandle connect(string conn_str, int set_default = 1)
		{
			SqlConnection conn = new(conn_str);
			var LOG = NLog.LogManager.GetCurrentClassLogger();
			LOG.Debug("connecting '{0}'", dbhandle.MaskConnectionString(conn_str));
			conn.Open();
			LOG.Debug("successfully connected '{0}'", dbhandle.MaskConnectionString(conn_str));
			return new dbhandle(new CoSqlConnection(conn), "mssql", set_default != 0);
		}
	}
	
	internal class CoSqlConnection : IConnection
	{
		private readonly SqlConnection conn;

		public CoSqlConnection(SqlConnection conn) => this.conn = conn;

		public DbConnection InnerConnection => conn;

		/// <summary>
		/// No timeout is set here, so the SqlCommand default applies rather than the 300 seconds
		/// used for ODBC.
		/// </summary>
		public DbCommand CreateCommand(string named_params_cmd, string positional_params_cmd) =>
			new SqlCommand(named_params_cmd, conn);

		public DbDataAdapter CreateAdapter(DbCommand cmd) => new SqlDataAdapter((SqlCommand) cmd);

		public void AddParameter(DbCommand cmd, string name, object value) =>
			((SqlCommand) cmd).Parameters.AddWithValue(name, value);
		
		public void AddParameters(DbCommand cmd, IList<KeyValuePair<string, object>> named_params, IList<KeyValuePair<string, object>> positional_params)
		{
			var c = ((SqlCommand) cmd);
			// Names in this list must match the placeholders in the named text. The positional
			// list is ignored.
			foreach (var pair in named_params)
			{
				c.Parameters.AddWithValue(pair.Key, pair.Value);
			}
		}
	}
}
