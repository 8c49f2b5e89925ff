/*
 * Builds a SELECT statement from a chain of dynamic calls and returns it as an enumerable row set.
 * Each Where or OrderBy call, and each table joined through MakeNextDispatcher, creates a new
 * dispatcher that links back to its predecessor, which is either another dispatcher or a
 * JoiningColumnNameDispatcher reached by member access. Calling Go, or a name ending in Go, walks
 * that chain back to its start. It then emits the SELECT, JOIN, WHERE, ORDER BY and limit clauses,
 * binding Where values through the shared SelectSyntaxInfo callbacks.
 */
using NExtensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Dynamic;
using System.Text;
using FLib;
using System.Linq;

namespace LightweightDataAccess
{
    public class SelectSyntaxDispatcher<TRowResult> : DynamicObject
    {
        public enum Syntax
        {
            Select = 0,
            Where = 1,
            OrderBy = 2,
            Last = 3
        }
        /// <summary>
        /// Pairs a column name with the value given for it in a Where or OrderBy call; SqlValue
        /// converts that value when it is bound as a parameter.
        /// </summary>
        internal class NV
        {
            public string Name;
            public object Value;
            public static NV Create(string name, object value)
            {
                return new NV {Name = name, Value = value};
            }
            public object SqlValue
            {
                get { return Value.SqlValue(); }
            }
        }

        readonly SelectSyntaxInfo<TRowResult> mInfo;
        /// <summary>
        /// Link to the previous step: a dispatcher for a Where or OrderBy step or for an earlier
        /// table, or a joining-column dispatcher from member access. Go stops walking the chain at
        /// null.
        /// </summary>
        readonly Either<SelectSyntaxDispatcher<TRowResult>,JoiningColumnNameDispatcher<TRowResult>> mPredecessor;
        readonly Syntax mSyntax;
        readonly ReadOnlyCollection<NV> mValues; // NV = column name with value
        internal readonly eJoin join; // How the tables will be joined in the query.

        internal SelectSyntaxDispatcher(SelectSyntaxInfo<TRowResult> info, Either<SelectSyntaxDispatcher<TRowResult>,JoiningColumnNameDispatcher<TRowResult>> predecessor, Syntax syntax, IEnumerable<string> names, IEnumerable<object> values, eJoin join)
        {
            mInfo = info;
            mPredecessor = predecessor;
            mSyntax = syntax;
            // Named arguments come last, so names pair with the trailing values; positional
            // arguments have no name and are skipped from the start of the list.
            mValues = new ReadOnlyCollection<NV>(names.Zip(values.Skip(values.Count() - names.Count()), NV.Create).ToList());
            this.join = join;
        }

        /// <summary>
        /// Starts the step for the next joined table: the info is copied with the new table name
        /// and the next ordinal, and the joining-column dispatcher becomes the predecessor. The
        /// step has Select syntax, no values, and the requested join kind.
        /// </summary>
        internal SelectSyntaxDispatcher<TRowResult> MakeNextDispatcher(string strTableName, JoiningColumnNameDispatcher<TRowResult> disp, eJoin join)
        {
            return new SelectSyntaxDispatcher<TRowResult>(mInfo.Copy(strTableName), disp.ToSecond<SelectSyntaxDispatcher<TRowResult>, JoiningColumnNameDispatcher<TRowResult>>(), Syntax.Select, Empty<string>.Seq, Empty<object>.Array, join);
        }

        /// <summary>
        /// Any property access, e.g. x.Id, yields a joining-column dispatcher holding this
        /// dispatcher and the accessed name; such names later become the ON columns of a join.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = new JoiningColumnNameDispatcher<TRowResult>(this, binder.Name);
            return true;
        }


        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var names = binder.CallInfo.ArgumentNames;
            SelectSyntaxDispatcher<TRowResult> dispNext = null;

            // WhereGo both adds the Where step and runs the query, because the suffix is cut off
            // in the switch; the bare name Go is handled as its own case.
            bool query = binder.Name != "Go" && binder.Name.EndsWith("Go");

            Func<Syntax, SelectSyntaxDispatcher<TRowResult>> next = 
                syntax => 
                    new SelectSyntaxDispatcher<TRowResult>(mInfo, this.ToFirst<SelectSyntaxDispatcher<TRowResult>, JoiningColumnNameDispatcher<TRowResult>>(), syntax, names, args, eJoin.None);

            switch (query ? binder.Name.Substring(0, binder.Name.Length - "Go".Length) : binder.Name) {
                case "Where":
                    dispNext = next(Syntax.Where);
                    break;
                case "OrderBy":
                    dispNext = next(Syntax.OrderBy);
                    break;
                case "Go":
                    dispNext = this;
                    query = true;
                    break;
                default:
                    result = null;
                    return false;
            }

            if (!query) {
                result = dispNext;
                return true;
            }

            // Go() was specified.

            var cmd = mInfo.MakeCommand(string.Empty);
            // Buckets the chain's dispatchers by syntax kind. Each bucket is filled from the
            // newest step backwards, so its last entry is the earliest step.
            var predecessors = new SortedList<Syntax, IList<SelectSyntaxDispatcher<TRowResult>>>();

            predecessors.Add(Syntax.Select, new List<SelectSyntaxDispatcher<TRowResult>>());
            predecessors.Add(Syntax.Where, new List<SelectSyntaxDispatcher<TRowResult>>());
            predecessors.Add(Syntax.OrderBy, new List<SelectSyntaxDispatcher<TRowResult>>());
            // Reversing a bucket restores call order, so conditions and sort keys appear as
            // written, each tagged with its dispatcher's table.
            Func<Syntax, IEnumerable<Tuple<string, NV>>> allValues = 
                syntax => 
                    predecessors[syntax].Reverse().SelectMany(
                        p => 
                            p.mValues.Select(
                                v => 
                                    p.mInfo.TableName.Tuple(v)));
            Func<Syntax, Func<string, NV, string>, IEnumerable<string>> all =
                (syntax, make) =>
                    allValues(syntax).Select(
                        tv =>
                            make(tv.Item1, tv.Item2));

            if (dispNext.mSyntax != Syntax.Select) {
                predecessors[dispNext.mSyntax].Add(dispNext);
            }
            for (var pred = dispNext.mPredecessor; pred != null; pred = pred.Select(c => c.mPredecessor, s => s.mPredecessor/*skip*/)) {
                if (pred.Select(true, false)) {
                    predecessors[pred.FirstOrError.mSyntax].Add(pred.FirstOrError);
                }
            }

            // The Select bucket also takes the final step and, in a second walk, the Select-syntax
            // dispatchers. Its last entry is the earliest one in the chain, and that entry's table
            // becomes the FROM table.
            predecessors[Syntax.Select].Add(dispNext);
            for (var pred = dispNext.mPredecessor; pred != null; pred = pred.Select(c => c.mPredecessor, s => s.mPredecessor/*skip*/)) {
                if (pred.Select(true, false) && pred.FirstOrError.mSyntax == Syntax.Select) {
                    predecessors[Syntax.Select].Add(pred.FirstOrError);
                }
            }

            // Collects the ON columns of each join. A plain Go on a joined-table dispatcher needs
            // an open list first, because the first links it meets are joining columns.
            var listsOfJoiningColumns = new List<List<string>>();
            if (dispNext == this && dispNext.mPredecessor != null) {
                listsOfJoiningColumns.Add(new List<string>()); // Initial list.
            }
            // Joining-column names go into the current list; a Select dispatcher with its own
            // predecessor, i.e. another joined table, opens a new list.
            for (var pred = dispNext.mPredecessor; pred != null; pred = pred.Select(c => c.mPredecessor, s => s.mPredecessor/*skip*/)) {
                if (pred.Select(false, true)) {
                    listsOfJoiningColumns[listsOfJoiningColumns.Count-1].Add(pred.SecondOrError.mColumnName);
                }
                else if (pred.FirstOrError.mPredecessor != null && pred.FirstOrError.mSyntax == Syntax.Select) {
                    listsOfJoiningColumns.Add(new List<string>());
                }
            }
            // Drops empty lists, then flips the newest-first order to written order, both across
            // the lists and within each list.
            listsOfJoiningColumns = listsOfJoiningColumns.Where(jcs => jcs.Any()).ToList();
            listsOfJoiningColumns.Reverse();
            listsOfJoiningColumns.Iter(jcs => jcs.Reverse());


            var strTableName = predecessors[Syntax.Select].Any() ? predecessors[Syntax.Select].Last().mInfo.TableName : mInfo.TableName;


            var sb = new StringBuilder();
            // Placeholder 2 takes DISTINCT and 3 takes TOP n, which is used only on MSSQL.
            // ListsOfColumns[pos] is qualified with the Select entry counted pos from the end, so
            // list 0 gets the earliest table; each entry yields table.key AS value.
            sb.AppendFormat("SELECT {2} {3} {0} FROM {1}",
                mInfo.ListsOfColumns
                    .SelectMany((cs,pos) => 
                        cs
                            .Select(c => 
                                "{0}.{1} AS {2}".With(TableNameQuote(predecessors[Syntax.Select][predecessors[Syntax.Select].Count-1-pos].mInfo.TableName), ColumnNameQuote(c.Key), ColumnNameQuote(c.Value))))
                    .JoinWithComma(true),

                TableNameQuote(strTableName),
                mInfo.Options.Distinct ? "DISTINCT" : string.Empty,
                mInfo.Options.Limit.FromValue(l => cmd.ServerType == EServerType.MSSQL ? new Str("TOP "+l) : Str.Empty, Str.Empty));

            string strCurTable = strTableName;
            // Join i adds the table one position nearer the front of the Select bucket; that
            // dispatcher's join kind, upper-cased, is the keyword, and the right table becomes the
            // next join's left table.
            for (int i = 0; i < listsOfJoiningColumns.Count; ++i) {
                var strNextTable = predecessors[Syntax.Select][predecessors[Syntax.Select].Count-1-i-1].mInfo.TableName;
                var eJoin = predecessors[Syntax.Select][predecessors[Syntax.Select].Count-1-i-1].join;

                sb.Append("\r\n    "+eJoin.ToString().ToUpper()+" JOIN {0} ON ".With(TableNameQuote(strNextTable)));

                // Pairwise turns the names into pairs, the first read on the current table and the
                // second on the next, and the pairs are joined with AND.
                sb.Append(listsOfJoiningColumns[i].Pairwise((c1, c2) => "{0}.{1} = {2}.{3}".With(TableNameQuote(strCurTable), ColumnNameQuote(c1), TableNameQuote(strNextTable), ColumnNameQuote(c2))).JoinWithAnd());

                strCurTable = strNextTable;
            }

            if (predecessors[Syntax.Where].Count > 0) {
                var where = " WHERE "+all(Syntax.Where, makeCondition).JoinWithAnd();
                sb.Append(where);

                // Null, DBNull and Not.Null values get no parameter; every other Where value is
                // bound under the MakeParameter name of its column, matching the placeholder from
                // makeCondition.
                allValues(Syntax.Where)
                    .Where(nv => nv.Item2.Value != null && nv.Item2.Value != DBNull.Value && nv.Item2.Value != (object)Not.Null)
                    .Iter(nv => mInfo.AddParameter(cmd.Command, mInfo.MakeParameter(nv.Item2.Name), nv.Item2.SqlValue));
            }

            if (predecessors[Syntax.OrderBy].Count > 0) {
                var orderBy = " ORDER BY "+all(Syntax.OrderBy, makeOrderBy).JoinWithComma(true);
                sb.Append(orderBy);
            }

            // On PGSQL the limit is appended as LIMIT n; other servers get nothing here beyond the
            // MSSQL TOP above.
            sb.Append(mInfo.Options.Limit.FromValue(l => cmd.ServerType == EServerType.PGSQL ? new Str(" LIMIT "+l) : Str.Empty, Str.Empty));

            cmd.Command.CommandText = sb.ToString();
            result =
                new RowSetEnumerable<TRowResult>(
                    cmd.Command, 
                    mInfo.ListsOfColumns.Select(cs => new Func<DynamicDataRecord,ColumnAliasMap>(dataRecord => new ColumnAliasMap(dataRecord, cs))),
                    mInfo.ConvertRow);
            return true;
        }

        /// <summary>
        /// Define how to quote table names with special formatting. Useful for Acess that likes to have square brackets.
        /// The default when not defined is to leave them unquoted.
        /// </summary>
        internal string TableNameQuote(string s)
        {
            if (mInfo.Options.TableNameQuote != null) {
                return mInfo.Options.TableNameQuote(s);
            }
            if (mInfo.Options.Quote != null) {
                return mInfo.Options.Quote(s);
            }
            return s;
        }
        internal string ColumnNameQuote(string s)
        {
            if (mInfo.Options.ColumnNameQuote != null) {
                return mInfo.Options.ColumnNameQuote(s);
            }
            if (mInfo.Options.Quote != null) {
                return mInfo.Options.Quote(s);
            }
            return s;
        }

        /// <summary>
        /// MakeConditionFmt picks the pattern from the value itself; placeholder 0 gets the
        /// qualified column and 1 the parameter name.
        /// </summary>
        private string makeCondition(string strTableName, NV nv)
        {
            return DataExtensions.MakeConditionFmt(nv.Value).With("{0}.{1}".With(TableNameQuote(strTableName), ColumnNameQuote(nv.Name)), mInfo.MakeParameter(nv.Name));
        }

        /// <summary>
        /// The value must be a bool: name: false gives t.name DESC, and true gives ASC. Any other
        /// type throws InvalidCastException at the cast.
        /// </summary>
        private string makeOrderBy(string strTableName, NV nv)
        {
            return "{0}.{1} {2}".With(TableNameQuote(strTableName), ColumnNameQuote(nv.Name), (bool)nv.Value ? "ASC" : "DESC");
        }
    }
}
