/*
 * Holds the read-only id, name and caption of a parameter table, taken from the TableName and
 * TableDescription columns of a row.
 */
using System.Collections.Concurrent;

using FLib;

using NExtensions;

namespace CADLibKernel.DataModels {
	partial class dmParamDefs {
		public class ParamTable {
			public readonly idParamTable idParamTable;
			public readonly Str Name;
			public readonly Str Caption;

			public ParamTable(dynamic row) {
				idParamTable = new idParamTable(row.idParamTable);
				Name = row.TableName;
				Caption = row.TableDescription;
			}
		}
	}
}
