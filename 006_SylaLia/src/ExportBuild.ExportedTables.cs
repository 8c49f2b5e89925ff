namespace SylaLia {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using FLib;
    using NAlgorithms;
    using NExtensions;
    using LightweightDataAccess;
    using SyleVik;
    using SylaLia.IO;

    public partial class ExportBuild {

        /// <summary>
        /// Chooses the existing tables of the exported groups, referenced tables first, the filtering
        /// tables (those given keys) with their key tables, and the paths from every table to them.
        /// </summary>
        void Part1() {
            DEPENDS(MakeExchange);

            var existing = new HashSet<string>("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES".ToEnumerable(makeCommand, row => row.GetString(0)), StringComparer.OrdinalIgnoreCase);
            var groups = exportParams != null ? exportParams.TableGroups : new ExportParameters().TableGroups;
            // A table excluded from export (the mapping CreateHParametersMapping makes later) is not
            // exported but links the tables it references in the paths.
            var xTables = groups.SelectMany(g => xExchange.XPathSelectElements("tables[@group='{0}']/table".With(g)))
                .Where(xt => !XExchange.IsDisabled(xt) && !xt.temporary()
                    && (existing.Contains(xt.StorageTableName()) || xt.Int("excludeFromExport") == 1) && shouldExportTable(xt))
                .ToList();
            definedExistingTablesView = xTables.Where(xt => xt.Int("excludeFromExport") != 1).TopologicalSort(xt => xt.DirectlyReferencedTables().Where(xTables.Contains))
                .Select(xt => new ExportedTableInfo2 { XTable = xt, MaxVersion = xt.SafeInt("maxVersion") })
                .ToList();

            xFilteringTables = xTables.Where(xt => getTableKeysToExport(TEMP, xt).HasValue).ToDictionary(xt => xt.name());
            foreach (var xt in xFilteringTables.Values)
                createFilteringTable(xt);

            // Paths are listed from the exported table to the filtering table and end with the
            // filtering table alone; a forward ending marks a last step into a table the filtering
            // table references, which must not filter.
            incomingPathsExcludingEndingWithForwardSegment = xFilteringTables.Values.SelectMany(xft => {
                var tablePaths = new TablePaths { XFilteringTable = xft };
                tablePaths.Paths = xft.Paths(
                        x => x.DirectlyReferencingTables().Where(xTables.Contains),
                        x => x.DirectlyReferencedTables().Where(xTables.Contains),
                        _ => true, x => x.name())
                    .Where(p => p.Segments.Count > 1 && !p.Segments.Last().Forward)
                    .ToList();
                return tablePaths.Paths.Select(p => new TablePath {
                    FilteringTable = tablePaths,
                    Path = p,
                    GroupingKey = Tuple.Create(p.Segments.First().Subpath.First().name(), xft.name())
                });
            }).ToList();
        }

        /// <summary>
        /// Fills {TEMP}{table} with the keys to export: the given keys and their subordinates, all
        /// keys, or the keys of the named table.
        /// </summary>
        void createFilteringTable(XElement xTable) {
            var strTable = TEMP + xTable.StagingTableName();
            var pk = xTable.PrimaryKeyColumns().First().name();
            strTable.DropTempTableIfExists(false, makeCommand);
            "CREATE TABLE {0} ({1} INT NOT NULL)".With(strTable, FilterName.ColumnName).NonQuery(makeCommand);
            getTableKeysToExport(TEMP, xTable).ValueOrError().Do(
                keys => keys.Do(
                    ks => ((DbContext)mTxn ?? conn ?? library).WithTableParams(
                        () => "INSERT INTO {0} ({1}) SELECT id FROM {2}KEYS".With(strTable, FilterName.ColumnName, TEMP).NonQuery(makeCommand),
                        new TableParam("tt_KEYS", new[] { "id int not null" }, null,
                            new IntSeqDataReader(addSubordinateKeys(ks, makeCommand, xTable).Concat(ks).Distinct().ToList()), true, true, Debug)),
                    () => "INSERT INTO {0} ({1}) SELECT {2} FROM {3}".With(strTable, FilterName.ColumnName, pk, xTable.StorageTableName()).NonQuery(makeCommand)),
                keyTable => "INSERT INTO {0} ({1}) SELECT {1} FROM {2}".With(strTable, FilterName.ColumnName, keyTable).NonQuery(makeCommand));
        }

        /// <summary>
        /// Writes the CDE stream: header, database version, then every table with its rows, in the
        /// order of Part1, selected as CountRows counted them.
        /// </summary>
        void Part2() {
            DEPENDS(Part1, GetDefinedExistingTables, CreateHParametersMapping, CountRows);

            var st = library.ServerType;
            reportProgress(EDataExchangeProgress.ProgressMax, definedExistingTables.Count);
            using (var stream = new ExportTableStream(strOutputPath)) {
                var header = stream.WriteStreamHeader(StreamVersion.Current).Write(xExchange.Int("version"));
                foreach (var t in definedExistingTables.Select((t, pos) => new { Table = t, Pos = pos })) {
                    var xTable = t.Table.XTable;
                    reportProgress(EDataExchangeProgress.Progress, t.Pos);
                    reportProgress(EDataExchangeProgress.Text, xTable.Str("caption", xTable.name()));
                    var xColumns = XExchange.ActualColumns(xTable)
                        .Where(xc => !(exportParams != null && exportParams.ExcludeFromFileColumns && xc.Int("fromFile") == 1)).ToList();
                    var types = xColumns.Select(xc => DataExchangeColumnType.FromXmlType(xc.Str("type"))).ToList();
                    var select = @"
SELECT {0} FROM {1} 
    {2}
    WHERE ({3}) {4}".With(
                        xColumns.Select(xc => "{0}.{1}".With(xTable.CdeTableName(),
                            t.Table.IsExtended && st == EServerType.PGSQL && xc.name() != "idObject" ? (string)HParam.MakeParamName(xc.name()) : xc.name())).JoinWithComma(true),
                        xTable.CdeTableName(), t.Table.Join.ToString().With(xTable.CdeTableName()), t.Table.Where, t.Table.AddWhere);
                    int nRows;
                    header = header
                        .Write(xTable.CdeTableName(), xTable.Int("version"), t.Table.IsExtended, RowCount[xTable.CdeTableName()],
                            xColumns.Zip(types, (xc, type) => Tuple.Create(xc.name(), (int)type.DataType)).ToList())
                        .Write(t.Table.MaxVersion.HasValue ? Empty<IDataRecord>.Seq : select.ToEnumerable(makeCommand, row => row), types, out nRows);
                }
            }
        }
    }
}
