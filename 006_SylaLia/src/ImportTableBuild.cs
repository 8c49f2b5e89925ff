/*
 * Turns one staged import table into the SELECT statements that load its destination table. Each
 * method is a build step. DEPENDS first runs the steps it needs, such as column mapping, the join
 * clause, source column info and the destination key, and CONDITION decides whether the step
 * applies to this table. ClassifyTable sets TableClass, and each MakeSelectFrom… step writes
 * SelectQuery only for its own class, while the two parameter steps append to
 * SelectFromStagingTablesQueries. SQL is formatted in two passes: an escaped {{0}} survives the
 * first pass and receives the column list in the second.
 */
namespace SylaLia
{
	using Npgsql;
	using NpgsqlTypes;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.XPath;
	using System.Data;
	using SyleVik;
	using NData;
	using NBuild;
	using FLib;
	using NAlgorithms;
	using NExtensions;
	using LightweightDataAccess;
	using SyleVik.XmlWrappers;
	using xwt = SyleVik.XmlWrappers.X_exchange.X_tables;

	public partial class ImportTableBuild
		: Build
	{
		/// <summary>
		/// For a vertical parameters table, adds one SELECT over its own staging table plus one per
		/// other non-temporary vertical table in the exchange description. When the destination is
		/// FILEPARAMS_TABLE_NAME, the list of other tables is empty.
		/// </summary>
		void AddSelectVerticalToVerticalParameters()
		{
			if (this.CONDITION(IsVerticalParametersTable))
			{
				this.DEPENDS(MakeTargetColumnsInsertList);
				this.DEPENDS(GetColumnMapping);
				this.DEPENDS(GetReferenceColumns);
				this.DEPENDS(MakeJoinForeignTablesClause);
				this.DEPENDS(MakeParamTypeFilter);
				this.DEPENDS(GetSourceColumnInfo);
				this.DEPENDS(SetDestinationKey);

				// First throws if no foreign key points at ParamDefs. Its alias qualifies the
				// idNew column that the queries join to ParamDefs.
				var paramDefs =
					ForeignKeys
						.First(fk => fk.XForeignTable.name() == "ParamDefs");
				// Other vertical tables without an entry in ImportedTableInfo are dropped. Each
				// kept table needs its own source columns and join clause before its SELECT can be
				// written.
				var verticalTablesOther =
					Parent.xExchange.XPathSelectElements("/tables/table[@vertical = 1 and (not(@temporary) or @temporary = 0)]")
						.Where(_ => DestinationTableName != FILEPARAMS_TABLE_NAME)
						.Where(xt => xt.name() != DestinationTableName)
						.Select(xt => new
						{
							XTable = xt,
							TableInfo = Parent.ImportedTableInfo.FirstOrDefault(t => t.DestinationTableName == xt.name())
						})
						.Where(t => t.TableInfo != null)
						.ToList()
						;
				// Runs those two steps on the other table's build object, not on this one.
				verticalTablesOther.Iter(t => t.TableInfo.Execute(t.TableInfo.GetSourceColumnInfo, t.TableInfo.MakeJoinForeignTablesClause));
				// The column marked convertible gives the type into which the other tables' values
				// are cast.
				var convitableColumnClause =
					XTable.XPathSelectElement("column[@convertible = 1]");
				// Excluded names are matched upper-cased; an empty or blank list adds no filter.
				var paramNameFilter =
					Parent.ExcludedParamsSql.IsEmptyOrWhiteSpace
					? string.Empty
					: " AND UPPER(ParamDefs.Name) NOT IN ({0})".With(Parent.ExcludedParamsSql);

				// The LEFT JOIN keeps parameters missing from ParamDefs, and the type filter
				// accepts their NULL idType. Slot {6} is 1 = 1 for the FILEPARAMS table, which
				// lets every row past the vertical-only test. Otherwise it is 1 = 0, so only
				// parameters that are vertical in the destination or absent from it pass.
				SelectFromStagingTablesQueries.Add(
					@"
    SELECT {0} 
        FROM {1}
        {2}
        LEFT JOIN ParamDefs ON {4}.idNew = ParamDefs.idParamDef 
        WHERE 
        ({6}
          OR
            ({4}.idNew IN (select idParamDef from ParamDefs where idParamTable IS NULL) -- параметры, вертикальные и в источнике и в приёмнике
                OR {4}.idNew NOT IN (select idParamDef from ParamDefs)) -- параметры, отсутствующие в приёмнике и заведомо вертикальные
        )
        AND ((ParamDefs.idType {5} OR ParamDefs.idType IS NULL)
        {7})
"
					.With(
						SourceColumns.Select(c => c.AliasedName).JoinWithComma(),
						StagingTableName,
						JoinForeignTablesClause,
						DestinationTableName,
						paramDefs.ForeignTableAlias,
						ParamTypeFilter,
						DestinationTableName == FILEPARAMS_TABLE_NAME ? "1 = 1" : "1 = 0",
						paramNameFilter)
				);
				// These queries read the other tables' staged copies. Their INNER JOIN needs a
				// matching ParamDefs row, and each value column is cast to the convertible
				// column's type.
				SelectFromStagingTablesQueries.AddRange(
					verticalTablesOther
						.Select(t => @"
    SELECT {0} 
        FROM {1}
        {2}
        INNER JOIN ParamDefs ON {4}.idNew = ParamDefs.idParamDef 
        WHERE ({4}.idNew IN (select idParamDef from ParamDefs where idParamTable IS NULL) -- параметры, вертикальные и в источнике и в приёмнике
            OR {4}.idNew NOT IN (select idParamDef from ParamDefs)) -- параметры, отсутствующие в приёмнике и заведомо вертикальные
        AND ParamDefs.idType {5}
        {6}
"
							.With(
								t.TableInfo.SourceColumns.Select(c => "{0} {1}"
									.With(
										convertTypeIfConvertible(
											c.Mapping.XColumn,
											convertibleTypeFromXmlType(convitableColumnClause.Str("type")),
											c.Name),
										c.Alias)
									).JoinWithComma(),
								Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + t.XTable.name(),
								t.TableInfo.JoinForeignTablesClause,
								t.XTable.name(),
								paramDefs.ForeignTableAlias,
								ParamTypeFilter,
								paramNameFilter)
							)
				);
			}
		}

		/// <summary>
		/// Moves parameters held in source parameter tables into this vertical object parameters
		/// table. For each source table it looks up matching destination ParamDefs and adds one
		/// SELECT per parameter.
		/// </summary>
		void AddSelectHorizontalToVerticalParameters()
		{
			if (this.CONDITION(() => IsVerticalObjectParametersTable() && Parent.SourceParamTableInfo.Any()))
			{
				this.DEPENDS(MakeParamTypeFilter);
				this.DEPENDS(GetSourceColumnInfo);
				this.DEPENDS(SetDestinationKey);
				var convertibleColumn =
					XTable.XPathSelectElement("column[@convertible = 1]");
				// Finds the index of the source column mapped to a target name; ValueOrError fails
				// when one of the four required columns is not mapped.
				Func<string, int> f = name =>
					SourceColumns.IndexOf(sc => sc.Mapping.TargetName == name).ValueOrError();
				int colIdParamDef = f("idParamDef"), colIdObject = f("idObject"), colComment = f("Comment"), colValue = f("Value");
				// Per-position column templates. {0} gets the alias now, while {1} and {2} are
				// left for the per-parameter pass, which fills in the destination parameter id and
				// the source parameter name.
				string[] vertcols = new string[SourceColumns.Count];
				vertcols[colIdParamDef] = "{{1}} {0}".With(SourceColumns[colIdParamDef].Alias);
				// The object id comes from idNew of the staged Objects table, joined on idObject
				// in the query below.
				vertcols[colIdObject] = "{1}Objects.idNew {0}".With(SourceColumns[colIdObject].Alias, Parent.iparams.Stage(Parent.Parent.connDestination.ServerType));
				vertcols[colComment] = "{0} {1}".With(
					HParam.MakeComment("{2}"),
					SourceColumns[colComment].Alias);
				vertcols[colValue] = "{0} {1}".With(
					convertTypeIfConvertible(
						SourceColumns[colValue].Mapping.XColumn,
						convertibleTypeFromXmlType(convertibleColumn.Str("type")),
						(string)HParam.MakeParamName("{2}")
						),
					SourceColumns[colValue].Alias);
				var paramNameFilter =
					Parent.ExcludedParamsSql.IsEmptyOrWhiteSpace
					? string.Empty
					: "AND UPPER(Src.Name) NOT IN ({0})".With(Parent.ExcludedParamsSql);

				foreach (var pt in Parent.SourceParamTableInfo)
				{
					// Pairs source and destination ParamDefs by case-insensitive name. It keeps
					// only parameters whose source idParamTable equals this table's id and whose
					// destination idParamTable is NULL. The COLLATE line sits between line
					// comments, so as written it stays active SQL.
					var paramDefs =
						"\r\nSELECT Dest.idParamDef, Src.idType, Src.Name, Src.idParamDef FROM {0}ParamDefs Src\r\n"
						.With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType))
						+ "INNER JOIN ParamDefs Dest ON UPPER(Src.Name) = UPPER(Dest.Name) \r\n    "
						+ "--/*ms\r\n    COLLATE Cyrillic_General_CI_AS\r\n    --*/"
						+ @"
WHERE Src.idParamTable IS NOT NULL AND Dest.idParamTable IS NULL 
    AND Src.idParamTable = {0} 
    AND Src.idType {1}
    {2}
"
						.With(pt.Id, ParamTypeFilter, paramNameFilter);

					// Reads destination id, type and source name by column position, so the column
					// order of the lookup SELECT must not change.
					var pdfs = paramDefs
						.ToEnumerable(Parent.Command, row => new { idParamDefDest = row.GetInt32(0), idType = row.GetInt32(1), NameSrc = row.GetString(2) })
						.ToList();
					// A source table with no matching parameters adds no query.
					if (pdfs.Any())
					{
						// Example: source name Weight matched to destination id 17 gives a SELECT
						// whose idParamDef column is the literal 17. Its comment and value use the
						// Weight expressions, and its WHERE compares HParam.MakeDefined for Weight
						// to 1; the pg alternative sits inside a block comment.
						SelectFromStagingTablesQueries.AddRange(
							pdfs
								.Select(pd =>
									(@"
SELECT " + vertcols.JoinWithComma() + @" FROM {3}
    INNER JOIN {4}Objects ON {3}.idObject = {4}Objects.idObject
    WHERE {5} = 
    --/*ms
    1 --*/
    /*pg
    true --*/
")
									.With(DestinationTableName, pd.idParamDefDest, pd.NameSrc, Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + pt.Name,
									Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
									HParam.MakeDefined(pd.NameSrc))
								)
						);
					}
				}


			}
		}

		/// <summary>
		/// Tests in order: an identity column gives Identity, and no reference columns gives
		/// IdentitylessForeignkeyless. A primary key not made only of references, with
		/// uniqueReferences absent or 0, gives IdentitylessForeignkeyful. An all-reference key or
		/// uniqueReferences = 1 gives Minor, and any other table keeps its previous TableClass.
		/// </summary>
		void ClassifyTable()
		{
			this.DEPENDS(GetIdentityColumn);
			this.DEPENDS(GetPrimaryKeyColumns);
			this.DEPENDS(GetColumnMapping);

			
			// Example: no identity, reference column idObject, and key (idObject, Code) with Code
			// not a reference. The first two tests fail and the third gives
			// IdentitylessForeignkeyful.
			if (IdentityColumn.HasValue)
				TableClass = ETableClass.Identity;
			else if (!IdentityColumn.HasValue && !XMappedColumns.ReferenceColumns().Any())
				TableClass = ETableClass.IdentitylessForeignkeyless;
			else if (
				XPrimaryKeyColumns.Any()
				&& !IdentityColumn.HasValue 
				&& XMappedColumns.ReferenceColumns().Any() 
				&& !XMappedColumns.PrimaryKeyIsAllReferences() 
				&& XTable.Int("uniqueReferences", 0) == 0
				)
				TableClass = ETableClass.IdentitylessForeignkeyful;
			else if (XMappedColumns.PrimaryKeyIsAllReferences() || XTable.Int("uniqueReferences", 0) == 1)
				TableClass = ETableClass.Minor;
		}

		/// <summary>
		/// Throws, naming the destination table, when classification yields ETableClass.Other.
		/// </summary>
		void FailTableClass()
		{
			DEPENDS(ClassifyTable);

			if (CONDITION(() => TableClass == ETableClass.Other))
				throw new InvalidOperationException("Invalid class of table " + DestinationTableName);
		}


		/// <summary>
		/// SelectQuery row 0 is the main load and row 1 an optional second load of conflicting
		/// rows. Column 0 holds the template with {0} for the columns, and column 1 holds the
		/// finished text.
		/// </summary>
		void MakeSelectFromIdentityStagingTable()
		{
			DEPENDS(GetIdentityColumn);
			DEPENDS(ClassifyTable);
			DEPENDS(SetDestinationKey);


			if (CONDITION(() => TableClass == ETableClass.Identity))
			{
				DEPENDS(GetColumnMapping);
				DEPENDS(MakeJoinForeignTablesClause);
				DEPENDS(SetDestinationKey);

				// Lazy sequence, enumerated only when the final queries are formatted. Each column
				// passes through substituteKeyColumn before aliasing.
				var columnList =
					ColumnMapping.Values
						. OrderBy(columnOrdering)
						. Select(cm => aliasedSrcColumn(substituteKeyColumn(cm), cm))
						;

				// Tables listed in NoOverwriteTables skip conflict handling and fall to the
				// branches below.
				if (xwTable._.replace == eReplace.ask.ToString()
					&& !Parent.iparams.NoOverwriteTables.Contains(DestinationTableName))
				{
					// Conflicting rows load only below a root, when the root was resolved Replace,
					// or has no resolution and the default is Replace. The INNER JOIN drops rows
					// missing from SrcObjectsRoots.
					if (XTable.IsRecursiveHierarchy() && this.hasConflictResolution()) {
					SelectQuery[0,0] = (@"
SELECT {{0}} FROM {0} {1} 
INNER JOIN SrcObjectsRoots ON {3}Objects.idNew = SrcObjectsRoots.idNew
WHERE {0}.is_identity_conflict = 0
    OR (SrcObjectsRoots.idParentNew IS NOT NULL 
    AND ((SrcObjectsRoots.idRoot IN (select Id from {3}ObjectsConflictResolution where Resolution = "+((int)ConflictResolutionType.Replace)+")\r\n"
		+ "                OR (SrcObjectsRoots.idRoot NOT IN (select Id from {3}ObjectsConflictResolution) AND {5} = "+((int)ConflictResolutionType.Replace)+"))))")
					.With(
						StagingTableName, JoinForeignTablesClause, null, 
						Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
						null,
						(int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution) ;
					}
					else
						SelectQuery[0,0] = @"
SELECT {{0}} FROM {0} {1} WHERE {0}.is_identity_conflict = 0"
					.With(StagingTableName, JoinForeignTablesClause, null);

					// For Objects, the second query takes the rows in otree. For other tables it
					// takes conflicting rows resolved Replace or Merge in the staged
					// <table>ConflictResolution, or unresolved rows when the default is Replace or
					// Merge.
					if (this.hasConflictResolution())
					{
						if (DestinationTableName == OBJECTS_TABLE_NAME)
							SelectQuery[1,0] = @"
SELECT {{0}} FROM {0} {1} WHERE {0}.idNew IN (select idNew from otree)"
						.With(StagingTableName, JoinForeignTablesClause, null,
							Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
							null,
							DestinationTableName,
							(int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution);
						else 
							SelectQuery[1,0] = (@"
SELECT {{0}} FROM {0} {1} 
    WHERE {0}.is_identity_conflict = 1
    AND ({0}.idNew IN (select Id from {3}{5}ConflictResolution where Resolution IN ( "+((int)ConflictResolutionType.Replace)+", "+((int)ConflictResolutionType.Merge)+"))\r\n"+
@"         OR ({0}.idNew NOT IN (select Id from {3}{5}ConflictResolution) AND {6} IN ("+((int)ConflictResolutionType.Replace)+", "+((int)ConflictResolutionType.Merge)+")))")
						.With(StagingTableName, JoinForeignTablesClause, null,
							Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
							null,
							DestinationTableName,
							(int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution);
					}
				}
				else if (XTable.Str("replace", "") == eReplace.onInitialize.ToString() && Parent.Parent.InitializeDestination)
					SelectQuery[0,0] = @"SELECT {{0}} FROM {0} {1}"
						.With(StagingTableName, JoinForeignTablesClause);
				else
				{
					// Reached also when replace is onInitialize but the destination is not being
					// initialized; only rows without identity conflict load.
					SelectQuery[0,0] = @"SELECT {{0}} FROM {0} {1} WHERE {0}.is_identity_conflict = 0"
						.With(StagingTableName, JoinForeignTablesClause, null);

					// Conflicting ParamDefs rows load as a second query only when
					// ReplaceExistingParamDefs is set.
					if (DestinationTableName.ToLower() == "paramdefs" && Parent.iparams.ReplaceExistingParamDefs)
						SelectQuery[1,0] = @"
SELECT {{0}} FROM {0} {1} 
    WHERE {0}.is_identity_conflict = 1
".With(StagingTableName, JoinForeignTablesClause, null);
				}
				// Second pass: "SELECT {0} FROM S " with columns a and b becomes "SELECT a, b FROM
				// S ". Rows never set stay null.
				if (SelectQuery[0,0] != null)
					SelectQuery[0,1] = SelectQuery[0,0].With(columnList.JoinWithComma());
				if (SelectQuery[1,0] != null)
					SelectQuery[1,1] = SelectQuery[1,0].With(columnList.JoinWithComma());
			}
		}

		/// <summary>
		/// Tables with neither identity nor reference columns are loaded whole; the leading SQL
		/// comment tags the query with the staging table name.
		/// </summary>
		void MakeSelectFromIdentitylessForeignkeylessStagingTable()
		{
			this.DEPENDS(GetIdentityColumn);
			this.DEPENDS(ClassifyTable);

			if (this.CONDITION(() => TableClass == ETableClass.IdentitylessForeignkeyless))
			{
				this.DEPENDS(GetColumnMapping);
				this.DEPENDS(MakeJoinForeignTablesClause);

				var columnList =
					ColumnMapping.Values
						.OrderBy(columnOrdering)
						.Select(cm => aliasedSrcColumn(substituteKeyColumn(cm), cm));

				// Пропускаем безссылочные таблицы без идентфификатора
				SelectQuery[0,0] = 
					"/*cadlib-noidnofk3005-{0}*/\r\n" +
					"SELECT {{0}} FROM {0} {1}"
					.With(StagingTableName, JoinForeignTablesClause);
				SelectQuery[0,1] = SelectQuery[0,0]
						.With(columnList.JoinWithComma());
			}
		}

		/// <summary>
		/// For tables without identity but with references, either follows object conflict
		/// resolution or loads only rows whose key is new to the destination.
		/// </summary>
		void MakeSelectFromIdentitylessForeignkeyfulStagingTable()
		{
			this.DEPENDS(GetIdentityColumn);
			this.DEPENDS(GetPrimaryKeyColumns);
			this.DEPENDS(ClassifyTable);
			this.DEPENDS(MakeForeignKeyList);

			if (this.CONDITION(() => TableClass == ETableClass.IdentitylessForeignkeyful))
			{
				this.DEPENDS(GetColumnMapping);
				this.DEPENDS(MakeJoinForeignTablesClause);
				this.DEPENDS(GetSourceColumnInfo);

				// Пропускаем безидентификаторные таблицы с внешними ключами.
				if (ForeignKeys.Any(fk => fk.XForeignTable.name() == OBJECTS_TABLE_NAME)
					&& this.hasConflictResolution())
				{
					// Single demands exactly one foreign key to the Objects table; its column ties
					// each row to the object whose resolution decides it.
					var fkcol = ForeignKeys
						.Single(fk => fk.XForeignTable.name() == OBJECTS_TABLE_NAME).XColumn.name();
					var columnList =
						SourceColumns.Select(c => c.AliasedName).JoinWithComma();
					// Resolution codes accepted both from the stored resolution and from the
					// default.
					var crs = "1, 2";

					// A row loads when it has no identity conflict or its object has resolution 1
					// or 2. It also loads when the object is absent from ObjectsConflictResolution
					// and the default is 1 or 2.
					SelectQuery[0, 0] = (@"/*cadlib-noidfk3030-{2}*/
SELECT {5} FROM {6}
        {7}
        WHERE T001.is_identity_conflict = 0 /* is not identity conflict */"
					+ @"
            OR {6}.{8} IN (SELECT Id FROM {0}ObjectsConflictResolution WHERE Resolution IN (" + crs + "))"
					+ @"
            OR ({6}.{8} NOT IN (SELECT Id FROM {0}ObjectsConflictResolution)
                     AND {2} IN (" + crs + "))"
		+ @"
")
					.With(
						Parent.iparams.Stage(
							this.Parent.Parent.connDestination.ServerType),
						DestinationTableName,
						(int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution,
						null,
						null,
						columnList,
						StagingTableName,
						JoinForeignTablesClause,
						fkcol);
				}
				else {
					// A row loads only if the destination has no row with the same primary key.
					// Each key column must map to exactly one source column, e.g. key (idObject,
					// Code) gives x.idObject = <source name> AND x.Code = <source name>.
					SelectQuery[0,0] = @"/*cadlib-noidfk3052-{3}*/
SELECT {0} FROM {1}
    {2}
    where not exists (select * from {3} x where {4})
"
					.With(
						SourceColumns.Select(c => c.AliasedName).JoinWithComma(),
						StagingTableName,
						JoinForeignTablesClause,
						DestinationTableName,
						XPrimaryKeyColumns
							.Select(xc => @"x.{0} = {2}".With(xc.name(), StagingTableName,
							// Сопоставлен ключ источника таблице-назначению
							SourceColumns.Single(c => c.Mapping.XColumn.name() == xc.name()).Name))
							.JoinWithAnd()
					);


				}
			// Both templates are already complete with no {0} left, so this pass copies them into
			// slot [0,1].
			SelectQuery[0,1] = SelectQuery[0,0]
						.With(SourceColumns.Select(c => c.Alias).JoinWithComma());
			}
		}
	}
}
