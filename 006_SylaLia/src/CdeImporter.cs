/*
 * Reads CDE files for the import: OpenContainer opens one file by path and reads its database
 * version, and ScanTables then yields one reader per table header found in that file. Every reader
 * shares the container's single stream, so a table's rows have to be consumed before the following
 * header can be read. GetColumnMapping links file columns to the exchange description by current
 * or previous name. Dispose closes the stream.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;
using SyleVik;
using SylaLia.IO;

namespace SylaLia
{
	/// <summary> Imports CDE files; each locator is the path of one file. </summary>
	public class CdeImporter : Importer
	{
		public CdeImporter(DbConnectionInfo connDestination, bool bInitializeDestination, DResolveConflicts resolveConflicts,
			DReportExchangeProgress reportProgress, DPostImportAction postImportAction)
			: base(connDestination, bInitializeDestination, resolveConflicts, reportProgress, postImportAction)
		{
		}

		public override Importer.TableContainer OpenContainer(object locator, XElement xExchange)
		{
			var c = new CdeContainer();
			c.Open(locator, xExchange);
			return c;
		}

		class CdeContainer : Importer.TableContainer
		{
			ImportTableStream mStream;
			Option<int> mDbVersion;

			public override bool Open(object locator, XElement xExchange)
			{
				// A locator that is not a string fails this cast with an InvalidCastException.
				mStream = new ImportTableStream((string)locator);
				// The version sits before the first table header, so it is read here, before
				// ScanTables reads any header.
				mDbVersion = mStream.ReadDbVersion();
				return true;
			}

			public override void Dispose()
			{
				mStream.Close();
			}

			public override Option<int> DbVersion => mDbVersion;

			/// <summary> Lazy: each table must be read or skipped before the next one is taken. </summary>
			public override IEnumerable<Importer.TableReader> ScanTables()
			{
				return mStream.Tables().Select(t => new CdeTableReader(mStream, t) {
					TableName = t.Name,
					Version = t.Version,
					VersionString = t.Version.ToString(),
					IsExtended = t.IsExtended,
					Columns = t.Schema.Select(c => c.Name).ToList()
				});
			}
		}

		class CdeTableReader : Importer.TableReader
		{
			readonly ImportTableStream mStream;
			readonly CDETable mTable;

			public CdeTableReader(ImportTableStream stream, CDETable table)
			{
				mStream = stream;
				mTable = table;
			}

			public override Option<int> CountRows() => mTable.Length.ToOption();

			public override void SkipTable()
			{
				// Skipping reads every row through an ordinary data reader, which leaves the
				// shared stream positioned at the next table header.
				var reader = GetDataReader();
				while (reader.Read()) { }
			}

			public override IDataReader GetDataReader() => new ImportTableStreamReader(mStream, mTable);

			/// <summary> Maps the file's columns to the table's columns by name; an extended table gets the columns it lacks. </summary>
			public override IEnumerable<ColumnMappingInfo> GetColumnMapping(XElement xTable)
			{
				// For an extended table, the file columns that the exchange element lacks are
				// added to xTable itself, so the exchange description grows before the mapping is
				// built.
				if (xTable.extended())
					foreach (var c in mTable.Schema.Where(c => !XExchange.ColumnNames(xTable).Contains(c.Name)))
						xTable.Add(ExtendedTable.MakeColumn(name: c.Name, type: c.Type.XmlType));
				var xColumns = XExchange.ActualColumns(xTable, Version).ToList();
				// Each file column maps to the first exchange column whose name or previous names
				// include it, and file columns with no match are dropped. For example, file
				// columns (id, Title) and exchange columns (id, Name, formerly Title) map Title
				// with SourceIndex 1, TargetIndex 1 and TargetName Name.
				return mTable.Schema.Select((c, pos) => new { c, pos, xc = xColumns.FirstOrDefault(xc => xc.nameAndPreviousNames().Contains(c.Name)) })
					.Where(m => m.xc != null)
					.Select(m => new ColumnMappingInfo(m.xc) {
						SourceIndex = m.pos,
						SourceName = m.c.Name,
						TargetIndex = xColumns.IndexOf(m.xc),
						TargetName = m.xc.name(),
						SqlType = DataExchangeColumnType.FromXmlType(m.xc.Str("type")).SqlType,
						SqlDbType = DataExchangeColumnType.FromXmlType(m.xc.Str("type")).SqlDbType
					}).ToList();
			}
		}
	}
}
