using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using NExtensions;

namespace LightweightDataAccess
{
	/// <summary>
	/// Builds a command wrapper for the given SQL text.
	/// </summary>
	public delegate DbCommandInfo DMakeDbCommandInfo(string commandText);
	public delegate DbCommandInfo DMakeDbParamCommandInfo(string commandText, System.Collections.Generic.IEnumerable<object> parms);
	/// <summary>
	/// Makes a select dispatcher for one table with the given join kind.
	/// </summary>
	public delegate SelectSyntaxDispatcher<TRowResult> DSelectSyntaxDispatcherMaker<TRowResult>(string tableName, eJoin join);

	/// <summary>
	/// Base of the dynamic dispatchers: makes a command of the given type and binds the named
	/// arguments of a dynamic call as its parameters, in call order.
	/// </summary>
	public abstract class DbDispatcher : DynamicObject
	{
		protected readonly DMakeDbCommandInfo mMakeCommand ;
		protected readonly CommandType mCommandType ;
		protected readonly Func<string, string> mMakeParameter ;
		protected readonly Func<DbCommand, string, object, IDbDataParameter> mAddParameter ;
		protected readonly bool mUseParameterPlaceholders ;
		protected readonly QueryOptions options ;

		protected DbDispatcher (DMakeDbCommandInfo makeCommand, CommandType commandType, Func<string, string> makeParameter,
		                        Func<DbCommand, string, object, IDbDataParameter> addParameter, bool useParameterPlaceholders, QueryOptions options)
		{
			mMakeCommand = makeCommand ;
			mCommandType = commandType ;
			mMakeParameter = makeParameter ;
			mAddParameter = addParameter ;
			mUseParameterPlaceholders = useParameterPlaceholders ;
			this.options = options ;
		}

		protected DbCommandInfo makeCommand (InvokeMemberBinder binder, object[] args, string text)
		{
			return makeCommand(binder.CallInfo.ArgumentNames, args, text) ;
		}

		/// <summary>
		/// A stored procedure called through placeholders (ODBC) becomes a text command:
		/// "exec sp ?, ?" on SQL Server, "sp(a := ?, b := ?)" on PostgreSQL.
		/// </summary>
		protected DbCommandInfo makeCommand (IList<string> names, object[] values, string text)
		{
			var placeholders = mCommandType == CommandType.StoredProcedure && mUseParameterPlaceholders ;
			var cmd = mMakeCommand(text) ;
			cmd.Command.CommandType = placeholders ? CommandType.Text : mCommandType ;
			options.Timeout.Do(t => cmd.Command.CommandTimeout = t) ;
			for ( int i = 0 ; i < names.Count ; i++ )
				mAddParameter(cmd.Command, names[i], values[i]) ;
			if ( placeholders )
				cmd.Command.CommandText = cmd.ServerType == EServerType.PGSQL
					? "{0}({1})".With(text, names.Select(n => n + " := ?").JoinWithComma(true))
					: "exec {0} {1}".With(text, Enumerable.Repeat("?", names.Count).JoinWithComma(true)) ;
			return cmd ;
		}
	}
}
