/*
 * Builds the SQL that moves one imported table from its staging table into the destination:
 * foreign key aliases and join clauses, the row selection for minor tables, object status updates,
 * statistics rows, and lists of modified objects and files. Each step names the steps it relies on
 * through DEPENDS and is gated by CONDITION. Steps pass results through shared members such as
 * ColumnMapping, ForeignKeys, JoinForeignTablesClause and SelectQuery. MakeForeignKeyList assigns
 * the aliases that MakeJoinForeignTablesClause turns into joins, and the minor-table select embeds
 * those joins. InsertStatisticsRecord writes the row that UpdateStatisticsRecord later completes.
 * Where syntax differs, PGSQL gets a DO block and other servers a plain batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using NBuild;
using FLib;
using NExtensions;
using System.Data;
using SyleVik;
using LightweightDataAccess;
using NLog;

namespace SylaLia
{
    public partial class ImportTableBuild : Build
    {
        /// <summary>
        /// Fills SelectQuery[0,0] with a template whose outer select list is still an open {0}
        /// placeholder, and SelectQuery[0,1] with the same query using plain column aliases. All
        /// three variants wrap the staging rows joined to their foreign tables. They keep only rows
        /// for which no destination row matches on every reference column.
        /// </summary>
        void MakeSelectFromMinorStagingTable()
        {
            DEPENDS(ClassifyTable);

            if (CONDITION(() => TableClass == ETableClass.Minor && !IsVerticalParametersTable())) {
                DEPENDS(
                    GetPrimaryKeyColumns,
                    GetReferenceColumns,
                    GetColumnMapping,
                    GetSourceColumnInfo,
                    MakeJoinForeignTablesClause);

                // Source columns whose target name is a reference column; the NOT EXISTS test
                // compares destination rows with them column by column, joined with AND.
                var identityKeys = 
                    from c in SourceColumns
                    join fk in XReferenceColumns on c.Mapping.TargetName equals fk.name()
                    select c;

                // Reference columns whose foreign table has an identity column; in the second
                // variant they make up the is_identity_conflict filter.
                var identityConflictColumns =
                    from c in identityKeys
                    where c.Mapping.ForeignKey.SelectOrFalse(k => k.XForeignTable.XPathSelectElements("column[@identity='1']").Any())
                    select c; 

                // Picks the first reference into the objects table whose table definition says
                // replace="ask" and which is not listed in NoOverwriteTables; FirstOrDefault
                // yields null when there is none, and only a non-null result selects the first
                // variant.
                var askRelatedIdentityIssue =
                    (from c in identityKeys
                     where c.Mapping.ForeignKey.SelectOrFalse(k => 
                         k.XForeignTable.Str("replace") == eReplace.ask.ToString() && 
                         !Parent.iparams.NoOverwriteTables.Contains(k.XForeignTable.name()))
                     select c).FirstOrDefault(idty => idty.Mapping.ForeignKey.ValueOrError().XForeignTable.name() == OBJECTS_TABLE_NAME);

                if (askRelatedIdentityIssue != null) {
                    // exclude rows which have references to obsolete parent object in the target database, but only for those which
                    // user marked as "ask" (otherwise objects connected to this branch would be unintentionally imported)  

                    var strConflictResoltionSql = NExtensions.StringExtensions.With(@"/*cadlib-minor3096-{3}*/
SELECT {{0}} FROM (
SELECT {0} FROM {1}
    {2}
    WHERE {1}.{7} IN (SELECT {8}ObjectsConflictResolution.Id FROM {8}ObjectsConflictResolution WHERE Resolution IN (" +
            (1).ToString() + ", " + (2).ToString() + @"))
        OR ({1}.{7} NOT IN (SELECT {8}ObjectsConflictResolution.Id FROM {8}ObjectsConflictResolution) AND {6} IN (" +
            (1).ToString() + ", " + (2).ToString() + @"))
) T
WHERE NOT EXISTS (
    SELECT 1 FROM {3} W WHERE {4})",
         SourceColumns.Select(c => c.AliasedName).JoinWithComma(true), StagingTableName, 
         JoinForeignTablesClause, DestinationTableName, 
         identityKeys.Select(fk => "W.{0} = T.{1}".With(fk.Mapping.TargetName, fk.Alias)).JoinWithAnd(),
         default(string),
         Parent.ImportConflictResolution == null ? (int)EObjectConflictResolution.Update : (int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution, 
         askRelatedIdentityIssue.Mapping.TargetName, Parent.iparams.Stage(Parent.Parent.connDestination.ServerType)
        );

                    // An explicit ObjectsConflictResolution row for the referenced object must
                    // carry resolution 1 or 2. Without such a row, the default object resolution
                    // passed as {6} must be one of them. {7} is the referencing column and {8} the
                    // stage prefix.
                    SelectQuery[0, 0] = strConflictResoltionSql;
                        }
                else if (identityConflictColumns.Any()) {
                    // A staging row is kept when at least one joined identity-bearing foreign
                    // table reports is_identity_conflict = 0 for it, since the per-table
                    // conditions are joined with OR.
                    SelectQuery[0, 0] = @"/*cadlib-minor3118-{3}*/
    SELECT {{0}} FROM (
        SELECT {0} FROM {1}
            {2}
            WHERE {5}
        ) T
        WHERE NOT EXISTS (
            SELECT 1 FROM {3} W WHERE {4})"
        .With(SourceColumns.Select(c => c.AliasedName).JoinWithComma(true), StagingTableName, JoinForeignTablesClause, DestinationTableName, 
          identityKeys.Select(fk => 
              "W.{0} = T.{1}".With(fk.Mapping.TargetName, fk.Alias)).JoinWithAnd(),
          identityConflictColumns.Select(fki => "{0}.is_identity_conflict = 0"
             .With(fki.Mapping.ForeignKey.ValueOrError().ForeignTableAlias)).JoinWithOr());
        } 
                else {
                    // No filter besides the NOT EXISTS test on the reference columns.
                    SelectQuery[0, 0] =  @"/*cadlib-minor3142-{3}*/
SELECT {{0}} FROM (
    SELECT {0} FROM {1}
        {2}
    ) T
    WHERE NOT EXISTS (
        SELECT 1 FROM {3} W WHERE {4})"
        .With(SourceColumns.Select(c => c.AliasedName).JoinWithComma(true), StagingTableName, JoinForeignTablesClause, DestinationTableName, 
                identityKeys.Select(fk => "W.{0} = T.{1}".With(fk.Mapping.TargetName, fk.Alias)).JoinWithAnd());
                }

                // The doubled braces survive the first formatting as a literal {0}, so this second
                // formatting puts the plain aliases into the outer select list, while
                // SelectQuery[0,0] keeps the placeholder open.
                SelectQuery[0, 1] =
                    SelectQuery[0, 0].With(SourceColumns.Select(c => c.Alias).JoinWithComma(true));
            }
        }

        void MakeTargetColumnsInsertList()
        {
            DEPENDS(GetColumnMapping);
            // Target names of all mappings, ordered by columnOrdering; that order fixes the column
            // positions in the list.
            TargetColumnsInsertList =
                ColumnMapping.Values.OrderBy(columnOrdering).Select(cm => cm.TargetName).ToList();
        }


        void MakeForeignKeyList()
        {
            DEPENDS(GetColumnMapping);
            // A column counts as a foreign key only when its references attribute names another
            // table: a missing attribute defaults to the destination name and is dropped like a
            // self-reference. The join also drops references to tables not listed under
            // /tables/table in the exchange description.
            ForeignKeys =
                (from fkCol in ColumnMapping.Values
                  where fkCol.XColumn.Str("references", DestinationTableName) != DestinationTableName
                  join xTab in Parent.xExchange.XPathSelectElements("/tables/table")
                      on fkCol.XColumn.Str("references")
                      equals  xTab.name()
                  select (new {XForeignTable = xTab, ColumnMap = fkCol}))
                .Select((ft, pos) =>  {
                    // Aliases follow the position in the filtered list, three digits counted from
                    // one: the first key becomes T001, the twelfth T012.
                    var fk = new ForeignKeyInfo {
                        XForeignTable = ft.XForeignTable,
                        XColumn = ft.ColumnMap.XColumn,
                        ForeignTableAlias = "T{0:D3}".With(pos + 1)
                    };                    
                    // Also stores the key on its column mapping, which is how the minor-table
                    // select reaches the foreign table and alias of a source column.
                    ft.ColumnMap.ForeignKey = fk.ToOption();
                    return fk;
                }).ToList();                
        }




        /// <summary>
        /// Runs only for the objects table when the default object conflict resolution is
        /// Overwrite, after SetDestinationKey; it sets status and user on destination objects
        /// matched to staged objects through idNew.
        /// </summary>
        void UpdateObjectsStatus()
        {
            if (CONDITION(
                    () => DestinationTableName == OBJECTS_TABLE_NAME
                    && hasConflictResolution()
                    && Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution == EObjectConflictResolution.Overwrite))
            {
                DEPENDS(SetDestinationKey);


                // Each entry holds a SET fragment, its parameter name and its value; only options
                // that have a value are added, and with none the UPDATE is skipped.
                var updates = new List<Tuple<string, string, object>>();
                if (Parent.iparams.NewObjectsStatus.HasValue)
                    updates.Add(Tuple.Create<string, string, object>("idSysStatus = @status", "@status", Parent.iparams.NewObjectsStatus.ValueOrError()));
                if (Parent.iparams.NewObjectsUser.HasValue)
                    updates.Add(Tuple.Create<string, string, object>("idSysUser = @user", "@user", Parent.iparams.NewObjectsUser.ValueOrError()));

                // The parameters are flattened into name, value pairs, e.g. "@status", 5, "@user",
                // 7 when both options are set.
                if (updates.Any()) {

                    @"UPDATE Objects SET {0}
    FROM {1}Objects O WHERE Objects.idObject = O.idNew".With(updates.Select(a => a.Item1).JoinWithComma(true),Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), T)
    .NonQuery(Parent.ParamCommand, SqlTimeout, updates.SelectMany(a => new[] {a.Item2, a.Item3}).ToArray());
                    }
                }
            }

        /// <summary>
        /// The left join keeps every staging row and attaches the staged foreign row whose first
        /// primary key column equals the referencing column, under the alias from
        /// MakeForeignKeyList.
        /// </summary>
        string makeLeftJoin(ForeignKeyInfo fk)
        {
            // When no imported table targets the foreign table, a SQL comment takes the join's
            // place, so the clause still parses but that alias is not joined.
            if (!Parent.ImportedTableInfo.Any(t => t.DestinationTableName == fk.XForeignTable.name())) {
                return "/* Foreign key table '" + fk.XForeignTable.name() + "' is not read (yet?) */";
            }
            var s = "LEFT JOIN {0} {4} ON {4}.{1} = {2}.{3}".With(
 Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + fk.XForeignTable.name(),
 fk.XForeignTable.PrimaryKeyColumns().First().name(),
 StagingTableName, // left
 fk.XColumn.name(),
 fk.ForeignTableAlias);
            return s;
        }

        /// <summary>
        /// For pseudo-identity foreign tables, keeps per identity value only the staged row with
        /// the smallest primary key; the inner join drops staging rows that reference any other
        /// row. Example: rows with keys 5 and 7 share one identity value, only 5 survives, so a
        /// staging row referencing 7 is excluded.
        /// </summary>
        string makeInnerJoin(ForeignKeyInfo fk)
        {
            // {3} is the distinctIdentityAlias of the foreign table, not its T### alias, and {5}
            // names the grouped subquery.
            var s = @"
        INNER JOIN (
            SELECT {0}.idNew, {0}.{1}, {0}.{2} FROM {0}
            INNER JOIN
                (SELECT DISTINCT MIN({1}) id, {2} FROM {0} GROUP BY {2}) {5}
            ON {0}.{2} = {5}.{2} AND {0}.{1} = {5}.id
        ) {3}
            ON {3}.{1} = {4}.{6}
".With(
 Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + fk.XForeignTable.name(),
 fk.XForeignTable.PrimaryKeyColumns().First().name(),
 fk.XForeignTable.IdentityColumns().First().name(),
 distinctIdentityAlias(fk.XForeignTable.name()),
 StagingTableName, // left
 fk.XForeignTable.name() + "_GroupedIdentity",
 fk.XColumn.name());
            return s;
        }

        string distinctIdentityAlias(string strTable)
        { 
            return strTable + "_DistinctIdentity";
        }

        bool isForeignKeyPseudoIdentity(ForeignKeyInfo fk)
        {
            return isForeignKeyPseudoIdentity(fk.XForeignTable);
        }

        /// <summary>
        /// True only when the table has identity columns and the first of them has
        /// pseudoIdentity="1"; a missing attribute counts as 0.
        /// </summary>
        bool isForeignKeyPseudoIdentity(System.Xml.Linq.XElement xForeignTable)
        {
            var idtyCols = xForeignTable.IdentityColumns();
            return idtyCols.Any() && idtyCols.First().Int("pseudoIdentity", 0) == 1;
        }

        public void MakeJoinForeignTablesClause()
        {
            DEPENDS(MakeForeignKeyList);
            // One join per foreign key, in ForeignKeys order, separated by a line break and a tab.
            JoinForeignTablesClause = ForeignKeys.Select(fk =>
                    isForeignKeyPseudoIdentity(fk) ? makeInnerJoin(fk) : makeLeftJoin(fk))
                .JoinWith(NExtensions.CollectionExtensions.Inf<string>("\r\n\t"));
        }

        /// <summary>
        /// Vertical means either an object parameters table with a nonzero vertical attribute or
        /// the file parameters table.
        /// </summary>
        public bool IsVerticalParametersTable() { return IsVerticalObjectParametersTable() || DestinationTableName == FILEPARAMS_TABLE_NAME; }
        public bool IsVerticalObjectParametersTable() { return XTable.Int("vertical", 0) != 0; }
        public bool IsHorizontalParametersTable() { return TableReader.SelectOrFalse(t => t.IsExtended); }

        /// <summary>
        /// Runs the statement through the parameter command with the build's timeout and returns
        /// the NonQuery result.
        /// </summary>
        int nonQuery(string strStmt)
        {
            return strStmt.NonQuery(Parent.ParamCommand, SqlTimeout);
        }

        /// <summary>
        /// Runs when statistics are collected and the table is not temporary, after the select
        /// queries, data upgrade, orphan deletion and destination key steps. It counts rows before
        /// the load and writes one row for this table into the ImportStat table.
        /// </summary>
        void InsertStatisticsRecord()
        {
            if (CONDITION(() => Parent.iparams.CollectStatistics) 
              && CONDITION(() => !XTable.temporary()))
            {
                DEPENDS(
                    MakeSelectFromStagingTable
                    , UpgradeData
                    , DeleteOrphanedForeignKeys
                    , SetDestinationKey
                );

                Parent.Parent.ReportProgress(EDataExchangeProgress.SecondaryText, "инициализация статистики...");

                string strStmt;
                if(Parent.Parent.connDestination.ServerType == EServerType.PGSQL) {
                    // {9} lands directly before the InsertingRows count, so a WITH clause supplied
                    // there belongs to that SELECT.
                    strStmt = @"
DO $$
DECLARE InitialTargetRows int;
DECLARE SourceRows int;
DECLARE IdentityConflicts int;
DECLARE KeyConflicts int;
DECLARE InsertingRows int;
DECLARE UpdatingRows int;
DECLARE DeletingRows int;

BEGIN

SELECT count(*) from {0} INTO InitialTargetRows;

SELECT count(*) FROM {1} INTO SourceRows;

SourceRows := SourceRows + {10};

{6} SELECT count(*) FROM {1} WHERE is_identity_conflict = 1 INTO IdentityConflicts;
{7} SELECT count(*) FROM {1} WHERE is_key_conflict = 1 INTO KeyConflicts;

{9}
SELECT count(*) FROM (
    {2}) T 
    INTO InsertingRows;


SELECT count(*) FROM (
    {8}) T
    INTO UpdatingRows;


INSERT INTO {3} (TableName, InitialTargetRows, SourceRows, IdentityConflicts, KeyConflicts, InsertingRows, UpdatingRows, DeletingRows, DiscardingRows)
    VALUES ('{0}', InitialTargetRows, SourceRows, IdentityConflicts, KeyConflicts, InsertingRows, UpdatingRows, DeletingRows, SourceRows - InsertingRows);

END;

$$ language plpgsql;

"
                    ;
                }
                else {
                    // DiscardingRows is stored as SourceRows minus InsertingRows: with 100 source
                    // rows, orphans included, and 80 to insert, it is 20.
                    strStmt = @"
DECLARE @InitialTargetRows int;
DECLARE @SourceRows int;
DECLARE @IdentityConflicts int;
DECLARE @KeyConflicts int;
DECLARE @InsertingRows int;
DECLARE @UpdatingRows int;
DECLARE @DeletingRows int;

SELECT @InitialTargetRows = count(*) from {0};

SELECT @SourceRows = count(*) FROM {1};

SET @SourceRows = @SourceRows + {10};

{6} SELECT @IdentityConflicts = count(*) FROM {1} WHERE is_identity_conflict = 1;
{7} SELECT @KeyConflicts = count(*) FROM {1} WHERE is_key_conflict = 1;

{9}
SELECT @InsertingRows = count(*) FROM (
    {2}) T;


SELECT @UpdatingRows = count(*) FROM (
    {8}) T;


INSERT INTO {3} (TableName, InitialTargetRows, SourceRows, IdentityConflicts, KeyConflicts, InsertingRows, UpdatingRows, DeletingRows, DiscardingRows)
    VALUES ('{0}', @InitialTargetRows, @SourceRows, @IdentityConflicts, @KeyConflicts, @InsertingRows, @UpdatingRows, @DeletingRows, @SourceRows - @InsertingRows);
"
                    ;
                }

                // {2} and {8} take the queries from SelectQuery[T,0] and SelectQuery[Q,0] with "1
                // ONE" as select list; a missing query falls back to one returning no rows, giving
                // 0. {6} is "--" unless there is an identity column and the destination exists;
                // {7} is "--" unless the key is a single non-reference column and the destination
                // exists. A commented-out count leaves its variable NULL. {9}'s inner {0} is the
                // stage prefix, filled first, and maps each staged object to its top ancestor's
                // idNew.
                strStmt = strStmt.With(DestinationTableName
                    , StagingTableName
                    , (SelectQuery[T,0] ?? @"SELECT {0} WHERE 1 = 0").With("1 ONE")
                    , Parent.ImportStat
                    , null // dest PK
                    , null // src target date
                    , IdentityColumn.HasValue && DestinationTableExists ? "" : "--"
                    , XPrimaryKeyColumns.Count == 1 && !SinglePrimaryKeyColumnIsReference && DestinationTableExists ? "" : "--"
                    , (SelectQuery[Q,0] ?? @"SELECT {0} WHERE 1 = 0").With("1 ONE")
                    , XTable.IsRecursiveHierarchy() && Parent.ImportConflictResolution != null ? @"
WITH 

/*pg
RECURSIVE
--*/

SrcObjectsRoots (idParentNew, idNew, idRoot) AS (

    SELECT idParentNew, idNew, idNew AS idRoot FROM {0}Objects
        WHERE idParentNew IS NULL	
    
    UNION ALL
    
    SELECT {0}Objects.idParentNew, {0}Objects.idNew, P.idRoot FROM {0}Objects
        INNER JOIN SrcObjectsRoots P ON {0}Objects.idParentNew = P.idNew

)"
                    .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType)) :
                    string.Empty, DeletedOrphans
                );

                // Values are inlined into the text and the table name is written as a quoted
                // literal, so the script runs through Parent.Command without parameters.
                strStmt.NonQuery(Parent.Command, SqlTimeout);
                Parent.Parent.ReportProgress(EDataExchangeProgress.Subprogress, 2);
            }
        }

        /// <summary>
        /// Counts the destination again and fills the outcome columns of the row carrying this
        /// table's name from the InsertedRows, UpdatedRows and DeletedRows counters. DiscardedRows
        /// is SourceRows minus inserted minus updated: 100 source rows with 60 inserted and 30
        /// updated leave 10.
        /// </summary>
        void UpdateStatisticsRecord()
        {
            if (CONDITION(() => !XTable.temporary()))
            {
                DEPENDS(InsertStatisticsRecord);

                Parent.Parent.ReportProgress(EDataExchangeProgress.SecondaryText, "закрытие статистики...");
                string strStmt;
                if(Parent.Parent.connDestination.ServerType == EServerType.PGSQL) {
                    strStmt = @"
DO $$
declare final_target_rows int;
BEGIN

select count(*) from {0} into final_target_rows;

UPDATE {1} SET 
    FinalTargetRows = final_target_rows, 
    InsertedRows = {2}, /* FinalTargetRows - InitialTargetRows, */
    UpdatedRows = {3},
    DeletedRows = {4},
    DiscardedRows = SourceRows - {2} /* (FinalTargetRows - InitialTargetRows) */ - {3}
    WHERE TableName = '{0}';
END;

$$ language plpgsql;
"
                    ;
                }
                else {
                    strStmt = @"
declare @final_target_rows int;

select @final_target_rows = count(*) from {0};

UPDATE {1} SET 
    FinalTargetRows = @final_target_rows, 
    InsertedRows = {2}, /* @FinalTargetRows - InitialTargetRows, */
    UpdatedRows = {3},
    DeletedRows = {4},
    DiscardedRows = SourceRows - {2} /* (@FinalTargetRows - InitialTargetRows) */ - {3}
    WHERE TableName = '{0}';
"
                    ;
                }

                // The counters are inlined as literals; {0} is both the counted table and the
                // TableName key.
                var updateStatement = @strStmt.With(DestinationTableName, Parent.ImportStat, InsertedRows, UpdatedRows, DeletedRows);

                nonQuery(updateStatement);
                Parent.Parent.ReportProgress(EDataExchangeProgress.Subprogress, 4);
            }
        }

        /// <summary>
        /// For parameters tables and the object files table with an update query, records in
        /// ModifiedObjects which existing top-level objects receive parameter updates.
        /// </summary>
        void RecordModifiedObjects()
        {
                if (CONDITION(() => (DestinationTableName.StartsWith(PARAMS_TABLE_NAME_PREFIX) || DestinationTableName == OBJECTFILES_TABLE_NAME)
                            && !XTable.temporary() && SelectQuery[T, UPDATE] != null))
                {
                    DEPENDS(MakeSelectFromParametersStagingTable, SetDestinationKey);
                    // First throws when no source column is mapped from idObject; its alias is the
                    // object id column of the update query.
                    var sourceIDColumn = SourceColumns.First(c => (c.Mapping.SourceName == "idObject")); 

                // Objects must be top level and flagged with an identity or key conflict. An
                // explicit ObjectsConflictResolution row must say Update with parameter resolution
                // {3}; without one, the default parameter resolution {2} must equal {3}, and that
                // default is the Update value when ImportConflictResolution is null. DISTINCT
                // keeps one entry per object.
                nonQuery((@"
INSERT INTO {0}ModifiedObjects (idObject)
    SELECT DISTINCT {5} FROM 
    (
        {1}
    ) Q
    INNER JOIN {0}Objects O ON O.idNew = {5}
    LEFT JOIN {0}ObjectsConflictResolution OCR ON OCR.Id = {5}
    WHERE O.idParentObject IS NULL
        AND (O.is_identity_conflict = 1 OR O.is_key_conflict = 1) -- exclude new objects
        AND ((OCR.Resolution = "  +
       ((int)EObjectConflictResolution.Update).ToString() + @" AND OCR.ParameterResolution = {3})
               OR
             (OCR.Resolution IS NULL AND {2} = {3}) )
")
                            .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
                            SelectQuery[T, UPDATE],
                            Parent.ImportConflictResolution == null ? 
                            (int)EObjectConflictResolution.Update : 
                            (int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ParameterConflictResolution,
                            1, null, sourceIDColumn.Alias)
                        );

                }
        }

        /// <summary>
        /// Does the same bookkeeping for the file parameters table into ModifiedFiles, using
        /// FilesConflictResolution and the file defaults. The file id is read from the fixed alias
        /// C0001, and there is no top-level filter.
        /// </summary>
        void RecordModifiedFiles()
        {
            if (CONDITION(() => DestinationTableName == FILEPARAMS_TABLE_NAME
                        && !XTable.temporary() && SelectQuery[T, UPDATE] != null))
            {
                DEPENDS(SetDestinationKey);

nonQuery((@"
INSERT INTO {0}ModifiedFiles (idFile)
    SELECT DISTINCT C0001 FROM 
    (
        {1}
    ) Q
    INNER JOIN {0}Files F ON F.idNew = C0001
    LEFT JOIN {0}FilesConflictResolution FCR ON FCR.Id = C0001
    WHERE (F.is_identity_conflict = 1 OR F.is_key_conflict = 1) -- exclude new files
      AND ((FCR.Resolution = " + ((int)EFileConflictResolution.Update).ToString() + @" AND FCR.ParameterResolution = {3})         
            OR
          (FCR.Resolution IS NULL AND {2} = {3}) )
")
                    .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
                    SelectQuery[T, UPDATE],
                    Parent.ImportConflictResolution == null ? (int)EFileConflictResolution.Update : (int)Parent.ImportConflictResolution.DefaultFileConflictResolution.ParameterConflictResolution,
                    1, null)
                );
            }
        }

        /// <summary>
        /// Empty when no table XML is loaded; otherwise the destination table name.
        /// </summary>
        public override string ToString()
        {
            if (XTable == null)
                return "";
            return DestinationTableName;
        }

        /// <summary>
        /// The XML column element of every mapped column, in ColumnMapping.Values order,
        /// re-evaluated on each enumeration.
        /// </summary>
        IEnumerable<System.Xml.Linq.XElement> XMappedColumns
        {
            get
            {
                return ColumnMapping.Values.Select(cm => cm.XColumn);
            }
            
        }
    }

}
