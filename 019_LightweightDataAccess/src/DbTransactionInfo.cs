/*
 * Gives a database context that runs its work inside one open transaction. Each command is built
 * by the owning DbConnectionInfo and then enlisted in Transaction before it is handed back, so
 * statements made through Command or TempTable share the transaction until Commit, Rollback or
 * Dispose.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;

namespace LightweightDataAccess
{
	public class DbTransactionInfo : DbContext, IDisposable
	{
		public readonly DbConnectionInfo	connectionInfo;
		public readonly DbTransaction		Transaction;

		internal DbTransactionInfo (DbConnectionInfo connectionInfo, DbTransaction transaction)
		{
			this.connectionInfo	= connectionInfo;
			Transaction			= transaction;
		}
		public override EServerType ServerType	{ get { return connectionInfo.ServerType ; } }
		public void Commit ()						{ Transaction.Commit() ; }
		public void Rollback ()						{ Transaction.Rollback() ; }
		public void Dispose ()						{ Transaction.Dispose() ; }

		protected override bool useParametersPlaceholders ()
		{
			// Placeholder-style parameters are chosen only when the transaction comes from the
			// ODBC provider.
			return Transaction is OdbcTransaction ;
		}

		public override DbCommandInfo Command (string commandText)
		{
			DbCommandInfo	cmd	= connectionInfo.Command(commandText) ;
			// Setting Transaction here is what makes the command run inside this transaction
			// rather than on the bare connection.
			cmd.Command.Transaction	= Transaction ;
			return cmd ;
		}

		public override DbConnectionInfo ConnectionInfo	{ get { return connectionInfo ; } }
		public override DbTransactionInfo TransactionInfo	{ get { return this ; } }

		internal override Func<string, string> makeParamMaker ()
		{
			return connectionInfo.makeParamMaker() ;
		}

		/// <summary>
		/// Each statement built through this dispatcher gets a command that is enlisted in the
		/// transaction and flagged as TempTable, with nTimeout passed in the query options.
		/// </summary>
		public override dynamic TempTable (int nTimeout= DataExtensions.DefaultTimeout)
		{
			return new TableNameDispatcher(strTable =>
				new SqlStatementDispatcher(strTable, connectionInfo.makeParamMaker(), commandText =>
							{
								var	cmd	= connectionInfo.Command(commandText) ;
								cmd.Command.Transaction = Transaction ;
								cmd.TempTable = true ;
								return cmd ;
							}, addParameter, new QueryOptions { Timeout=nTimeout })) ;
		}
	}
}
