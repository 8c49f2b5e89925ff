/*
 * Checks that table stream files round-trip through export and import, and that the exchange
 * definition loads, merges and maps columns. Each test gets its own temporary directory, which
 * Dispose deletes. writeCde builds an in-memory DataTable and writes it with ExportTableStream: a
 * stream header, database version 7, one table header, then the rows. The tests read the file back
 * with ImportTableStream, ImportTableStreamReader or CdeImporter and compare the result with what
 * was written. Definition tests load Exchange.xml from the Scripts folder next to the test
 * binaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using NAlgorithms;
using NExtensions;
using SylaLia;
using SylaLia.IO;
using SyleVik;
using SyleVik.XmlWrappers;
using Xunit;
using T = SylaLia.DataExchangeColumn.EColumnDataType;

namespace Tests
{
	public class SylaLiaTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test writes into a fresh directory
		/// and file names cannot collide between tests.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "sylalia_" + Guid.NewGuid().ToString("N"));
		static readonly string scriptsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");

		public SylaLiaTests() { Directory.CreateDirectory(dir); }
		/// <summary>
		/// The recursive delete also removes every .cde and .xml file a test left behind.
		/// </summary>
		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>
		/// Yields the same reader object on each step, so each record is only valid until the next
		/// Read; the consumer must take its values before moving on.
		/// </summary>
		static IEnumerable<IDataRecord> records(IDataReader reader) { while (reader.Read()) yield return reader; }

		static XElement exchange() { return DataExchange.MakeMergedExchange(scriptsDir, new List<string> { "Exchange.xml" }); }

		/// <summary> Writes one table of the given columns and rows, stream version Current, database version 7. </summary>
		string writeCde(string strTable, bool bExtended, (string Name, T Type, Type Clr)[] columns, params object[][] rows)
		{
			var table = new DataTable();
			foreach (var c in columns)
				table.Columns.Add(c.Name, c.Clr).DateTimeMode = c.Clr == typeof(DateTime) ? DataSetDateTime.Utc : DataSetDateTime.UnspecifiedLocal;
			foreach (var row in rows)
				table.Rows.Add(row);
			// One exchange column type per column, in column order, built from the same enum code
			// that goes into the table header.
			var types = columns.Select(c => DataExchangeColumnType.FromDataTypeCode((int)c.Type)).ToList();
			var path = Path.Combine(dir, strTable + ".cde");
			using (var stream = new ExportTableStream(path))
			{
				int nRows;
				// The order is fixed: stream header, database version, table header (name, table
				// version 3, extended flag, row count, name and type-code pairs), then the rows.
				// nRows reports how many rows were written, and the assertion ties it to the rows
				// passed in.
				stream.WriteStreamHeader(StreamVersion.Current).Write(7)
					.Write(strTable, 3, bExtended, rows.Length, columns.Select(c => Tuple.Create(c.Name, (int)c.Type)).ToList())
					.Write(records(table.CreateDataReader()), types, out nRows);
				Assert.Equal(rows.Length, nRows);
			}
			return path;
		}

		[Fact]
		public void CdeStream_RoundTripsEveryColumnType_NullsIncluded()
		{
			// Twelve columns, one for each column type under test, each paired with the CLR type
			// its DataTable column uses.
			var columns = new[] {
				("s", T.dtString, typeof(string)), ("i", T.dtInt, typeof(int)), ("sm", T.dtSmallint, typeof(short)),
				("bin", T.dtBinary, typeof(byte[])), ("d", T.dtDouble, typeof(double)), ("dt", T.dtDateTime, typeof(DateTime)),
				("b", T.dtBit, typeof(bool)), ("g", T.dtGUID, typeof(Guid)), ("ti", T.dtTinyint, typeof(byte)),
				("geo", T.dtGeometry, typeof(byte[])), ("x", T.dtXml, typeof(string)), ("m", T.dtMemo, typeof(string)) };
			// The value row includes edge cases: a non-ASCII string, a negative int, an empty byte
			// array and a 5000-character memo. A second row is all DBNull.
			var values = new object[] { "Строка", -42, (short)7, new byte[] { 1, 2, 3 }, 2.5, new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc),
				true, Guid.NewGuid(), (byte)200, new byte[0], "<a/>", new string('m', 5000) };
			var nulls = Enumerable.Repeat<object>(DBNull.Value, columns.Length).ToArray();
			var path = writeCde("All", false, columns, values, nulls);

			using (var stream = new ImportTableStream(path))
			{
				Assert.Equal(StreamVersion.Current, stream.Version.Value);
				Assert.Equal(7, stream.ReadDbVersion().ValueOrError());
				var table = stream.Tables().First();
				// Table version 3 and row count 2 are the values writeCde put in the table header.
				Assert.Equal(("All", 3, false, 2), (table.Name, table.Version, table.IsExtended, table.Length));
				Assert.Equal(columns.Select(c => c.Item1), table.Schema.Columns.Select(c => c.Name));
				Assert.Equal(columns.Select(c => c.Item2), table.Schema.Columns.Select(c => c.Type.DataType));
				var reader = new ImportTableStreamReader(stream, table);
				var read = new List<object[]>();
				while (reader.Read())
					read.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
				// Rows are compared by content, including the byte arrays, so every value and
				// every DBNull must survive in its column position.
				Assert.Equal(new[] { values, nulls }, read);
				Assert.Equal(DateTimeKind.Utc, ((DateTime)read[0][5]).Kind);
				// After the only table has been read, Tables yields nothing more.
				Assert.Empty(stream.Tables());
			}
		}

		[Fact]
		public void CdeStream_HeaderAndStreamVersionAreCheckedOnRead()
		{
			// Two malformed headers; the constructor must throw for each of them before any table
			// is read.
			foreach (var header in new[] { "CADLIB_DATX\u0004\0\0\0", "CADLIB_DATA\u0004\0" })
			{
				var bad = Path.Combine(dir, Guid.NewGuid() + ".cde");
				File.WriteAllBytes(bad, System.Text.Encoding.ASCII.GetBytes(header));
				Assert.ThrowsAny<Exception>(() => new ImportTableStream(bad));
			}

			// Version 1: no database version, no extended flag, dates in local time.
			var local = new DateTime(2020, 6, 1, 12, 0, 0, DateTimeKind.Local);
			var old = Path.Combine(dir, "old.cde");
			// A stream written by hand with stream version 1. The fields are table name "T" and
			// table version 5, then two 1s for one row and one column (asserted below), then
			// column "dt" with its type code. The row follows as a byte 1 and the date in ToBinary
			// form.
			using (var stream = new ExportTableStream(old, 1))
			{
				stream.Write("T"); stream.Write(5); stream.Write(1); stream.Write(1);
				stream.Write("dt"); stream.Write((int)T.dtDateTime);
				stream.WriteByte(1); stream.Write(local.ToBinary());
			}
			using (var stream = new ImportTableStream(old))
			{
				// A version-1 stream carries no database version, so none is reported.
				Assert.False(stream.ReadDbVersion().HasValue);
				var table = stream.Tables().First();
				Assert.Equal(("T", 5, false, 1), (table.Name, table.Version, table.IsExtended, table.Length));
				var reader = new ImportTableStreamReader(stream, table);
				Assert.True(reader.Read());
				// The local time written in version 1 is read back converted to UTC.
				Assert.Equal(local.ToUniversalTime(), reader.GetDateTime(0));
				Assert.False(reader.Read());
				Assert.Empty(stream.Tables());
			}
		}

		[Fact]
		public void ExchangeDefinition_LoadsAndOrdersTablesByReferences()
		{
			var x = exchange();
			var xw = X_exchange.Create(x);
			// The "main" table group holds Objects, whose replace attribute is "ask".
			var main = xw.tables.First(ts => ts._.group == "main");
			Assert.Contains(main.table, t => t._.name == "Objects" && t._.replace == "ask");
			var xObjects = XExchange.Table(x, "Objects").ValueOrError();
			Assert.Equal(new[] { "idObject" }, XExchange.PrimaryKeyColumns(xObjects).Select(XExchange.name));
			Assert.Equal("idParentObject", XExchange.RecursiveParentColumn(xObjects).ValueOrError().name());
			Assert.Contains("ObjectFiles", XExchange.DirectlyReferencingTables(xObjects).Select(XExchange.name));
			// Objects refers to itself through idParentObject, but that self-reference is not
			// listed among its referencing tables.
			Assert.DoesNotContain("Objects", XExchange.DirectlyReferencingTables(xObjects).Select(XExchange.name));
			// The generated SQL joins a COUNT(*) for Objects, ParamDefs and Files with UNION.
			Assert.Equal("SELECT COUNT(*) FROM Objects UNION SELECT COUNT(*) FROM ParamDefs UNION SELECT COUNT(*) FROM Files", XExchange.GetDestinationHasDataSql(x));

			var tables = x.XPathSelectElements("tables/table").ToList();
			// Sorts the tables so that each one comes after the tables it references. The loop
			// below checks that for every reference, and the Distinct count checks that no table
			// is repeated.
			var order = tables.TopologicalSort(XExchange.DirectlyReferencedTables).ToList();
			Assert.Equal(tables.Count, order.Distinct().Count());
			foreach (var xt in order)
				foreach (var xr in XExchange.DirectlyReferencedTables(xt))
					Assert.True(order.IndexOf(xr) < order.IndexOf(xt), xr.name() + " before " + xt.name());
			// Every column type of the definition is an exchange type.
			Assert.All(x.XPathSelectElements("tables/table/column"), xc => DataExchangeColumnType.FromXmlType(xc.Str("type")));
		}

		[Fact]
		public void MakeMergedExchange_AddsTablesAndColumnsOfLaterFiles()
		{
			// The base definition is copied next to Extra.xml so that the merge reads both files
			// from one folder.
			File.Copy(Path.Combine(scriptsDir, "Exchange.xml"), Path.Combine(dir, "Exchange.xml"));
			File.WriteAllText(Path.Combine(dir, "Extra.xml"), @"<exchange version='3'><tables group='main'>
  <table name='Objects'><column name='Extra' type='int'/><column name='Name' type='memo'/></table>
  <table name='Notes'><column name='idNote' type='int' primary='1'/><column name='idObject' type='int' references='Objects'/></table>
</tables><dataUnits/></exchange>");
			// Extra.xml adds column Extra and table Notes and redefines Name as memo. The asserts
			// show that new columns and tables are added, an existing column keeps its type (Name
			// stays string), and Objects still appears only once.
			var x = DataExchange.MakeMergedExchange(dir, new List<string> { "Exchange.xml", "Extra.xml" });
			Assert.Equal(3, x.Int("version"));
			var xObjects = XExchange.Table(x, "Objects").ValueOrError();
			Assert.Equal("int", xObjects.XPathSelectElement("column[@name='Extra']").Str("type"));
			Assert.Equal("string", xObjects.XPathSelectElement("column[@name='Name']").Str("type"));
			Assert.Single(x.XPathSelectElements("tables/table[@name='Objects']"));
			Assert.Contains("Notes", XExchange.DirectlyReferencingTables(xObjects).Select(XExchange.name));
		}

		[Fact]
		public void CdeImporter_MapsFileColumnsToExchangeColumns()
		{
			// The file has a column that the definition does not know ("Unknown") between two that
			// it does.
			var path = writeCde("Objects", false, new[] { ("idObject", T.dtInt, typeof(int)), ("Unknown", T.dtInt, typeof(int)), ("UID", T.dtGUID, typeof(Guid)) },
				new object[] { 1, 2, Guid.NewGuid() });
			var x = exchange();
			// The importer takes nulls, false and a callback that does nothing; only OpenContainer
			// is exercised here.
			using (var container = new CdeImporter(null, false, null, (p, v) => { }, null).OpenContainer(path, x))
			{
				Assert.Equal(7, container.DbVersion.ValueOrError());
				var reader = container.ScanTables().First();
				Assert.Equal(("Objects", 1), (reader.TableName, reader.CountRows().ValueOrError()));
				var mapping = reader.GetColumnMapping(XExchange.Table(x, "Objects").ValueOrError()).ToList();
				// Each entry reads target:source:target-index. "Unknown" (source 1) has no
				// mapping, and UID at source index 2 maps to index 4 of the Objects definition.
				Assert.Equal(new[] { "idObject:0:0", "UID:2:4" }, mapping.Select(m => "{0}:{1}:{2}".With(m.TargetName, m.SourceIndex, m.TargetIndex)));
				// Skipping the table's rows brings the container to the end, so no further table
				// is found.
				reader.SkipTable();
				Assert.Empty(container.ScanTables());
			}

			// An extended table takes the parameter columns of the file.
			path = writeCde("PT", true, new[] { ("idObject", T.dtInt, typeof(int)), ("P", T.dtDouble, typeof(double)), ("P#DEFINED", T.dtBit, typeof(bool)) });
			using (var container = new CdeImporter(null, false, null, (p, v) => { }, null).OpenContainer(path, x))
			{
				var reader = container.ScanTables().First();
				Assert.True(reader.IsExtended);
				var xTable = ExtendedTable.GetDefaultSchema("PT");
				Assert.Equal(new[] { "idObject", "P", "P#DEFINED" }, reader.GetColumnMapping(xTable).Select(m => m.TargetName));
				// This check runs after GetColumnMapping, so by then the schema holds column P
				// with the file's double type.
				Assert.Equal("double", xTable.XPathSelectElement("column[@name='P']").Str("type"));
			}
		}
	}
}
