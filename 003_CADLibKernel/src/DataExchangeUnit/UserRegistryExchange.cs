using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using FLib;
using NData;
using LightweightDataAccess;
using NExtensions;

using SylaLia;

namespace CADLibKernel.DataExchangeUnit
{
	// Обмен реестра пользователей
	public class UserRegistryExchange
	{
		// Экспорт
		public static void Export(
			CADLibraryBase library,
			bool exportCatalogs,
			FileInfo output)
		{
			// The exchange is built from the library's own scripts directory and exchange info, so
			// the export follows that library's schema.
			var dx = new DataExchange(library.GetScriptsDir(), library.GetExchangeInfo());

			// User groups and users are always exported; folders (the user catalogs) are appended
			// only when exportCatalogs is true, otherwise an empty array is concatenated.
			var exportParams = new ExportParameters 
			{
				TableGroups = 
					new [] { 
						eTableGroup.user_groups,
						eTableGroup.users
					}
					.Concat(exportCatalogs ? new [] { eTableGroup.folders } : Empty<eTableGroup>.Array)
					.ToArray(),
				ExcludeFromFileColumns = true
			};

			// The progress callback ignores every report, so the export runs without progress
			// feedback.
			dx.ExportEntireDatabaseToCDE(
				library.Connection,
				new DMakeDbCommandInfo(library.Command), 
				output.FullName, 
				exportParams, 
				(p, value) => {});
		}

		// Импорт из csv
		// columnMap: 
		//    ключ - имя таблицы/столбца БД, значение - номер столбца в csv
		public static void ImportCsv(
			CADLibraryBase library,
			FileInfo input,
			Encoding inputEncoding,
			bool updateExistingUsers,
			bool updateDbPermissions,
			bool importNonWindowsUsers,
			IEnumerable<KeyValuePair<string, int>> columnMap,
			IEnumerable<int> includeInGroups)
		{
			// newUsers is filled with the CSV names not yet in SysUsers, before they are inserted.
			var newUsers = Empty<string>.Array;

			// All three table commands and the login creation run inside one transaction, so a
			// failure in any step rolls back the whole import.
			library.doTrans((txn => 
			{
				txn.WithTableParams(
					() =>
					{
						// Only the mapped columns are updated; with a map of Name and Email, p1
						// becomes "Name = u.Name, Email = u.Email".
						if(updateExistingUsers)
							// обновить поля существующих польхователей
							library.PExec("#TableCommand_UpdateSysUsers", new {p1 = columnMap.Select(c=>c.Key + " = u."+c.Key).JoinWith(", ")});

						newUsers = "select distinct u.Name from #tt_SysUsers u where u.Name <> '' and not exists (select 1 from SysUsers su where lower(su.Name) = lower(u.Name))"
							.AdaptSyntax(library.CurrentDbContext.ServerType).ToEnumerable(new DMakeDbCommandInfo(library.Command), row => row.GetString(0)).ToArray();
						library.PExec("#TableCommand_InsertSysUsers", new {p1 = columnMap.Select(c=>c.Key).JoinWith(", ")});

						// Group membership is filled after insertion, so newly inserted users can
						// be added to the groups listed in includeInGroups.
						library.PExec("#TableCommand_PopulateSysGroupUsers");

					},
					new TableParam(
						"tt_SysUsers",
						columnMap.Select(c=>txn.DeclVarchar(c.Key, 255, true)).ToArray(),
						new TupleSeqDataReader(
							columnMap.Count(), 
							new CsvEnumerable(input, inputEncoding)
								.Select(csvLine=>
									columnMap.Select(c=>c.Value >= csvLine.Count ? null : (object)csvLine[c.Value])
									.ToArray())),
						true),
					new TableParam(
						"tt_SysGroupUsers",
						new[] { "idSysGroup int not null" },
						new IntSeqDataReader(includeInGroups),
						true)
				);

				if(updateDbPermissions)
				{
					foreach(var userName in newUsers)
					{
						bool isWindows = CADLibraryBase.IsWindowsLogin(userName);
						// A login without a domain part is created only when importNonWindowsUsers
						// allows it.
						if(isWindows || importNonWindowsUsers)
							txn.SP(DataExtensions.DefaultTimeout)
								.sysUserAdd(dbuser: userName, password: string.Empty, is_windows_user: isWindows);
					}
				}
			}));
		}

		// Возвращает список имен пользователей будущими именами которых будут имена входа 
		// (а не идентификаторы текущей БД)
		private static ImportConflictResolution resolveConflicts(
			ImportBuild importBuild,
			// разрешить неоконфликтованным пользователям (новым для БД) иметь только имя входа 
			// (интегрированная проверка подлинности) в виде: domain-name\user-name 
			// (не разрешать ни тек более не создавать неоконфликтованных пользователей с именем входа 
			// типа SQL Server, такие пользователи не переносимы)
			bool importNonWindowsUsers) 
		{
			// сначала пометим как конфликтующих новых пользователей, 
			// имя которых не является именем входа Windows
			if(!importNonWindowsUsers)
			{
				DataExtensions.NonQuery(@"
update 
    --/*ms
    #tt_SysUsers --*/

    /*pg
    tt_SysUsers --*/

    set is_identity_conflict = 1
    
    where idSysUser in 
    (
        /* new users */
        select tt.idSysUser 
            from 
            --/*ms
            #tt_SysUsers --*/

            /*pg
            tt_SysUsers --*/

            tt 
            left join SysUsers su on lower(tt.Name) = lower(su.Name)  
                --/*ms
                collate Cyrillic_General_CI_AS --*/
            where su.Name is null AND charindex('\', tt.Name, 1) = 0
    )
", importBuild.Command, debugInfo: default(Str));
			}

			// новые пользователи (результат разрешения конфликтов)
			var newUsers = DataExtensions.ToEnumerable(@"
select tt.Name 
    from 
    --/*ms
    #tt_SysUsers --*/

    /*pg
    tt_SysUsers --*/

    tt 
    left join SysUsers su on lower(tt.Name) = lower(su.Name)  
        --/*ms
        collate Cyrillic_General_CI_AS --*/
    where su.Name is null
", 
				importBuild.Command,
				row=>row.GetString(0)
			).ToArray();

			return new ImportConflictResolution {NewUsers = newUsers};
		}


		/// <summary>
		/// Logins are created only for users found new during conflict resolution, and only when
		/// updateDbPermissions is set.
		/// </summary>
		private static void postImport(
			DbTransactionInfo txn, 
			ImportParameters ip, 
			ImportConflictResolution icr, 
			DReportExchangeProgress report,
			bool updateDbPermissions,
			bool importNonWindowsUsers)
		{
			if(updateDbPermissions)
				// создать в БД логины по новым логинам
				foreach(var userName in icr.NewUsers)
				{
					bool isWindows = CADLibraryBase.IsWindowsLogin(userName);
					if(isWindows || importNonWindowsUsers)
						txn.SP(DataExtensions.DefaultTimeout)
							.sysUserAdd(dbuser: userName, password: string.Empty, is_windows_user: isWindows);
				}
		}

	}
}
