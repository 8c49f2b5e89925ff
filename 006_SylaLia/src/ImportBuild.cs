/*
 * Runs the import as build steps chained by DEPENDS, so calling Main orders them from work table
 * creation to Commit. The constructor registers BeginTransaction as INITIAL and Rollback as FATAL.
 * Every step uses the Transaction, Command and ParamCommand that BeginTransaction sets. Work
 * tables carry the stage prefix and are recorded in workTables so DropWorkTables can remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using FLib;
using LightweightDataAccess;
using NBuild;
using NExtensions;
using SyleVik;

namespace SylaLia
{
	/// <summary>
	/// Imports the tables of every locator into the destination in one transaction: all tables are
	/// staged first, conflicts are resolved, then each table and the horizontal parameters are imported.
	/// </summary>
	public class ImportBuild : Build
	{
		public Importer Parent;
		public object[] Locators;
		public string PublicLocator;
		public int idUser;
		public readonly ImportParameters iparams;
		public readonly XElement xExchange;
		public DbTransactionInfo Transaction;
		public DMakeDbCommandInfo Command;
		public DMakeDbParamCommandInfo ParamCommand;
		/// <summary>
		/// Filled by MakeParameterMapping. ImportParameters starts one build for each distinct
		/// DestHT in it.
		/// </summary>
		public readonly List<ParameterMappingInfo> ParameterMapping = new List<ParameterMappingInfo>();
		/// <summary>
		/// MakeParameterMapping tests the upper-cased parameter names against this set.
		/// </summary>
		public readonly HashSet<string> ExcludedParams;
		/// <summary>
		/// The excluded names, each quoted with single quotes and joined with commas, for use
		/// inside SQL text.
		/// </summary>
		public readonly Str ExcludedParamsSql;
		public readonly List<ParamTableInfo> SourceParamTableInfo = new List<ParamTableInfo>();
		public ImportConflictResolution ImportConflictResolution;
		/// <summary>
		/// One entry per destination table. Tables with the same name in several locators share the
		/// entry.
		/// </summary>
		readonly List<ImportTableBuild> importedTables = new List<ImportTableBuild>();
		readonly DResolveConflicts resolveConflicts;
		readonly DMakeParameterStorageBuild makeParameterStorageBuild;
		/// <summary>
		/// Full stage-prefixed names of every table created by this build.
		/// </summary>
		readonly List<string> workTables = new List<string>();
		const int SqlTimeout = 3600;

		public ImportBuild(DResolveConflicts resolveConflicts, DMakeParameterStorageBuild makeParameterStorageBuild, XElement xExchange, ImportParameters iparams)
		{
			this.resolveConflicts = resolveConflicts;
			this.makeParameterStorageBuild = makeParameterStorageBuild;
			this.xExchange = xExchange;
			this.iparams = iparams;
			ExcludedParams = XExchange.GetExcludedParameters(xExchange);
			ExcludedParamsSql = ExcludedParams.Select(p => p.Quote('\'')).JoinWithComma(true);
			INITIAL(BeginTransaction);
			FATAL(Rollback);
		}

		public IEnumerable<ImportTableBuild> ImportedTableInfo { get { return importedTables; } }

		/// <summary>
		/// Stage-prefixed name of the statistics table that CreateWorkTables makes.
		/// </summary>
		public string ImportStat { get { return stage + "ImportStat"; } }

		string stage { get { return iparams.Stage(Parent.connDestination.ServerType); } }

		public bool SourceTableExists(string strTableName)
		{
			// The comparison ignores case. It tells whether the source supplied a table such as
			// ParamTables.
			return importedTables.Any(t => t.DestinationTableName.EqualsNoCase(strTableName));
		}

		public void Main()
		{
			DEPENDS(CreateWorkTables, ReadLocations, ResolveConflicts, ImportTables, UpdateParameterStorage, MakeParameterMapping,
				ImportParameters, PostImport, DropWorkTables, Commit);
		}

		void BeginTransaction()
		{
			Transaction = Parent.connDestination.BeginTransaction();
			Command = Transaction.Command;
			// Plain and parameterized commands both come from the one transaction, so every
			// statement runs inside it.
			ParamCommand = Transaction.Command;
		}

		void Rollback()
		{
			// The null check covers a failure that happens before the transaction exists.
			Transaction?.Rollback();
		}

		void Commit()
		{
			Transaction.Commit();
		}

		void CreateWorkTables()
		{
			var st = Parent.connDestination.ServerType;
			// Resolution tables are made for objects, files and every table marked replace='ask'.
			// Distinct stops a table from being created twice when one of the first two is also
			// marked.
			var resolutions = new[] { ImportTableBuild.OBJECTS_TABLE_NAME, ImportTableBuild.FILES_TABLE_NAME }
				.Concat(xExchange.XPathSelectElements("tables/table[@replace='ask']").Select(xt => xt.name())).Distinct()
				.Select(t => t + "ConflictResolution (Id INT NOT NULL, Resolution INT NOT NULL, ParameterResolution INT NOT NULL)");
			// On PGSQL the tables are TEMP unless staging tables are kept, so they do not outlive
			// the session.
			foreach (var t in resolutions.Concat(new[] {
				"ModifiedObjects (idObject INT NOT NULL)",
				"ModifiedFiles (idFile INT NOT NULL)",
				"ProjectOptionsConflicts (ObjectUID {0} NOT NULL, Source INT NOT NULL)".With(DataExchangeColumnType.FromXmlType("guid").SqlType[(int)st]),
				"ImportStat (TableName VARCHAR(255) NOT NULL, InitialTargetRows INT, SourceRows INT, IdentityConflicts INT, KeyConflicts INT, InsertingRows INT, " +
					"UpdatingRows INT, DeletingRows INT, DiscardingRows INT, FinalTargetRows INT, InsertedRows INT, UpdatedRows INT, DeletedRows INT, DiscardedRows INT)" }))
			{
				"CREATE {0}TABLE {1}{2}".With(st == EServerType.PGSQL && !iparams.KeepStagingTables ? "TEMP " : "", stage, t).NonQuery(Command);
				// The recorded name is the definition up to its first space; for example
				// "ModifiedFiles (idFile INT NOT NULL)" gives stage + "ModifiedFiles".
				AddWorkTable(stage + t.Substring(0, t.IndexOf(' ')));
			}
		}

		internal void AddWorkTable(string strTableName)
		{
			workTables.Add(strTableName);
		}

		/// <summary> Stages every table of every locator; tables outside the exchange or its groups are skipped. </summary>
		void ReadLocations()
		{
			DEPENDS(CreateWorkTables);
			Parent.ReportProgress(EDataExchangeProgress.Started, iparams);
			foreach (var locator in Locators)
				using (var container = Parent.OpenContainer(locator, xExchange))
					foreach (var reader in container.ScanTables())
					{
						// An extended table that has no exchange element gets a default schema,
						// which extendedTable adds to the exchange.
						var xTable = reader.IsExtended ? extendedTable(reader.TableName) : XExchange.Table(xExchange, reader.TableName).ValueOr(null);
						// A table is skipped when it is missing or disabled, or when its group
						// does not parse to one of the selected groups.
						if (xTable == null || XExchange.IsDisabled(xTable)
							|| !xTable.Parent.Str("group").TryParseEnumValue<eTableGroup>().SelectOrFalse(g => iparams.TableGroups.Contains(g)))
						{
							// The rows must still be read, because the next table's header follows
							// them in the same stream.
							reader.SkipTable();
							continue;
						}
						Parent.ReportProgress(EDataExchangeProgress.Text, "чтение {0}...".With(reader.TableName));
						// A table that appears in several locators loads into the same build and
						// staging table.
						var tb = importedTables.FirstOrDefault(t => t.DestinationTableName == xTable.name());
						if (tb == null)
							importedTables.Add(tb = new ImportTableBuild(this, xTable, reader));
						tb.LoadStagingTable(reader);
					}
		}

		XElement extendedTable(string strTableName)
		{
			return XExchange.Table(xExchange, strTableName).SelectOrCalc(xt => xt, () =>
			{
				var xt = ExtendedTable.GetDefaultSchema(strTableName);
				// Adding the schema to the main group lets later lookups find this table.
				xExchange.XPathSelectElement("tables[@group='main']").Add(xt);
				return xt;
			});
		}

		void ResolveConflicts()
		{
			DEPENDS(ReadLocations);
			// Conflicts are detected for every staged table before the resolver is called, so it
			// sees all of them at once.
			importedTables.Iter(t => t.Execute(t.DetectKeyConflicts));
			// Without a resolver or a result, no resolution rows are written and the import goes
			// on.
			ImportConflictResolution = resolveConflicts == null ? null : resolveConflicts(this);
			if (ImportConflictResolution == null)
				return;
			if (ImportConflictResolution.Cancel)
				throw new ImportCanceledException();
			// Every object and file entry becomes a row holding its key and both resolutions as
			// integers.
			foreach (var r in new[] { Tuple.Create(ImportTableBuild.OBJECTS_TABLE_NAME, ImportConflictResolution.Objects), Tuple.Create(ImportTableBuild.FILES_TABLE_NAME, ImportConflictResolution.Files) })
				foreach (var o in r.Item2.OrEmpty())
					"INSERT INTO {0}{1}ConflictResolution (Id, Resolution, ParameterResolution) VALUES (?, ?, ?)".With(stage, r.Item1)
						.NonQuery(ParamCommand, SqlTimeout, new object[] { "@id", o.Key, "@resolution", (int)o.Value.ObjectConflictResolution, "@parameterResolution", (int)o.Value.ParameterConflictResolution });
		}

		void ImportTables()
		{
			DEPENDS(ResolveConflicts);
			Parent.ReportProgress(EDataExchangeProgress.ProgressMax, importedTables.Count);
			for (int i = 0; i < importedTables.Count; i++)
			{
				Parent.ReportProgress(EDataExchangeProgress.Progress, i);
				importedTables[i].Execute(importedTables[i].Main);
			}
		}

		/// <summary> Brings the columns of every parameter table in line with its parameter definitions. </summary>
		void UpdateParameterStorage()
		{
			DEPENDS(ImportTables);
			// Runs only when a storage build factory was supplied and the source included
			// ParamTables.
			if (CONDITION(() => makeParameterStorageBuild != null && SourceTableExists("ParamTables")))
				foreach (var pt in "SELECT idParamTable, TableName FROM ParamTables".ToEnumerable(Command, row => Tuple.Create(row.GetInt32(0), row.GetString(1))).ToList())
				{
					// The definition ids are read before the UPDATE below can set their
					// idParamTable to NULL.
					var paramDefIds = "SELECT idParamDef FROM ParamDefs WHERE idParamTable = ?".ToEnumerable(ParamCommand, row => row.GetInt32(0), new object[] { "@id", pt.Item1 }).ToArray();
					// A table imported with its definitions is made anew by the build, its parameters moved into it.
					var exists = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE UPPER(TABLE_NAME) = UPPER(?)".ToEnumerable(ParamCommand, row => Convert.ToInt32(row.GetValue(0)), new object[] { "@name", pt.Item2 }).First() > 0;
					// If the physical table is missing, its definitions are detached and its row
					// deleted, and the build gets id 0.
					if (!exists)
						"UPDATE ParamDefs SET idParamTable = NULL WHERE idParamTable = ?;\r\nDELETE FROM ParamTables WHERE idParamTable = ?".NonQuery(ParamCommand, SqlTimeout, new object[] { "@id", pt.Item1, "@id2", pt.Item1 });
					var psb = makeParameterStorageBuild(Command, pt.Item2, exists ? pt.Item1 : 0);
					// A build without its own library uses the import transaction.
					psb.library = psb.library ?? Transaction;
					psb.paramDefIds = paramDefIds;
					psb.Execute(psb.Start);
				}
		}

		/// <summary> Maps each imported parameter that the destination keeps in a horizontal table to its source table. </summary>
		void MakeParameterMapping()
		{
			DEPENDS(UpdateParameterStorage);
			if (CONDITION(() => SourceTableExists("ParamDefs") && SourceTableExists("ParamTables")))
			{
				var st = Parent.connDestination.ServerType;
				// Staged definitions are joined to destination definitions by name, ignoring case.
				// The inner join keeps only destination definitions with a parameter table. The
				// left join leaves the source table null when the source held the parameter
				// vertically.
				ParameterMapping.AddRange(@"
SELECT S.Name, DT.TableName, ST.TableName, S.idType, D.idType FROM {0}ParamDefs S
    INNER JOIN ParamDefs D ON UPPER(S.Name) = UPPER(D.Name)
    INNER JOIN ParamTables DT ON D.idParamTable = DT.idParamTable
    LEFT JOIN {0}ParamTables ST ON S.idParamTable = ST.idParamTable".With(stage)
					.ToEnumerable(Command, row => new ParameterMappingInfo {
						ParamName = row.GetString(0),
						DestHT = row.GetString(1),
						SrcHT = row.IsDBNull(2) ? null : row.GetString(2),
						SrcVT = row.IsDBNull(2) ? verticalTable(row.GetInt32(3)) : null,
						TypeConversion = DataExchangeColumnType.FromParamDefType(row.GetInt32(4)).SqlType[(int)st] })
					.Where(pm => !ExcludedParams.Contains(pm.ParamName.ToUpper()))
					.ToList());
			}
		}

		string verticalTable(int idType)
		{
			// Splits the attribute on commas and trims each part; for example "3, 7" contains
			// idType 7.
			Func<XElement, string, bool> lists = (xt, attr) => xt.Str(attr).Split(',').Select(s => s.Trim()).Contains(idType.ToString());
			// Picks the first non-temporary vertical table whose include list is empty or contains
			// the type and whose exclude list does not contain it. Returns null if none matches.
			var xTable = xExchange.XPathSelectElements("tables/table[@vertical = 1]")
				.FirstOrDefault(xt => !xt.temporary() && (xt.Str("idTypeInclude") == "" || lists(xt, "idTypeInclude")) && !lists(xt, "idTypeExclude"));
			return xTable == null ? null : xTable.name();
		}

		void ImportParameters()
		{
			DEPENDS(MakeParameterMapping);
			foreach (var strTable in ParameterMapping.Select(pm => pm.DestHT).Distinct().ToList())
			{
				// A destination table absent from the exchange falls back to the default extended
				// schema.
				var build = new ImportParametersBuild(this, XExchange.Table(xExchange, strTable).ValueOr(null) ?? ExtendedTable.GetDefaultSchema(strTable));
				build.Execute(build.Main);
			}
		}

		void PostImport()
		{
			DEPENDS(ImportParameters);
			// The post-import action is optional and runs inside the same transaction before
			// commit.
			Parent.mPostImportAction?.Invoke(Transaction, iparams, ImportConflictResolution, Parent.ReportProgress);
		}

		void DropWorkTables()
		{
			DEPENDS(PostImport);
			// Work tables are dropped only when staging tables are not kept.
			if (CONDITION(() => !iparams.KeepStagingTables))
				workTables.Iter(t => "DROP TABLE {0}".With(t).NonQuery(Command));
		}
	}
}
