/*
 * Holds plain per-table records for an export. ExportedTableInfo carries a table's XML element,
 * its extended flag, join and filter text, and an optional maximum version. ExportedTableInfo2
 * derives the storage, CDE and staging table names from its element. TablePaths and TablePath hold
 * graph paths of XML elements for a filtering table.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Xml.Linq;

using SyleVik;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SylaLia {
	public class ExportedTableInfo {
		public XElement XTable ;
		public bool IsExtended ;
		public Str Join ;
		/// <summary>
		/// DbTableReader places this string directly after WHERE in its SELECT.
		/// </summary>
		public string Where ;
		public Str AddWhere ;
		public Option<int> MaxVersion ;

		public override string ToString() {
			return XTable.name();
		}
	}

	class ExportedTableInfo2 {
		public XElement XTable ;
		public Option<int> MaxVersion ;

		public override string ToString() {
			return XTable.name();
		}

		public string StorageTableName=>XTable.StorageTableName();
		public string CdeTableName=>XTable.CdeTableName();
		public string StagingTableName=>XTable.StagingTableName();
	}

	class TablePaths {
		public XElement XFilteringTable ;
		public List<NAlgorithms.DirectedGraph.Path<XElement>> Paths;

		public override string ToString() {
			// For two paths p1 and p2 of table T, this gives "T :: p1 ||| p2".
			var r=string.Format("{0} :: {1}", XFilteringTable.name(), Paths.JoinWith(" ||| ".Inf()));
			return r;
		}
	}

	class TablePath {
		public TablePaths FilteringTable;
		public NAlgorithms.DirectedGraph.Path<XElement> Path;
		public Tuple<string, string> GroupingKey;

		public override string ToString() {
			return FilteringTable.ToString();
		}
	}
}
