/*
 * Creates or reconfigures a parameter table in the database, then regenerates the change-logging
 * triggers on it, as steps of an NBuild.Build. Start lists ReconfigureStorage and
 * UpdateLoggingTriggers through DEPENDS. Reconfiguration creates or updates the table definition
 * and re-adds one column per entry of paramDefIds with change logging switched off, then calls
 * back to the host. The trigger work reads the table's parameter definitions into paramInfo,
 * composes insert, delete and update trigger scripts into TriggerCreationScripts, drops the old
 * triggers and runs each script. The scripts carry SQL Server and PostgreSQL text side by side,
 * and runScript adapts variable names for PostgreSQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SyleVik
{
	/// <summary>
	/// Its state lives in public fields that the caller fills before Start: the table name, caption
	/// and id, the database context, the command factory and the parameter definition ids.
	/// </summary>
	public class ParameterStorageBuild : NBuild.Build
	{
		/// <summary>
		/// The name is used for the table definition and, with the prefixes tr_, tri_ and trd_, for
		/// the trigger names. The caption is sent on both create and update.
		/// </summary>
		public string ParamTableName, ParamTableCaption;
		/// <summary>
		/// Zero means there is no table definition yet. CreateParamTable then creates one and
		/// writes the returned id here, and UpdateParamTable runs only for a nonzero id.
		/// GetParamInfo reads ParamDefs by this id.
		/// </summary>
		public int idParamTable;
		public DbContext library;
		/// <summary>
		/// This command factory is handed to ChangeLog, to the query in GetParamInfo, to the
		/// trigger drops and to runScript.
		/// </summary>
		public DMakeDbCommandInfo makeCommand;
		/// <summary>
		/// Null skips the whole body of ReconfigureStorage. Otherwise each id becomes one column
		/// through spAddParameterColumn, in array order. An empty array still applies changes,
		/// which leaves the table with no columns.
		/// </summary>
		public int[] paramDefIds;

		/// <summary>
		/// These host callbacks are called by ReconfigureStorage. The values returned by
		/// makeExchange and querySchemas are discarded, and rebuildFolders runs only after the
		/// table changes are applied.
		/// </summary>
		private readonly Func<XElement> makeExchange;
		private readonly Func<IList<XElement>> querySchemas;
		private readonly Action rebuildFolders;

		/// <summary>
		/// GetParamInfo fills this and all three compose steps read it. It stays null until
		/// GetParamInfo has run, so composing any earlier would throw.
		/// </summary>
		private List<ParamInfo> paramInfo;

		public ParameterStorageBuild(Func<XElement> makeExchange, Func<IList<XElement>> querySchemas, Action rebuildFolders)
		{
			this.makeExchange = makeExchange;
			this.querySchemas = querySchemas;
			this.rebuildFolders = rebuildFolders;
		}

		public void Start()
		{
			// UpdateLoggingTriggers also lists ReconfigureStorage among its own dependencies.
			DEPENDS(
				ReconfigureStorage,
				UpdateLoggingTriggers);
		}

		private void ReconfigureStorage()
		{
			// With no definition ids there is nothing to rebuild, so the table definition, the
			// callbacks and the column work are all left alone.
			if (CONDITION(() => paramDefIds != null))
			{
				// The table definition steps come before any column work. When idParamTable is 0 a
				// table is created; otherwise the caption is updated and every existing column is
				// removed, so the loop below rebuilds the column set from paramDefIds alone.
				DEPENDS(
					CreateParamTable,
					UpdateParamTable);
			
				makeExchange();
				querySchemas();

				// Change logging is off while columns are rebuilt and is switched back on in the
				// finally block, so a failing stored procedure or callback still leaves logging
				// enabled.
				ChangeLog.EnableChangeLog(false, library.ServerType, makeCommand);
				try
				{
					foreach (int n in paramDefIds)
						library.SP(DataExtensions.DefaultTimeout).spAddParameterColumn(idTable: idParamTable, idParamDef: n);

					// Changes are applied once, after all the columns have been added, not once
					// per column.
					library.SP(DataExtensions.DefaultTimeout).spApplyParamTableChanges(idTable: idParamTable);

					rebuildFolders();
				}
				finally
				{
					ChangeLog.EnableChangeLog(true, library.ServerType, makeCommand);
				}
			}
		}

		private void CreateParamTable()
		{
			// The new id comes back as the idTable output parameter, and Out(ref ...) copies it
			// into idParamTable.
			if (CONDITION(() => idParamTable == 0))
				library.SPOut(DataExtensions.DefaultTimeout).spCreateParamTableDef(tableName: ParamTableName, tableCaption: ParamTableCaption).idTable.Out(ref idParamTable);
		}

		private void UpdateParamTable()
		{
			if (CONDITION(() => idParamTable != 0))
			{
				library.SP(DataExtensions.DefaultTimeout).spUpdateParamTableDef(idTable: idParamTable, tableCaption: ParamTableCaption);
				// Removing every column is what lets ReconfigureStorage re-add exactly the ids in
				// paramDefIds. Any column whose id is no longer listed is gone afterwards.
				library.SP(DataExtensions.DefaultTimeout).spRemoveAllParamColumns(idTable: idParamTable);
			}
		}

		public void UpdateLoggingTriggers()
		{
			// When ChangeLog.DisableChangeLog is set, no triggers are dropped, composed or run.
			if(CONDITION(() => !ChangeLog.DisableChangeLog))
			{
				// GetParamInfo has to precede the compose steps, which iterate paramInfo. Both the
				// T-SQL and the PostgreSQL text use a plain create trigger, which fails on an
				// existing name, so the drops of tr_, tri_ and trd_ must be done before the
				// scripts below run.
				DEPENDS(
					ReconfigureStorage,
					GetParamInfo,
					ComposeLoggingTriggerI,
					ComposeLoggingTriggerD,
					ComposeLoggingTriggerU,
					DropLoggingTriggers);

				// Scripts run in the order the compose steps added them.
				TriggerCreationScripts.Iter(runScript);
			}
		}
		
		private void GetParamInfo()
		{
			// UndoColumnName picks the UndoParameters value column for each parameter by type:
			// idType 2 or 18 gives Value_INT, 3 or 19 gives Value_DBL, and any other gives
			// Value_STR. For example, a definition with idType 18 yields Value_INT, which becomes
			// {2} in the delete and update undo inserts.
			string s = @"
select Name,
        case idType 
            when 2 then 'Value_INT'
            when 18 then 'Value_INT'
            when 3 then 'Value_DBL'
            when 19 then 'Value_DBL'
            else 'Value_STR'
        end as UndoColumnName 
        from ParamDefs where idParamTable = {0}".With(idParamTable);
			// ToList keeps one snapshot, which each compose step enumerates again. An empty result
			// still composes triggers, but with only their headers and footers.
			paramInfo = s.ToEnumerable(makeCommand, row =>
				new ParamInfo(){ParamName = row.GetString(0), UndoColumnName = row.GetString(1)}).ToList();
		}

		private void DropLoggingTriggers()
		{
			// The three prefixes match the names the compose steps create: tr_ for update, tri_
			// for insert and trd_ for delete.
			ParamTableName.DropTriggerIfExists("tr_" + ParamTableName, makeCommand);
			ParamTableName.DropTriggerIfExists("tri_" + ParamTableName, makeCommand);
			ParamTableName.DropTriggerIfExists("trd_" + ParamTableName, makeCommand);
		}

		/// <summary>
		/// Scripts are appended by the compose steps and executed by UpdateLoggingTriggers through
		/// runScript.
		/// </summary>
		private readonly List<string> TriggerCreationScripts = new List<string>();

		/// <summary>
		/// Builds the after-insert trigger, which writes one ChangeLog row with operation 'I' per
		/// parameter, only for inserted rows whose defined column is set.
		/// </summary>
		private void ComposeLoggingTriggerI()
		{
			var sb = new StringBuilder(@"
--/*ms
CREATE TRIGGER dbo.tri_{0} ON dbo.{0} AFTER INSERT as
    begin
        if(Context_Info()=0xC0DE)
        return;

    declare @now datetime
    declare @idUser int
  
    select @now = dbo.fnObjectNewDate();
    exec dbo.spGetCurrentUser @idUser output;

--*/
/*pg
create or replace function tfi_{0}() returns trigger as $$
    declare now timestamp with time zone;
    declare idUser int;
    begin

    if not IsChangeLogEnabled() then
        return null;
        end if;

    now := fnObjectNewDate();
    idUser := spGetCurrentUser();

--*/

  
    
  ".With(ParamTableName));

			// Format arguments: {0} is the parameter name and {1} the table name. {2} is the
			// column HParam.MakeDefined gives for the parameter, used as the filter. {3} is the
			// column HParam.MakeParamName gives, which supplies NewValue.
			foreach (ParamInfo pi in paramInfo)
			{
				// SQL Server reads the new rows from INSERTED and PostgreSQL reads the single new
				// row through (select NEW.*). Both join ObjectsShadow on idObject so that the
				// object's UID is logged.
				sb.AppendFormat(@"


    /************************ {0} *************************/

    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

        (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, NewValue)
        select @now, @idUser, 'I', O.UID, 1, '{1}', '{0}', INS.{3}
            from
                --/*ms
                INSERTED --*/
                /*pg
                (select NEW.*) --*/
                INS
            inner join ObjectsShadow O on INS.idObject = O.idObject
            where INS.{2} = 
                --/*ms
                1 --*/
                /*pg
                true  --*/
                ;
", pi.ParamName, ParamTableName, HParam.MakeDefined(pi.ParamName), HParam.MakeParamName(pi.ParamName));
			}

			// On SQL Server, 'end;' closes the trigger body. On PostgreSQL it closes the function,
			// which returns null, is given to cadlib_user_role and is bound for each row as the
			// after-insert trigger tri_ plus the table name.
			sb.AppendFormat(@"
    /*pg 
    return null; 
    --*/

    end;

/*pg
$$ language plpgsql;

alter function tfi_{0}() owner to cadlib_user_role;

create trigger tri_{0} after insert on {0} for each row execute procedure tfi_{0}();

--*/
", ParamTableName);

			TriggerCreationScripts.Add(sb.ToString());
		}

		/// <summary>
		/// Builds the after-delete trigger. For each parameter it writes a 'D' ChangeLog row with
		/// the old value, then copies the deleted value and comment into UndoParameters.
		/// </summary>
		private void ComposeLoggingTriggerD()
		{
				// Both headers return when IsChangeLogEnabled reports logging off. They also fetch
				// the undo group that fills nGroup below.
				var sb = new StringBuilder(@"
--/*ms
CREATE TRIGGER trd_{0} ON dbo.{0} AFTER DELETE as
    begin

    declare @now datetime
    declare @idUser int
    declare @v_nGroup int
    declare @v_DeletedObjectsExists bit;
    declare @changeLogEnabled bit;

    exec dbo.IsChangeLogEnabled @changeLogEnabled output;
    
    if @changeLogEnabled = 0
        return;

    select @now = dbo.fnObjectNewDate();
    exec dbo.spGetCurrentUser @idUser output;
    exec spGetUndoGroup @v_nGroup output;
--*/

/*pg
create or replace function tfd_{0}() returns trigger as $$
    declare now timestamp with time zone;
    declare idUser int;
    declare v_nGroup int;
    declare v_DeletedObjectsExists bool;
    begin


    if not IsChangeLogEnabled() then
        return null;
        end if;

    now := fnObjectNewDate();
    idUser := spGetCurrentUser();
    v_nGroup := spGetUndoGroup();
--*/


    
  ".With(ParamTableName));

			// Here {2} is the UndoColumnName from GetParamInfo, {3} the defined column, {4} the
			// comment column and {5} the value column, the last three from HParam.
			foreach (ParamInfo pi in paramInfo)
			{
				// The undo insert runs only when fnUndoLogDisabled() is false. Its two branches
				// insert the same rows and differ only in whether UndoParameters is
				// schema-qualified; which one runs depends on whether the temp table
				// DeletedObjects exists.
				sb.AppendFormat(@"

    /************************ {0} *************************/

    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

       (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue)
            select @now, @idUser, 'D', O.UID, 1, '{1}', '{0}', DEL.{5}
                from 
                    --/*ms
                    DELETED --*/
                    /*pg
                    (select OLD.*) --*/
                        DEL

                inner join ObjectsShadow O on DEL.idObject = O.idObject
                where DEL.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/
                    ;


    -- запомнить удалённые параметры

    --/*ms
    if dbo.fnUndoLogDisabled() = 0
        begin
        exec dbo.spTestTempTableExists 'DeletedObjects', @v_DeletedObjectsExists output;
        if @v_DeletedObjectsExists = 1
    --*/

    /*pg
    if fnUndoLogDisabled() = false then
        v_DeletedObjectsExists := spTestTempTableExists('DeletedObjects');
        if v_DeletedObjectsExists then
    --*/
            insert into UndoParameters (ParamDefName, ObjectUID, {2}, Comment, nGroup) 
                select '{0}', O.UID, DEL.{5}, DEL.{4}, @v_nGroup
                    from 
                        --/*ms
                        DELETED --*/
                        /*pg
                        (select OLD.*) --*/
                            DEL
                    inner join ObjectsShadow O on DEL.idObject = O.idObject
                    where DEL.{3} = 
                        --/*ms
                        1 --*/
                        /*pg
                        true  --*/
                        ;
        else
            insert into 
                --/*ms
                dbo --*/
                /*pg
                public --*/
                .UndoParameters (ParamDefName, ObjectUID, {2}, Comment, nGroup)
                select '{0}', O.UID, DEL.{5}, DEL.{4}, @v_nGroup
                    from 
                        --/*ms
                        DELETED --*/
                        /*pg
                        (select OLD.*) --*/
                            DEL
                    inner join ObjectsShadow O on DEL.idObject = O.idObject
                    where DEL.{3} = 
                        --/*ms
                        1 --*/
                        /*pg
                        true  --*/
                        ;
            /*pg
            end if; --*/

        end 
        /*pg
        if --*/
        ;
", pi.ParamName, ParamTableName, pi.UndoColumnName,
				HParam.MakeDefined(pi.ParamName), HParam.MakeComment(pi.ParamName), HParam.MakeParamName(pi.ParamName));
			}

			// The PostgreSQL part wraps the body as function tfd_ plus the table name and binds it
			// as the row-level after-delete trigger trd_ plus the table name.
			sb.AppendFormat(@"
    /*pg 
    return null; 
    --*/

    end;

/*pg
$$ language plpgsql;

alter function tfd_{0}() owner to cadlib_user_role;

create trigger trd_{0} after delete on {0} for each row execute procedure tfd_{0}();

--*/
", ParamTableName);

			TriggerCreationScripts.Add(sb.ToString());
		}
		/// <summary>
		/// Builds the after-update trigger. For each parameter it can log an insert, delete, value
		/// change or comment change, and it saves parameters that became undefined into
		/// UndoParameters.
		/// </summary>
		private void ComposeLoggingTriggerU()
		{
			var sb = new StringBuilder(@"
--/*ms
CREATE TRIGGER dbo.tr_{0} ON dbo.{0} AFTER UPDATE as
    begin
    
    declare @now datetime;
    declare @idUser int;
    declare @v_nGroup int;
    declare @v_DeletedObjectsExists bit;
    
    exec spGetUndoGroup @v_nGroup output;
    select @now = dbo.fnObjectNewDate();
    exec dbo.spGetCurrentUser @idUser output;
--*/

/*pg
create or replace function public.tf_{0}() returns trigger as $$
    declare now timestamp with time zone;
    declare idUser int;
    declare v_nGroup int;
    declare v_DeletedObjectsExists bool;
    begin

    v_nGroup := spGetUndoGroup();
    now := fnObjectNewDate();
    idUser := spGetCurrentUser();
--*/    
  ".With(ParamTableName));

			// Before and after images are paired by idObject, and the defined column decides the
			// case. Going 0 to 1 logs 'I'. Going 1 to 0 logs 'D' and copies the old value and
			// comment to UndoParameters. Staying at 1 logs 'U' with ChangeType 1 when the value
			// changed, and another 'U' with ChangeType 2 when the comment changed.
			foreach (ParamInfo pi in paramInfo)
			{
				// The extra null clauses catch changes that <> alone misses. With an old value of
				// 5 and a new value of null, <> is unknown, but 'INS is null and DEL is not null'
				// is true, so the change is logged. On SQL Server the undo block also requires
				// @v_nGroup to be non-null.
				sb.Append(@"

    /************************ {0} *************************/

    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

        (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue)
        select @now, @idUser, 'I', O.UID, 1, '{1}', '{0}', DEL.{5}, INS.{5}
            from 
                --/*ms
                INSERTED 
                --*/
                /*pg
                (select NEW.*)
                --*/
                    INS
            inner join 
                --/*ms
                DELETED 
                --*/
                /*pg
                (select OLD.*)
                --*/
                    DEL on INS.idObject = DEL.idObject

            inner join ObjectsShadow O on INS.idObject = O.idObject
            where INS.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/
                and DEL.{3} = 
                    --/*ms
                    0 --*/
                    /*pg
                    false --*/
                ;

    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

        (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue)
        select @now, @idUser, 'D', O.UID, 1, '{1}', '{0}', DEL.{5}, INS.{5}
            from 
                --/*ms
                INSERTED 
                --*/
                /*pg
                (select NEW.*)
                --*/
                    INS
            inner join 
                --/*ms
                DELETED 
                --*/
                /*pg
                (select OLD.*)
                --*/
                    DEL on INS.idObject = DEL.idObject
            inner join ObjectsShadow O on INS.idObject = O.idObject
            where INS.{3} = 
                    --/*ms
                    0 --*/
                    /*pg
                    false --*/
                and DEL.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/
                ;

    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

        (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue)
        select @now, @idUser, 'U', O.UID, 1, '{1}', '{0}', DEL.{5}, INS.{5}
            from 
                --/*ms
                INSERTED 
                --*/
                /*pg
                (select NEW.*)
                --*/
                    INS
            inner join 
                --/*ms
                DELETED 
                --*/
                /*pg
                (select OLD.*)
                --*/
                    DEL on INS.idObject = DEL.idObject
            inner join ObjectsShadow O on INS.idObject = O.idObject
            where INS.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/
                and DEL.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/

                and (INS.{5} <> DEL.{5} or
                        INS.{5} is null and DEL.{5} is not null or
                        INS.{5} is not null and DEL.{5} is null)
               ;         
                
    insert into 

        --/*ms
        dbo
        --*/

        /*pg
        public
        --*/

        .ChangeLog 

        (dtTimeStamp, idUser, Operation, ObjectUID, ChangeType, TableName, ColumnName, OldValue, NewValue)
        select @now, @idUser, 'U', O.UID, 2, '{1}', '{0}', DEL.{4}, INS.{4}
            from 
                --/*ms
                INSERTED 
                --*/
                /*pg
                (select NEW.*)
                --*/
                    INS
            inner join 
                --/*ms
                DELETED 
                --*/
                /*pg
                (select OLD.*)
                --*/
                    DEL on INS.idObject = DEL.idObject
            inner join ObjectsShadow O on INS.idObject = O.idObject
            where INS.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/
                and DEL.{3} = 
                    --/*ms
                    1 --*/
                    /*pg
                    true  --*/

                and (INS.{4} <> DEL.{4} or
                        INS.{4} is null and DEL.{4} is not null or
                        INS.{4} is not null and DEL.{4} is null)
                ;

    -- запомнить удалённые параметры

    --/*ms
    if dbo.fnUndoLogDisabled() = 0 AND @v_nGroup is not null
        begin
        exec dbo.spTestTempTableExists 'DeletedObjects', @v_DeletedObjectsExists output;
        if @v_DeletedObjectsExists = 1
    --*/

    /*pg
    if fnUndoLogDisabled() = false then
        v_DeletedObjectsExists := spTestTempTableExists('DeletedObjects');
        if v_DeletedObjectsExists then
    --*/

            insert into UndoParameters (ParamDefName, ObjectUID, {2}, Comment, nGroup) 
                select '{0}', O.UID, DEL.{5}, DEL.{4}, @v_nGroup
                from 
                    --/*ms
                    INSERTED 
                    --*/
                    /*pg
                    (select NEW.*)
                    --*/
                        INS
                inner join 
                    --/*ms
                    DELETED 
                    --*/
                    /*pg
                    (select OLD.*)
                    --*/
                            DEL on INS.idObject = DEL.idObject
                    inner join ObjectsShadow O on DEL.idObject = O.idObject
                    where INS.{3} = 
                            --/*ms
                            0 --*/
                            /*pg
                            false --*/
                        and DEL.{3} = 
                            --/*ms
                            1 --*/
                            /*pg
                            true  --*/
                        ;
        else
            insert into 
                --/*ms
                dbo --*/
                /*pg
                public --*/
                .UndoParameters (ParamDefName, ObjectUID, {2}, Comment, nGroup)
                select '{0}', O.UID, DEL.{5}, DEL.{4}, @v_nGroup
                    from 
                        --/*ms
                        INSERTED 
                        --*/
                        /*pg
                        (select NEW.*)
                        --*/
                            INS
                    inner join 
                        --/*ms
                        DELETED 
                        --*/
                        /*pg
                        (select OLD.*)
                        --*/
                            DEL on INS.idObject = DEL.idObject
                    inner join ObjectsShadow O on DEL.idObject = O.idObject
                    where INS.{3} = 
                            --/*ms
                            0 --*/
                            /*pg
                            false --*/
                        and DEL.{3} = 
                            --/*ms
                            1 --*/
                            /*pg
                            true  --*/
                        ;
            /*pg
            end if; --*/
        end 
        /*pg
        if --*/
        ;

".With(pi.ParamName, ParamTableName, pi.UndoColumnName,
					HParam.MakeDefined(pi.ParamName), HParam.MakeComment(pi.ParamName), HParam.MakeParamName(pi.ParamName)));
			}

			// The PostgreSQL part wraps the body as function public.tf_ plus the table name and
			// binds it as the row-level after-update trigger tr_ plus the table name.
			sb.AppendFormat(@"
    /*pg 
    return null; 
    --*/

    end;

/*pg
$$ language plpgsql;

alter function tf_{0}() owner to cadlib_user_role;

create trigger tr_{0} after update on {0} for each row execute procedure tf_{0}();

--*/
", ParamTableName);

			TriggerCreationScripts.Add(sb.ToString());
		}

		/// <summary>
		/// Holds one row read from ParamDefs by GetParamInfo.
		/// </summary>
		private class ParamInfo
		{
			/// <summary>
			/// Taken from the Name column. It is written as the ChangeLog ColumnName and the
			/// UndoParameters ParamDefName, and HParam derives the trigger's column names from it.
			/// </summary>
			public string ParamName;
			/// <summary>
			/// Names the UndoParameters column that receives the old value: Value_INT, Value_DBL or
			/// Value_STR.
			/// </summary>
			public string UndoColumnName;
		}

		/// <summary>
		/// Runs one composed script as a non-query on a command from makeCommand. The text both
		/// servers share names the T-SQL variables @now, @idUser and @v_nGroup, which the
		/// PostgreSQL function bodies declare without "@".
		/// </summary>
		private void runScript(string t)
		{
			(library.ServerType == EServerType.PGSQL ? System.Text.RegularExpressions.Regex.Replace(t, @"@(now|idUser|v_nGroup)\b", "$1") : t).NonQuery(makeCommand);
		}
	}
}
