/*
 * Runs an UPDATE whose WHERE clause comes from the named arguments of a dynamic Where(...) call.
 * The constructor stores the SET-side argument names and values and a function that renders the
 * UPDATE text. Where binds the SET arguments first, adds its own under a "Where" suffix, appends
 * the conditions joined with AND, and executes the command.
 */
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using NExtensions;
using NLog;
using StringExtensions = NExtensions.StringExtensions;
using System.Data.Common;
using System.Data;
namespace LightweightDataAccess
{
    public class UpdateWhereDispatcher : DbDispatcher
    {
        private static readonly Logger LOG = LogManager.GetCurrentClassLogger();
        private readonly Func<DbCommandInfo, string> mUpdate;
        private readonly ReadOnlyCollection<string> mUpdateArgNames;
        private readonly object[] mUpdateArgValues;
        public UpdateWhereDispatcher(Func<DbCommandInfo, string> strUpdate
                                     , ReadOnlyCollection<string> updateArgNames
                                     , object[] updateArgValues
                                     , Func<string, string> makeParameter
                                     , DMakeDbCommandInfo makeCommand
                                     , Func<DbCommand, string, object, IDbDataParameter> addParameter
                                     , QueryOptions options) :
            base(makeCommand, CommandType.Text, makeParameter, addParameter, false, options) {
            mUpdate = strUpdate;
            mUpdateArgNames = updateArgNames;
            mUpdateArgValues = updateArgValues;
        }
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result) {
            if(binder.Name == "Where") {
                // Names and values go through the same filter, so the base makeCommand, which
                // pairs names[i] with values[i], keeps them aligned. The "Where" suffix keeps a
                // filter on a column apart from that column's SET parameter.
                using(var c = makeCommand(mUpdateArgNames
                                          .Concat(binder.CallInfo.ArgumentNames
                                                  .Where((_, pos) => !args[pos].IsNullOrDbNullOrNotNull())
                                                  .Select(arg => arg + "Where"))
                                          .ToList(),
                                          mUpdateArgValues
                                          .Concat(args.Where((_, pos) => !args[pos].IsNullOrDbNullOrNotNull()))
                                          .ToArray(),
                                          string.Empty)) {

                    // Every argument gets a condition, even one that was given no parameter above;
                    // for example, Where(id: 5) formats MakeConditionFmt(5) with the quoted id
                    // column and mMakeParameter("idWhere").
                    var where = binder.CallInfo.ArgumentNames
                        .Select((a, pos) => DataExtensions.MakeConditionFmt(args[pos]).With(options.QuoteColumnName(a), mMakeParameter(a + "Where")))
                        .ToList()
                        .JoinWithAnd();
                    // mUpdate receives the command only after its parameters are bound.
                    var cmd = mUpdate(c) + " WHERE {0}".With(where);
                    c.Command.CommandText = cmd;
                    result = c.DetectLostDbmsLink(x => x.Command.ExecuteNonQuery());
                }
                // result holds the boxed count from ExecuteNonQuery; any other member name is left
                // unhandled.
                return result != null;
            }
            result = null;
            return false;
        }
    }
}
