/*
 * Moves data between the shared library A and a second database B, made once per run. The
 * transfers use CDE export files, the kernel's Import and stream import, and object import and
 * export, and both sides are then compared as text. MakeObjects builds a tagged set with a value
 * in every storage and a file. Content renders a tag's objects, values, data-table values and
 * files as sorted strings built from names and UIDs, not ids, so they compare across databases.
 * Each test has a fresh folder and tag, so runs against the same B don't collide. The B getter
 * reconnects on every use, making B current, and Dispose disconnects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CADLibKernel;
using FLib;
using LightweightDataAccess;
using SylaLia;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 006's exchange between two library databases made by the program's creation path: the test
	/// library (A) and a second one made once per run (B).
	/// </summary>
	public class ExchangeLibraryTests : IDisposable
	{
		static TestLibrary A => TestLibrary.Shared;
		static readonly string nameB = TestLibrary.SharedName + "_x";
		/// <summary>
		/// Made once per process. The flag records IsEmptyDatabase right after creation, before any
		/// import. If creation fails, the Lazy rethrows that same exception on every later use.
		/// </summary>
		static readonly Lazy<Tuple<TestLibrary, bool>> second = new Lazy<Tuple<TestLibrary, bool>>(() =>
		{
			var library = new TestLibrary();
			if (!library.Create(TestLibrary.Parameters(nameB)))
				throw new Exception("The second library was not made: " + string.Join("; ", library.Errors));
			return Tuple.Create(library, library.IsEmptyDatabase());
		});
		/// <summary> B, its connection made the current one (the destination of the kernel's imports). </summary>
		internal static TestLibrary B
		{
			get
			{
				// Connects on every access, so each test starts with B as the current connection.
				Assert.True(second.Value.Item1.Connect(TestLibrary.Parameters(nameB)), string.Join("; ", second.Value.Item1.Errors));
				// Cleared so that later checks of Errors see only what the calling test caused.
				second.Value.Item1.Errors.Clear();
				return second.Value.Item1;
			}
		}

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder and tag.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "cadlib26_" + Guid.NewGuid().ToString("N"));
		readonly string g = Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly List<ImportBuild> conflicts = new List<ImportBuild>();

		public ExchangeLibraryTests() { Directory.CreateDirectory(dir); }
		/// <summary> B closes, so the connection made current before it is the current one again. </summary>
		public void Dispose()
		{
			Directory.Delete(dir, true);
			// Checks IsValueCreated so that Dispose never creates B itself.
			if (second.IsValueCreated)
				second.Value.Item1.Disconnect();
		}

		static object Scalar(CADLibraryBase lib, string sql, params object[] args) => sql.Scalar2(lib.CurrentDbContext.Command, args);
		static void Exec(CADLibraryBase lib, string sql, params object[] args) => sql.NonQuery(lib.CurrentDbContext.Command, 600, args);
		/// <summary>
		/// Ordinal order keeps the lists from both databases comparable whatever the culture.
		/// </summary>
		static string[] Rows(CADLibraryBase lib, string sql, params object[] args) =>
			sql.ToEnumerable(lib.CurrentDbContext.Command, r => r.GetString(0), args).OrderBy(v => v, StringComparer.Ordinal).ToArray();
		/// <summary>
		/// Fails the test on any Error report that carries a string, using that string as the
		/// message; other reports are ignored.
		/// </summary>
		static void Progress(EDataExchangeProgress p, object value) { Assert.False(p == EDataExchangeProgress.Error && value is string, value as string); }

		/// <summary> Objects R-g and its child C-g, of a category of their own, with a value in each vertical table and in the data table t26_g, the child with a file. </summary>
		static int[] MakeObjects(CADLibraryBase lib, string g)
		{
			var cat = Convert.ToInt32(Scalar(lib, "INSERT INTO ObjectCategories (Name, Caption) VALUES (?, ?) RETURNING idObjectCategory", "@n", "CAT_" + g, "@c", "Cat " + g));
			Exec(lib, "INSERT INTO ParamDefs (idType, Name, Caption) VALUES (1, ?, 'S'), (2, ?, 'I'), (3, ?, 'D'), (2, ?, 'H')", "@s", "S_" + g, "@i", "I_" + g, "@d", "D_" + g, "@h", "H_" + g);
			// H alone moves into the data table t26_g.
			ParameterValueTests.DataTable(lib, "t26_" + g, Convert.ToInt32(Scalar(lib, "SELECT idParamDef FROM ParamDefs WHERE Name = ?", "@h", "H_" + g)));
			int root = lib.CreateObjectRecord("R-" + g, cat, 0, 0, 0, lib.CurrentUser), child = lib.CreateObjectRecord("C-" + g, cat, root, 0, 0, lib.CurrentUser);
			// The root gets S = text with the comment note and I = 42; the child gets D = 2.5.
			Exec(lib, @"INSERT INTO Parameters_STR (idObject, idParamDef, Value, Comment) SELECT ?, idParamDef, 'text', 'note' FROM ParamDefs WHERE Name = ?;
INSERT INTO Parameters_INT (idObject, idParamDef, Value) SELECT ?, idParamDef, 42 FROM ParamDefs WHERE Name = ?;
INSERT INTO Parameters_DBL (idObject, idParamDef, Value) SELECT ?, idParamDef, 2.5 FROM ParamDefs WHERE Name = ?",
				"@o1", root, "@s", "S_" + g, "@o2", root, "@i", "I_" + g, "@o3", child, "@d", "D_" + g);
			// Written through stored procedures so that H's value and comment land in the data
			// table.
			lib.SP().spSetObjectParameterValueByName(idObject: root, paramName: "H_" + g, value: "7");
			lib.SP().spSetObjectParameterComment(idObject: root, paramName: "H_" + g, comment: "h");
			// One statement inserts a three-byte file, links it to the child and gives the file S
			// = page.
			Exec(lib, @"WITH F AS (INSERT INTO Files (FileName, Data) VALUES (?, ?) RETURNING idFile), L AS (INSERT INTO ObjectFiles (idObject, idFile) SELECT ?, idFile FROM F)
INSERT INTO FileParameters_STR (idFile, idParamDef, Value) SELECT idFile, idParamDef, 'page' FROM F, ParamDefs WHERE Name = ?",
				"@f", "F-" + g + ".txt", "@d", new byte[] { 1, 2, 3 }, "@o", child, "@s", "S_" + g);
			return new[] { root, child };
		}

		/// <summary> The objects of this test: name, parent and UID; name, parameter, value and comment (the data table's too); name and file with its parameters. </summary>
		string[] Content(CADLibraryBase lib, string tag = null) => Rows(lib, @"
SELECT O.Name || '<' || coalesce(P.Name, '') || ' ' || O.UID FROM Objects O LEFT JOIN Objects P ON P.idObject = O.idParentObject WHERE O.Name LIKE ?
UNION ALL SELECT O.Name || '.' || D.Name || '=' || V.Value || coalesce(' ' || V.Comment, '') FROM Objects O
  JOIN (SELECT idObject, idParamDef, Value, Comment FROM Parameters_STR UNION ALL SELECT idObject, idParamDef, Value::text, Comment FROM Parameters_INT
    UNION ALL SELECT idObject, idParamDef, Value::text, Comment FROM Parameters_DBL) V ON V.idObject = O.idObject
  JOIN ParamDefs D ON D.idParamDef = V.idParamDef WHERE O.Name LIKE ?
UNION ALL SELECT O.Name || '.' || D.Name || '=' || H.v FROM Objects O CROSS JOIN ParamDefs D JOIN ParamTables T USING (idParamTable) CROSS JOIN LATERAL (SELECT (xpath('//v/text()', query_to_xml(format(
    'SELECT concat_ws(%L, %I, %I) AS v FROM %I WHERE idObject = %s AND %I', ' ', D.Name, D.Name || '#COMMENT', T.TableName, O.idObject, D.Name || '#DEFINED'), false, false, '')))[1]::text AS v) H
  WHERE O.Name LIKE ? AND D.Name = ? AND H.v IS NOT NULL
UNION ALL SELECT O.Name || ' ' || F.FileName || ' ' || F.UID || ' ' || md5(F.Data) || coalesce(' ' || D.Name || '=' || P.Value, '') FROM Objects O
  JOIN ObjectFiles L ON L.idObject = O.idObject JOIN Files F ON F.idFile = L.idFile
  LEFT JOIN FileParameters_STR P ON P.idFile = F.idFile LEFT JOIN ParamDefs D ON D.idParamDef = P.idParamDef WHERE O.Name LIKE ?",
			"@a", "%-" + (tag ?? g), "@b", "%-" + (tag ?? g), "@h", "%-" + (tag ?? g), "@n", "H_" + (tag ?? g), "@c", "%-" + (tag ?? g));

		string ExportAll(CADLibraryBase lib, ExportParameters xparams = null)
		{
			// A fresh name in the test's folder, so repeated exports never overwrite each other.
			var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".cde");
			new DataExchange(lib.GetScriptsDir(), lib.GetExchangeInfo())
				.ExportEntireDatabaseToCDE(lib.Connection, new DMakeDbCommandInfo(lib.Command), path, xparams ?? new ExportParameters(), Progress);
			return path;
		}

		/// <summary>
		/// Records each build it is asked about, so a test can count the resolutions. It returns
		/// one resolution for both objects and files.
		/// </summary>
		ImportConflictResolution Resolve(ImportBuild build, EObjectConflictResolution objects, EParameterConflictResolution parameters)
		{
			conflicts.Add(build);
			var r = new ImportedObjectConflictResolution { ObjectConflictResolution = objects, ParameterConflictResolution = parameters };
			return new ImportConflictResolution { DefaultObjectConflictResolution = r, DefaultFileConflictResolution = r };
		}

		[Fact]
		public void AWholeLibraryExportedToCdeImportsIntoTheEmptyOneWithItsObjectsAndParameters()
		{
			MakeObjects(A, g);
			var path = ExportAll(A);
			// This flag was taken when B was made, before the getter below connects.
			var empty = second.Value.Item2;

			var b = B;
			// A null resolver is used, and B has no objects of this tag yet.
			b.Import(new[] { path }, true, new ImportParameters(), null, Progress);
			b.PostImportAction();
			Assert.Equal(Content(A), Content(b));
			// Two object rows, three vertical values, H from the data table and one file row with
			// its parameter make 7.
			Assert.Equal(7, Content(b).Length);
			Assert.True(empty);
			Assert.False(b.IsEmptyDatabase(), string.Join("; ", b.Errors));
		}

		[Fact]
		public void AConflictingImportOverwritesOnlyWhenAskedAndLeavesOtherObjectsValues()
		{
			var ids = MakeObjects(A, g);
			var first = ExportAll(A);
			var b = B;
			// Unrelated objects of another tag whose string values must outlive the later import.
			MakeObjects(b, Guid.NewGuid().ToString("N").Substring(0, 8));
			b.Import(new[] { first }, true, new ImportParameters(), null, Progress);
			var before = Content(b);
			Exec(A, "UPDATE Objects SET Name = 'x' || Name WHERE idObject = ?; UPDATE Parameters_INT SET Value = 43 WHERE idObject = ?; DELETE FROM Parameters_STR WHERE idObject = ?",
				"@a", ids[1], "@b", ids[0], "@c", ids[0]);
			var second = ExportAll(A);

			// Without a resolver, the conflicting objects keep their old state.
			b.Import(new[] { second }, true, new ImportParameters(), null, Progress);
			Assert.Equal(before, Content(b));

			// Counts every string value in B, other tags included.
			var others = Rows(b, "SELECT count(*)::text FROM Parameters_STR");
			// Imports twice with Overwrite; the resolver runs once per import, hence two recorded
			// builds.
			for (int i = 0; i < 2; i++)
				b.Import(new[] { second }, true, new ImportParameters(), r => Resolve(r, EObjectConflictResolution.Overwrite, EParameterConflictResolution.ReplaceAll), Progress);
			Assert.Equal(2, conflicts.Count);
			Assert.Empty(b.Errors);
			var after = Content(b);
			Assert.Contains(after, r => r.StartsWith("xC-" + g + "<R-" + g));
			Assert.Contains("R-" + g + ".I_" + g + "=43", after);
			Assert.DoesNotContain(after, r => r.Contains(".S_" + g));
			// Only the root's S went, so the whole of B has exactly one string row fewer.
			Assert.Equal(int.Parse(others[0]) - 1, int.Parse(Rows(b, "SELECT count(*)::text FROM Parameters_STR")[0]));
		}

		[Fact]
		public void AConflictingImportTakesTheFileDefaultForFilesAndCopiesByDefaultOnlyRoots()
		{
			var ids = MakeObjects(A, g);
			var b = B;
			b.Import(new[] { ExportAll(A) }, true, new ImportParameters(), null, Progress);
			var before = Content(b);
			// Only the child's file loses its parameter in A.
			Exec(A, "DELETE FROM FileParameters_STR WHERE idFile IN (SELECT idFile FROM ObjectFiles WHERE idObject = ?)", "@o", ids[1]);
			Func<EObjectConflictResolution, EParameterConflictResolution, ImportedObjectConflictResolution> r = (o, p) => new ImportedObjectConflictResolution { ObjectConflictResolution = o, ParameterConflictResolution = p };

			// Objects keep their parameters; the file takes the file default and its parameters are replaced.
			b.Import(new[] { ExportAll(A) }, true, new ImportParameters(), x => new ImportConflictResolution { DefaultObjectConflictResolution = r(EObjectConflictResolution.Overwrite, EParameterConflictResolution.AddKeep),
				DefaultFileConflictResolution = r(EObjectConflictResolution.Update, EParameterConflictResolution.ReplaceAll) }, Progress);
			// Content adds nothing after the checksum when a file has no parameter, so stripping "
			// S_g=page" gives the expected row.
			var after = before.Select(row => row.Replace(" S_" + g + "=page", "")).ToArray();
			Assert.Equal(after, Content(b));

			// The root is not imported, so its child, without a choice of its own, is not copied by the default either.
			var path = Path.Combine(dir, "root.cde");
			// Only the root's id is chosen for the export.
			new DataExchange(A.GetScriptsDir(), A.GetExchangeInfo()).ExportDatabaseSettingsToCDE(A.Connection, new DMakeDbCommandInfo(A.Command),
				new Dictionary<string, IEnumerable<int>> { { "Objects", new[] { ids[0] } } }, path, new ExportParameters(), Progress);
			Assert.True(b.ImportDatabaseFromStream(new[] { path }, true, new ImportParameters(), x => new ImportConflictResolution { DefaultObjectConflictResolution = r(EObjectConflictResolution.Copy, EParameterConflictResolution.AddKeep),
				Objects = new Dictionary<int, ImportedObjectConflictResolution> { { ids[0], r(EObjectConflictResolution.Discard, EParameterConflictResolution.AddKeep) } } }, Progress), string.Join("; ", b.Errors));
			Assert.Equal(after, Content(b));
		}

		[Fact]
		public void ObjectsImportFromAnotherLibraryAndCopyToIt()
		{
			var ids = MakeObjects(A, g);
			string other = Guid.NewGuid().ToString("N").Substring(0, 8), third = Guid.NewGuid().ToString("N").Substring(0, 8);
			var copied = MakeObjects(A, other);
			MakeObjects(A, third);
			var b = B;
			// The import rebuilds the destination's folders, a subfolder among them, in its own transaction.
			var none = new List<CLibFilterItem>();
			// The inner call's folder is the parent of the outer one, which makes G-g a subfolder
			// of F-g.
			Assert.NotNull(b.CreateCatalog(b.CreateCatalog(null, "F-" + g, none, EResultSetType.rsMain), "G-" + g, none, EResultSetType.rsMain));
			// The import goes into the current connection, B. The comparison shows that the file's
			// parameter does not arrive.
			Assert.True(A.ImportObjects(new List<CLibObjectInfo> { A.GetLibraryObject(ids[0]) }, null, Progress));
			Assert.Equal(Content(A).Select(r => r.Replace(" S_" + g + "=page", "")), Content(b));
			A.Errors.Clear();
			// Sends the other tag's root to b, with A's errors as the message.
			Assert.True(A.ExportObjects(new List<CLibObjectInfo> { A.GetLibraryObject(copied[0]) }, b, null, Progress), string.Join("; ", A.Errors));
			Assert.Equal(Content(A, other).Select(r => r.Replace(" S_" + other + "=page", "")), Content(b, other));
			// Objects of the third tag were never sent.
			Assert.Empty(Content(b, third));
		}

		[Fact]
		public void SettingsExportCarriesTheChosenObjectsAndAStreamImportBringsThemIn()
		{
			var ids = MakeObjects(A, g);
			var third = Guid.NewGuid().ToString("N").Substring(0, 8);
			MakeObjects(A, third);
			var path = Path.Combine(dir, "settings.cde");
			// Only the root's id is chosen.
			new DataExchange(A.GetScriptsDir(), A.GetExchangeInfo()).ExportDatabaseSettingsToCDE(A.Connection, new DMakeDbCommandInfo(A.Command),
				new Dictionary<string, IEnumerable<int>> { { "Objects", new[] { ids[0] } } }, path, new ExportParameters(), Progress);
			var b = B;
			Assert.True(b.ImportDatabaseFromStream(new[] { path }, true, new ImportParameters(), null, Progress), string.Join("; ", b.Errors));
			// Only object rows contain '<'. B gets root and child with their names, parents and
			// UIDs, and nothing else of this tag.
			Assert.Equal(Content(A).Where(r => r.Contains("<")), Content(b));
			Assert.Empty(Content(b, third));
		}

		[Fact]
		public void AnExportWithAReportWritesTheExportedObjects()
		{
			MakeObjects(A, g);
			var report = new FileInfo(Path.Combine(dir, "report.html"));
			// The report path and title are passed as the library's optional and Str types.
			ExportAll(A, new ExportParameters { ReportPath = report.to_optref(), ReportTitle = (Str)("Report " + g) });
			var html = File.ReadAllText(report.FullName);
			Assert.Contains("Report " + g, html);
			// Besides the title, the report names the category by its caption and the root by its
			// name.
			Assert.Contains("Cat " + g, html);
			Assert.Contains("R-" + g, html);
		}
	}
}
