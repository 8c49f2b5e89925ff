/*
 * Holds the settings for one import run: input files, defaults for new objects, flags that steer
 * staging, logging and parameter-definition handling, and extra parameters to add. Stage picks the
 * staging-table prefix from KeepStagingTables and the server type. Each AddParam is built from a
 * dynamic database row, turns its text value into a typed object and produces the SQL column
 * declarations for itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using NExtensions;

using FLib;
using LightweightDataAccess;
using SyleVik;


namespace SylaLia {

	public class ImportParameters {

		public FileInfo[] InputFiles;
		public Option<int> NewObjectsStatus;
		public Option<int> NewObjectsUser;
		public Option<Tuple<Str, DateTime>> LastImportTime;
		public bool LogChanges;
		public bool CopyInput;
		public bool ReplaceSourceParameters;
		public bool KeepStagingTables;
		public bool ImportParamDefsOnly;
		public bool ReplaceExistingParamDefs;
		public bool DeleteExistingParamDefs;
		public bool CollectStatistics;
		public bool UpdateCalculatedParameters;
		public int UndoGroup;
		public readonly List<AddParam> AddParams = Empty<AddParam>.List;
		public bool AddParamsToRootObjectsOnly = true;

		public optref<Tuple<FileInfo, bool>> ReportPath;
		public Str ReportTitle;
		public eTableGroup[] TableGroups = {
			eTableGroup.user_groups,
			eTableGroup.folders,
			eTableGroup.main,
		};

		public bool HasObjectsTable;

		public string[] NoOverwriteTables = Empty<string>.Array;

		public ImportParameters() {}

		public string Stage(EServerType dbmsType) {
			// Returns "tt_" when staging tables are kept or the server is PGSQL, otherwise "#tt_".
			// For example, KeepStagingTables false on a non-PGSQL server gives "#tt_".
			return KeepStagingTables || dbmsType == EServerType.PGSQL ? "tt_" : "#tt_";
		}

		public class AddParam {

			public readonly bool IsValid;
			public readonly int idParamDef;
			public readonly string ParamName;
			public readonly int? idParamType;
			public readonly string Condition;
			public readonly string Value;
			public readonly string TableName;
			public readonly string ExtendedTableName;
			public readonly bool IsExtendedTable;

			public AddParam(dynamic row) {
				IsValid = true;
				idParamDef = row.idParameter;
				ParamName = row.ParamName;
				idParamType = row.idType;
				Condition = row.Condition;
				Value = row.Value;
				TableName = row.TableName;
				ExtendedTableName = row.ExtendedTableName;
				// IsExtendedTable is true exactly when the row carries no idParamTable.
				IsExtendedTable = row.idParamTable == null;
			}

			/// <summary>
			/// Name, type and table fields come from row; id, condition and value come from
			/// destinationParam. If destinationParam is null, IsValid stays false and those three
			/// fields keep their defaults (0 and null).
			/// </summary>
			public AddParam(dynamic row, AddParam destinationParam) {
				ParamName = row.ParamName;
				idParamType = row.idType;
				IsExtendedTable = row.idParamTable == null;
				TableName = row.TableName;
				ExtendedTableName = row.ExtendedTableName;
				if (destinationParam != null) {
					IsValid = true;
					idParamDef = destinationParam.idParamDef;
					Condition = destinationParam.Condition;
					Value = destinationParam.Value;
				}
			}

			public object GetValue() {
				// A condition of "задан" yields DBNull whatever the type. Otherwise types 2 and 18
				// parse as Int64, and types 3 and 19 parse as double under the invariant culture,
				// so "1.5" gives 1.5. Any other type returns the raw string.
				if (Condition.ToLower() == "задан")
					return DBNull.Value;
				switch (idParamType) {
				case 2:
				case 18:
					return Convert.ToInt64(Value);
				case 3:
				case 19:
					return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
				}
				return Value;
			}

			public string MakeHParamSql(DbConnectionInfo conn) {
				// Writes the parameter column as its name, its SQL type for this server and null,
				// then appends the declarations conn builds for the defined flag and the comment
				// column.
				return "{0} {1} null, {2}, {3}".With(
					HParam.MakeParamName(ParamName),
					DataExchangeColumnType.FromParamDefType(idParamType.Value).SqlType[(int)conn.ServerType],
					conn.DeclBool(HParam.MakeDefined(ParamName), true),
					conn.DeclVarcharMax(HParam.MakeComment(ParamName), true)
				);
			}
		};
	}
}
