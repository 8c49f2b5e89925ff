/*
 * Wraps a DbConnection together with the server type its SQL is written for, and keeps a
 * process-wide chain of open connections so code can reach the latest one through Current. Open
 * pushes this instance onto the chain by remembering the previous current one. Close pops it only
 * while it is still current, so connections should be closed in the reverse order they were
 * opened. Command rewrites text for the server type, and makeParamMaker and TempTable give
 * generated SQL placeholders that match the provider.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using Npgsql;

namespace LightweightDataAccess
{
	/// <summary>
	/// A connection with the server type its SQL is written for. Commands made here have their
	/// text adapted to that server (AdaptSyntax). The last connection opened and not yet closed is
	/// the Current one.
	/// </summary>
	public partial class DbConnectionInfo : DbContext, IDisposable
	{
		public readonly DbConnection Connection ;
		private readonly EServerType mServerType ;
		/// <summary>
		/// Static, so there is one value shared by every instance in the process; it stays null
		/// until some instance is opened.
		/// </summary>
		private static DbConnectionInfo sCurrent ;
		private DbConnectionInfo mPrevious ;

		public DbConnectionInfo (DbConnection connection, EServerType serverType)
		{
			Connection = connection ;
			mServerType = serverType ;
		}

		/// <summary>
		/// The delegate receives null when no connection has been opened, or when all opened ones
		/// have been closed.
		/// </summary>
		public static T Current<T> (Func<DbConnectionInfo, T> func)	{ return func(sCurrent) ; }
		public static void Current (Action<DbConnectionInfo> action)	{ action(sCurrent) ; }

		public string ConnectionString	{ get { return Connection.ConnectionString ; } set { Connection.ConnectionString = value ; } }
		public ConnectionState State	{ get { return Connection.State ; } }
		public eDbClient DbClient
		{
			get
			{
				return Connection is OdbcConnection ? eDbClient.Odbc : Connection is OleDbConnection ? eDbClient.OleDb
					: Connection is SqlConnection ? eDbClient.SqlClient : eDbClient.Npgsql ;
			}
		}
		/// <summary>
		/// For example, "15.00.2000" gives {15, 0, 2000}; int.Parse throws if any part is not
		/// numeric.
		/// </summary>
		public int[] ServerVersion		{ get { return Connection.ServerVersion.Split('.').Select(int.Parse).ToArray() ; } }

		public void Open ()
		{
			Connection.Open() ;
			// The old current connection is saved before being replaced, so that Close can restore
			// it.
			mPrevious = sCurrent ;
			sCurrent = this ;
		}
		public void Close ()
		{
			// The previous connection is restored only when this one is still on top; closing out
			// of order leaves Current unchanged.
			if ( sCurrent == this )
				sCurrent = mPrevious ;
			Connection.Close() ;
		}
		public void Dispose ()
		{
			// Closes first so that Current is restored before the underlying connection is
			// disposed.
			Close() ;
			Connection.Dispose() ;
		}

		public DbCommand CreateCommand ()	{ return Connection.CreateCommand() ; }
		public DbTransactionInfo BeginTransaction ()	{ return new DbTransactionInfo(this, Connection.BeginTransaction()) ; }
		public DbTransactionInfo BeginTransaction (IsolationLevel isolationLevel)	{ return new DbTransactionInfo(this, Connection.BeginTransaction(isolationLevel)) ; }

		public override DbCommandInfo Command (string commandText)
		{
			var cmd = Connection.CreateCommand() ;
			cmd.CommandText = commandText.AdaptSyntax(mServerType) ;
			return new DbCommandInfo(this, cmd) ;
		}
		public DbCommandInfo CommandInfo (string commandText)	{ return Command(commandText) ; }
		/// <summary>
		/// Returns the Command method itself as a DMakeDbCommandInfo delegate, so callers build
		/// commands through it later.
		/// </summary>
		public DMakeDbCommandInfo CommandBy ()	{ return Command ; }

		public override EServerType ServerType	{ get { return mServerType ; } }
		public override DbConnectionInfo ConnectionInfo	{ get { return this ; } }
		public override DbTransactionInfo TransactionInfo	{ get { return null ; } }
		protected override bool useParametersPlaceholders ()	{ return Connection is OdbcConnection ; }

		/// <summary>
		/// Placeholders in generated SQL: positional for ODBC and OLE DB, ":name" for Npgsql (AdaptSyntax
		/// drops "@" on PostgreSQL), "@name" for SqlClient.
		/// </summary>
		internal override Func<string, string> makeParamMaker ()
		{
			// For a parameter named IdObject this gives "?" for ODBC and OLE DB, ":idobject" for
			// Npgsql (lower-cased), and "@IdObject" otherwise.
			if ( Connection is OdbcConnection || Connection is OleDbConnection )
				return name => "?" ;
			if ( Connection is NpgsqlConnection )
				return name => ":" + name.ToLower() ;
			return name => "@" + name ;
		}

		public override dynamic TempTable (int nTimeout = DataExtensions.DefaultTimeout)
		{
			// Each table name gives a statement dispatcher whose commands are flagged TempTable
			// and run with nTimeout.
			return new TableNameDispatcher(strTable =>
				new SqlStatementDispatcher(strTable, makeParamMaker(), commandText =>
							{
								var	cmd	= Command(commandText) ;
								cmd.TempTable = true ;
								return cmd ;
							}, addParameter, new QueryOptions { Timeout = nTimeout })) ;
		}
	}
}
