/*
 * Holds the per-table settings of a select chain: the table name, the table's ordinal into the
 * shared column lists, and the parameter, command, row-conversion and option callbacks that every
 * step of one query shares.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using NExtensions;

namespace LightweightDataAccess
{
    public class SelectSyntaxInfo<TRowResult>
    {
        public readonly string TableName;
        public readonly int TableOrdinal;

        public readonly Func<string, string> MakeParameter;
        public readonly DMakeDbCommandInfo   MakeCommand;
        public readonly Func<DbCommand, string, object, DbParameter> AddParameter;
        public readonly IDictionary<string, string>[] ListsOfColumns;
        public readonly Func<object[], TRowResult> ConvertRow;
        public readonly QueryOptions Options;

        internal SelectSyntaxInfo(string strTableName, int nTableOrdinal, IDictionary<string, string>[] listsOfColumns, Func<string, string> makeParameter, DMakeDbCommandInfo makeCommand, Func<DbCommand, string, object, DbParameter> addParameter, Func<object[], TRowResult> convertRow, QueryOptions options)
        {
            TableName = strTableName;
            TableOrdinal = nTableOrdinal;
            ListsOfColumns = listsOfColumns;
            MakeParameter = makeParameter;
            AddParameter = addParameter;
            MakeCommand = makeCommand;
            ConvertRow = convertRow;
            Options = options;
        }

        /// <summary>
        /// Used when a join adds a table: only the name changes and the ordinal moves to the next
        /// column list, while the callbacks and options stay the same references.
        /// </summary>
        internal SelectSyntaxInfo<TRowResult> Copy(string strNewTableName)
        {
            return new SelectSyntaxInfo<TRowResult>(strNewTableName, TableOrdinal+1, ListsOfColumns, MakeParameter, MakeCommand, AddParameter, ConvertRow, Options);
        }

        public override string ToString()
        {
            // TableOrdinal indexes ListsOfColumns, so it has to be below that array's length for
            // this to succeed.
            return "{0} ({1})".With(TableName, ListsOfColumns[TableOrdinal].JoinWithComma(true));
        }
    }
}
