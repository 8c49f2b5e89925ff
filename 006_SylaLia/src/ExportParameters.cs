/*
 * Holds export options; by default it covers the user_groups, folders and main table groups, in
 * that order.
 */
using System.IO;

using FLib;

namespace SylaLia {
	public class ExportParameters {
		public eTableGroup[]
			TableGroups=new[]{ eTableGroup.user_groups, eTableGroup.folders, eTableGroup.main };
		public bool WriteExportTime;
		public optref<FileInfo> ReportPath;
		public Str ReportTitle;
		public bool ExcludeFromFileColumns;

	}
}
