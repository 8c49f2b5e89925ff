/*
 * Implements the import steps for one table, moving rows from prefixed staging tables into the
 * destination schema. Each step method names its prerequisite steps through DEPENDS and wraps its
 * own work in CONDITION. The work is SQL, built from templates by the With extension and run
 * through nonQuery or NonQuery. The staging prefix comes from Parent.iparams.Stage for the
 * destination server type. SetDestinationKey fills idNew and idParentNew. Later steps read those
 * keys to apply the Copy, Replace and Delete conflict resolutions to objects, subobjects, related
 * rows and parameters, and to build the select queries for vertical parameter tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using LightweightDataAccess;
using System.Data;
using SyleVik;
using FLib;
using NExtensions;


namespace SylaLia
{
    public partial class ImportTableBuild
    {
        /// <summary>
        /// Returns the number of rows deleted from the prefixed copy of the first table in path, or
        /// 0 when Parent reports no source table of that name; an empty path makes First throw.
        /// </summary>
        private int deleteSubobjectsRelatedRecords(IList<XElement> path, string strFilteringTable, string strTablePrefix, string strIdObjectColumn)
        {
            if (Parent.SourceTableExists(path.First().name()))
            {
                
               
                // Placeholder {2} is the table prefix, {0} the table name and {1} the text from
                // makeDeleteSubquery, so a prefix "stg_" and table "Links" give "DELETE FROM
                // stg_Links " followed by that text.
                string rqDeleteSqSub = 
@"
DELETE FROM {2}{0} {1}";

                string qs0 = rqDeleteSqSub.With(path.First().name(), makeDeleteSubquery(path, 0,
                    strFilteringTable, strTablePrefix , strIdObjectColumn), strTablePrefix );



                return this.nonQuery(qs0);
            }
            else
            {
                return 0;
            }
        }
                               
        /// <summary>
        /// Runs only for the Objects table when the main table group is imported.
        /// </summary>
        void CopyObjects()
        {
            if (this.CONDITION(() =>  
                this.DestinationTableName == ImportTableBuild.OBJECTS_TABLE_NAME && this.Parent.iparams.TableGroups.Contains(eTableGroup.main)))
            {
                // Starts from staged root objects whose resolution row says Copy, or that have no
                // resolution row while the default resolution equals Copy. It then walks every
                // descendant through idParentObject. Each object reached gets a fresh UID and
                // loses its identity-conflict flag, so SetDestinationKey keeps its own id for it.
                // Without a conflict resolution, 0 stands in for the default.
                nonQuery(
                   @"
with 
/*pg
recursive --*/
objcopy(idObject, idParentObject) as (
    select idObject, idParentObject 
        from {0}Objects o 
            where idParentObject is null
            AND 
        ((
            idObject in (
                select Id from {0}ObjectsConflictResolution where Resolution = {1})
        ) OR (
            idObject not in (
                select Id from {0}ObjectsConflictResolution)
            AND {2} in ({1})
        ))
    union all
    select o.idObject, o.idParentObject 
        from {0}Objects o
        inner join objcopy on objcopy.idObject = o.idParentObject
     
) UPDATE {0}Objects SET is_identity_conflict = 0, UID = 
--/*ms
newid()
--*/
/*pg
uuid_generate_v4()
--*/
    where idObject in (select idObject from objcopy)

".With(
             Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
             (int)EObjectConflictResolution.Copy,
             this.Parent.ImportConflictResolution != null ? (int)this.Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution : 0
             
             ));
            }
        }

        /// <summary>
        /// Uses the table's primary key column as the fallback column of the CASE expression.
        /// </summary>
        public string idNewExpr(string tableAlias = null)
        {
            return idNewExpr(XPrimaryKeyColumn.name(),  tableAlias);
        }

        /// <summary>
        /// Builds a CASE that picks idNewIdentity for identity conflicts, then idNewKey for key
        /// conflicts, else the original key. Identity is tested first, so it wins when both flags
        /// are 1. With alias "T" and column "idObject", the fallback reads "else T.idObject".
        /// </summary>
        public static string idNewExpr(string idColumnName, string tableAlias = null)
        {
            return @"
(case   
    when {0}is_identity_conflict = 1 then {0}idNewIdentity 
    when {0}is_key_conflict = 1 then {0}idNewKey
    else {0}{1}
    end)
".With(tableAlias != null ? tableAlias + "." : string.Empty, idColumnName);
        }
        /// <summary>
        /// Установка поля idNew в промежуточной таблице
        /// </summary>
        public void SetDestinationKey()
        {
            // TableClass is set by ClassifyTable and must be known before the condition below.
            DEPENDS(ClassifyTable);

            if (CONDITION(() => TableClass == ETableClass.Identity))
            {

                // Resets the subprogress bar and shows the secondary text for this step.
                Parent.Parent.ReportProgress(EDataExchangeProgress.SubprogressMax, 0);
                Parent.Parent.ReportProgress(EDataExchangeProgress.SecondaryText, "замена ключей");

                // CopyObjects must clear is_identity_conflict before idNew is computed, otherwise
                // copied objects would take idNewIdentity instead of their own id.
                DEPENDS(CopyObjects);

                // Without an alias, the CASE refers to the staging table's own columns.
                nonQuery(
                    (@"
update {0}{1} set idNew = " + idNewExpr(null)) 
                        .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), 
                        DestinationTableName));
                // Only tables that carry a recursive parent column in their mapping get
                // idParentNew.
                if (this.CONDITION(() => SyleVik.XExchange.RecursiveParentColumn(XMappedColumns).HasValue))
                {
                    // Tree roots are rows with a null parent, or whose parent is not present in
                    // the staging table; these get idParentNew null. Each child then takes its
                    // parent's idNew. For example, A(id 1, parent null, idNew 10) and B(id 2,
                    // parent 1, idNew 20) give B.idParentNew = 10. {2} is the primary key column
                    // and {3} the parent column.
                    nonQuery(
 @"with 
/*pg
recursive --*/
otree(idNew, {2}, {3}, idParentNew) as (
    select idNew, {2}, {3}, cast(null as int)
        from {0}{1}
        where 
            ( {3} is null
                OR
               ({3} is not null AND not exists (select * from {0}{1} x where x.{2} = {0}{1}.{3}))

            )
    union all
    select child.idNew, child.{2}, child.{3}, otree.idNew
        from {0}{1} child
        inner join otree on otree.{2} = child.{3}

) update {0}{1} set idParentNew = otree.idParentNew
    from otree
    where otree.{2} = {0}{1}.{2}

".With(
Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
 DestinationTableName,
 XPrimaryKeyColumn.name(),
 XMappedColumns.RecursiveParentColumn().ValueOrError().name()
                    ));
                }
            }
        }
        /// <summary>
        /// Сохранение замещающихся подобъектов в случае EObjectConflictResolution = Replace
        /// </summary>
        void SaveReplacedSubobjects()
        {
            // Needs idNew, because staged objects are matched to existing ones through it.
            DEPENDS(SetDestinationKey);

            if (CONDITION(this.hasConflictResolution))
            {
                // Both values are inlined into the SQL as integer text; the template's only
                // placeholder is {0}.
                string rqs = ((int)this.Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution).ToString();
                string rsqs_replace = ((int)EObjectConflictResolution.Replace).ToString();

                nonQuery(
@"
CREATE
 
/*pg
TEMP
--*/

TABLE {0}ReplacedSubobjects (idObject INT NOT NULL)".With(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) ));
                // Records the new table in Parent's work-table list.
                Parent.AddWorkTable(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + "ReplacedSubobjects");

                // Walks the unprefixed Objects table, not the staged copy, from existing roots
                // that match a staged idNew and are resolved as Replace, either explicitly or by
                // default. It collects all their existing descendants.
                string qs = 
(@"
WITH 

/*pg
RECURSIVE
--*/

ObjectsTree (idObject, idParentObject) AS (
    select Objects.idObject, Objects.idParentObject 
        from Objects 
        inner join {0}Objects on Objects.idObject = {0}Objects.idNew
        where Objects.idParentObject IS NULL AND
            (Objects.idObject in (select Id from {0}ObjectsConflictResolution where Resolution = " + rsqs_replace + @")
             OR Objects.idObject not in (select Id from {0}ObjectsConflictResolution) and " + rqs + " = " + rsqs_replace + @")
        
    UNION ALL
    select Objects.idObject, Objects.idParentObject
        from Objects
        inner join ObjectsTree on Objects.idParentObject = ObjectsTree.idObject
        
) INSERT INTO {0}ReplacedSubobjects (idObject) 
    select distinct idObject from ObjectsTree where idParentObject is not null

").With(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), null, 
 (int)this.Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution);
                // Inserts only non-root rows, since idParentObject is not null for them, so the
                // replaced roots themselves are not listed as subobjects.
                nonQuery(qs);

                // The saved subobjects leave Objects (marked deleted in ObjectsShadow), so that the
                // subobjects of the replacing objects take their place.
                nonQuery("UPDATE ObjectsShadow SET isDeleted = 1 WHERE idObject IN (SELECT idObject FROM {0}ReplacedSubobjects);\r\nDELETE FROM Objects WHERE idObject IN (SELECT idObject FROM {0}ReplacedSubobjects)"
                    .With(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType)));
            }
        }

        /// <summary>
        /// Сохранение удаляемых подобъектов в случае EObjectConflictResolution = Delete
        /// </summary>
        void SaveDeletedSubobjects()
        {
            // idNew and idParentNew must already be filled, because the tree below is walked on
            // them.
            DEPENDS(SetDestinationKey);

            if (CONDITION(this.hasConflictResolution))
            {
                // Created as TEMP on PostgreSQL and recorded with AddWorkTable, like
                // ReplacedSubobjects.
                nonQuery(
@"
CREATE 
 
/*pg
TEMP
--*/

TABLE {0}DeletedSubobjects (idObject INT NOT NULL)".With(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType)));
                Parent.AddWorkTable(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType) + "DeletedSubobjects");

                // Unlike SaveReplacedSubobjects, this walks the staged tree through
                // idNew/idParentNew, starting from staged roots resolved as Delete (explicitly, or
                // by a default of Delete in {2}). It stores their descendants, excluding the
                // roots. No rows are deleted here.
                string qs =
(@"
WITH 

/*pg
RECURSIVE
--*/

ObjectsTree (idObject, idParentObject) AS (
    select {0}Objects.idNew, {0}Objects.idParentNew
        from {0}Objects 
        where {0}Objects.idParentNew IS NULL 
         AND ({0}Objects.idNew in (select Id from {0}ObjectsConflictResolution where Resolution = " + ((int)EObjectConflictResolution.Delete).ToString() + @")
              OR {0}Objects.idNew not in (select Id from {0}ObjectsConflictResolution) and {2} = " + ((int)EObjectConflictResolution.Delete).ToString() + @")
        
    UNION ALL
    select {0}Objects.idNew, {0}Objects.idParentNew
        from {0}Objects
        inner join ObjectsTree on {0}Objects.idParentNew = ObjectsTree.idObject
        
) INSERT INTO {0}DeletedSubobjects (idObject) 
    select distinct idObject from ObjectsTree where idParentObject is not null

").With(this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), null, (int)this.Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution);
                nonQuery(qs);
            }
        }

        /// <summary>
        /// Удаление в таблице DestinationTableName записей, имеющих связи с конфликтующими записями 
        /// </summary>
        void DeleteExistingConflictRelatedRecords()
        {
            // DeleteProjectOptionsConflicts comes first so that its resolution rows exist before
            // conflict-related rows are chosen.
            DEPENDS(ClassifyTable, DeleteProjectOptionsConflicts);
            
            // Applies only to tables without identity that carry foreign keys, excluding vertical
            // object parameter tables.
            if (CONDITION(() => TableClass == ETableClass.IdentitylessForeignkeyful && !IsVerticalObjectParametersTable()))
            {
                DEPENDS(RecordModifiedObjects, DeleteExistingObjectConflictRelatedRecords, DeleteExistingFileConflictRelatedRecords, DeleteExistingParamDefsConflictRelatedRecords);
            }
        }

        void DeleteExistingObjectConflictRelatedRecords()
        {
            // ForeignKeys comes from MakeForeignKeyList and the staged idNew from
            // SetDestinationKey.
            this.DEPENDS(MakeForeignKeyList, RecordModifiedObjects, SetDestinationKey);
            if (CONDITION(() => ForeignKeys.Any(fk => fk.XForeignTable.name() == ImportTableBuild.OBJECTS_TABLE_NAME) && this.hasConflictResolution()))
            {
                // Single needs exactly one foreign key to Objects; a table with two such
                // references makes it throw.
                string colObjRef = ForeignKeys.Single(fk => fk.XForeignTable.name() == ImportTableBuild.OBJECTS_TABLE_NAME).XColumn.name();
                // Deletes destination rows whose object reference points at a staged object with
                // an identity conflict that is resolved as Replace, either explicitly or by
                // default. The rows of the replacing object can then be inserted. On SQL Server
                // this is DELETE ... FROM t P JOIN; on PostgreSQL it is DELETE FROM t Q USING t P
                // with the Q = P match. Placeholders {3} and {4} are not in the template.
                string qs =
(@"
DELETE FROM {1}

    /*pg
    Q 
    --*/

    --/*ms
    FROM 
    --*/

    /*pg
    USING 
    --*/

    {1} P

        INNER JOIN {0}Objects ON P.{5} = {0}Objects.idNew
        WHERE {0}Objects.is_identity_conflict = 1
        AND (P.{5} IN (SELECT Id FROM {0}ObjectsConflictResolution WHERE Resolution IN (" + ((int)EObjectConflictResolution.Replace).ToString() + @"))
             OR (P.{5} not IN (SELECT Id FROM {0}ObjectsConflictResolution)
                 AND {2} IN (" + ((int)EObjectConflictResolution.Replace).ToString() + @")))
        /*pg
        AND Q.{5} = P.{5}
        --*/

").With(
 this.Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
 DestinationTableName,
 (int)this.Parent.ImportConflictResolution.DefaultObjectConflictResolution.ObjectConflictResolution, //2
 null,
 null,
 colObjRef
            );

                // DeletedRows keeps the affected row count.
                DeletedRows = nonQuery(qs);
            }
        }

        void DeleteExistingFileConflictRelatedRecords()
        {
        }

        /// <summary>
        /// Добавление идентификаторов проекта в ObjectsConflictResolution
        /// </summary>
        void DeleteProjectOptionsConflicts()
        {

            // Acts only on the Objects table, and only when a resolution with ProjectOptionsUID is
            // given.
            if (CONDITION(() => Parent.ImportConflictResolution != null))
            {
                var selectedOptions = Parent.ImportConflictResolution.ProjectOptionsUID;

                if (CONDITION(() => selectedOptions != null && this.DestinationTableName == ImportTableBuild.OBJECTS_TABLE_NAME)
                    )
                {
                    // Each statement below substitutes the selected UID in quotes and runs on
                    // Parent.Command.
                    var stage = Parent.iparams.Stage(Parent.Parent.connDestination.ServerType);

                    @"
UPDATE {0}Objects SET is_identity_conflict = 1 WHERE UID <> '{1}' AND UID in (select ObjectUID from {0}ProjectOptionsConflicts);
UPDATE ObjectsShadow set isDeleted = 1 where UID <> '{1}' AND UID in (select ObjectUID from {0}ProjectOptionsConflicts);  
"

                    .With(stage, selectedOptions.Value).NonQuery(Parent.Command);

                    @"
INSERT INTO {0}ObjectsConflictResolution (Id, Resolution, ParameterResolution)
    SELECT Q.idNew, {1}, {2} 
        from {0}ProjectOptionsConflicts P
        inner join {0}Objects Q on P.ObjectUID = Q.UID
        where P.Source = 1 AND Q.UID = '{3}'".With(
                    stage, (int)EObjectConflictResolution.Replace, (int)EParameterConflictResolution.ReplaceAll, selectedOptions.Value).NonQuery(Parent.Command);

                    @"
INSERT INTO {0}ObjectsConflictResolution (Id, Resolution, ParameterResolution)
    SELECT Q.idNew, {1}, {2} 
        from {0}ProjectOptionsConflicts P
        inner join {0}Objects Q on P.ObjectUID = Q.UID
        where P.Source = 1 AND Q.UID <> '{3}'".With(
                    stage, (int)EObjectConflictResolution.Delete, (int)EObjectConflictResolution.Delete, selectedOptions.Value).NonQuery(Parent.Command);
                }
            }

        }
        void DeleteExistingParamDefsConflictRelatedRecords()
        {
        }
        /// <summary>
        /// Удаление существующих параметров объектов и файлов, которые будут заменены в результате разрешения конфликтов
        /// </summary>
        void DeleteExistingParameters()
        {
            // Runs only for vertical parameter tables, and only when a conflict resolution is
            // present.
            if (CONDITION(() => IsVerticalParametersTable() && Parent.ImportConflictResolution != null))
            {
                DEPENDS(DeleteObjectsExistingParameters, DeleteFilesExistingParameters);
            }
        }
        void DeleteObjectsExistingParameters()
        {
           // ParametersParentTable is filled by GetParametersParentTable.
           DEPENDS(GetParametersParentTable, SetDestinationKey);
              if (CONDITION(() => ParametersParentTable == OBJECTS_TABLE_NAME))
            {

                string qs =
 @"
DELETE FROM {1}
    /*pg
    Q
    --*/
    
    --/*ms
    FROM 
    --*/

    /*pg
    USING 
    --*/
    
    {1} P
        INNER JOIN {0}Objects ON P.idObject = {0}Objects.idNew
        WHERE {0}Objects.is_identity_conflict = 1
        AND (P.idObject IN (SELECT Id FROM {0}ObjectsConflictResolution WHERE ParameterResolution IN ({3} /*ReplaceAll*/))
             OR (P.idObject not IN (SELECT Id FROM {0}ObjectsConflictResolution)
                 AND {2} IN ({3} /*ReplaceAll*/)))
        /*pg
        AND Q.idObject = P.idObject
        --*/
"

            .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
            DestinationTableName,
            (int)Parent.ImportConflictResolution.DefaultObjectConflictResolution.ParameterConflictResolution,
            (int)EParameterConflictResolution.ReplaceRequired,
            null
            );

                // The count replaces whatever DeletedRows held before.
                DeletedRows = this.nonQuery(qs);
            }
        }

        void DeleteFilesExistingParameters()
        {

            // Mirrors DeleteObjectsExistingParameters for files, using idFile, the staged Files
            // table and FilesConflictResolution.
            DEPENDS(GetParametersParentTable, SetDestinationKey);
            if (CONDITION(() => ParametersParentTable == FILES_TABLE_NAME))
            {

                // {2} is the default file parameter resolution and {3} is ReplaceRequired, the
                // same as in the object variant.
                string qs =
 @"
DELETE FROM {1}
    /*pg
    Q
    --*/
    
    --/*ms
    FROM 
    --*/

    /*pg
    USING 
    --*/
    
    {1} P
        INNER JOIN {0}Files ON P.idFile = {0}Files.idNew
        WHERE {0}Files.is_identity_conflict = 1
        AND (P.idFile IN (SELECT Id FROM {0}FilesConflictResolution WHERE ParameterResolution IN ({3} /*ReplaceAll*/))
             OR (P.idFile not IN (SELECT Id FROM {0}FilesConflictResolution)
                 AND {2} IN ({3} /*ReplaceAll*/)))
        /*pg
        AND Q.idFile = P.idFile
        --*/
"

            .With(Parent.iparams.Stage(Parent.Parent.connDestination.ServerType),
            DestinationTableName,
            (int)Parent.ImportConflictResolution.DefaultFileConflictResolution.ParameterConflictResolution,
            (int)EParameterConflictResolution.ReplaceRequired,
            null
            );

                DeletedRows = this.nonQuery(qs);
            }
        }

        /// <summary>
        /// The parent is the first table referenced by this table's columns whose definition in the
        /// exchange XML has a non-empty replace attribute.
        /// </summary>
        void GetParametersParentTable()
        {
            if (this.CONDITION(IsVerticalParametersTable))
            {
                var refTables = XTable.XPathSelectElements("column[@references]").Select(xc => xc.Str("references")).ToArray();
                // First throws when no referenced table qualifies.
                var parentTable = refTables.Select(t => Parent.xExchange.XPathSelectElement("/tables/table[@name='{0}']".With(t)))
                    .Where(xt => xt.Str("replace") != "").Select(xt => xt.name()).First()
                    ;
                this.ParametersParentTable = parentTable;
            }
        }


        /// <summary>
        /// Runs for ParamTables after InsertData has filled its staging table. It appends each
        /// id/name pair to Parent.SourceParamTableInfo.
        /// </summary>
        void LoadSourceParamTableInfo()
        {
            if (CONDITION(() => DestinationTableName == "ParamTables"))
            {
                DEPENDS(InsertData);

                Parent.SourceParamTableInfo.AddRange(
                 "SELECT idParamTable, TableName FROM {0}".With(this.StagingTableName)
                    .ToEnumerable<ParamTableInfo>(
                    Parent.Command,
                 row => new ParamTableInfo
                  {
                      Id = row.GetInt32(0),
                      Name = row.GetString(1)
                  })
                  .ToList()
                    );
            } 
        }
        /// <summary>
        /// For ParamDefs, reads each known parameter table's column names and type ids from the
        /// staged ParamDefs. Note the argument order: {0} is the table id and {1} the prefix.
        /// </summary>
        void LoadSourceParamTableColumns()
        {
            if (CONDITION(() => DestinationTableName == "ParamDefs"))
            {
                DEPENDS(LoadSourceParamTableInfo);

                foreach (var spt in Parent.SourceParamTableInfo)
                {
                    spt.Columns = 
                     "SELECT Name, idType FROM {1}ParamDefs where idParamTable = {0}".With(spt.Id, Parent.iparams.Stage(Parent.Parent.connDestination.ServerType))
                        .ToEnumerable<ParamTableColumn>(
                        Parent.Command,
                     row => new ParamTableColumn
                      {
                          Name = row.GetString(0),
                          idType = row.GetInt32(1),
                      })
                      .ToList()
                        ;

                    
                }

            } 
        }

        /// <summary>
        /// Each fragment begins with its operator and has no column. For example, idTypeInclude
        /// "1,2" alone yields "IN (1,2)", which becomes a condition only once a column expression
        /// is placed before it.
        /// </summary>
        void MakeParamTypeFilter()
        {
            if (CONDITION(IsVerticalParametersTable))
            {
                List<string> filter = new List<string>();
                if (XTable.Str("idTypeInclude") != "")
                    filter.Add("IN ({0})".With(XTable.Str("idTypeInclude")));
                

                if (XTable.Str("idTypeExclude") != "")
                    filter.Add("NOT IN ({0})".With(XTable.Str("idTypeExclude")));

                this.ParamTypeFilter = filter.JoinWithAnd();

            }
        }

        /// <summary>
        /// Both builders are named here. Each has an opposite CONDITION on
        /// IsVerticalParametersTable, so only one of them builds anything for a given table.
        /// </summary>
        void MakeSelectFromStagingTable()
        {
            DEPENDS(MakeSelectFromNonParametersStagingTable, MakeSelectFromParametersStagingTable);
        }

        /// <summary>
        /// The builder that matches TableClass does the work; the others are expected to fall
        /// through their own conditions.
        /// </summary>
        void MakeSelectFromNonParametersStagingTable()
        {
            if (CONDITION(() => !IsVerticalParametersTable()))
            {
                DEPENDS(
                    FailTableClass,
                    MakeSelectFromIdentityStagingTable,
                    MakeSelectFromIdentitylessForeignkeylessStagingTable,
                    MakeSelectFromIdentitylessForeignkeyfulStagingTable,
                    MakeSelectFromMinorStagingTable
                  );
            }
        }

        /// <summary>
        /// The source columns and the per-source selects must be ready before the parameter query
        /// is assembled.
        /// </summary>
        void MakeSelectFromParametersStagingTable()
        {
            if (CONDITION(IsVerticalParametersTable))
            {
                DEPENDS(AddSelectVerticalToVerticalParameters, AddSelectHorizontalToVerticalParameters, GetSourceColumnInfo);
              
                    // Any destination name starting with "File" is handled against
                    // FilesConflictResolution and its file defaults.
                    var isFile = DestinationTableName.StartsWith("File");

                // These are the source columns mapped onto this table's reference columns; they
                // form the match used by NOT EXISTS below.
                var referencedColumns =
                    from c in SourceColumns
                    join fk in XReferenceColumns on c.Mapping.TargetName equals fk.name()
                    select c
                    ;


                // The doubled braces survive this With as "{0}", which is later filled with the
                // column list. The union of the staging selects is left-joined to the conflict
                // resolution table on its C0001 column.
                var minsel1 = 
@"
SELECT {{0}} FROM (
        {0}
    ) T

  LEFT JOIN {1}{2} CR on CR.Id = T.C0001

"
        .With(SelectFromStagingTablesQueries.JoinWith("\r\n\t\t UNION \r\n".Inf()), Parent.iparams.Stage(Parent.Parent.connDestination.ServerType), isFile?"FilesConflictResolution":"ObjectsConflictResolution");

                 // With binds only to the parenthesized WHERE text, so minsel1 keeps its {0}. The
                 // filter keeps rows that have no matching destination row. They must also be
                 // explicitly Replace with a parameter resolution of AddKeep, ReplaceAll or
                 // ReplaceRequired, or unresolved with the default among those three. AddKeep is
                 // the default when no conflict resolution exists.
                 SelectQuery[0, 0] = minsel1 + 
(@"  WHERE NOT EXISTS (
        SELECT 1 FROM {0} W WHERE {1})
      AND (
        (CR.Resolution = " + ((int)EObjectConflictResolution.Replace).ToString() + @" AND CR.ParameterResolution IN ({4}, {5}, {6}))
            OR
        (CR.Resolution IS NULL AND {3} IN ({4}, {5}, {6}))
      )
")
                        .With(DestinationTableName, referencedColumns.Select(fk => "W.{0} = T.{1}".With(fk.Mapping.TargetName, fk.Alias)).JoinWithAnd(), null,
                            (int)(Parent.ImportConflictResolution == null ? EParameterConflictResolution.AddKeep : 
                            (isFile ? this.Parent.ImportConflictResolution.DefaultFileConflictResolution : this.Parent.ImportConflictResolution.DefaultObjectConflictResolution).ParameterConflictResolution),
                            (int)EParameterConflictResolution.AddKeep, (int)EParameterConflictResolution.ReplaceAll, (int)EParameterConflictResolution.ReplaceRequired

                        );


                // Gives the column list for the {0} left in each template, e.g. aliases C0001 and
                // C0002 give "SELECT C0001, C0002 FROM (".
                string dstCols = SourceColumns.Select(c => c.Alias).JoinWithComma(true);

                // The second index 0 holds the template with the column placeholder, and 1 holds
                // the finished query.
                SelectQuery[0, 1] = SelectQuery[0, 0].With(dstCols);



                // The row at first index 1 is the same select without the conflict filter.
                SelectQuery[1, 0] = minsel1;
                SelectQuery[1, 1] = SelectQuery[1, 0].With(dstCols);


            }
        }

        internal void GetSourceColumnInfo()
        {
            // Source columns are built only after the skip decision and the destination keys are
            // known.
            DEPENDS(GetSkip, SetDestinationKey);
            if (CONDITION(() => !Skipped()))
            {
                DEPENDS(GetPrimaryKeyColumns, GetReferenceColumns, GetColumnMapping);

                // Each mapping is ordered by columnOrdering. Its key column may be swapped by
                // substituteKeyColumn, and the aliased name is built from the substituted name.
                SourceColumns =
                    ColumnMapping.Values.OrderBy(columnOrdering).Select(cm =>

                        new SourceColumnInfo
                        {
                            Mapping = cm,
                            Name = substituteKeyColumn(cm),
                            Alias = srcColumnAlias(cm),
                            AliasedName = aliasedSrcColumn(substituteKeyColumn(cm), cm)
                        }

                        ).ToList();
            }

        }
    }
}
