/*
 * Runs a statement that returns a single value, through dynamic calls. Where(...) with named
 * arguments returns a new dispatcher that holds the conditions and their parameters, and Go()
 * builds the command, adds a WHERE clause when there are conditions, runs ExecuteScalar and
 * returns the value. Any other member name fails the dynamic bind.
 */
using System ;
using System.Linq ;
using System.Dynamic ;
using System.Collections.Generic ;
using System.Data ;
using System.Data.Common ;

using FLib ;
using NExtensions ;
using NLog ;

namespace LightweightDataAccess
{
	public class dispScalar : DbDispatcher
	{
		public	dispScalar (Func<DbCommandInfo,Str>	statement, Func<string,string> makeParameter, DMakeDbCommandInfo makeCommand, Func<DbCommand,string,object,IDbDataParameter>	addParameter, QueryOptions options)
				: base(makeCommand, CommandType.Text, makeParameter, addParameter, false, options)
		{
			mStatement	= statement ;
		}

		public override bool TryInvokeMember (InvokeMemberBinder binder, object[] args, out object result)
		{
			// Names are upper-cased, so Where, where and WHERE are treated the same.
			switch ( binder.Name.ToUpper() )
			{
				case "WHERE" :
					// The new dispatcher holds only this call's conditions, so they replace any
					// earlier ones. For Where(id: 5, name: null), both columns get conditions, but
					// only idWhere with value 5 becomes a parameter.
					result	= new dispScalar(mStatement, mMakeParameter, mMakeCommand, mAddParameter, options)
								{
									where		= binder.CallInfo.ArgumentNames.Select((a,pos) => DataExtensions.MakeConditionFmt(args[pos]).With(options.QuoteColumnName(a), mMakeParameter(a+"Where"))).ToList(),
									whereNames	= binder.CallInfo.ArgumentNames.Where((a,pos) => !args[pos].IsNullOrDbNullOrNotNull()).Select(arg => arg+"Where").ToList(),
									whereValues	= args.Where((a,pos) => !args[pos].IsNullOrDbNullOrNotNull()).ToArray()
								} ;
					return true ;

				case "GO" :
					// Values for which IsNullOrDbNullOrNotNull holds are left out of the parameter
					// lists, since their conditions carry no parameter; without Where both lists
					// are empty.
					using ( var cmd = makeCommand(whereNames.OrEmpty().ToArray(), whereValues.OrEmpty().ToArray(), string.Empty) )
					{
						// mStatement receives the command, so the SQL text can depend on it; with
						// conditions, the text gets WHERE plus the conditions joined with AND.
						cmd.Command.CommandText	= @where.From(w => (string)mStatement(cmd) + " WHERE {0}".With(w.JoinWithAnd()))
														.Or((string)mStatement(cmd)) ;
						LOG.Trace(cmd.Command.CommandText) ;
						// ExecuteScalar returns the first column of the first row; a bigint result
						// is narrowed with Convert.ToInt32, which throws if the value does not
						// fit.
						result			= cmd.Command.ExecuteScalar() ;
						// PostgreSQL counts in bigint; the callers read an int, as SQL Server gives.
						if ( result is long )
							result = Convert.ToInt32(result) ;
					}
					return true ;

				default :
					result	= null ;
					return false ;
			}
		}

			private	static readonly	Logger LOG	= LogManager.GetCurrentClassLogger() ;
			private readonly Func<DbCommandInfo,Str>	mStatement ;
			/// <summary>
			/// Stays null until Where is called, and Go then uses the statement without a WHERE
			/// clause.
			/// </summary>
			private List<string>						@where ;
			private IList<string>						whereNames ;
			private IList<object>						whereValues ;
	}
}
