/*
 * Builds small object trees in the shared test library with direct SQL. It then drives the
 * kernel's CSV export, CSV import, formula recalculation and object-tree queries over them, and
 * reads the results back through the library or SQL. Tree makes a fresh category with a root, one
 * child and parameter definitions not yet linked to any object. SetValue writes a value into the
 * vertical table that matches its CLR type, and DataTable moves chosen parameters into a new data
 * table, so a test can cover both storages at once. Every name gets a random suffix because all
 * tests share one database that outlives the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CADLibKernel;
using CADLibKernel.DataExchangeUnit;
using LightweightDataAccess;
using SylaLia;
using SyleVik;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Object trees on the test library: CSV export and import, formulas over the tree, the
	/// object-tree export query. Objects and parameter definitions get names of their own.
	/// </summary>
	public class CsvAndFormulaTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		/// <summary>
		/// Collects every progress report synchronously, in arrival order, so a test can filter the
		/// list by key once the import returns.
		/// </summary>
		class Reports : System.Collections.Generic.List<ProgressInfo>, IProgress<ProgressInfo> { public void Report(ProgressInfo value) => Add(value); }
		static int Insert(string sql, params object[] args) => Model3DTests.Insert(sql, args);
		/// <summary>
		/// Appends the first ten hex digits of a new GUID in upper case, which keeps names apart
		/// across tests and runs on the same database.
		/// </summary>
		static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
		static object Scalar(string sql, params object[] args) =>
			sql.Scalar2(Library.CurrentDbContext.Command, args.SelectMany((a, i) => new[] { "@p" + i, a }).ToArray());

		// A root with a child; the parameters of the given types (1 text, 2 integer, 3 real).
		static (int root, int child, string[] names) Tree(params int[] types)
		{
			int category = Library.CreateCategory(Unique("c"), Unique("C"));
			int root = Insert("insert into Objects (Name, idObjectCategory, nElementOrder) values (?, ?, 1) returning idObject", Unique("R"), category);
			int child = Insert("insert into Objects (Name, idObjectCategory, idParentObject, nElementOrder) values (?, ?, ?, 1) returning idObject", Unique("C"), category, root);
			// One name per requested type, so names[i] is the definition of type types[i].
			var names = types.Select(t => Unique("V")).ToArray();
			for (int i = 0; i < types.Length; i++)
				Insert("insert into ParamDefs (idType, Name, Caption) values (?, ?, ?) returning idParamDef", types[i], names[i], "cap " + names[i]);
			return (root, child, names);
		}

		/// <summary>
		/// The table comes from the CLR type of the value: int goes to type 2, double to 3,
		/// anything else to 1. The idParamDef is looked up by name in the same statement, and a
		/// null comment is sent as DBNull.
		/// </summary>
		static void SetValue(int idObject, string name, object value, string comment = null) =>
			Insert($"insert into {CADLibraryBase.GetParamSrcTable(value is int ? 2 : value is double ? 3 : 1)} (idObject, idParamDef, Value, Comment)"
				+ " select ?, idParamDef, ?, ? from ParamDefs where Name = ?", idObject, value, (object)comment ?? DBNull.Value, name);

		/// <summary>
		/// Reads through the kernel, so values kept in a data table and values inherited from
		/// parents come back too.
		/// </summary>
		static object Value(int idObject, string name) => Library.GetObjectParameterValue(idObject, name);

		/// <summary>The parameters moved into a new parameter data table by the storage build.</summary>
		static void DataTable(params string[] names) =>
			ParameterValueTests.DataTable(Library, Unique("t27_sp"), names.Select(n => (int)Scalar("select idParamDef from ParamDefs where Name = ?", n)).ToArray());

		[Fact]
		public void ExportCsvWritesTheObjectAndItsChildrenWithTheirParameters()
		{
			var (root, child, p) = Tree(1, 2, 3);
			SetValue(root, p[0], "a;b");
			SetValue(root, p[1], 5);
			SetValue(child, p[2], 2.5);
			DataTable(p[1]);
			var file = Path.GetTempFileName();
			try
			{
				var rootName = (string)Scalar("select Name from Objects where idObject = ?", root);
				Assert.True(Library.ExportCSV(new CLibObjectInfo(rootName, root, 0, 0, 0, 0, DateTime.Now), file, false), string.Join("; ", Library.Errors));
				var childName = (string)Scalar("select Name from Objects where idObject = ?", child);
				// There are four lines: the tree path of each column (1 for the root, 1_1 for the
				// child), the system names, the captions and the values. The value holding the
				// separator is quoted. {2.5} formats with the current culture, as the file is
				// expected to.
				Assert.Equal(new[] {
					"1;1;1;1_1;1_1",
					$"SYS_OBJECT_NAME;{p[1]};{p[0]};SYS_OBJECT_NAME;{p[2]}",
					$"{CADLibraryBase.SYS_NAME_CAPTION};cap {p[1]};cap {p[0]};{CADLibraryBase.SYS_NAME_CAPTION};cap {p[2]}",
					$"{rootName};5;\"a;b\";{childName};{2.5}" }, File.ReadAllLines(file, Encoding.GetEncoding(1251)));
			}
			finally { File.Delete(file); }
		}

		[Fact]
		public void ACsvOfThreeRowsMakesThreeObjectsFromATemplateAndASecondImportUpdatesThem()
		{
			// The root is the template and holds an integer p[0]. Its child holds a string p[1]
			// and an integer p[2], whose comment is the formula "parent's p[0] times 2".
			var (template, part, p) = Tree(2, 1, 2);
			SetValue(template, p[0], 1);
			SetValue(part, p[1], "steel");
			SetValue(part, p[2], 2, "=@P" + p[0] + "*2");
			DataTable(p[0]);
			var names = new[] { Unique("a"), Unique("b"), Unique("c") };
			string note = Unique("N"), twice = Unique("T");
			var file = new FileInfo(Path.GetTempFileName());
			// GetParamRefs names the text before '*' as the parameter a formula depends on.
			// EvaluateFormula multiplies that parameter's value by the number after '*', so a
			// parent value of 10 gives 20.
			var options = new CsvImport.Options
			{
				CsvFile = file, CsvEncoding = Encoding.UTF8, UpdateCalculatedParameters = true,
				GetParamRefs = f => new[] { f.Split('*')[0] },
				EvaluateFormula = (f, get, cur) => Convert.ToInt32(get(f.Split('*')[0])) * int.Parse(f.Split('*')[1]),
			};
			// Rewrites the one temp file and imports it against the template. It returns the Fail
			// and Done reports as "Key:Value" joined by '|', so "Done:" means a single Done with
			// an empty value and no Fail.
			Func<eCsvImportMode, string, string> import = (mode, csv) =>
			{
				File.WriteAllText(file.FullName, csv);
				var progress = new Reports();
				Assert.True(CsvImport.ImportCsv(mode, Library, new CLibObjectInfo("", template, 0, 0, 0, 0, DateTime.Now), options, progress),
					string.Join("; ", progress.Where(r => r.Key == EDataExchangeProgress.Exception).Select(r => r.Value)));
				return string.Join("|", progress.Where(r => r.Key == EDataExchangeProgress.Fail || r.Key == EDataExchangeProgress.Done).Select(r => r.Key + ":" + r.Value));
			};
			try
			{
				// Three header lines come first: the tree path per column, the system names and
				// the captions. Each later row copies the template tree, named from its first
				// cell, with the length on the root and the material on the child.
				Assert.Equal("Done:", import(eCsvImportMode.DimType, $"1;1;1_1\r\nSYS_OBJECT_NAME;{p[0]};{p[1]}\r\nИмя;Длина;Материал\r\n"
					+ $"{names[0]};10;wood\r\n{names[1]};20;iron\r\n{names[2]};30;glass\r\n"));
				var roots = names.Select(n => (int)Scalar("select idObject from Objects where Name = ? and idParentObject is null", n)).ToArray();
				var parts = roots.Select(r => (int)Scalar("select idObject from Objects where idParentObject = ?", r)).ToArray();
				// With UpdateCalculatedParameters set, each copy's p[2] is recomputed from its own
				// root: 10, 20 and 30 give 20, 40 and 60.
				Assert.Equal(new object[] { 10, 20, 30, "wood", "iron", "glass", 20, 40, 60 },
					roots.Select(r => Value(r, p[0])).Concat(parts.Select(o => Value(o, p[1]))).Concat(parts.Select(o => Value(o, p[2]))));
				Assert.Equal(new object[] { 1, "steel", 2 }, new[] { Value(template, p[0]), Value(part, p[1]), Value(part, p[2]) });

				// Rows matched to the objects by name; a new parameter is made for each new column, the last one's value by the formula of the second line.
				Assert.Equal("Done:", import(eCsvImportMode.Parameters, $"SYS_OBJECT_NAME;{p[0]};{note};{twice}\r\n;;;{p[0]}*2\r\n{names[0]};11;x;\r\n"));
				// Only the named row changes. roots[1] keeps 20, parts[0] follows its root to 11 ×
				// 2 = 22, and the new column twice holds "22" as text.
				Assert.Equal(new object[] { 11, 22, 20, "x", "22" }, new[] { Value(roots[0], p[0]), Value(parts[0], p[2]), Value(roots[1], p[0]), Value(roots[0], note), Value(roots[0], twice) });
				// Only one of the two header lines: a format error, nothing is written.
				var missing = Unique("M");
				Assert.Contains("не менее 2 строк", import(eCsvImportMode.Parameters, $"SYS_OBJECT_NAME;{missing}\r\n"));
				// PostgreSQL's count is a bigint, hence 0L; the definition of the new column was
				// never made.
				Assert.Equal(0L, Scalar("select count(*) from ParamDefs where Name = ?", missing));

				// A row whose path the template lacks: a structure mismatch, nothing kept.
				Assert.StartsWith("Fail:", import(eCsvImportMode.DimType, $"1;1_2\r\nSYS_OBJECT_NAME;{p[1]}\r\nИмя;М\r\n{Unique("d")};x\r\n"));
				// The template and its part plus three copies of two objects each make 8, so the
				// failed row left no object behind.
				Assert.Equal(8L, Scalar("select count(*) from Objects where idObjectCategory = (select idObjectCategory from Objects where idObject = ?)", template));
			}
			finally { file.Delete(); }
		}

		[Fact]
		public void AParametersImportWritesTheColumnsAfterAColumnWithoutAName()
		{
			var (root, _, p) = Tree(2);
			var rootName = (string)Scalar("select Name from Objects where idObject = ?", root);
			var file = new FileInfo(Path.GetTempFileName());
			try
			{
				// The second column has no name. The row's "x" under that empty header is skipped
				// and 7 lands in p[0].
				File.WriteAllText(file.FullName, $"SYS_OBJECT_NAME;;{p[0]}\r\n;;\r\n{rootName};x;7\r\n");
				var progress = new Reports();
				Assert.True(CsvImport.ImportCsv(eCsvImportMode.Parameters, Library, new CLibObjectInfo("", root, 0, 0, 0, 0, DateTime.Now),
					new CsvImport.Options { CsvFile = file, CsvEncoding = Encoding.UTF8 }, progress));
				Assert.Equal(7, Value(root, p[0]));
			}
			finally { file.Delete(); }
		}

		[Fact]
		public void AFormulaParameterIsComputedFromItsParentsAndWrittenBack()
		{
			var (root, child, p) = Tree(2, 2, 18);
			SetValue(root, p[0], 5);
			// The child's stored 0 is stale; the formula in its comment asks for the parent's p[0]
			// times 2.
			SetValue(child, p[1], 0, "=@P" + p[0] + "*2");
			DataTable(p[0]);
			ObjectTreeQuery.WithObjectTreeQuery(Library, Library.CurrentDbContext, ObjectTreeQuery.MakeInputObjects(new[] { new object[] { child, null } })(), otq =>
			{
				// Key a marks the root's p[0] as the changed value that recalculation starts from.
				var a = new ObjectTreeQuery.ParamKey(new idObject(root), otq.GetParamDefId(p[0]));
				// The child has no p[0] of its own, so the query returns its parent's 5.
				Assert.Equal(5, otq.GetObjectParameterValue(new idObject(child), p[0]));
				otq.SetObjectParameterValue(new idObject(root), p[0], 6, false);
				otq.SetObjectParameterValue(new idObject(root), p[2], 4, false);
				// Returns the keys that were recomputed because their formulas depend on a: the
				// child's p[1] becomes 6 × 2 = 12.
				var updated = otq.UpdateCalculatedParameterValues(new[] { a }, f => new[] { f.Split('*')[0] },
					(f, id, value) => (int)otq.GetObjectParameterValue(id, f.Split('*')[0]) * int.Parse(f.Split('*')[1]));
				Assert.Equal(new[] { new ObjectTreeQuery.ParamKey(new idObject(child), otq.GetParamDefId(p[1])) }, updated);
				otq.WriteObjectParameters();
			});
			// The value reads 12, while the comment, read with "@?", still holds the formula.
			Assert.Equal(new object[] { 6, 12, "=@P" + p[0] + "*2", 4 }, new[] { Value(root, p[0]), Value(child, p[1]), Value(child, "@?" + p[1]), Value(root, p[2]) });

			// The values read back by the kernel, their temp tables on the connection that reads them.
			var read = Library.GetObjectsParameters(new[] { child });
			Assert.Equal(12, read[child].Single().Value);
			Assert.Equal(p[1], read[child].Single().ParamDef.Name);
			Assert.Equal(6, Library.GetObjectsParameters(new[] { root, child }, new[] { (int)ParamId(p[0]) })[root].Single().Value);
		}

		static int ParamId(string name) => (int)Scalar("select idParamDef from ParamDefs where Name = ?", name);

		[Fact]
		public void TheObjectTreeExportListsTheChosenObjectsWithTheirParents()
		{
			var (root, child, _) = Tree();
			var names = new[] { root, child }.ToDictionary(id => id, id => (string)Scalar("select Name from Objects where idObject = ?", id));
			var rows = Library.QueryObjectTree(new[] { root, child });
			// Both lists are sorted, so only the five idObject<idParentObject pairs are checked
			// and not their order. The root's missing parent shows as 0.
			Assert.Equal(new[] { $"{child}<{child}", $"{child}<{root}", $"{child}<{root}", $"{root}<0", $"{root}<{root}" }.OrderBy(s => s),
				rows.Select(o => $"{o.idObject}<{o.idParentObject}").OrderBy(s => s));
			Assert.All(rows, o => Assert.Equal(names[o.idObject], o.Name));
			// Given one row of the child, QueryObjects returns the object with its real parent,
			// name and UID.
			var one = Library.QueryObjects(rows.Where(o => o.idObject == child).Take(1).ToList()).Single();
			Assert.Equal(new object[] { child, root, names[child], Scalar("select UID from Objects where idObject = ?", child) }, new object[] { one.idObject, one.idParentObject, one.Name, one.UID });
		}
	}
}
