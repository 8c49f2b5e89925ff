/*
 * Builds and runs database commands for MSSQL and PostgreSQL, leaving the connection, transaction,
 * command creation and server type to subclasses. Query helpers pass dispatchers this context's
 * Command factory, a fresh placeholder maker and addParameter, then call Go() on what the caller's
 * getQuery returns and dispose the rows once the caller's selector has consumed them. The dialect
 * helpers emit type, cast and declaration SQL per ServerType and throw for any other server type.
 * Table parameters have their rows uploaded by SqlBulkCopy, the Npgsql binary importer, or one
 * INSERT per row, and only then does the caller's function run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using NLog;
using NExtensions;
using Npgsql;
using System.Data.SqlClient;
using System.Data.OleDb;
using FLib;


namespace LightweightDataAccess
{
	public abstract class DbContext
	{
		/// <summary>
		/// Static logger shared by all subclasses; in this class it is used only for the debug line
		/// in the Npgsql upload path.
		/// </summary>
		static readonly NLog.Logger LOG = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set by the subclass and passed to every stored procedure dispatcher built by SP and
		/// SPOut.
		/// </summary>
		protected abstract bool useParametersPlaceholders();

        public abstract DbConnectionInfo ConnectionInfo { get; }

        public abstract DbTransactionInfo TransactionInfo { get; }

        /// <summary>
        /// Creates a command for the text as given. The method group is also passed as a delegate
        /// to the dispatchers, so every command they build goes through the subclass.
        /// </summary>
        public abstract DbCommandInfo Command(string commandText);

        public abstract EServerType ServerType { get; }

        /// <summary>
        /// Returns a function that turns a parameter name into placeholder text for this
        /// connection. Each dispatcher gets a new one from a separate call.
        /// </summary>
        internal abstract Func<string, string> makeParamMaker();

        public abstract dynamic TempTable(int nTimeout = 0);

        /// <summary>
        /// Handed to the SPOut dispatchers so they can read parameter values back from the command
        /// by name after it runs.
        /// </summary>
        internal static object GetParamValue(DbCommand cmd, string strParam)
        {
            return cmd.Parameters[strParam].Value;
        }

        /// <summary>
        /// Appends the parameter. This two-argument form is what gets passed as the addParameter
        /// delegate everywhere except the SPOut overloads that take reverseParameterOrder.
        /// </summary>
        internal static DbParameter addParameter(DbCommand cmd, string strName, object value)
        {
            return addParameter(cmd, strName, value, false);
        }

        protected static DbParameter addParameter(DbCommand cmd, string strName, object value, bool reverseParameterOrder)
        {
            // CreateParameter only creates the parameter; it is attached to the command further
            // down.
            DbParameter p = cmd.CreateParameter();
            if (cmd is SqlCommand)
                p.ParameterName = (strName.StartsWith("@") ? "" : "@") + strName;
            else if (cmd is NpgsqlCommand)
            {
                // Npgsql names are lower-cased whatever the command type, so "UserId" becomes
                // "userid".
                if (cmd.CommandType == CommandType.StoredProcedure)
                    p.ParameterName = strName.ToLower();
                else
                    p.ParameterName = strName.ToLower();
            }
            else if (cmd is OleDbCommand)
                p.ParameterName = strName;
            else
                p.ParameterName = (strName.StartsWith("@") ? "" : "@") + strName;

            // A null value is stored as DBNull so the provider sends SQL NULL.
            p.Value = value ?? DBNull.Value;

            // With the flag set, each new parameter goes to the front. Adding a, b, c in that
            // order leaves the collection as c, b, a.
            if (reverseParameterOrder)
                cmd.Parameters.Insert(0, p);
            else
                cmd.Parameters.Add(p);

            // The type hints are decided from the original argument. A string sets Size to its
            // length, so "abc" gives 3. An int maps to Int32. Other types are left for the
            // provider to infer, and null or DBNull only marks the parameter nullable.
            if (value is string)
            {
                p.DbType = DbType.String;
                p.Size = value.ToString().Length;
            }
            else if (value is int)
                p.DbType = DbType.Int32;
            else if (value == null || value == DBNull.Value)
                p.IsNullable = true;
            return p;
        }

        /// <summary>
        /// Rewrites the text for the current ServerType through AdaptSyntax before the subclass
        /// creates the command.
        /// </summary>
        public DbCommandInfo AdaptedCommand(string commandText)
        {
            return Command(
                commandText.AdaptSyntax(ServerType, true, false));
        }

		/// <summary>
		/// args is read in pairs of (name, value). The empty foreach exists only to enumerate the
		/// lazy Pairwise sequence, which adds the parameters as a side effect. On PostgreSQL the
		/// text's "@name" markers of the names given, and its "?" placeholders, become the
		/// connection's placeholders: "?" over ODBC, bound in the order they stand in the text,
		/// and ":name" over Npgsql.
		/// </summary>
		public DbCommandInfo Command(string commandText, IEnumerable<object> args)
		{
			// The arguments are materialized so they can be counted, indexed and reordered below.
			var pairs = args.ToList();
			if (ServerType == EServerType.PGSQL && pairs.Count > 0)
			{
				// Names sit at the even indices. Leading "@" or ":" is removed and the rest is
				// lower-cased, so "@UserId" becomes "userid".
				var names = pairs.Where((a, i) => i % 2 == 0).Select(a => a.ToString().TrimStart('@', ':').ToLower()).ToList();
				// Holds the pair index for each placeholder in the order the placeholders are
				// emitted into the text.
				var order = new List<int>();
				var npgsql = ConnectionInfo.DbClient == eDbClient.Npgsql;
				// Records which pair a placeholder stands for and returns the placeholder text:
				// ":name" for Npgsql, "?" otherwise.
				string bind(int i) { order.Add(i); return npgsql ? ":" + names[i] : "?"; }
				// Known names bind to their own pair, and unknown names return null to
				// adaptSyntax. A bare "?" binds to the next unused position. Over Npgsql that only
				// happens while names remain, so no index past the last name is produced.
				commandText = DataExtensions.adaptSyntax(commandText, ServerType, false,
					name => names.Contains(name.ToLower()) ? bind(names.IndexOf(name.ToLower())) : null,
					() => !npgsql || order.Count < names.Count ? bind(order.Count) : null);
				// ODBC binds by position, so the pairs are rebuilt in placeholder order. For args
				// ("b",2,"a",1) and text "@a ... @b", order is [1,0] and the pairs become
				// ("a",1,"b",2). A name used twice is bound twice. If any "?" ran past the names,
				// the original order is kept.
				if (!npgsql && order.Count > 0 && order.All(i => i < names.Count))
					pairs = order.SelectMany(i => new[] { pairs[2 * i], pairs[2 * i + 1] }).ToList();
			}
			// The command is created only after the text is final, because the text is rewritten
			// above.
			DbCommandInfo q = Command(commandText);
			foreach (var b in pairs.Pairwise<string, object, DbParameter>((name, value) => addParameter(q.Command, name.ToString(), value)))
			{
			}
			// The returned DbCommandInfo is disposable, and the caller is responsible for
			// disposing it.
			return q;
		}

        /// <summary>
        /// Only a non-permanent MSSQL name gets the "#" prefix, so "Orders" becomes "#Orders".
        /// Every other case returns the base name unchanged.
        /// </summary>
        public string TempTableName(Str baseName, bool permanentTable = false)
        {
            return ServerType == EServerType.MSSQL ? (permanentTable ? (string)baseName : "#" + (string)baseName) : (string)baseName;
        }

        /// <summary>
        /// Picks the text written for the current server. Any server type other than MSSQL or PGSQL
        /// throws.
        /// </summary>
        public string ChooseSqlSyntax(string tsql, string pgsql)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL:
					return tsql;
				case EServerType.PGSQL:
					return pgsql;
                default:
					throw new InvalidOperationException();
			}
		}

        /// <summary>
        /// The four Table&lt;T&gt; overloads differ only in how many row arguments convertRow
        /// takes. Each one asks for a fresh placeholder maker.
        /// </summary>
        public dynamic Table<T>(Func<dynamic, T> convertRow, QueryOptions options = null)
        {
            return DataExtensions.MakeTableNameDispatcher<T>(Command, makeParamMaker(), addParameter, convertRow, options);
        }

        public dynamic Table<T>(Func<dynamic, dynamic, T> convertRow, QueryOptions options = null)
        {
            return DataExtensions.MakeTableNameDispatcher<T>(Command, makeParamMaker(), addParameter, convertRow, options);
        }

        public dynamic Table<T>(Func<dynamic, dynamic, dynamic, T> convertRow, QueryOptions options = null)
        {
            return DataExtensions.MakeTableNameDispatcher<T>(Command, makeParamMaker(), addParameter, convertRow, options);
        }

        public dynamic Table<T>(Func<dynamic, dynamic, dynamic, dynamic, T> convertRow, QueryOptions options = null)
        {
            return DataExtensions.MakeTableNameDispatcher<T>(Command, makeParamMaker(), addParameter, convertRow, options);
        }

        /// <summary>
        /// Builds a statement dispatcher for the named table. The timeout is wrapped in a new
        /// QueryOptions.
        /// </summary>
        public dynamic Table(string strTableName, int nTimeout = DataExtensions.DefaultTimeout)
		{
			return new SqlStatementDispatcher(strTableName, makeParamMaker(), Command, addParameter, new QueryOptions() { Timeout = nTimeout });
		}

        public dynamic Table(string strTableName, QueryOptions options)
        {
            return new SqlStatementDispatcher(strTableName, makeParamMaker(), Command, addParameter, options);
        }

        /// <summary>
        /// The table name is supplied to the dispatcher later. The lambda then builds the same
        /// dispatcher as Table(name, nTimeout).
        /// </summary>
        public dynamic Table(int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new TableNameDispatcher(strTable => Table(strTable, nTimeout));
        }

        public dynamic Table(QueryOptions options)
        {
            return new TableNameDispatcher(strTable => Table(strTable, options));
        }

        /// <summary>
        /// The prefix is prepended to the name the dispatcher receives. A prefix of "#" with
        /// "Orders" gives "#Orders".
        /// </summary>
        public dynamic TempTable(string tempPrefix, int nTimeout = DataExtensions.DefaultTimeout)
		{
            return new TableNameDispatcher(strTable => Table(tempPrefix + strTable, nTimeout));
		}

		#region Query<T>()

        /// <summary>
        /// getQuery receives a table dispatcher and must return an object with Go(). The rows it
        /// yields are disposed as soon as select returns, so select must finish reading before it
        /// returns.
        /// </summary>
        public T Query<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, T> convertRow,
            Func<IEnumerable<T>, T> select,
            QueryOptions options = null)
        {
            // The dynamic result of convertRow is cast to T inside the lambda, so the dispatcher
            // receives a delegate with a T result.
            var rows = getQuery(Table<T>(row => (T)convertRow(row), options)).Go();
            using (rows)
                return select((IEnumerable<T>)rows);
        }

        public T Query<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, T> convertRow,
            Func<IEnumerable<T>, T> select,
            QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2) => (T)convertRow(row1, row2), options)).Go();
            using (rows)
                return select((IEnumerable<T>)rows);
        }

        public T Query<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, T> convertRow,
            Func<IEnumerable<T>, T> select,
            QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2, row3) => (T)convertRow(row1, row2, row3), options)).Go();
            using (rows)
                return select((IEnumerable<T>)rows);
        }

        public T Query<T>(
            Func<dynamic, object> getQuery,
            Func<dynamic, dynamic, dynamic, dynamic, T> convertRow,
            Func<IEnumerable<T>, T> select,
            QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2, row3, row4) => (T)convertRow(row1, row2, row3, row4), options)).Go();
            using (rows)
                return select((IEnumerable<T>)rows);
        }

		#endregion

		#region QuerySingle* and QueryFirst*

        /// <summary>
        /// Single throws when there are zero rows or more than one. The SingleOrDefault overloads
        /// return default(T) for zero rows and still throw for more than one.
        /// </summary>
        public T QuerySingle<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, T> convertRow, 
            QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.Single(), options);
        }

        public T QuerySingleOrDefault<T>(Func<dynamic, object> getQuery, Func<dynamic, T> convertRow, QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.SingleOrDefault(), options);
        }

        public T QuerySingleOrDefault<T>(Func<dynamic, object> getQuery, Func<dynamic, dynamic, T> convertRow, QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.SingleOrDefault(), options);
        }

        public T QuerySingleOrDefault<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, T> convertRow,
            QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.SingleOrDefault(), options);
        }

        /// <summary>
        /// First throws on an empty result. The FirstOrDefault overloads return default(T) instead.
        /// In every case only the rows read up to that point are read before disposal.
        /// </summary>
        public T QueryFirst<T>(Func<dynamic, object> getQuery, Func<dynamic, T> convertRow, QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.First(), options);
        }

        public T QueryFirstOrDefault<T>(Func<dynamic, object> getQuery, Func<dynamic, T> convertRow, QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.FirstOrDefault(), options);
        }

        public T QueryFirstOrDefault<T>(Func<dynamic, object> getQuery, Func<dynamic, dynamic, T> convertRow, QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.FirstOrDefault(), options);
        }

        public T QueryFirstOrDefault<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, T> convertRow,
            QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.FirstOrDefault(), options);
        }

        public T QueryFirstOrDefault<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, dynamic, T> convertRow,
            QueryOptions options = null)
        {
            return Query(getQuery, convertRow, rows => rows.FirstOrDefault(), options);
        }

		#endregion

		#region QuerySet<T> (results don't need to be mapped anywhere else)

        /// <summary>
        /// putResult sees the rows while they are open. It must copy anything it keeps, because the
        /// rows are disposed when it returns.
        /// </summary>
        public void QuerySet<T>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, T> convertRow,
                                    Action<IEnumerable<T>> putResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>(row => (T)convertRow(row), options)).Go();
            using (rows)
                putResult((IEnumerable<T>)rows);
        }

        public void QuerySet<T>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, dynamic, T> convertRow,
                                    Action<IEnumerable<T>> putResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2) => (T)convertRow(row1, row2), options)).Go();
            using (rows)
                putResult((IEnumerable<T>)rows);
        }

        public void QuerySet<T>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, dynamic, dynamic, T> convertRow,
                                    Action<IEnumerable<T>> putResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2, row3) => (T)convertRow(row1, row2, row3), options)).Go();
            using (rows)
                putResult((IEnumerable<T>)rows);
        }

        public void QuerySet<T>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, dynamic, T> convertRow,
            Action<IEnumerable<T>> putResult,
            QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2, row3, row4) => (T)convertRow(row1, row2, row3, row4), options)).Go();
            using (rows)
                putResult((IEnumerable<T>)rows);
        }

        /// <summary>
        /// Same flow, but getResult builds the value returned. A lazy sequence returned as R would
        /// be read after the rows are disposed, so getResult must materialize it.
        /// </summary>
        public R QuerySet<T, R>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, T> convertRow,
                                    Func<IEnumerable<T>, R> getResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>(row => (T)convertRow(row), options)).Go();
            using (rows)
                return getResult((IEnumerable<T>)rows);
        }

        public R QuerySet<T, R>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, dynamic, T> convertRow,
                                    Func<IEnumerable<T>, R> getResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2) => (T)convertRow(row1, row2), options)).Go();
            using (rows)
                return getResult((IEnumerable<T>)rows);
        }

        public R QuerySet<T, R>(Func<dynamic, object> getQuery, 
                                    Func<dynamic, dynamic, dynamic, T> convertRow,
                                    Func<IEnumerable<T>, R> getResult,
                                    QueryOptions options = null)
        {
            var rows = getQuery(Table<T>((row1, row2, row3) => (T)convertRow(row1, row2, row3), options)).Go();
            using (rows)
                return getResult((IEnumerable<T>)rows);
        }

		public R QuerySet<T, R>(
            Func<dynamic, object> getQuery, 
            Func<dynamic, dynamic, dynamic, dynamic, T> convertRow,
            Func<IEnumerable<T>, R> getResult,
            QueryOptions options = null)
		{
            var rows = getQuery(Table<T>((row1, row2, row3, row4) => (T)convertRow(row1, row2, row3, row4), options)).Go();
            using (rows)
                return getResult((IEnumerable<T>)rows);
		}

		#endregion

		/// <summary>
		/// Builds a stored procedure dispatcher with the subclass's placeholder setting and a new
		/// QueryOptions for the timeout.
		/// </summary>
		public dynamic SP(
            int nTimeout = DataExtensions.DefaultTimeout)
		{
            return new StoredProcedureDispatcher(
                Command, 
                makeParamMaker(), 
                addParameter, 
                useParametersPlaceholders(),
                new QueryOptions() { Timeout = nTimeout });
		}

        /// <summary>
        /// Also receives GetParamValue, so the dispatcher can read output parameter values from the
        /// command after it runs.
        /// </summary>
        public dynamic SPOut(
            int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new StoredProcedureOutputParametersDispatcher(
                Command, 
                makeParamMaker(), 
                addParameter,
                useParametersPlaceholders(),
                GetParamValue,
                new QueryOptions() { Timeout = nTimeout });
        }
        
        /// <summary>
        /// The lambda captures reverseParameterOrder, so every parameter this dispatcher adds goes
        /// through the four-argument addParameter.
        /// </summary>
        public dynamic SPOut(
            bool reverseParameterOrder,
            int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new StoredProcedureOutputParametersDispatcher(
                Command, 
                makeParamMaker(), 
                (cmd, name, value) => addParameter(cmd, name, value, reverseParameterOrder),
                useParametersPlaceholders(),
                GetParamValue,
                new QueryOptions() { Timeout = nTimeout });
        }
        
        /// <summary>
        /// Passes the procedure name to the dispatcher up front instead of leaving it to be
        /// supplied later.
        /// </summary>
        public dynamic SPOut(
            Str spName,
            int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new StoredProcedureOutputParametersDispatcher(
                Command,
                makeParamMaker(),
                addParameter,
                useParametersPlaceholders(),
                GetParamValue,
                new QueryOptions() { Timeout = nTimeout },
                spName);
        }
        
        public dynamic SPOut(
            Str spName, 
            bool reverseParameterOrder,
            int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new StoredProcedureOutputParametersDispatcher(
                Command,
                makeParamMaker(),
                (cmd, name, value) => addParameter(cmd, name, value, reverseParameterOrder),
                useParametersPlaceholders(),
                GetParamValue,
                new QueryOptions() { Timeout = nTimeout },
                spName);
        }

        /// <summary>
        /// The dispatcher hands over a row array, and only its first element, superRow[0], is
        /// passed to convertRow.
        /// </summary>
        public dynamic SP<TResultRow>(
            Func<dynamic, TResultRow> convertRow,
            int nTimeout = DataExtensions.DefaultTimeout)
        {
            return new StoredQueryDispatcher<TResultRow>(
                Command,
                makeParamMaker(),
                addParameter,
                useParametersPlaceholders(),
                new QueryOptions() { Timeout = nTimeout },
                superRow => convertRow(superRow[0])
                );
        }

		#region SQL dialect functions

		/// <summary>
		/// Converts a db-boolean to a nullable boolean.
		/// </summary>
		public bool? DbBool(object boolValue)
		{
			// Null and DBNull both map to null. The MSSQL branch compares the text "true"
			// case-insensitively. The PGSQL branch treats the text "1" or "true" (any case) as true.
			if (boolValue == null || boolValue == DBNull.Value)
				return null;
			// With SqlClient, a bit value of true prints as "True", which matches. For PGSQL, "1"
			// and "TRUE" both give true, and "0" gives false.
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return boolValue.ToString().ToLower() == "true";
				case EServerType.PGSQL :
					return boolValue.ToString() == "1" || boolValue.ToString().ToLower() == "true";
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// MSSQL receives the ints 1 or 0. PGSQL receives a real bool.
		/// </summary>
		public dynamic MakeDbBool(bool value)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return value ? 1 : 0;
				case EServerType.PGSQL :
					return value ? true : false;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Without a size, MSSQL gets nvarchar(max) and PGSQL gets unbounded varchar.
		/// </summary>
		public string CastAsVarchar(string name)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return "cast(" + name + " as nvarchar(max))";
				case EServerType.PGSQL :
					return "cast(" + name + " as varchar)";
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// CastAsVarchar("x", 20) gives "cast(x as nvarchar(20))" on MSSQL and "cast(x as
		/// varchar(20))" on PGSQL.
		/// </summary>
		public string CastAsVarchar(string name, int size)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return "cast(" + name + " as nvarchar(" + size + "))";
				case EServerType.PGSQL :
					return "cast(" + name + " as varchar(" + size + "))";
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// A size of 0 means unbounded. DeclVarchar("code", 0, true) gives "code nvarchar(max)
		/// null" on MSSQL and "code varchar null" on PGSQL, while a size of 10 gives "code
		/// nvarchar(10) not null" when not nullable.
		/// </summary>
		public string DeclVarchar(string name, int size, bool nullable)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return name + " nvarchar(" + (size != 0 ? size.ToString() : "max") + ") " + (nullable ? "null" : "not null");
				case EServerType.PGSQL :
					return name + " varchar" + (size != 0 ? "(" + size + ")" : "") + " " + (nullable ? "null" : "not null");
				default:
					throw new InvalidOperationException();
			}
		}

		public string DeclVarcharMax(string name, bool nullable)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return name + " nvarchar(max) " + (nullable ? "null" : "not null");
				case EServerType.PGSQL :
					return name + " varchar " + (nullable ? "null" : "not null");
				default:
					throw new InvalidOperationException();
			}
		}

		public string DeclVarcharObjectParamValue(string name, bool nullable)
		{
			return DeclVarchar(name, 448, nullable);
		}

		/// <summary>
		/// Like the other Decl helpers, this returns a "name type null|not null" fragment for the
		/// current server and throws for any other server type.
		/// </summary>
		public string DeclBool(string name, bool nullable)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return name + " bit " + (nullable ? "null" : "not null");
				case EServerType.PGSQL :
					return name + " bool " + (nullable ? "null" : "not null");
				default:
					throw new InvalidOperationException();
			}
		}

		public string DeclGuid(string name, bool nullable)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return name + " uniqueidentifier " + (nullable ? "null" : "not null");
				case EServerType.PGSQL :
					return name + " uuid " + (nullable ? "null" : "not null");
				default:
					throw new InvalidOperationException();
			}
		}

		public string DeclBinary(string name, bool nullable)
		{
			switch (ServerType)
			{
				case EServerType.MSSQL :
					return name + " varbinary(max) " + (nullable ? "null" : "not null");
				case EServerType.PGSQL :
					return name + " bytea " + (nullable ? "null" : "not null");
				default:
					throw new InvalidOperationException();
			}
		}

		#endregion

        #region TableParam handling
        
        /// <summary>
        /// Supplies this context's connection, transaction and Command factory to the static
        /// helper.
        /// </summary>
        public TResult FromTableParams<TResult>(Func<TResult> get, params TableParam[] tparams)
        {
            return fromTableParams(ConnectionInfo, TransactionInfo, Command, get, tparams);
        }
        
        public void WithTableParams(Action action, params TableParam[] tparams)
        {
            withTableParams(ConnectionInfo, TransactionInfo, Command, action, tparams);
        }
        
        /// <summary>
        /// Inside the wrapped function, every table parameter's rows are uploaded before get runs,
        /// so get sees filled tables.
        /// </summary>
        protected static TResult fromTableParams<TResult>(DbConnectionInfo conn, DbTransactionInfo txn, DMakeDbCommandInfo makeCommand, Func<TResult> get, params TableParam[] tparams)
        {
            return TableParam.fromTableParams(makeCommand, () =>
            {
                tparams.Iter(i => i.UploadData(conn, txn));
                return get.Invoke();
            }, tparams);
        }

        /// <summary>
        /// Wraps the action in a function returning 0 so that it can reuse fromTableParams.
        /// </summary>
        static void withTableParams(DbConnectionInfo conn, DbTransactionInfo txn, DMakeDbCommandInfo makeCommand, Action action, params TableParam[] tparams)
        {
            fromTableParams<int>(conn, txn, makeCommand, () =>
            {
                action();
                return 0;
            }, tparams);
        }

        /// <summary>
        /// The destination gets the MSSQL prefix for the permanent flag. Existing mappings are
        /// cleared so none from an earlier use of the same bcp carry over.
        /// </summary>
        internal static void uploadTableParamData(TableParam tp, SqlBulkCopy bcp)
        {
            var tableName = TableParam.Prefix(EServerType.MSSQL, tp.PermanentTable) + tp.TableName;
            bcp.DestinationTableName = tableName;
            bcp.ColumnMappings.Clear();
            
            // Maps reader field i to table column i by ordinal, so the reader's field order must
            // match the table's column order.
            Enumerable.Range(0, tp.Rows.FieldCount).Iter(c => bcp.ColumnMappings.Add(c, c));
            bcp.WriteToServer(tp.Rows);
        }

        internal static void uploadTableParamData(TableParam tp, NpgsqlBinaryImporter bcp)
        {
            LOG.Debug("uploadTableParamData: {0}", tp.TableName);
            // For each row, StartRow is called and then the values are written in reader field
            // order. The importer's column order must therefore match the reader's.
            while (tp.Rows.Read())
            {
                bcp.StartRow();
                for (int i = 0; i < tp.Rows.FieldCount; i++)
                {
                    object value = tp.Rows.GetValue(i);
                    bcp.Write(value);
                }
            }
        }
        
        /// <summary>
        /// Generic path that inserts one row per ExecuteNonQuery through a single reused command.
        /// </summary>
        internal static void uploadTableParamData(TableParam tp, DbConnectionInfo conn, DbTransactionInfo txn)
        {
            Func<string,string> makeParam = conn.makeParamMaker();
            // Column names are the first word of each trimmed definition, so "id int" gives "id".
            // Placeholders come from the connection's maker for "P1", "P2", and so on, one per
            // definition.
            string sqlInsert = "INSERT INTO {0}{1} ({2}) VALUES ({3})".With(
                TableParam.Prefix(conn.ServerType, tp.PermanentTable),
                tp.TableName,
                tp.ColumnsDef.Select(c => c.Trim().Split(' ')[0]).JoinWithComma(),
                Enumerable.Repeat("P", tp.ColumnsDef.Count()).Select((parm, pos) => makeParam.Invoke(parm + (pos + 1))).JoinWithComma());
            using (DbCommandInfo cmd = conn.Command(sqlInsert))
            {
                // Enlists the insert in the caller's transaction when one is given.
                cmd.Command.Transaction = txn != null ? txn.Transaction : (DbTransaction) null;

                // One parameter per reader field is created once and then reused. They are
                // accessed by index, so the reader's FieldCount must equal the number of column
                // definitions.
                for (int i = 0; i < tp.Rows.FieldCount; i++)
                    addParameter(cmd.Command, "@P" + (i + 1), null);

                while (tp.Rows.Read())
                {
                    for (int i = 0; i < tp.Rows.FieldCount; i++)
                    {
                        // The value is replaced for each row, and a null from the reader becomes
                        // DBNull.
                        cmd.Command.Parameters[i].Value = tp.Rows.GetValue(i) ?? DBNull.Value;
                        object val = cmd.Command.Parameters[i].Value;
                        // DbType is set again per row because the value type can change. DBNull
                        // keeps the previous DbType. Any other unlisted type, such as TimeSpan,
                        // throws and ends the upload.
                        if (val is string)
                            cmd.Command.Parameters[i].DbType = DbType.String;
                        else if (val is int)
                            cmd.Command.Parameters[i].DbType = DbType.Int32;
                        else if (val is short)
                            cmd.Command.Parameters[i].DbType = DbType.Int16;
                        else if (val is byte)
                            cmd.Command.Parameters[i].DbType = DbType.Byte;
                        else if (val is long)
                            cmd.Command.Parameters[i].DbType = DbType.Int64;
                        else if (val is double)
                            cmd.Command.Parameters[i].DbType = DbType.Double;
                        else if (val is float)
                            cmd.Command.Parameters[i].DbType = DbType.Single;
                        else if (val is bool)
                            cmd.Command.Parameters[i].DbType = DbType.Boolean;
                        else if (val is Guid)
                            cmd.Command.Parameters[i].DbType = DbType.Guid;
                        else if (val is DateTime)
                            cmd.Command.Parameters[i].DbType = DbType.DateTime;
                        else if (val is byte[])
                            cmd.Command.Parameters[i].DbType = DbType.Binary;
                        else if (val is decimal)
                            cmd.Command.Parameters[i].DbType = DbType.Decimal;
                        else if (val != null && val != DBNull.Value)
                            throw new Exception("Unsupported data type: " + val.GetType());
                    }
                    // Runs the insert once for the current row, through the DetectLostDbmsLink
                    // wrapper.
                    cmd.DetectLostDbmsLink(c => c.Command.ExecuteNonQuery());
                }
            }
        }

        #endregion

	}
}
