/*
 * Describes a database exchange by loading one or more XML exchange files from a scripts directory
 * and merging the later trees into the first, then uses that description to run exports and
 * imports. Export methods set up an ExportBuild with a freshly merged tree, a table filter and a
 * key selector, then call Start. Import methods pass the tree merged at construction (mxExchange)
 * to a DbImporter or CdeImporter. Settings exports pick tables through isSettingTable and
 * isLinkedToSettingTable, which follow the references between table elements of one exchange tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FLib;
using System.Xml.XPath;
using System.Xml.Linq;
using System.IO;
using LightweightDataAccess;
using SyleVik;
using SylaLia;
using NAlgorithms;
using System.Data;
using NData;
using NExtensions;
using CoSql;

namespace SylaLia
{
    /// <summary> Kind of owner of a logged import change. </summary>
    public enum DID { Object, File }

    /// <summary>
    /// Этот класс инкапсулирует название таблиц и их взаимосвязей для сведения их в CDE-архив.
    /// </summary>
    public class DataExchange
    {
        /// <summary>
        /// File names relative to scriptsDir, in merge order; the first file is the one that
        /// receives merged content. They are kept so each export can rebuild a merged tree from
        /// disk.
        /// </summary>
        private readonly List<string> exchangeInfo;
        /// <summary>
        /// Merged tree built once in the constructor: the first file's root after merging. Imports,
        /// IsEmptyDatabase and the instance predicate wrappers read it.
        /// </summary>
        private readonly XElement mxExchange;
        private readonly Str scriptsDir;
        /// <summary>
        /// May be null with the first constructor; ExportObjects uses it as the import source, so
        /// it must be set before that call.
        /// </summary>
        private readonly DbConnectParameters dbcp;
        /// <summary>
        /// Set only by the second constructor and left null by the first.
        /// </summary>
        public readonly ImportLogChange LogChange;

        public delegate void ImportLogChange(ImportLogChange change, DID idStuffOwner, int idStuff);

        /// <summary> dbcp is the source of ExportObjects. </summary>
        public DataExchange(Str scriptsDir, List<string> exchangeInfo, DbConnectParameters dbcp = null)
        {
            this.scriptsDir = scriptsDir;
            this.exchangeInfo = exchangeInfo;
            this.dbcp = dbcp;
            // Every file is loaded and merged here, so a missing or malformed file makes
            // construction throw.
            mxExchange = MakeMergedExchange(scriptsDir, exchangeInfo);
        }

        /// <summary> Uses the Exchange.xml of the Scripts directory beside the program; dbcp is the source of ExportObjects. </summary>
        public DataExchange(ImportLogChange logChange, DbConnectParameters dbcp)
            : this((Str)Path.Combine(Path.GetDirectoryName(typeof(DataExchange).Assembly.Location), "Scripts"), new List<string> { "Exchange.xml" }, dbcp)
        {
            // Assigned after the chained constructor has already merged the exchange files.
            LogChange = logChange;
        }

        /// <summary>
        /// Loads each name in exchangeInfo, combined with scriptsDir, and folds the later trees
        /// into the first, which is returned. Each call reads the files again, so every call yields
        /// a new tree. An empty list makes the merge throw on First.
        /// </summary>
        public static XElement MakeMergedExchange(Str scriptsDir, List<string> exchangeInfo)
        {
            List<XElement> xExchangeList =
                exchangeInfo.Select(strPath =>
                                        XElement.Load(Path.Combine(scriptsDir, strPath))).ToList();

            // merge changes the first element of the list in place; the returned tree depends on
            // that.
            merge(xExchangeList);

            return xExchangeList.First();
        }

        private static void merge(IEnumerable<XElement> xExchangeList)
        {
            // The first file must have a version attribute, or the assignment two lines below
            // fails on null.
            var xVersion = xExchangeList.First().Attribute("version")!;
            // The merged version is the highest version found across the files; for example, files
            // with versions 3 and 5 leave the first with "5".
            int version = xExchangeList.Max(x => x.Int("version"));
            xVersion.Value = version.ToString();

            // The four table groups are merged in this order. Files that have no tables element
            // for a group are filtered out by IsNotNull.
            var groups = new[] { eTableGroup.user_groups, eTableGroup.folders, eTableGroup.main, eTableGroup.users };
            foreach (eTableGroup group in groups)
            {
                // Within each group, tables are matched by name. For a table found in several
                // files, its columns are matched by name and its referenced entries by table.
                merge(xExchangeList.Select(xl => xl.XPathSelectElement("tables[@group='{0}']".With(group))).Where(Func.IsNotNull), "table", "name", "column", "name", "referenced", "table");
            }

            // Data units are matched by name, and their table children by name.
            merge(xExchangeList.Select(xl => xl.XPathSelectElement("dataUnits")), "unit", "name", "table", "name");
        }

        /// <summary>
        /// Items of each list are numbered by list position. The checks below use number 0 to tell
        /// items of the first list, the one being merged into, from items of later lists.
        /// </summary>
        private static void merge(IEnumerable<XElement?> xLists, string strItemName, string strItemGroupBy, params string[] subItems) {
            var itemList =
                xLists.
                    Select(x => x.Elements(strItemName).ToArray())
                    .Number()
                    .ToArray()
                    .Select(
                        itemList => itemList.Item.Select(xt => NumberedItem.Create(itemList.Number, xt)));

            // All items of all lists are pooled and grouped by the value of strItemGroupBy, for
            // example table name. Each group keeps its items in list order, so Items[0] is the
            // earliest occurrence.
            var listItemGroup =
                itemList
                    .SelectMany(items => items)
                    .GroupBy(xItem => xItem.Item.Str(strItemGroupBy))
                    .Select(items => new { items.Key, Items = items.ToList() })
                    .ToList();

            foreach(var itemGroup in listItemGroup) {
                // An item found once, and only in a later list, is appended to the first list.
                // XElement.Add copies an element that already has a parent. An item found once in
                // the first list needs nothing.
                if (itemGroup.Items.Count == 1 && itemGroup.Items[0].Number > 0) {
                    xLists.First().Add(itemGroup.Items.Select(xt => xt.Item));
                } else if (itemGroup.Items.Count > 1) {
                    Action<string, string> mergeSubItem =
                        (strElement, strGroupBy) => {
                            // Sub-elements of all occurrences are grouped by the strGroupBy
                            // attribute, each tagged with the list number of the item it came
                            // from.
                            var merged =
                                itemGroup.Items
                                    .SelectMany(
                                        xt => xt.Item.Elements(strElement)
                                            .Select(xElem => new { ItemNumber = xt.Number, XElem = xElem }))
                                    .GroupBy(elem => elem.XElem.Str(strGroupBy))
                                    .Select(xElements => new { Elements = xElements.ToList() })
                                    .ToList();

                            // Only sub-element groups whose first member comes from a later list
                            // are added. For example, column "id" present in both lists starts
                            // with list 0 and is skipped, while column "note" found only in list 1
                            // is added to Items[0].
                            itemGroup
                                .Items[0]
                                .Item.Add(
                                    merged.Where(it => it.Elements.Count > 0 && it.Elements[0].ItemNumber > 0)
                                    .Select(it => it.Elements[0].XElem));
                        };

                    // subItems is run through Pairwise, and each pair is used as the sub-element
                    // name and its grouping attribute.
                    foreach(var strElement_GroupBy in subItems.Pairwise((strElement, strGroupBy) => Tuple.Create(strElement, strGroupBy))) {
                        mergeSubItem(strElement_GroupBy.Item1, strElement_GroupBy.Item2);
                    }
                }
            }
            return;
        }
        
        // ReSharper disable once UnusedMember.Local
        private static void merge1(IEnumerable<XElement> xExchangeList, string strListName, string strItemName,
                                  string strItemGroupBy, params string[] subItems)
        {
            // Works like the merge above, but takes whole exchange trees and finds each list as
            // the strListName child of their roots.
            var itemList =
                xExchangeList.
                    Select(x => x.Element(strListName).Elements(strItemName).ToArray())
                    .Number()
                    .ToArray()
                    .Select(
                        itemList => itemList.Item.Select(xt => NumberedItem.Create(itemList.Number, xt)));

            var xFirst = xExchangeList.First();

            var listItemGroup =
                itemList
                    .SelectMany(items => items)
                    .GroupBy(xItem => xItem.Item.Str(strItemGroupBy))
                    .Select(items => new { items.Key, Items = items.ToList() })
                    .ToList();

            foreach(var itemGroup in listItemGroup) {
                if (itemGroup.Items.Count == 1 && itemGroup.Items[0].Number > 0) {
                    // A single item from a later tree is appended to the named list of the first
                    // tree.
                    xFirst.Element(strListName).Add(itemGroup.Items.Select(xt => xt.Item));
                } else if (itemGroup.Items.Count > 1) {
                    Action<string, string> mergeSubItem =
                        (strElement, strGroupBy) => {
                            var merged =
                                itemGroup.Items
                                    .SelectMany(
                                        xt => xt.Item.Elements(strElement)
                                            .Select(xElem => new { ItemNumber = xt.Number, XElem = xElem }))
                                    .GroupBy(elem => elem.XElem.Str(strGroupBy))
                                    .Select(xElements => new { Elements = xElements.ToList() })
                                    .ToList();

                            itemGroup
                                .Items[0]
                                .Item.Add(
                                    merged.Where(it => it.Elements.Count > 0 && it.Elements[0].ItemNumber > 0)
                                    .Select(it => it.Elements[0].XElem));
                        };

                    foreach(var strElement_GroupBy in subItems.Pairwise((strElement, strGroupBy) => Tuple.Create(strElement, strGroupBy))) {
                        mergeSubItem(strElement_GroupBy.Item1, strElement_GroupBy.Item2);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Exports every table described by a freshly merged exchange into a CDE file at
        /// strOutputPath.
        /// </summary>
        public void ExportEntireDatabaseToCDE(DbConnectionInfo conn, DMakeDbCommandInfo makeCommand, string strOutputPath,
                                              ExportParameters xparams, DReportExchangeProgress reportProgress)
        {
            // shouldExportTable accepts every table, and getTableKeysToExport returns None for
            // each, so no table gets a key selection. The final constructor argument is null here,
            // whereas the settings export passes Objects.idExport.
            var exportBuild =
                new ExportBuild(
                    conn,
                    conn.BeginTransaction,
                    () => conn.SP(DataExtensions.DefaultTimeout),
                    false,
                    xparams,
                    null)
                {
                    makeExchange = () => MakeMergedExchange(scriptsDir, exchangeInfo),
                    makeCommand = makeCommand,
                    conn = null,
                    shouldExportTable = _ => true,
                    getTableKeysToExport = (tempPrefix, _) => None<Either<Option<IEnumerable<int>>, string>>.Value,
                    strOutputPath = strOutputPath,
                    reportProgress = reportProgress
                };

            exportBuild.Start();
        }

        private Predicate<XElement> getShouldExportObjectRelatedTable()
        {
            return GetShouldExportObjectRelatedTable(mxExchange);
        }
        /// <summary>
        /// Objects must exist in the exchange, or ValueOrError fails. The set holds the tables
        /// reached from Objects by following DirectlyReferencedTables, plus those reached the same
        /// way from each table that directly references Objects. The predicate accepts a table if
        /// its name is in the fixed list, it directly references Objects, or its name is in that
        /// set. ToDictionary throws if two distinct table elements share a name.
        /// </summary>
        public static Predicate<XElement> GetShouldExportObjectRelatedTable(XElement xExchange)
        {
            var xObjects = xExchange.Table("Objects").ValueOrError();
            var ancestorsOfObjectsAndDescendants = DirectedGraph.Ancestors(xObjects, x => x.DirectlyReferencedTables())
                .Concat(xObjects.DirectlyReferencingTables().SelectMany(xt => DirectedGraph.Ancestors(xt, x => x.DirectlyReferencedTables())))
                .Distinct()
                .ToDictionary(x => x.name());
            return xTable =>
                new[] { "Objects", "ParamCategories", "ParamCategory", "ParamValues", "LandSurface", "LandPoints" }
                    .Contains(xTable.name()) ||
                xTable.DirectlyReferencedTables().Any(xt => xt.name() == "Objects") ||
                ancestorsOfObjectsAndDescendants.ContainsKey(xTable.name());
        }

        private Predicate<XElement> getShouldExportParamDefsRelatedTable()
        {
            return GetShouldExportParamDefsRelatedTable(mxExchange);
        }

        /// <summary>
        /// Accepts exactly the four named parameter tables, whatever exchange is passed.
        /// </summary>
        public static Predicate<XElement> GetShouldExportParamDefsRelatedTable(XElement xExchange)
        {
            return xTable => xTable.name() == "ParamDefs" || xTable.name() == "ParamCategories" || xTable.name() == "ParamCategory" || xTable.name() == "ParamValues";
        }

        /// <summary>
        /// A table counts as a setting table in two cases. The first is when some data unit whose
        /// settings entry is present with null keys lists it. The second is when settings has a
        /// non-null key list under the table's own name. For example, {"Units1": null}, with unit
        /// Units1 listing tables A and B, makes both A and B setting tables. {"Folders": [1, 2]}
        /// makes Folders one.
        /// </summary>
        private static bool isSettingTable(XElement xTable, Dictionary<string, IEnumerable<int>> settings)
        {
            // The table must sit under an exchange element, or First throws.
            var xExchange = xTable.Ancestors("exchange").First();
            var strTable = xTable.name();

            if (!xExchange.XPathSelectElements("dataUnits/unit").Any(xu => settings.SafeValue(xu.name()).SelectOrFalse(keys => keys == null) && xu.Elements("table").Any(xt => xt.name() == strTable))) {
                return settings.SafeValue(strTable).SelectOrFalse(keys => keys != null);
            }

            return true;
        }

        /// <summary>
        /// True if any setting table explicitly references xTable. It is also true, recursively, if
        /// any table that directly references xTable is itself linked.
        /// </summary>
        private static bool isLinkedToSettingTable(XElement xTable, Dictionary<string, IEnumerable<int>> settings)
        {
            return xTable.Ancestors("exchange").First().XPathSelectElements("tables/table")
                       .Where(xt => isSettingTable(xt, settings))
                   .Any(
                       xst =>
                       xst.ExplicitlyReferencingTables().Any(xt => xt == xTable))
                || xTable.DirectlyReferencingTables().Any(xt => isLinkedToSettingTable(xt, settings));
        }

        /// <summary>
        /// Returns None when settings has no entry for the table. It returns First(Some(keys)) for
        /// a non-null key list and First(None) for a null one.
        /// </summary>
        private Option<Either<Option<IEnumerable<int>>, string>>
            getTableKeysToExport(
            XElement xTable,
            Dictionary<string, IEnumerable<int>> settings)
        {
            // For ParamDefs with a non-null entry, the indexers require Folders and Classifiers
            // entries. If either holds a non-zero id, First(None) is returned instead of the
            // ParamDefs keys. For example, ParamDefs = [5, 7] with Folders = [0] and Classifiers =
            // [0] falls through and returns keys 5 and 7, but Folders = [3] returns First(None).
            if (xTable.Str("name") == "ParamDefs" && settings["ParamDefs"] != null) {
                if (settings["Folders"].Any(f => f != 0) || settings["Classifiers"].Any(f => f != 0)) {
                    return Option.ToOption(Either.ToFirst<Option<IEnumerable<int>>, string>(None<IEnumerable<int>>.Value));
                }
            }

            return settings.SafeValue(xTable.Str("name"))
                .Select<Option<Either<Option<IEnumerable<int>>, string>>>(
                    ks => Option.ToOption(Either.ToFirst<Option<IEnumerable<int>>, string>(Option.Create(ks, Option.IsNotNull))),
                    None<Either<Option<IEnumerable<int>>, string>>.Value);
        }

        /// <summary>
        /// Exports only tables that are actual and either setting tables or linked to one, each
        /// with the keys chosen by getTableKeysToExport.
        /// </summary>
        public void ExportDatabaseSettingsToCDE(DbConnectionInfo conn, DMakeDbCommandInfo makeCommand,
                                                Dictionary<string, IEnumerable<int>> settings,
                                                string strOutputPath, ExportParameters xparams,
                                                DReportExchangeProgress reportProgress)
        {
            // Tables that are parameter data or disabled are never exported by this method.
            Func<XElement, bool> isActualTable =
                xt => !(xt.IsParamsData() || xt.IsDisabled());

            // Passed as the final ExportBuild constructor argument, naming column idExport of
            // Objects.
            TableColumnPair uIdExport = new TableColumnPair() { TableName = "Objects", ColumnName = "idExport" };
            var exportBuild =
                new ExportBuild(
                    conn,
                    conn.BeginTransaction,
                    () => conn.SP(DataExtensions.DefaultTimeout),
                    false,
                    xparams,
                    uIdExport)
                {
                    makeExchange = () => MakeMergedExchange(scriptsDir, exchangeInfo),
                    makeCommand = makeCommand,
                    conn = null,
                    shouldExportTable = xt => isActualTable(xt) && (isSettingTable(xt, settings) || isLinkedToSettingTable(xt, settings)),
                    getTableKeysToExport = (tempPrefix, xt) => getTableKeysToExport(xt, settings),
                    strOutputPath = strOutputPath,
                    reportProgress = reportProgress
                };

            exportBuild.Start();
        }

        public bool ImportObjectsFromDatabase(int idUser, ImportParameters iparams, DbConnectParameters dbcpSource, IEnumerable<int> objectIds,
                                              DbConnectionInfo connDestination,
                                              DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress, DPostImportAction postImportAction,
                                              DMakeParameterStorageBuild makeParameterStorageBuild)
        {
            // The importer gets a freshly merged exchange and the object ids to import, while
            // ImportDatabaseFromLocation below is given mxExchange.
            var import = new DbImporter(
                MakeMergedExchange(scriptsDir, exchangeInfo),
                connDestination,
                objectIds,
                resolveConflicts, reportProgress, postImportAction);

            // The single source is wrapped in an array. Its connection string, passed through
            // HidePassword, is given as the location argument.
            return import.ImportDatabaseFromLocation(new[] { dbcpSource }, dbcpSource.MakeConnectionString().ToString().HidePassword(), mxExchange, idUser, makeParameterStorageBuild, iparams);
        }

        public bool ImportDatabaseFromCDE(string[] path, bool bMerge,
                                          int idUser, ImportParameters iparams,
                                          DbConnectionInfo connDestination,
                                          DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress, DPostImportAction postImportAction,
                                          DMakeParameterStorageBuild makeParameterStorageBuild)
        {
            // The third argument is the negation of bMerge, so a non-merging import passes true.
            var import = new CdeImporter(
                connDestination,
                !bMerge,
                resolveConflicts, reportProgress, postImportAction);

            // path must hold at least one entry, because its first entry is passed as the location
            // argument.
            return import.ImportDatabaseFromLocation(path, path.First(), mxExchange, idUser, makeParameterStorageBuild, iparams);
        }

        public bool ImportExchangeFromStream(DbConnectionInfo connDestination, string[] path, bool bMerge, ImportParameters iparams,
                                             DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress)
        {
            // Imports with user id 0 and without a post-import action or a parameter storage
            // builder.
            return ImportDatabaseFromCDE(path, bMerge, 0, iparams, connDestination, resolveConflicts, reportProgress, null, null);
        }

        /// <summary> Copies the selected objects (having an idObject) of the dbcp database into connDestination,
        /// their parameter data tables made there (its caller rebuilds the folders). </summary>
        public bool ExportObjects(DbConnectionInfo connDestination, IEnumerable<object> objects,
                                  DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress)
        {
            // Each object must expose an idObject convertible to int, or the dynamic access throws
            // at run time. ToList reads all the ids before the import starts. Each parameter table
            // gets a ParameterStorageBuild that merges the exchange anew and queries the schemas
            // through the given command.
            return ImportObjectsFromDatabase(0, new ImportParameters(), dbcp, objects.Select(o => (int)((dynamic)o).idObject).ToList(), connDestination,
                resolveConflicts, reportProgress, null, (cmd, name, id) => new ParameterStorageBuild(() => MakeMergedExchange(scriptsDir, exchangeInfo),
                    () => ExtendedTable.QuerySchemas(cmd, None<string>.Value).ToList(), () => { }) { makeCommand = cmd, ParamTableName = name, idParamTable = id });
        }

        public bool IsEmptyDatabase(DbTransactionInfo transaction)
        {
            // Wraps the transaction's Command so that the check below runs inside that
            // transaction.
            return IsEmptyDatabase(new DMakeDbCommandInfo(transaction.Command));
        }

        public bool IsEmptyDatabase(DMakeDbCommandInfo makeCommand)
        {
            // Runs each query from GetDestinationHasDataSql and reads the first column of each
            // result as a count. The database is empty only when every count is 0, for example 0,
            // 0, 3 gives false. With no counts at all, All returns true.
            return
                mxExchange.GetDestinationHasDataSql()
                .ToEnumerable(makeCommand, count => count.GetInt32(0))
                .All(nCount => nCount == 0);
        }
    }
}
