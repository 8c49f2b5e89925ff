/*
 * Runs a database export as a chain of build steps and works out, for each exported table, the SQL
 * filter that selects its rows. Start records the start time and executes Main, which depends on
 * MakeExchange, Part1, Part2 and PostExport in that order. The steps share the exchange XML in
 * xExchange, the per-table results in definedExistingTables, the key cache in trees and the
 * makeCommand factory. When no source connection is given (conn is null), BeginTransaction opens a
 * serializable transaction that makeCommand binds every command to, and EndTransaction rolls it
 * back. After the export, PostExport can store the start time and write an HTML report of root
 * objects.
 */
namespace SylaLia {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    
    using FLib;
    using NData;
    using NBuild;
    using NExtensions;

    using SyleVik;
    using LightweightDataAccess;
    using System.Xml.XPath;
    using System.IO;
    using static LightweightDataAccess.DataExtensions;
    using System.Data;
    using DbCommand = System.Data.IDbCommand;
    using DbConnection = System.Data.IDbConnection;
    using DbDataReader = System.Data.IDataReader;
    using System.Diagnostics;
    using System.Collections;

    using WriterCommand = System.Data.Common.DbCommand;
    using ReaderCommand = System.Data.Common.DbCommand;
    using DbReader = System.Data.Common.DbDataReader;
    using DbConnectionString = System.String;

    public partial class ExportBuild : Build {

        public static bool Debug => false;

        /// <summary>
        /// With Debug false, this is "#tt_" (a SQL Server local temp table) on any server type
        /// other than PGSQL, and "tt_" on PostgreSQL.
        /// </summary>
        public string TEMP => Debug || library.ServerType == EServerType.PGSQL ? "tt_" : "#tt_";

        /// <summary>
        /// MakeExchange calls this once and keeps the result in xExchange for every later step.
        /// </summary>
        public Func<XElement> makeExchange;
        
        /// <summary>
        /// Идентифицирует исходная БД
        /// </summary>
        public DbConnectionInfo conn;

        /// <summary>
        /// Set only by BeginTransaction in transaction mode and rolled back by EndTransaction;
        /// WriteReport uses it as its context when present, otherwise library.
        /// </summary>
        private DbTransactionInfo mTxn;
        private Func<IsolationLevel, DbTransactionInfo> mBeginTrans;
        private Func<dynamic> mGetSPDispatcher;

        /// <summary>
        /// In transaction mode BeginTransaction replaces this factory; otherwise the caller must
        /// supply it before the steps run.
        /// </summary>
        public DMakeDbCommandInfo makeCommand;

        public Predicate<XElement> shouldExportTable;
        
        /// <summary>
        /// Функция для получения множества записей
        /// </summary>
        public Func<string, XElement, Option<Either<Option<IEnumerable<int>>, string>>> getTableKeysToExport;

        public DReportExchangeProgress reportProgress;

        public bool bExportLinkedObjects;
        
        private XElement xExchange;
        /// <summary>
        /// Transaction mode and connection mode are exclusive: with conn set, keys are read from
        /// temp tables (bKeysInTempTable) and mapping rows are uploaded through conn.
        /// </summary>
        bool useTransaction => conn == null;

        DbConnectionInfo library;

        public Dictionary<string, int> RowCount;

        /// <summary>
        /// allKeys appends this to every key list it computes in transaction mode, so key 0 rows
        /// are always included.
        /// </summary>
        public const int UndefinedKeyValue = 0;
        static readonly string HParametersMappingTableName = "PARAM_TABLE";

        /// <summary>
        /// Per-table cache of allKeys results, keyed by table name and used only when conn is null.
        /// </summary>
        Dictionary<string, Either<Option<IEnumerable<int>>, string>> trees = new Dictionary<string, Either<Option<IEnumerable<int>>, string>>();

        Dictionary<string, ExportedTableInfo2> definedTables;
            
        /// <summary>
        /// ColumnName is the column read from temp filter tables when building IN subqueries;
        /// TableName picks the temp table WriteReport joins to Objects.
        /// </summary>
        public readonly TableColumnPair FilterName;

        /// <summary>
        /// The mapping drop is registered as a final step before EndTransaction, and it is not
        /// registered at all when the caller asks to keep the mapping table.
        /// </summary>
        public ExportBuild(DbConnectionInfo library, Func<IsolationLevel, DbTransactionInfo> beginTrans, Func<dynamic> getSPDispatcher, bool bPreserveHParametersMapping, ExportParameters xparams, TableColumnPair filterName) {
            
            this.library = library;
            mBeginTrans = beginTrans;
            mGetSPDispatcher = getSPDispatcher;

            INITIAL(BeginTransaction);
            if (!bPreserveHParametersMapping)
                FINAL(DeleteHParametersMapping);
            FINAL(EndTransaction);

            exportParams = xparams;

            FilterName = filterName;
        }

        void BeginTransaction() {
            if (CONDITION(() => useTransaction)) {
                
                mTxn = mBeginTrans(IsolationLevel.Serializable);

                // The lambda's argument is the SQL text. It is rewritten for the library's server
                // type and run on the transaction's own connection, so every command shares the
                // transaction.
                makeCommand = connectionString => {
                    return new DbCommandInfo(mTxn.ConnectionInfo, mTxn.ConnectionInfo.Connection.CreateCommand()) {
                        Command = { Transaction = mTxn.Transaction, CommandText = connectionString.AdaptSyntax(library.ServerType) }
                    };
                };
            }
        }

        void EndTransaction() {
            // Only a rollback happens here, so changes made through makeCommand in transaction
            // mode, such as the temp mapping table, are not kept.
            if (CONDITION(() => useTransaction) && mTxn != null)
                mTxn.Rollback();
        }

        public String strOutputPath;

        public void Start() {

            // Recorded in UTC before any step runs; WriteExportTime stores this value.
            startTime = DateTime.UtcNow;

            Execute(Main);
        }

        IEnumerable<ExportedTableInfo2> definedExistingTablesView;

        /// <summary>
        /// GetDefinedExistingTables reads these after Part1 has run; each path's first segment
        /// starts at the table being filtered.
        /// </summary>
        List<TablePath> incomingPathsExcludingEndingWithForwardSegment;

        List<ExportedTableInfo> definedExistingTables;
        public IEnumerable<ExportedTableInfo> ExportedTables { get { return definedExistingTables; } }

        Dictionary<string, XElement> xFilteringTables;

        DateTime startTime;
        ExportParameters exportParams;

        void MakeExchange() {
            xExchange = makeExchange();

            var xMainTables = xExchange.XPathSelectElement("tables[@group='main']");
            // The main group gets the queried extended schemas only when the exchange has no table
            // marked extended="1".
            if(!(xExchange.XPathSelectElements("/tables/table[@extended = 1]").Any()))
                xMainTables.Add(ExtendedTable.QuerySchemas(makeCommand, None<string>.Value));
            // The mapping table is always added, under the TEMP-prefixed name that
            // CreateHParametersMapping creates and DeleteHParametersMapping drops.
            xMainTables.Add(ExtendedTable.CreateHParametersMapping(TEMP + HParametersMappingTableName));            
        }

        public void Main() {

            DEPENDS(
                MakeExchange,
                Part1,
                Part2,                
                PostExport
            );
        }

        /// <summary>
        /// The composite primary key makes the database reject a repeated (idParamDef, idObject)
        /// pair. Rows are loaded only in connection mode and only when an Objects table is defined;
        /// they are limited by that table's filter, or by "1 = 1" when it has none.
        /// </summary>
        public void CreateHParametersMapping() {
            DEPENDS(
                MakeExchange,
                GetDefinedExistingTables
            );

            /* Создаем переходную таблицу idParamDef => idObject для всех параметрических таблиц */
            (TEMP + HParametersMappingTableName).DropTempTableIfExists(false, makeCommand);

            @"
            
CREATE TABLE {0} (idParamDef INT NOT NULL, idObject INT NOT NULL,
    PRIMARY KEY 
    (
        idParamDef,
        idObject
    )
)".With(TEMP + HParametersMappingTableName)
                .NonQuery(makeCommand);

            if (this.conn != null) {
                var obj = definedExistingTables.Find(t => t.XTable.name() == "Objects");
                if (obj != null) {
                    var objWhere = string.IsNullOrWhiteSpace(obj.Where) ? "1 = 1" : obj.Where;

                    /* Загружаем маппинг */
                    foreach (var xt in xExchange.XPathSelectElements("/tables/table[@extended = 1]")) {
                        // Column names containing "#" and the idObject key are skipped; each
                        // remaining column adds two select items: its idParamDef attribute as a
                        // literal and its HParam.MakeDefined expression.
                        var xp = xt.XPathSelectElements("column").Where(xc => !xc.name().Contains("#") && xc.name() != "idObject").ToList();

                        var readerStatement = "SELECT {0} FROM {1} WHERE {2}".With(
                            "idObject".ToEnumerable().Concat(xp.Select(xp1 => "{0}, {1}".With(xp1.Int("idParamDef"), HParam.MakeDefined(xp1.name())))).JoinWithComma(true),
                            xt.name(), objWhere
                        );

                        // Each row is (idObject, idParamDef1, defined1, idParamDef2, defined2,
                        // ...), the layout mapping expects.
                        var reader = readerStatement.ToEnumerable(makeCommand, row => row);

                        // TableParam adds the "#" of TEMP itself unless it is a debug (permanent) table.
                        new TableParam("tt_" + HParametersMappingTableName, new List<string> { "idParamDef INT NOT NULL", "idObject INT NOT NULL" }, null,
                            new IntTupleSeqDataReader(reader.SelectMany(mapping).ToList(), 2), true, false, Debug).UploadData(conn, null);
                    }                        
                }
            }
        }

        void DeleteHParametersMapping() {
            (TEMP + HParametersMappingTableName).DropTempTableIfExists(false, makeCommand);
        }

        public void GetDefinedExistingTables() {
            DEPENDS(
                Part1
            );
            
            // definedExistingTablesView and the filtering paths come from Part1, which is why it
            // is listed as a dependency.
            var excludedParams = xExchange.GetExcludedParameters();

            definedExistingTables = definedExistingTablesView.Select(d => makeExportedTableInfo(d, isFilteringTable, incomingPathsExcludingEndingWithForwardSegment, allKeys, conn != null, excludedParams)).ToList();
        }

        bool isFilteringTable(XElement xt) {
            return xFilteringTables.ContainsKey(xt.name());
        }              

        /// <summary>
        /// In transaction mode a key list is widened by addSubordinateKeys and then by 0, and the
        /// result is cached per table name. A table-name result passes through unchanged. In
        /// connection mode getTableKeysToExport is called on every use, with no caching and no
        /// widening.
        /// </summary>
        Either<Option<IEnumerable<int>>, string> allKeys(XElement xTable) {
            if (conn == null) {
                Either<Option<IEnumerable<int>>, string> result;
                if (!trees.TryGetValue(xTable.name(), out result)) {
                    result =
                        getTableKeysToExport(TEMP, xTable).ValueOrError().Bind(ks =>
                            ks.With(k => ((addSubordinateKeys(k, makeCommand, xTable).Concat(new[] { UndefinedKeyValue })).ToOption())),
                            ks => ks
                        );

                    trees.Add(xTable.name(), result);
                }
                return result;
            } else {
                return getTableKeysToExport(TEMP, xTable).ValueOrError();
            }
        }

        /// <summary>
        /// Pairs are read from column 1 in steps of two, so FieldCount must be odd. For the row (7,
        /// 5, true, 6, false) this yields only {5, 7}.
        /// </summary>
        static IEnumerable<int[]> mapping(IDataRecord row) {
            var idObject = row.GetInt32(0);
            for (int i = 1; i < row.FieldCount; i += 2) {
                var idParamDef = row.GetInt32(i);
                if (row.GetBoolean(i + 1))
                    yield return new[] { idParamDef, idObject };

            }
        }

        /// <summary>
        /// Returns only paths that have no shorter prefix in the set. For A-B, A-B-C and A-D it
        /// yields A-B, having dropped A-B-C, and then A-D. A duplicate path starts with itself and
        /// collapses to one entry. An empty input yields nothing.
        /// </summary>
        static IEnumerable<TPathHolder> commonPathPrefixes<TPathHolder, TPathItem>(IEnumerable<TPathHolder> pathHolders, Func<TPathHolder, IEnumerable<TPathItem>> getPath)
        {
            var pathsByLength = pathHolders.Select(ph => new {PathHolder = ph, Path = getPath(ph).ToList()}).ToList();
            // Shortest paths first, so each yielded path is a prefix candidate for every path
            // after it; paths of equal length keep no defined order.
            pathsByLength.Sort((left, right) => left.Path.Count - right.Path.Count);

            while(pathsByLength.Count != 0) {

                for(int j = 1; j < pathsByLength.Count;) {
                    var startsWith = pathsByLength[j].Path.StartsWith(pathsByLength[0].Path);
                    if (startsWith)
                        pathsByLength.RemoveAt(j);
                    else
                        j++;
                }

                yield return pathsByLength[0].PathHolder;
                pathsByLength.RemoveAt(0);
            }
        }

        /// <summary>
        /// For each (parent, child) column pair in the table's recursive hierarchy, this queries
        /// the tree grown from the given keys. Only keys on root rows, where the parent column is
        /// null, seed the tree. With rows (null,3), (3,8) and (8,9) and key 3, the query returns 3,
        /// 8 and 9.
        /// </summary>
        IEnumerable<int> addSubordinateKeys(IEnumerable<int> keys, DMakeDbCommandInfo makeCommand, XElement xTable) {
            return xTable.GetRecursiveHierarchy().Select(cc => {
                
                string readerStatement = @"
WITH 
/*pg
RECURSIVE --*/
Tree ({0}, {1}, Level) AS (
    SELECT {0}, {1}, 0 AS Level FROM {2}
        WHERE {0} IS NULL AND {1} IN ({3})
    UNION ALL
    SELECT O.{0}, O.{1}, Level + 1 FROM {2} O
        INNER JOIN Tree P ON O.{0} = P.{1}
) SELECT {1} FROM Tree;".With(cc.Item1.name(), cc.Item2.name(), xTable.CdeTableName(), keys.JoinWithComma(true));
                return readerStatement
                    .ToEnumerable(makeCommand, row => row.GetInt32(0)).ToList();
            }, keys);
        }

        ExportedTableInfo makeExportedTableInfo(ExportedTableInfo2 Table, Func<XElement, bool> isFilteringTable, IEnumerable<TablePath> pathsToFilteringTables, Func<XElement, Either<Option<IEnumerable<int>>, string>> allKeys, bool bKeysInTempTable, 
            HashSet<string> excludedParams) {

            var xTable = Table.XTable;

            string where = null;

            /* Фильтрующая таблица */
            if (isFilteringTable(xTable)) {
                var pks = xTable.PrimaryKeyColumns();

                var keys = allKeys(xTable);

                where = pks.ToNonEmptyOption().Select(
                    pks1 => bKeysInTempTable
                            ? $"{pks1.First().name()} IN (SELECT {FilterName.ColumnName} FROM {TEMP}{xTable.StagingTableName()})"
                            : keys.Select(optKeys => optKeys.Select(
                                            keys1 => $"{pks1.First().name()} IN ({keys1.JoinWithComma(true)})", $"1=1"
                                        ), ks => $"{pks1.First().name()} IN (SELECT {FilterName.ColumnName} FROM {ks})")
                            , "1 = 0");

            } else {

                /* Критерий отбора записей для выгрузки через таблицу-фильтр */
                var pc = commonPathPrefixes(pathsToFilteringTables.Where(tp =>
                    tp.Path.Segments.First().Subpath.First() == xTable
                ), ft => ft.Path.JoinSegments()).GroupBy(cp => cp.FilteringTable).Select(tp => new {
                    FilteringTable = tp.Key,
                    Paths = tp.ToList()
                }).ToList();

                List<bool> totalMethods = new List<bool>();
                List<List<string>> ands = new List<List<string>>();

                foreach (var prefix in pc) {
                    ands.Add(new List<string>());

                    foreach (var path in prefix.Paths) {

                        // Paths that come back to this table after the first segment are ignored.
                        if (!path.Path.Segments.Skip(1).Any(seg => seg.Subpath.Any(p => p.CdeTableName() == xTable.CdeTableName()))) {

                            var firstMethod = path.Path.Segments.First().Forward;

                            // The first accepted path fixes the direction; later paths whose first
                            // segment runs the other way are skipped. This makes totalMethods hold
                            // a single direction.
                            if (!totalMethods.Any() || totalMethods[0] == firstMethod) {
                                totalMethods.Add(firstMethod);

                                Option<Option<string>> filterSelect;

                                if(bKeysInTempTable)

                                    filterSelect =
                                        "SELECT {0} FROM {1}{2}".With(FilterName.ColumnName, TEMP, prefix.FilteringTable.XFilteringTable.name())
                                        .ToOption().ToOption();

                                else {

                                    var sortedKeys = allKeys(prefix.FilteringTable.XFilteringTable);

                                    // Left with no keys gives an inner None, which passes no key
                                    // restriction to MakeCascadeSelectSql. A table-name result
                                    // reads from the TEMP-prefixed filtering table, not from the
                                    // returned name.
                                    filterSelect = sortedKeys.Select(
                                        ks => ks.Select(k => k.JoinWithComma(true).ToOption(), None<string>.Value),
                                        a => "SELECT {0} FROM {1}{2}".With(FilterName.ColumnName, TEMP, prefix.FilteringTable.XFilteringTable.name()).ToOption()
                                    ).ToOption();
                                }

                                var sql = XExchange.MakeCascadeSelectSql(path.Path, prefix.FilteringTable.XFilteringTable.PrimaryKeyColumns().First().name(), filterSelect.ValueOrError(), 
                                    (t, c) => (Str)(t == "FilterSource" && c == "idParameter" ? " OR idParameter < 0" : ""));

                                ands.Last().Add(sql);                                    
                            }
                        }
                    }                        
                }

                ands.RemoveAll(and => !and.Any());
                // The list is empty, so All returns true, when no path was accepted; then the
                // filter is just "((1 = 1))" and every row is exported.
                if (totalMethods.All(f => f)) {
                    ands.Add("1 = 1".ToEnumerable().ToList());
                    where = ands.Select(and => "({0})".With(and.Select(or => "({0})".With(or)).JoinWith(CollectionExtensions.Inf("\r\n\tOR\r\n")))).JoinWith(CollectionExtensions.Inf("\r\n\tAND\r\n"));
                } else {
                    ands.Add("1 = 0".ToEnumerable().ToList());
                    where = ands.Select(or1 => "({0})".With(or1.Select(or2 => "({0})".With(or2)).JoinWith(CollectionExtensions.Inf("\r\n\tOR\r\n")))).JoinWith(CollectionExtensions.Inf("\r\n\tOR\r\n"));
                }
            }

            var pjoin = "";
            var pwhere = "";

            /* Исключения для параметрических таблиц */
            if (excludedParams.Any() && xTable.Int("paramValues") == 1 && xTable.Int("temporary") != 1 && xTable.Int("extended") != 1) {
                // {0} stays unformatted here; CountRows fills it with the table name.
                pjoin = @"
    INNER JOIN ParamDefs PD ON {0}.idParamDef = PD.idParamDef
";

                // Names are compared with UPPER(PD.Name), so only upper-case entries in
                // excludedParams can match.
                pwhere = " AND UPPER(PD.Name) NOT IN ({0})".With(excludedParams.Select(p => p.Quote('\'')).JoinWithComma(true));
            }

            var rel = xTable.Elements("column").Where(e => e.Attribute("references") != null && e.Attribute("references").Value == "Objects").ToArray();
            if (xTable.name() != "Objects" && rel.Any()) {
                // {{0}} becomes {0} after this format call, leaving the table-name placeholder for
                // CountRows, as in the ParamDefs join.
                pjoin += rel.Select(r => @"
    INNER JOIN ObjectsShadow OS_{0} ON OS_{0}.idObject = {{0}}.{0}
                ".With(r.name())).JoinWithNewLine();

                // The inner joins also drop rows whose referenced object has no ObjectsShadow row.
                pwhere += rel.Select(r => @"
    AND (OS_{0}.isDeleted IS NULL OR OS_{0}.isDeleted = 0)
                ".With(r.name())).JoinWithNewLine();
            }
            
            return new ExportedTableInfo() {
                XTable = xTable,
                IsExtended = Table.XTable.SafeInt("extended").Select(n => n == 1, false),
                Join = pjoin,
                Where = where,
                AddWhere = pwhere,
                MaxVersion = Table.MaxVersion
            };
        }

        public void CountRows() {
            DEPENDS(Part1, GetDefinedExistingTables, CreateHParametersMapping);

            RowCount = new Dictionary<string, int>();

            foreach (var t in definedExistingTables.Where(t => !t.MaxVersion.HasValue)) {

                // The join text is formatted with the table name, filling the {0} placeholders
                // left by makeExportedTableInfo.
                string readerStatement = @"
SELECT COUNT(*) FROM {0} 
    {1}
    WHERE ({2}) {3}".With(
                    t.XTable.CdeTableName(), t.Join.ToString().With(t.XTable.CdeTableName()), t.Where, t.AddWhere);

                try {
                    var ic = readerStatement.ScalarInt(makeCommand);
                    RowCount.Add(t.XTable.CdeTableName(), ic);

                } catch (Exception e) {
                    // The failure is logged, and the table is counted as 0 so the remaining tables
                    // are still counted.
                    Error(e.Message);

                    RowCount.Add(t.XTable.CdeTableName(), 0);
                }
            }

            // Tables with a MaxVersion are never queried and always get 0. Add throws if two
            // tables share a CdeTableName.
            foreach (var t in definedExistingTables.Where(t => t.MaxVersion.HasValue)) {
                RowCount.Add(t.XTable.CdeTableName(), 0);
            }
        }

        void PostExport()
        {
            DEPENDS(
                WriteExportTime,
                WriteReport
            );
        }

        void WriteExportTime()
        {
            if (CONDITION(() => exportParams != null && exportParams.WriteExportTime)) {

                // Stores the UTC start time from Start, formatted for SQL, under the Timestamp
                // key.
                mGetSPDispatcher().spSetDbInfo(key: EDbInfo.Timestamp.ToString(), value: startTime.FormatSQL(true).ToString());
            }
        }

        void WriteReport() {
            if (CONDITION(() => exportParams != null && exportParams.ReportPath.HasValue)) {
                var servicesZIP = new FileInfo(strOutputPath);

                using (var report = new SyleVik.CHTMLReport((string)exportParams.ReportPath.FromValue(p => (Str)p.FullName, Str.Empty), (string)exportParams.ReportTitle)) {

                    ((DbContext)mTxn ?? library).WithTableParams(() => {
                        if (FilterName != null) {
                            @"INSERT INTO 
                                --/*ms
                                #tt_RootObjects --*/
                                /*pg
                                tt_RootObjects --*/

                                (idExport) 
                                SELECT idExport FROM 
                                    --/*ms
                                    #tt_{0} --*/
                                    /*pg
                                    tt_{0} --*/
                        
                                    T INNER JOIN Objects O ON T.idExport = O.idObject WHERE O.idParentObject IS NULL".
                            With(FilterName.TableName).NonQuery(makeCommand);
                        } else {

                            @"INSERT INTO 
                                --/*ms
                                #tt_RootObjects --*/
                                /*pg
                                tt_RootObjects --*/
                                (idExport) 
                                SELECT idObject FROM Objects O WHERE O.idParentObject IS NULL".NonQuery(makeCommand);
                        }

                        report.WriteHeader((string)exportParams.ReportTitle, 1);
                        ObjectPublisher.PublishObjects(library.ServerType, makeCommand, report, optref.to_optref(new TableColumnPair { TableName = (Str)"tt_RootObjects", ColumnName = (Str)"idExport" }));
                    }, new TableParam("tt_RootObjects", new[] { "idExport int not null" }, new IntSeqDataReader(Empty<int>.Seq), true));
                }
            }
        }

    }
}
