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
		static readonly Lazy<Tuple<TestLibrary, bool>> second = new Lazy<Tuple<TestLibrary, bool>>(() =>
		{
			var library = new TestLibrary();
			if (!library.Create(TestLibrary.Parameters(nameB)))
				throw new Exception("The second library was not made: " + string.Join("; ", library.Errors));
			return Tuple.Create(library, library.IsEmptyDatabase());
		});
		/// <summary> B, its connection made the current one (the destination of the kernel's imports). </summary>
		static TestLibrary B
		{
			get
			{
				Assert.True(second.Value.Item1.Connect(TestLibrary.Parameters(nameB)), string.Join("; ", second.Value.Item1.Errors));
				second.Value.Item1.Errors.Clear();
				return second.Value.Item1;
			}
		}

		readonly string dir = Path.Combine(Path.GetTempPath(), "cadlib26_" + Guid.NewGuid().ToString("N"));
		readonly string g = Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly List<ImportBuild> conflicts = new List<ImportBuild>();

		public ExchangeLibraryTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		static object Scalar(CADLibraryBase lib, string sql, params object[] args) => sql.Scalar2(lib.CurrentDbContext.Command, args);
		static void Exec(CADLibraryBase lib, string sql, params object[] args) => sql.NonQuery(lib.CurrentDbContext.Command, 600, args);
		static string[] Rows(CADLibraryBase lib, string sql, params object[] args) =>
			sql.ToEnumerable(lib.CurrentDbContext.Command, r => r.GetString(0), args).OrderBy(v => v, StringComparer.Ordinal).ToArray();
		static void Progress(EDataExchangeProgress p, object value) { Assert.False(p == EDataExchangeProgress.Error && value is string, value as string); }

		/// <summary> Objects R-g and its child C-g, of a category of their own, with a value in each vertical table. </summary>
		static int[] MakeObjects(CADLibraryBase lib, string g)
		{
			var cat = Convert.ToInt32(Scalar(lib, "INSERT INTO ObjectCategories (Name, Caption) VALUES (?, ?) RETURNING idObjectCategory", "@n", "CAT_" + g, "@c", "Cat " + g));
			Exec(lib, "INSERT INTO ParamDefs (idType, Name, Caption) VALUES (1, ?, 'S'), (2, ?, 'I'), (3, ?, 'D')", "@s", "S_" + g, "@i", "I_" + g, "@d", "D_" + g);
			int root = lib.CreateObjectRecord("R-" + g, cat, 0, 0, 0, lib.CurrentUser), child = lib.CreateObjectRecord("C-" + g, cat, root, 0, 0, lib.CurrentUser);
			Exec(lib, @"INSERT INTO Parameters_STR (idObject, idParamDef, Value, Comment) SELECT ?, idParamDef, 'text', 'note' FROM ParamDefs WHERE Name = ?;
INSERT INTO Parameters_INT (idObject, idParamDef, Value) SELECT ?, idParamDef, 42 FROM ParamDefs WHERE Name = ?;
INSERT INTO Parameters_DBL (idObject, idParamDef, Value) SELECT ?, idParamDef, 2.5 FROM ParamDefs WHERE Name = ?",
				"@o1", root, "@s", "S_" + g, "@o2", root, "@i", "I_" + g, "@o3", child, "@d", "D_" + g);
			return new[] { root, child };
		}

		/// <summary> The objects of this test: name, parent and UID, then name, parameter, value and comment. </summary>
		string[] Content(CADLibraryBase lib) => Rows(lib, @"
SELECT O.Name || '<' || coalesce(P.Name, '') || ' ' || O.UID FROM Objects O LEFT JOIN Objects P ON P.idObject = O.idParentObject WHERE O.Name LIKE ?
UNION ALL SELECT O.Name || '.' || D.Name || '=' || V.Value || coalesce(' ' || V.Comment, '') FROM Objects O
  JOIN (SELECT idObject, idParamDef, Value, Comment FROM Parameters_STR UNION ALL SELECT idObject, idParamDef, Value::text, Comment FROM Parameters_INT
    UNION ALL SELECT idObject, idParamDef, Value::text, Comment FROM Parameters_DBL) V ON V.idObject = O.idObject
  JOIN ParamDefs D ON D.idParamDef = V.idParamDef WHERE O.Name LIKE ?", "@a", "%-" + g, "@b", "%-" + g);

		string ExportAll(CADLibraryBase lib, ExportParameters xparams = null)
		{
			var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".cde");
			new DataExchange(lib.GetScriptsDir(), lib.GetExchangeInfo())
				.ExportEntireDatabaseToCDE(lib.Connection, new DMakeDbCommandInfo(lib.Command), path, xparams ?? new ExportParameters(), Progress);
			return path;
		}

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
			var empty = second.Value.Item2;

			B.Import(new[] { path }, true, new ImportParameters(), null, Progress);
			Assert.Equal(Content(A), Content(B));
			Assert.Equal(5, Content(B).Length);
			Assert.True(empty);
			Assert.False(B.IsEmptyDatabase(), string.Join("; ", B.Errors));
		}

		[Fact]
		public void AConflictingImportOverwritesOnlyWhenAskedAndLeavesOtherObjectsValues()
		{
			var ids = MakeObjects(A, g);
			var first = ExportAll(A);
			MakeObjects(B, Guid.NewGuid().ToString("N").Substring(0, 8));
			B.Import(new[] { first }, true, new ImportParameters(), null, Progress);
			var before = Content(B);
			Exec(A, "UPDATE Objects SET Name = 'x' || Name WHERE idObject = ?; UPDATE Parameters_INT SET Value = 43 WHERE idObject = ?; DELETE FROM Parameters_STR WHERE idObject = ?",
				"@a", ids[1], "@b", ids[0], "@c", ids[0]);
			var second = ExportAll(A);

			B.Import(new[] { second }, true, new ImportParameters(), null, Progress);
			Assert.Equal(before, Content(B));

			var others = Rows(B, "SELECT count(*)::text FROM Parameters_STR");
			B.Import(new[] { second }, true, new ImportParameters(), b => Resolve(b, EObjectConflictResolution.Overwrite, EParameterConflictResolution.ReplaceAll), Progress);
			Assert.Single(conflicts);
			Assert.Empty(B.Errors);
			var after = Content(B);
			Assert.Contains(after, r => r.StartsWith("xC-" + g + "<R-" + g));
			Assert.Contains("R-" + g + ".I_" + g + "=43", after);
			Assert.DoesNotContain(after, r => r.Contains(".S_" + g));
			Assert.Equal(int.Parse(others[0]) - 1, int.Parse(Rows(B, "SELECT count(*)::text FROM Parameters_STR")[0]));
		}
	}
}
