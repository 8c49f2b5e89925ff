/*
 * Imports one exchange table into the destination database through a staging table.
 * LoadStagingTable creates the staging table on its first call, adding the columns idNew,
 * idNewIdentity, idNewKey, is_identity_conflict, is_key_conflict and idParentNew, and then
 * bulk-uploads the reader's rows in TargetIndex order. The conflict detectors flag staged rows
 * whose identity values or integer key already exist in the destination, and they assign
 * replacement keys. Main lists its steps with DEPENDS and gates them with CONDITION from the Build
 * base. InsertData and UpgradeData then run SelectQuery against the staging table, prefixed by the
 * recursive CTEs it needs. ColumnMapping, XPrimaryKeyColumns and the staged flag are shared by
 * nearly every step, so GetColumnMapping and GetPrimaryKeyColumns are declared as prerequisites.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using FLib;
using LightweightDataAccess;
using NBuild;
using NExtensions;
using SyleVik;
using xwt = SyleVik.XmlWrappers.X_exchange.X_tables;

namespace SylaLia
{
	/// <summary>
	/// In this file only Identity changes behaviour: it turns on IDENTITY_INSERT when inserting,
	/// enables UpgradeData, and routes key columns through idNew and idParentNew in
	/// substituteKeyColumn.
	/// </summary>
	public enum ETableClass { Identity, IdentitylessForeignkeyless, IdentitylessForeignkeyful, Minor, Other }

	public enum eReplace { ask, onInitialize }

	/// <summary> Values of the Resolution column of the *ConflictResolution staging tables. </summary>
	public enum ConflictResolutionType { Replace = (int)EObjectConflictResolution.Overwrite, Merge = (int)EObjectConflictResolution.AddReplace }

	public enum EFileConflictResolution { Update = 1 }

	public class SourceColumnInfo
	{
		public ColumnMappingInfo Mapping;
		public string Name;
		public string Alias;
		public string AliasedName;
	}

	/// <summary>
	/// Imports one table: its rows are loaded into a staging table (idNew, conflict flags added),
	/// keys are remapped, and the rows chosen by SelectQuery are inserted into the destination.
	/// </summary>
	public partial class ImportTableBuild : Build
	{
		/// <summary>
		/// Main compares DestinationTableName with OBJECTS_TABLE_NAME to add the subobject steps
		/// for the Objects table.
		/// </summary>
		public const string OBJECTS_TABLE_NAME = "Objects", FILES_TABLE_NAME = "Files", OBJECTFILES_TABLE_NAME = "ObjectFiles",
			FILEPARAMS_TABLE_NAME = "FileParameters_STR", PARAMS_TABLE_NAME_PREFIX = "Parameters_";
		/// <summary> SelectQuery[T|Q, 0|UPDATE]: rows to insert or to update; template or filled query. </summary>
		const int T = 0, Q = 1, UPDATE = 1;

		public readonly ImportBuild Parent;
		public readonly XElement XTable;
		readonly xwt.X_table xwTable;
		public readonly Option<Importer.TableReader> TableReader;
		public readonly string DestinationTableName;
		public readonly string StagingTableName;
		public bool DestinationTableExists;
		public ETableClass TableClass = ETableClass.Other;
		public Dictionary<string, ColumnMappingInfo> ColumnMapping;
		public List<SourceColumnInfo> SourceColumns;
		public List<ForeignKeyInfo> ForeignKeys;
		public string JoinForeignTablesClause;
		public string ParamTypeFilter;
		/// <summary>
		/// A null entry means there is nothing to do: InsertData runs only when SelectQuery[T,
		/// UPDATE] is set, and UpgradeData runs only when SelectQuery[Q, UPDATE] is set.
		/// </summary>
		public readonly string[,] SelectQuery = new string[2, 2];
		public readonly List<string> SelectFromStagingTablesQueries = new List<string>();
		public List<string> TargetColumnsInsertList;
		public Option<XElement> IdentityColumn;
		public List<XElement> XPrimaryKeyColumns, XReferenceColumns;
		public XElement XPrimaryKeyColumn;
		public bool SinglePrimaryKeyColumnIsReference;
		public string ParametersParentTable;
		/// <summary>
		/// InsertedRows and UpdatedRows take the affected-row count of one statement.
		/// DeletedOrphans adds up the counts over every foreign key deleted.
		/// </summary>
		public int InsertedRows, UpdatedRows, DeletedRows, DeletedOrphans;
		/// <summary>
		/// Passed to each NonQuery call that this class makes directly.
		/// </summary>
		public int SqlTimeout = 3600;
		/// <summary>
		/// skipped is set by GetSkip. staged makes the CREATE TABLE run once, because
		/// LoadStagingTable can be called again to append more rows.
		/// </summary>
		bool skipped, staged;

		public ImportTableBuild(ImportBuild parent, XElement xTable, Importer.TableReader reader)
		{
			Parent = parent;
			XTable = xTable;
			xwTable = new xwt.X_table(xTable, xTable.Parent);
			// A null reader becomes an empty Option, so GetColumnMapping fails through
			// ValueOrError instead of dereferencing null.
			TableReader = Option.Create(reader, Option.IsNotNull);
			DestinationTableName = xTable.name();
			// DeleteOrphanedForeignKeys and cte build other tables' staging names from the same
			// Stage prefix, so the two must agree.
			StagingTableName = parent.iparams.Stage(parent.Parent.connDestination.ServerType) + DestinationTableName;
		}

		public void Main()
		{
			// GetSkip must run first because it fills ColumnMapping, which the skip test reads.
			DEPENDS(GetSkip);
			// Temporary tables and horizontal parameter tables get none of the import steps below.
			if (CONDITION(() => !Skipped() && !XTable.temporary() && !IsHorizontalParametersTable()))
			{
				Parent.Parent.ReportProgress(EDataExchangeProgress.Text, XTable.Str("caption", DestinationTableName));
				DEPENDS(FailTableClass, DeleteOrphanedForeignKeys, SetDestinationKey);
				if (DestinationTableName == OBJECTS_TABLE_NAME)
					DEPENDS(SaveReplacedSubobjects, SaveDeletedSubobjects);
				// The listed order clears conflicting records and parameters before InsertData and
				// runs UpgradeData after it. The statistics record is inserted before the data
				// steps and updated last.
				DEPENDS(DeleteExistingConflictRelatedRecords, DeleteExistingParameters, InsertStatisticsRecord,
					InsertData, UpgradeData, UpdateObjectsStatus, RecordModifiedFiles, LoadSourceParamTableColumns, UpdateStatisticsRecord);
			}
		}

		/// <summary> Creates the staging table on first call and appends the reader's rows to it. </summary>
		public void LoadStagingTable(Importer.TableReader reader)
		{
			// Runs the mapping and key steps because both the column list and the idNew update
			// below need them.
			Execute(GetColumnMapping, GetPrimaryKeyColumns);
			var st = Parent.Parent.connDestination.ServerType;
			// The same TargetIndex order is used by CREATE TABLE, the upload column list, readRows
			// and srcColumnAlias, so staged values line up with their columns.
			var columns = ColumnMapping.Values.OrderBy(columnOrdering).ToList();
			// On the first call only, this checks case-insensitively whether StorageTableName
			// exists in INFORMATION_SCHEMA; the conflict detectors require that it does. It then
			// creates the staging table, which is TEMP on PostgreSQL unless KeepStagingTables is
			// set.
			if (!staged)
			{
				staged = true;
				DestinationTableExists =
					"SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE UPPER(TABLE_NAME) = UPPER(?)"
					.ToEnumerable(Parent.ParamCommand, row => Convert.ToInt32(row.GetValue(0)), new object[] { "@name", XTable.StorageTableName() }).First() > 0;
				@"CREATE {0}TABLE {1} ({2}, idNew INT NULL, idNewIdentity INT NULL, idNewKey INT NULL,
    is_identity_conflict INT NOT NULL DEFAULT 0, is_key_conflict INT NOT NULL DEFAULT 0, idParentNew INT NULL)".With(
					st == EServerType.PGSQL && !Parent.iparams.KeepStagingTables ? "TEMP " : "", StagingTableName,
					columns.Select(cm => "{0} {1} NULL".With(stagingColumnName(cm), cm.SqlType[(int)st])).JoinWithComma(true))
					.NonQuery(Parent.Command, SqlTimeout);
				// Registers the staging table with the parent build as a work table.
				Parent.AddWorkTable(StagingTableName);
			}
			var data = reader.GetDataReader();
			// The name given to TableParam has its leading '#' characters removed. Rows are
			// streamed lazily from readRows as the upload reads them.
			new TableParam(StagingTableName.TrimStart('#'), columns.Select(cm => "{0} {1}".With(stagingColumnName(cm), cm.SqlType[(int)st])).ToList(), null,
				new TupleSeqDataReader(columns.Count, readRows(data, columns)), true, false, Parent.iparams.KeepStagingTables)
				.UploadData(Parent.Parent.connDestination, Parent.Transaction);
			// With a single int key, idNew starts as the source key. This UPDATE covers every
			// staged row, including rows from earlier calls.
			if (XPrimaryKeyColumns.Count == 1 && XPrimaryKeyColumn.Str("type") == "int")
				"UPDATE {0} SET idNew = {1}".With(StagingTableName, XPrimaryKeyColumn.name()).NonQuery(Parent.Command, SqlTimeout);
		}

		/// <summary>
		/// Reorders each source record into mapping order by SourceIndex. When TrimEndNull is set,
		/// trailing '\0' characters are trimmed from strings, so "ab\0\0" becomes "ab".
		/// </summary>
		static IEnumerable<object[]> readRows(IDataReader data, List<ColumnMappingInfo> columns)
		{
			while (data.Read())
			{
				var values = new object[data.FieldCount];
				data.GetValues(values);
				yield return columns.Select(cm => cm.TrimEndNull && values[cm.SourceIndex] is string s ? s.TrimEnd('\0') : values[cm.SourceIndex]).ToArray();
			}
		}

		void GetSkip()
		{
			DEPENDS(GetColumnMapping);
			// A table is also skipped when its mapping is empty.
			skipped = XExchange.IsDisabled(XTable) || !ColumnMapping.Any();
		}

		public bool Skipped() { return skipped; }

		void GetColumnMapping()
		{
			// ToDictionary throws when two mappings share a TargetName.
			ColumnMapping = TableReader.ValueOrError().GetColumnMapping(XTable).ToDictionary(cm => cm.TargetName);
		}

		void GetIdentityColumn()
		{
			DEPENDS(GetColumnMapping);
			// Keeps only the first identity column, but DetectIdentityConflicts matches on every
			// identity column.
			IdentityColumn = Option.Create(XMappedColumns.FirstOrDefault(xc => xc.identity()), Option.IsNotNull);
		}

		void GetPrimaryKeyColumns()
		{
			DEPENDS(GetColumnMapping);
			XPrimaryKeyColumns = XExchange.PrimaryKeyColumns(XMappedColumns).ToList();
			XPrimaryKeyColumn = XPrimaryKeyColumns.FirstOrDefault();
			// True only for exactly one key column whose "references" attribute is not the empty
			// string.
			SinglePrimaryKeyColumnIsReference = XPrimaryKeyColumns.Count == 1 && XPrimaryKeyColumn.Str("references") != "";
		}

		void GetReferenceColumns()
		{
			DEPENDS(GetColumnMapping);
			XReferenceColumns = XExchange.ReferenceColumns(XMappedColumns).ToList();
		}

		/// <summary> Marks rows whose identity columns match a destination row; idNewIdentity takes that row's key. </summary>
		public void DetectIdentityConflicts()
		{
			DEPENDS(GetIdentityColumn, GetPrimaryKeyColumns);
			// Needs an identity column, an existing destination table and exactly one key column.
			if (CONDITION(() => IdentityColumn.HasValue && DestinationTableExists && XPrimaryKeyColumns.Count == 1))
			{
				// ANDs one equality per identity column, destination column against staged source
				// column: for identity columns A and B, "D.A = stg.A AND D.B = stg.B". When
				// several destination rows match, MIN picks the lowest key for idNewIdentity.
				var match = XMappedColumns.Where(xc => xc.identity()).Select(xc => "D.{0} = {1}.{2}".With(xc.name(), StagingTableName, ColumnMapping[xc.name()].SourceName)).JoinWithAnd();
				@"UPDATE {0} SET is_identity_conflict = 1, idNewIdentity = (SELECT MIN(D.{2}) FROM {1} D WHERE {3})
    WHERE EXISTS (SELECT 1 FROM {1} D WHERE {3})".With(StagingTableName, DestinationTableName, XPrimaryKeyColumn.name(), match)
					.NonQuery(Parent.Command, SqlTimeout);
			}
		}

		/// <summary> Rows whose key is taken in the destination get new keys above every key in use. </summary>
		public void DetectKeyConflicts()
		{
			DEPENDS(DetectIdentityConflicts);
			// Key conflicts are handled only for a single int key that is not a reference and only
			// when the destination table exists.
			if (CONDITION(() => XPrimaryKeyColumns.Count == 1 && !SinglePrimaryKeyColumnIsReference && DestinationTableExists && XPrimaryKeyColumn.Str("type") == "int"))
			{
				// Rows already flagged as identity conflicts are left out, so they keep the
				// destination key found for them.
				var pk = XPrimaryKeyColumn.name();
				"UPDATE {0} SET is_key_conflict = 1 WHERE is_identity_conflict = 0 AND {2} IN (SELECT {2} FROM {1})".With(StagingTableName, DestinationTableName, pk)
					.NonQuery(Parent.Command, SqlTimeout);
				// nMax is the largest key in the destination and staging tables, or 0 when both
				// are empty. Each conflicting row then gets nMax plus its rank by source key among
				// the conflicting rows. For example, with destination max 50, staging max 40 and
				// conflicting keys 3 and 7, the new keys are 51 and 52.
				var nMax = "SELECT COALESCE(MAX(M), 0) FROM (SELECT MAX({2}) M FROM {1} UNION ALL SELECT MAX({2}) FROM {0}) K".With(StagingTableName, DestinationTableName, pk)
					.ToEnumerable(Parent.Command, row => Convert.ToInt32(row.GetValue(0))).First();
				@"UPDATE {0} SET idNewKey = {1} + (SELECT COUNT(*) FROM {0} K WHERE K.is_key_conflict = 1 AND K.{2} <= {0}.{2})
    WHERE is_key_conflict = 1".With(StagingTableName, nMax, pk).NonQuery(Parent.Command, SqlTimeout);
			}
		}

		/// <summary> Drops staged rows that reference rows missing from the staged foreign table. </summary>
		void DeleteOrphanedForeignKeys()
		{
			DEPENDS(MakeForeignKeyList);
			// Only foreign keys to tables imported in this run are checked. Rows with a NULL
			// reference are kept. The foreign table is compared through its first key column in
			// its staging copy.
			foreach (var fk in ForeignKeys.Where(fk => Parent.ImportedTableInfo.Any(t => t.DestinationTableName == fk.XForeignTable.name())))
				DeletedOrphans += nonQuery("DELETE FROM {0} WHERE {1} IS NOT NULL AND {1} NOT IN (SELECT {2} FROM {3}{4})".With(
					StagingTableName, ColumnMapping[fk.XColumn.name()].SourceName, fk.XForeignTable.PrimaryKeyColumns().First().name(),
					Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), fk.XForeignTable.name()));
		}

		void InsertData()
		{
			DEPENDS(MakeSelectFromStagingTable, MakeTargetColumnsInsertList, SetDestinationKey);
			if (CONDITION(() => SelectQuery[T, UPDATE] != null))
			{
				Parent.Parent.ReportProgress(EDataExchangeProgress.SecondaryText, "вставка данных...");
				// IDENTITY_INSERT is needed because identity-class rows are inserted with explicit
				// keys.
				var identityInsert = TableClass == ETableClass.Identity && XPrimaryKeyColumns.Count == 1;
				// cte is prefixed because SelectQuery may reference SrcObjectsRoots or otree.
				// Sections marked ms and pg hold dialect-specific SQL.
				InsertedRows = nonQuery(
					(identityInsert ? "\r\n--/*ms\r\nIF OBJECTPROPERTY(OBJECT_ID('{0}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} ON;\r\n--*/\r\n" : "")
					.With(DestinationTableName)
					+ "{0}\r\nINSERT INTO {1} ({2})\r\n{3}".With(cte(SelectQuery[T, UPDATE]), DestinationTableName, TargetColumnsInsertList.JoinWithComma(true), SelectQuery[T, UPDATE]));
				// Turns IDENTITY_INSERT off again. On PostgreSQL it moves the serial sequence to
				// MAX of the key, so later generated keys do not collide with the inserted ones.
				// The column name is lowercased for pg_get_serial_sequence.
				if (identityInsert)
					@"
--/*ms
IF OBJECTPROPERTY(OBJECT_ID('{0}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} OFF;
--*/
/*pg
SELECT setval(pg_get_serial_sequence('{0}', '{2}'), (SELECT MAX({1}) FROM {0})) WHERE pg_get_serial_sequence('{0}', '{2}') IS NOT NULL;
--*/".With(DestinationTableName, XPrimaryKeyColumn.name(), XPrimaryKeyColumn.name().ToLower()).NonQuery(Parent.Command, SqlTimeout);
				Parent.Parent.ReportProgress(EDataExchangeProgress.Subprogress, 3);
			}
		}

		/// <summary> Overwrites the destination rows of identity conflicts chosen by SelectQuery[Q, UPDATE]. </summary>
		void UpgradeData()
		{
			DEPENDS(MakeSelectFromStagingTable, SetDestinationKey);
			// Updates only identity-class tables with a single key and a prepared update query.
			if (CONDITION(() => TableClass == ETableClass.Identity && SelectQuery[Q, UPDATE] != null && XPrimaryKeyColumns.Count == 1))
			{
				var columns = ColumnMapping.Values.OrderBy(columnOrdering).ToList();
				// The key column is left out of SET and used instead to join the destination row
				// to the query row Q.
				var pk = ColumnMapping[XPrimaryKeyColumn.name()];
				// The query must project its columns under the srcColumnAlias names, for example
				// C0003 for the third column in TargetIndex order.
				UpdatedRows = nonQuery("{0}\r\nUPDATE {1} SET {2}\r\n    FROM ({3}) Q WHERE {1}.{4} = Q.{5}".With(
					cte(SelectQuery[Q, UPDATE]), DestinationTableName,
					columns.Where(cm => cm != pk).Select(cm => "{0} = Q.{1}".With(cm.TargetName, srcColumnAlias(cm))).JoinWithComma(true),
					SelectQuery[Q, UPDATE], pk.TargetName, srcColumnAlias(pk)));
			}
		}

		/// <summary> The WITH clause of the common table expressions a query reads. </summary>
		string cte(string query)
		{
			var stage = Parent.iparams.Stage(Parent.Parent.connDestination.ServerType);
			var ctes = new List<string>();
			// Each CTE is added only when the query text contains its name. SrcObjectsRoots walks
			// the staged Objects from rows without a parent and tags every row with the idNew of
			// its root.
			if (query.Contains("SrcObjectsRoots"))
				ctes.Add(@"
SrcObjectsRoots (idParentNew, idNew, idRoot) AS (
    SELECT idParentNew, idNew, idNew AS idRoot FROM {0}Objects WHERE idParentNew IS NULL
    UNION ALL
    SELECT {0}Objects.idParentNew, {0}Objects.idNew, P.idRoot FROM {0}Objects
        INNER JOIN SrcObjectsRoots P ON {0}Objects.idParentNew = P.idNew)".With(stage));
			// otree starts from conflicting objects whose resolution is Replace or Merge. That
			// resolution is the row in ObjectsConflictResolution when one exists, otherwise the
			// default. It then adds their conflicting descendants recursively.
			if (query.Contains("otree"))
				ctes.Add(@"
otree (idNew) AS (
    SELECT idNew FROM {0}Objects
        WHERE is_identity_conflict = 1 AND (idNew IN (SELECT Id FROM {0}ObjectsConflictResolution WHERE Resolution IN ({1}, {2}))
            OR (idNew NOT IN (SELECT Id FROM {0}ObjectsConflictResolution) AND {3} IN ({1}, {2})))
    UNION ALL
    SELECT C.idNew FROM {0}Objects C INNER JOIN otree ON C.idParentNew = otree.idNew WHERE C.is_identity_conflict = 1)".With(
					stage, (int)ConflictResolutionType.Replace, (int)ConflictResolutionType.Merge,
					(int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution));
			// Returns an empty string when no CTE is needed, so callers can prepend the result
			// unconditionally.
			return ctes.Any() ? "WITH\r\n/*pg\r\nRECURSIVE --*/" + ctes.JoinWithComma() : "";
		}

		int columnOrdering(ColumnMappingInfo cm) { return cm.TargetIndex; }

		string srcColumnAlias(ColumnMappingInfo cm)
		{
			// Produces a one-based, four-digit position in TargetIndex order: the first column
			// gives C0001. A mapping not in ColumnMapping gives C0000, because IndexOf returns -1.
			return "C{0:D4}".With(ColumnMapping.Values.OrderBy(columnOrdering).ToList().IndexOf(cm) + 1);
		}

		string aliasedSrcColumn(string expression, ColumnMappingInfo cm) { return "{0} {1}".With(expression, srcColumnAlias(cm)); }

		/// <summary> The source value with keys replaced by their destination keys. </summary>
		string substituteKeyColumn(ColumnMappingInfo cm)
		{
			DEPENDS(MakeForeignKeyList);
			// An identity table's single key column takes the staged new key.
			if (TableClass == ETableClass.Identity && XPrimaryKeyColumns.Count == 1 && cm.XColumn == XPrimaryKeyColumn)
				return StagingTableName + ".idNew";
			// In a recursive hierarchy, a column referencing its own table takes the new parent
			// key.
			if (TableClass == ETableClass.Identity && XTable.IsRecursiveHierarchy() && cm.XColumn.Str("references") == DestinationTableName)
				return StagingTableName + ".idParentNew";
			// A foreign key to a table imported in this run reads that table's new key through its
			// join alias.
			if (cm.ForeignKey.SelectOrFalse(fk => Parent.ImportedTableInfo.Any(t => t.DestinationTableName == fk.XForeignTable.name())))
				return cm.ForeignKey.ValueOrError().ForeignTableAlias + ".idNew";
			// Every other column passes through from the staging table unchanged.
			return StagingTableName + "." + stagingColumnName(cm);
		}

		/// <summary> Parameter columns of a horizontal table keep their case and characters by quoting. </summary>
		string stagingColumnName(ColumnMappingInfo cm)
		{
			// On horizontal tables every column except idObject is renamed through
			// HParam.MakeParamName, in staging as well as here.
			return IsHorizontalParametersTable() && cm.SourceName != "idObject" ? (string)HParam.MakeParamName(cm.SourceName) : cm.SourceName;
		}

		static string convertTypeIfConvertible(XElement xColumn, string convertibleType, string columnName)
		{
			// Applies the CAST only when the column's "convertible" attribute is 1. A missing
			// attribute counts as 0.
			return xColumn.Int("convertible", 0) == 1 ? "CAST({0} AS {1})".With(columnName, convertibleType) : columnName;
		}

		string convertibleTypeFromXmlType(string strXmlType)
		{
			// Looks up the SQL type for the destination server type, indexed the same way as the
			// staging column types.
			return DataExchangeColumnType.FromXmlType(strXmlType).SqlType[(int)Parent.Parent.connDestination.ServerType];
		}

		bool hasConflictResolution()
		{
			// Both the resolution object and its default must be present.
			return Parent.ImportConflictResolution != null && Parent.ImportConflictResolution.DefaultObjectConflictResolution != null;
		}

		/// <summary> "WHERE col IN (SELECT ...)" along path from path[pos] to the filtering table's object ids. </summary>
		string makeDeleteSubquery(IList<XElement> path, int pos, string strFilteringTable, string strTablePrefix, string strIdObjectColumn)
		{
			// Each level joins path[pos] to path[pos + 1] through the referencing column and the
			// next table's first key column. The last level filters strIdObjectColumn by the
			// filtering table's idObject. For path [A, B] the result is "WHERE refAB IN (SELECT
			// keyB FROM prefixB WHERE idcol IN (SELECT idObject FROM prefixF))".
			return pos + 1 < path.Count
				? "WHERE {0} IN (SELECT {1} FROM {2}{3} {4})".With(XExchange.ReferencingColumn(path[pos], path[pos + 1]).name(),
					XExchange.PrimaryKeyColumns(path[pos + 1]).First().name(), strTablePrefix, path[pos + 1].name(),
					makeDeleteSubquery(path, pos + 1, strFilteringTable, strTablePrefix, strIdObjectColumn))
				: "WHERE {0} IN (SELECT idObject FROM {1}{2})".With(strIdObjectColumn, strTablePrefix, strFilteringTable);
		}
	}
}
