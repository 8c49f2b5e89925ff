/*
 * Turns dynamic calls on a table object into INSERT, DELETE, UPDATE and COUNT statements for that
 * table. Columns come from the call's named arguments, and values are bound as parameters named by
 * makeParameter. Insert and Delete run at once, while Update and Count return further dispatchers
 * that build their SQL from a command later.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using FLib;
using NExtensions;
using NLog;

namespace LightweightDataAccess
{
    public class SqlStatementDispatcher : DbDispatcher
    {
        private readonly string mTableName;

        public SqlStatementDispatcher(string strTableName, Func<string, string> makeParameter, DMakeDbCommandInfo makeCommand, Func<DbCommand, string, object, IDbDataParameter> addParameter, QueryOptions options)
            : base(makeCommand, CommandType.Text, makeParameter, addParameter, false, options)
        {
            mTableName = strTableName;
        }

        /// <summary>
        /// Temp tables take a # prefix on MSSQL and keep the plain name on PGSQL; asking for a temp
        /// table on any other server type throws.
        /// </summary>
        private string tableName(DbCommandInfo cmd)
        {
            if (cmd.TempTable) {
                switch (cmd.ServerType) {
                    case EServerType.MSSQL:
                        return "#" + mTableName;
                    case EServerType.PGSQL:
                        return mTableName;
                    default:
                        throw new InvalidOperationException();
                }
            }
            return mTableName;
        }

        private static readonly Logger LOG = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Method names are compared through EqualsCCIC. Select throws instead of being handled
        /// here, and any other name returns false.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;

            if (binder.Name.EqualsCCIC("Insert")) {
                result = insert(binder, args);
            }
            else if (binder.Name.EqualsCCIC("Delete")) {
                result = delete(binder, args);
            }
            else if (binder.Name.EqualsCCIC("Update")) {
                result = update(binder, args);
            }
            else if (binder.Name.EqualsCCIC("Select")) {
                throw new InvalidOperationException("Select");
            }
            else if (binder.Name.EqualsCCIC("Count")) {
                result = count(binder);
            }
            else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Argument names give both the columns and the parameter names, e.g. Insert(id: 1, name:
        /// x) lists id, name and their two makeParameter names. The result is the ExecuteNonQuery
        /// value run through DetectLostDbmsLink.
        /// </summary>
        private object insert(InvokeMemberBinder binder, object[] args)
        {
            using (var cmd = makeCommand(binder, args.Select(DataExtensions.SqlValue).ToArray(), string.Empty)) {
                var strSql = "INSERT INTO {0} ({1}) VALUES ({2})"
                    .With(
                        options.QuoteTableName(tableName(cmd)), 
                        binder.CallInfo.ArgumentNames.Select(s => options.QuoteColumnName(s)).JoinWithComma(true),
                        binder.CallInfo.ArgumentNames.Select(mMakeParameter).JoinWithComma(true));

                cmd.Command.CommandText = strSql;
                return cmd.DetectLostDbmsLink(c => c.Command.ExecuteNonQuery());
            }
        }

        private object delete(InvokeMemberBinder binder, object[] args)
        {
            using (var cmd = makeCommand(binder, args.Select(DataExtensions.SqlValue).ToArray(), string.Empty)) {
                var strSql = "DELETE FROM {0}".With(options.QuoteTableName(tableName(cmd)));

                // With no arguments the statement has no WHERE and targets every row. Otherwise
                // there is one condition per named argument, joined with AND, with the pattern
                // chosen from the raw argument rather than its SqlValue.
                if (args.Any()) {
                    strSql += " WHERE {0}".With(binder.CallInfo.ArgumentNames.Select((a,pos) => DataExtensions.MakeConditionFmt(args[pos]).With(options.QuoteColumnName(a), mMakeParameter(a))).JoinWithAnd());
                }

                cmd.Command.CommandText = strSql;
                return cmd.DetectLostDbmsLink(c => c.Command.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// SQL is built inside a function of the command because the table name depends on that
        /// command's temp-table flag and server type; the Where step is left to
        /// UpdateWhereDispatcher.
        /// </summary>
        private UpdateWhereDispatcher update(InvokeMemberBinder binder, object[] args)
        {
            return new UpdateWhereDispatcher(
                cmd => 
                    "UPDATE {0} SET {1}"
                        .With(
                            options.QuoteTableName(tableName(cmd)), 
                            binder.CallInfo.ArgumentNames.Select(a => "{0} = {1}".With(options.QuoteColumnName(a), mMakeParameter(a))).JoinWithComma(true)),
                binder.CallInfo.ArgumentNames, 
                args.Select(DataExtensions.SqlValue).ToArray(),
                mMakeParameter, 
                mMakeCommand, 
                mAddParameter,
                options);
        }

        private dispScalar count(InvokeMemberBinder binder)
        {
            // Same deferred building as update, so the temp-table naming rule applies to counts as
            // well.
            return new dispScalar(cmd => (Str)"SELECT COUNT(*) FROM {0}".With(options.QuoteTableName(tableName(cmd))), mMakeParameter, mMakeCommand, mAddParameter, options);
        }
    }
}
