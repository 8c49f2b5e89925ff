/*
 * Checks three kernel logs on the test library database: the change log (with its session switch
 * and its logging triggers), the undo log, and the user registry's CSV import and table export.
 * Each test makes an object, parameters, a data table or users whose names end in this instance's
 * suffix, then reads the rows back with plain SQL through the small helpers. Names from one run
 * cannot clash with those a run before left behind, because the suffix is drawn anew for each test
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CADLibKernel;
using CADLibKernel.DataExchangeUnit;
using FLib;
using LightweightDataAccess;
using SylaLia;
using SyleVik;
using SylaLia.IO;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The change log, the undo log and the user registry on the test library database.
	/// </summary>
	public class ChangeLogUndoTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		/// <summary>
		/// Eight hex characters of a new GUID; every name a test makes ends in them, so rows of
		/// earlier runs on the same database never match its queries.
		/// </summary>
		readonly string g = Guid.NewGuid().ToString("N").Substring(0, 8);

		static object Scalar(CADLibraryBase lib, string sql, params object[] args) => sql.Scalar2(lib.CurrentDbContext.Command, args);
		static void Exec(CADLibraryBase lib, string sql, params object[] args) => sql.NonQuery(lib.CurrentDbContext.Command, 600, args);
		static string[] Rows(CADLibraryBase lib, string sql, params object[] args) => sql.ToEnumerable(lib.CurrentDbContext.Command, r => r.GetString(0), args).ToArray();
		/// <summary>
		/// Reads the output parameter of the IsChangeLogEnabled procedure; it stays false when the
		/// procedure sets nothing.
		/// </summary>
		static bool Enabled(CADLibraryBase lib) { bool enabled = false; lib.CurrentDbContext.SPOut(0).IsChangeLogEnabled().enabled.Out(ref enabled); return enabled; }

		/// <summary> An object O-g with the value 1 (comment c) of parameter I_g in Parameters_INT, 'a' of S_g in Parameters_STR
		/// and 5 (comment h) of H_g in the data table t26_g the storage build makes. </summary>
		int MakeObject(CADLibraryBase lib)
		{
			int id = lib.CreateObjectRecord("O-" + g, 0, 0, 0, 0, lib.CurrentUser);
			// The ? marks take the name/value pairs in order: three definitions (types 2, 1, 2),
			// then the integer and string values of the first two.
			Exec(lib, @"INSERT INTO ParamDefs (idType, Name, Caption) VALUES (2, ?, 'I'), (1, ?, 'S'), (2, ?, 'H');
INSERT INTO Parameters_INT (idObject, idParamDef, Value, Comment) SELECT ?, idParamDef, 1, 'c' FROM ParamDefs WHERE Name = ?;
INSERT INTO Parameters_STR (idObject, idParamDef, Value) SELECT ?, idParamDef, 'a' FROM ParamDefs WHERE Name = ?", "@i", "I_" + g, "@s", "S_" + g, "@h", "H_" + g, "@o1", id, "@n1", "I_" + g, "@o2", id, "@n2", "S_" + g);
			ParameterValueTests.DataTable(lib, "t26_" + g, Convert.ToInt32(Scalar(lib, "SELECT idParamDef FROM ParamDefs WHERE Name = ?", "@h", "H_" + g)));
			// H_g has its own column in t26_g, so its value and comment go through the stored
			// procedures rather than a plain INSERT.
			lib.SP().spSetObjectParameterValueByName(idObject: id, paramName: "H_" + g, value: "5");
			lib.SP().spSetObjectParameterComment(idObject: id, paramName: "H_" + g, comment: "h");
			return id;
		}

		/// <summary>
		/// concat_ws skips NULLs, so an insert shows only its new value and a delete only its old
		/// one.
		/// </summary>
		string[] Log(CADLibraryBase lib, int id) => Rows(lib, @"SELECT concat_ws(' ', L.Operation, L.ChangeType, L.TableName, L.ColumnName, L.OldValue, L.NewValue) FROM ChangeLog L
  JOIN Objects O ON O.UID = L.ObjectUID WHERE O.idObject = ? ORDER BY L.idChangeLog", "@id", id);

		[Fact]
		public void ChangesAreLoggedUnlessTheSessionOrTheTriggersAreSwitchedOff()
		{
			var id = MakeObject(Library);
			Exec(Library, "UPDATE Parameters_INT SET Value = 2, Comment = 'd' WHERE idObject = ?; UPDATE Objects SET Name = 'P-' || ? WHERE idObject = ?", "@o", id, "@g", g, "@o2", id);
			Library.SP().spSetObjectParameterValueByName(idObject: id, paramName: "H_" + g, value: "6");
			Library.DeleteParameter(id, "H_" + g);
			// Ten records: the inserts are type 1 and the comment set after an insert is a type 2
			// update. Changing a value and a comment in one UPDATE gives two records, type 1 for
			// Value (1 to 2) and type 2 for Comment (c to d).
			Assert.Equal(new[] { "I 1 Objects Name O-" + g, $"I 1 Parameters_INT I_{g} 1", $"I 1 Parameters_STR S_{g} a", $"I 1 t26_{g} H_{g} 5", $"U 2 t26_{g} H_{g} h",
				$"U 1 Parameters_INT I_{g} 1 2", $"U 2 Parameters_INT I_{g} c d", $"U 1 Objects Name O-{g} P-{g}", $"U 1 t26_{g} H_{g} 5 6", $"D 1 t26_{g} H_{g} 6" }, Log(Library, id));

			// Nesting FromDisabledChangeLog inside returns its lambda's value (5) and leaves
			// logging off, so the update to 3 is not logged either.
			ChangeLog.WithDisabledChangeLog(Library.CurrentDbContext, () =>
			{
				Assert.False(Enabled(Library));
				Assert.Equal(5, ChangeLog.FromDisabledChangeLog(Library.CurrentDbContext, () => 5));
				Assert.False(Enabled(Library));
				Exec(Library, "UPDATE Parameters_INT SET Value = 3 WHERE idObject = ?", "@o", id);
			});
			Assert.True(Enabled(Library));
			var triggers = ChangeLog.CreateTriggerEnabler(EServerType.PGSQL, DataExchange.MakeMergedExchange(Library.GetScriptsDir(), Library.GetExchangeInfo()),
				ExtendedTable.QuerySchemas(Library.Command, None<string>.Value));
			// The triggers are switched back on in finally, so the tests after this one still log
			// even if the delete fails.
			triggers.EnableLoggingTriggers(false, Library.Command);
			try { Exec(Library, "DELETE FROM Parameters_STR WHERE idObject = ?", "@o", id); }
			finally { triggers.EnableLoggingTriggers(true, Library.Command); }
			// Still ten: neither the update to 3 nor the delete of the string value was recorded.
			Assert.Equal(10, Log(Library, id).Length);

			ChangeLog.AddRecord(Library.SP(0), "Import", 1, null, g);
			// The two spaces mean OldValue comes back as an empty string, not NULL, which
			// concat_ws would drop.
			Assert.Equal("Import 1  " + Library.CurrentUser, Scalar(Library, "SELECT concat_ws(' ', Operation, ChangeType, OldValue, idUser) FROM ChangeLog WHERE NewValue = ?", "@g", g));
		}

		[Fact]
		public void DeletedValuesAreUndoneGroupByGroupUntilUndoIsBlocked()
		{
			var lib = ExchangeLibraryTests.B;
			var id = MakeObject(lib);
			// Lists every value as Name=Value comment from both parameter tables and from t26_g
			// where H_g is defined, sorted so the comparisons do not depend on row order.
			Func<string[]> values = () => Rows(lib, $@"SELECT D.Name || '=' || V.Value || coalesce(' ' || V.Comment, '') FROM (SELECT idObject, idParamDef, Value::text, Comment FROM Parameters_INT
  UNION ALL SELECT idObject, idParamDef, Value, Comment FROM Parameters_STR) V JOIN ParamDefs D USING (idParamDef) WHERE V.idObject = ?
  UNION ALL SELECT 'H_{g}=' || ""H_{g}"" || ' ' || ""H_{g}#COMMENT"" FROM t26_{g} WHERE idObject = ? AND ""H_{g}#DEFINED"" ORDER BY 1", "@o", id, "@o2", id);
			var all = values();
			Exec(lib, "DELETE FROM Parameters_INT WHERE idObject = ?", "@o", id);
			Exec(lib, "DELETE FROM Parameters_STR WHERE idObject = ?", "@o", id);
			lib.DeleteParameter(id, "H_" + g);
			Assert.Empty(values());
			// Each Undo restores one deletion, the last one first: H, then S, then the integer.
			Assert.True(lib.Undo());
			Assert.Equal(new[] { "H_" + g + "=5 h" }, values());
			Assert.True(lib.Undo());
			Assert.Equal(new[] { "H_" + g + "=5 h", "S_" + g + "=a" }, values());
			Assert.True(lib.Undo());
			Assert.Equal(all, values());
			// Drains what is left of the undo log, at most 1000 steps, so the next Undo has
			// nothing to undo.
			for (int i = 0; i < 1000 && lib.Undo(); i++) { }
			Assert.False(lib.Undo());

			// With cadlib.disable_undo_log set for the session, the delete is not put in the undo
			// log, so it cannot be undone.
			Exec(lib, "SET cadlib.disable_undo_log = 1; DELETE FROM Parameters_INT WHERE idObject = ?; SET cadlib.disable_undo_log = 0", "@o", id);
			Assert.False(lib.Undo());
			Assert.Equal(new[] { "H_" + g + "=5 h", "S_" + g + "=a" }, values());
			lib.Disconnect();
		}

		[Fact]
		public void TheUserRegistryExportsUsersAndImportsThemFromCsv()
		{
			var group = Convert.ToInt32(Scalar(Library, "INSERT INTO SysGroups (SysName, Caption) VALUES (?, 'G') RETURNING idSysGroup", "@n", "G_" + g));
			var csv = Path.GetTempFileName();
			var cde = new FileInfo(Path.GetTempFileName());
			try
			{
				File.WriteAllText(csv, $"u1_{g};u1@x\r\nu2_{g};u2@x\r\n");
				UserRegistryExchange.ImportCsv(Library, new FileInfo(csv), Encoding.UTF8, false, false, false,
					new[] { new KeyValuePair<string, int>("Name", 0), new KeyValuePair<string, int>("Mail", 1) }, new[] { group });
				Assert.Equal(new[] { $"u1_{g} G_{g}", $"u2_{g} G_{g}" }, Rows(Library, @"SELECT U.Name || ' ' || G.SysName FROM SysUsers U JOIN SysGroupUsers GU USING (idSysUser)
  JOIN SysGroups G USING (idSysGroup) WHERE U.Name LIKE ? ORDER BY 1", "@n", "%_" + g));
				File.WriteAllText(csv, $"U1_{g};new@x\r\n");
				// u1_g is matched here though the file writes U1_g: its name takes that case and
				// its mail is replaced.
				UserRegistryExchange.ImportCsv(Library, new FileInfo(csv), Encoding.UTF8, true, false, false,
					new[] { new KeyValuePair<string, int>("Name", 0), new KeyValuePair<string, int>("Mail", 1) }, new int[0]);
				Assert.Equal("U1_" + g + " new@x", Scalar(Library, "SELECT Name || ' ' || Mail FROM SysUsers WHERE lower(Name) = ?", "@n", "u1_" + g));
				File.WriteAllText(csv, $"U1_{g}\r\nu3_{g}\r\n");
				UserRegistryExchange.ImportCsv(Library, new FileInfo(csv), Encoding.UTF8, false, true, true, new[] { new KeyValuePair<string, int>("Name", 0) }, new int[0]);
				// In LIKE, u_\_ is u, any one character, then a literal underscore; of u1_g, u2_g
				// and u3_g only u3_g, named in the third import, gets a server role.
				Assert.Equal(new[] { "u3_" + g }, Rows(Library, "SELECT rolname::text FROM pg_roles WHERE rolname LIKE ?", "@n", "u_\\_" + g));

				UserRegistryExchange.Export(Library, true, cde);
				using (var stream = new ImportTableStream(cde.FullName))
				{
					stream.ReadDbVersion();
					// Counts the rows of each exported table by reading it to its end.
					var tables = stream.Tables().Select(t => { var r = new ImportTableStreamReader(stream, t); int n = 0; while (r.Read()) n++; return t.Name + " " + n; }).ToList();
					Assert.Contains("SysUsers " + Scalar(Library, "SELECT count(*) FROM SysUsers"), tables);
					Assert.Contains("SysGroupUsers " + Scalar(Library, "SELECT count(*) FROM SysGroupUsers"), tables);
					Assert.Contains(tables, t => t.StartsWith("SysGroups "));
				}
			}
			finally
			{
				File.Delete(csv);
				cde.Delete();
				// Server roles are not dropped with the test data, so the one made for u3_g is
				// dropped here.
				Exec(Library, "DROP ROLE IF EXISTS u3_" + g);
			}
		}
	}
}
