/*
 * Exercises the kernel's parameter definition API on the shared PostgreSQL test library: creation,
 * editing, deletion, XML import and export, value lists, categories, dependencies and group
 * visibility flags. The database is shared and kept between runs, so each test tags every name it
 * creates with an eight-character random suffix and deletes what it made at the end. Def builds an
 * in-memory definition for the kernel's create and update calls, and Import feeds XML through a
 * temporary file. Scalar and ExecuteNonResultQuery reach the tables directly, either to set up
 * rows the API does not expose or to check what it left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CADLibKernel;
using LightweightDataAccess;
using NExtensions;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Parameter definitions, their categories, value lists, dependencies, measure units and
	/// group flags on the test library.
	/// </summary>
	public class ParamDefTests
	{
		/// <summary>
		/// The one library instance that every test in the run shares, created lazily on first use.
		/// </summary>
		static TestLibrary Library => TestLibrary.Shared;
		/// <summary>
		/// The first eight hex digits of a new Guid, enough to keep names from colliding across
		/// runs in the shared database.
		/// </summary>
		static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Joined kernel errors, used as the assertion message so a failure shows why the kernel
		/// refused.
		/// </summary>
		static string Errors() => string.Join("; ", Library.Errors);
		static object Scalar(string sql, params object[] args) => sql.Scalar2(Library.CurrentDbContext.Command, args);
		/// <summary>
		/// Category i gets parameter order i + 1 and category order 10 + i, so a single category is
		/// stored with orders 1 and 10.
		/// </summary>
		static CLibParamDefInfo Def(string name, string caption, params string[] categories) => new CLibParamDefInfo
		{
			midType = 1, mstrName = name, mstrCaption = caption, mnSize = 50,
			mCategories = categories.Select((c, i) => new CLibParamCategoryInfo(c) { idParamOrder = i + 1, idCategoryOrder = 10 + i }).ToList()
		};
		/// <summary>
		/// Creates a bare object record with a unique name, used to hold parameter values written
		/// by raw SQL.
		/// </summary>
		static int NewObject() => Library.CreateObjectRecord("pd_" + U(), 2, 0, 0, -1, Library.CurrentUser);
		/// <summary>
		/// ImportParameters only takes a file path, so the XML is saved to a temporary file first.
		/// </summary>
		static void Import(XElement parameters, bool checkExist)
		{
			var file = Path.GetTempFileName();
			new XDocument(parameters).Save(file);
			Library.ImportParameters(file, checkExist);
			File.Delete(file);
		}

		[Fact]
		public void DefinitionsRoundTripThroughXmlWithCategoriesValuesAndUnits()
		{
			string u = U(), a = "XA_" + u, b = "XB_" + u, cat = "XCat " + u;
			// Parameter A sets size, read-only flag, accuracy, base and display units, one
			// category with explicit orders, and two values given in the order v2, v1. Parameter B
			// gives only a name and a type.
			Import(XElement.Parse($@"<PARAMETERS>
<PARAMETER type=""1"" prescision=""20"" readonly=""1"" accuracy=""2"" valueType=""1"" sysNameMeasureUnitBase=""M"" sysNameMeasureUnit=""mm"">
<NAME>{a}</NAME><COMMENT>Параметр А</COMMENT><DEFAULT>d</DEFAULT><CATEGORIES><CATEGORY order=""3"" categoryOrder=""7"">{cat}</CATEGORY></CATEGORIES>
<VALUES><VALUE><DATA>v2</DATA><COMMENT>c2</COMMENT></VALUE><VALUE><DATA>v1</DATA></VALUE></VALUES></PARAMETER>
<PARAMETER type=""2""><NAME>{b}</NAME></PARAMETER></PARAMETERS>"), true);

			// The lookup takes a lower-cased name, so name matching here does not depend on case.
			var pa = Library.GetParamDef(a.ToLower());
			// The prescision attribute ends up as mnSize (20).
			Assert.Equal(("Параметр А", 20, true, "d", 2), (pa.mstrCaption, pa.mnSize, pa.mbReadonly, pa.mstrDefaultValue, pa.mnAccuracy));
			Assert.True(pa.midMeasureUnitBase > 0 && pa.midMeasureUnit > 0 && pa.midMeasureUnit != pa.midMeasureUnitBase);
			Assert.Equal(new[] { "v2", "v1" }, Library.GetParamDefValues(pa.midParamDef).Select(v => v.mValue));
			Assert.Equal("c2", Library.GetParameterValuesCommented(pa.midParamDef)["v2"]);
			Assert.Equal(new[] { "v1", "v2" }, Library.GetParamValuesList(pa.midParamDef).OrderBy(v => v));
			Assert.Equal(cat, Library.GetParameterCategories(pa.midParamDef).Values.Single());
			// The category list is keyed by the upper-cased category name.
			Assert.Equal(7, Library.GetParamCategoriesList()[cat.ToUpper()].idCategoryOrder);
			var pb = Library.GetParamDefs().Single(p => p.mstrName == b);
			// With no COMMENT and no CATEGORIES, B gets its own name as caption and a single
			// default category.
			Assert.Equal((2, b, "Общие"), (pb.midType, pb.mstrCaption, pb.mCategories.Single().mstrName));
			Assert.Equal(pa.midParamDef, Library.dmParamDefs.paramDefsByName[a].idParamDef);
			Assert.Contains(Library.GetParameterCategoriesAll(), c => c.Value == cat);

			// Called without arguments, ExportParameters returns the XML as a string.
			var exported = XDocument.Parse(Library.ExportParameters()).Root;
			var xa = exported.Elements("PARAMETER").Single(p => (string)p.Element("NAME") == a);
			// The display unit imported as "mm" is exported by its upper-cased system name "MM".
			Assert.Equal(("M", "MM", "1", "20"), ((string)xa.Attribute("sysNameMeasureUnitBase"), (string)xa.Attribute("sysNameMeasureUnit"), (string)xa.Attribute("readonly"), (string)xa.Attribute("prescision")));
			// Each category is written as its name followed by the order (3) and category order
			// (7) from the import.
			Assert.Equal(cat + " 3 7", string.Join(" ", xa.Descendants("CATEGORY").Select(c => c.Value + " " + c.Attribute("order").Value + " " + c.Attribute("categoryOrder").Value)));
			Assert.Equal("v2 c2 v1", string.Join(" ", xa.Descendants("VALUE").SelectMany(v => v.Elements()).Select(e => e.Value)));
			Assert.Contains(exported.Descendants("MEASURE_UNIT"), m => (string)m.Attribute("SysName") == "MM");

			// The file overload must write the same document as the string overload.
			var file = Path.GetTempFileName();
			Library.ExportParameters(file);
			Assert.Equal(exported.ToString(), XDocument.Load(file).Root.ToString());
			File.Delete(file);
			// Only this test's parameters are re-imported, so definitions of other tests and runs
			// are not touched.
			var mine = new XElement("PARAMETERS", exported.Elements("PARAMETER").Where(p => ((string)p.Element("NAME")).EndsWith(u)));
			// The first COMMENT in document order is A's caption; the values' comments follow it.
			mine.Descendants("COMMENT").First().Value = "Изменён";
			Import(mine, true);
			Assert.Equal("Параметр А", Library.GetParamDefCaption(a));
			Import(mine, false);
			Assert.Equal("Изменён", Library.GetParamDefCaption(a));
			// Re-importing keeps the value order and the measure unit resolution.
			Assert.Equal(new[] { "v2", "v1" }, Library.GetParamDefValues(pa.midParamDef).Select(v => v.mValue));
			Assert.Equal(pa.midMeasureUnit, Library.GetParamDef(a).midMeasureUnit);
		}

		[Fact]
		public void DefinitionsAreMadeEditedAndReadThroughTheKernel()
		{
			string u = U(), name = "ED_" + u;
			var p = Def(name, "Ред " + u, "EdCat " + u);
			// CreateParamDef writes the new id back into p.midParamDef.
			Library.CreateParamDef(p);
			var id = p.midParamDef;
			Assert.True(id > 0, Errors());
			Assert.Equal(id, Library.GetParamDefId(name.ToLower()));
			// The same call returns -1 for the system name sys_object_name.
			Assert.Equal((id, -1), (Library.GetParamDefIdWithSystem(name), Library.GetParamDefIdWithSystem("sys_object_name")));
			Assert.Equal((name, "Ред " + u), (Library.GetParameterName(id, false), Library.GetParameterName(id, true)));
			// A caption lookup by an unknown name returns the name itself.
			Assert.Equal(("Ред " + u, "Ред " + u, "none" + u), (Library.GetParamDefCaption(id), Library.GetParamDefCaption(name), Library.GetParamDefCaption("none" + u)));
			// Id -1 is included in the request, but only the row of the real id is read.
			var q = Library.QueryParamDefs(new[] { id, -1 }, new[] { "Name", "Size" });
			Assert.Equal((name, 50), ((string)q[id]["Name"], (int)q[id]["Size"]));
			Assert.Equal("Целое", Library.GetTypesList()[2]);
			Assert.Equal("EdCat " + u, Library.GetParamDefCategories(id).Single().mstrName);

			p.mstrCaption = "Ред2 " + u;
			p.mCategories = new List<CLibParamCategoryInfo> { new CLibParamCategoryInfo("EdCat2 " + u) };
			Library.UpdateParamDef(p);
			Assert.Equal(("Ред2 " + u, "EdCat2 " + u), (Library.GetParamDef(id).mstrCaption, Library.GetParameterCategories(id).Values.Single()));
			// The first measure unit in the table is used for both base and display unit.
			p.midMeasureUnitBase = p.midMeasureUnit = Convert.ToInt32(Scalar("select min(idMeasureUnit) from MeasureUnits"));
			Library.UpdateParamDef(p);
			Assert.Equal((p.midMeasureUnitBase, p.midMeasureUnit), (Library.GetParamDef(id).midMeasureUnitBase, Library.GetParamDef(id).midMeasureUnit));
			// setParamCategory adds a category next to the existing one instead of replacing it,
			// so the count becomes 2.
			Library.setParamCategory(id, "EdCat3 " + u, 4, 11);
			Assert.Equal(2, Library.GetParameterCategories(id).Count);

			// Two variants with the same value "b" are stored once.
			Library.UpdateParamDefVariants(name, new List<CLibParamValue> { new CLibParamValue("b", "cb"), new CLibParamValue("b", "cb2") });
			Assert.Equal(new[] { "b" }, Library.GetParameterValuesCommented(id).Keys);
			// A second call replaces the whole list and keeps the given order b, a.
			Library.UpdateParamDefVariants(name, new List<CLibParamValue> { new CLibParamValue("b", "cb"), new CLibParamValue("a", "ca") });
			Assert.Equal(new[] { "b", "a" }, Library.GetParamDefValues(id).Select(v => v.mValue));
			// The SortedList orders its keys, so the values are stored as y, then z.
			Assert.True(Library.UpdateParamDefValues(id, new SortedList<string, string> { { "z", "cz" }, { "y", "cy" } }), Errors());
			Assert.Equal(new[] { "y cy", "z cz" }, Library.GetParamDefValues(id).Select(v => v.mValue + " " + v.mstrComment));

			// For an existing name, EnsureParamExists returns that id and ignores the caption and
			// category passed.
			Assert.Equal(id, Library.EnsureParamExists(name.ToLower(), "x", "Общие", true));
			// A new definition made this way gets its name upper-cased: "en_" + u becomes "EN_" +
			// u in upper case.
			var ensured = Library.EnsureParamExists("en_" + u, "En", "EnCat " + u, true);
			Assert.Equal(("EN_" + u.ToUpper(), "EnCat " + u), (Library.GetParamDef(ensured).mstrName, Library.GetParameterCategories(ensured).Values.Single()));
			// Without arguments, CreateParamDef makes a definition whose name begins with ATTR.
			var made = Library.CreateParamDef();
			Assert.True(made > 0, Errors());
			Assert.Equal(("ATTR", "Общие"), (Library.GetParamDef(made).mstrName.Substring(0, 4), Library.GetParameterCategories(made)[2]));
			var uploaded = new ParamDef("UP_" + u, "Up", 3, 0, false, "1.5", "");
			uploaded.Variants.Add(new ParamDefVariant("2.5", "c"));
			Assert.True(Library.UploadParamDefs(new List<ParamDef> { uploaded }), Errors());
			Assert.Equal(("1.5", "2.5"), (Library.GetParamDef("up_" + u).mstrDefaultValue, Library.GetParamValuesList(Library.GetParamDefId("UP_" + u)).Single()));

			var madeName = Library.GetParamDef(made).mstrName;
			var all = Library.GetParamDefs().Where(d => d.mstrName.ToUpper().EndsWith(u.ToUpper()) || d.midParamDef == made).ToList();
			var changed = Def("NEW_" + u, "New", "EdCat " + u);
			Assert.True(Library.UpdateParamDefs(all, all.Where(d => d.midParamDef != made).Concat(new[] { changed }).ToList(), new Dictionary<string, CLibParamCategoryInfo>(),
				new Dictionary<string, List<CLibParamValue>> { { changed.mstrName.ToUpper(), new List<CLibParamValue> { new CLibParamValue("n", "") } } }, false), Errors());
			Assert.Equal((0, "n"), (Library.GetParamDefId(madeName), Library.GetParamValuesList(Library.GetParamDefId("NEW_" + u)).Single()));
			// Cleanup removes every definition carrying this test's suffix.
			foreach (var d in Library.GetParamDefs().Where(d => d.mstrName.ToUpper().EndsWith(u.ToUpper())))
				Library.DeleteParamDef(d);
			Assert.Empty(Library.GetParamDefs().Where(d => d.mstrName.ToUpper().EndsWith(u.ToUpper())));
		}

		[Fact]
		public void NamesAreUniqueCategoriesKeepTheirOrderAndADeletedDefinitionTakesItsValues()
		{
			string u = U(), name = "UQ_" + u;
			var p = Def(name, "1", "Ord " + u);
			Library.CreateParamDef(p);
			// The same name in lower case with no categories reuses the first id, overwrites the
			// caption and clears the categories.
			var again = Def(name.ToLower(), "2");
			Library.CreateParamDef(again);
			Assert.Equal(p.midParamDef, again.midParamDef);
			Assert.Equal("2", Library.GetParamDefCaption(p.midParamDef));
			Assert.Empty(Library.GetParameterCategories(p.midParamDef));
			// With its last argument false, EnsureParamExists throws when the name already exists.
			Assert.ThrowsAny<Exception>(() => Library.EnsureParamExists(name, "3", "Общие", false));

			// The category name "ord " + u matches the existing "Ord " + u without regard to case.
			var other = Library.EnsureParamExists("UQ2_" + u, "x", "ord " + u, true);
			// Reassigning an existing category keeps its category order of 10 from Def, while the
			// new Ord2 category takes the 3 given here.
			Library.setParamCategory(p.midParamDef, "ORD " + u, 1, 50);
			Library.setParamCategory(other, "Ord2 " + u, 1, 3);
			var list = Library.GetParamCategoriesList();
			Assert.Equal((10, 3), (list[("ord " + u).ToUpper()].idCategoryOrder, list[("ord2 " + u).ToUpper()].idCategoryOrder));

			Library.UpdateParamDefVariants(p.midParamDef, new List<CLibParamValue> { new CLibParamValue("v", "") });
			var obj = NewObject();
			// The value row is written directly so that deletion can be checked on stored data.
			Library.ExecuteNonResultQuery("insert into Parameters_STR (idObject, idParamDef, Value) values ({0}, {1}, 'v')".With(obj, p.midParamDef));
			Library.DeleteParamDef(Library.GetParamDef(p.midParamDef));
			// count(*) comes back as a 64-bit value, hence 0L.
			Assert.Equal(0L, Scalar("select count(*) from Parameters_STR where idParamDef = ?", "@id", p.midParamDef));
			// A definition re-created with the old name does not inherit the deleted definition's
			// value list.
			var remade = Def(name, "4");
			Library.CreateParamDef(remade);
			Assert.Empty(Library.GetParamDefValues(remade.midParamDef));
			Library.DeleteParamDef(remade);
			Library.DeleteParamDef(Library.GetParamDef(other));
		}

		[Fact]
		public void DependenciesGroupDefinitionsAndGiveTheQueryOfTheirValues()
		{
			string u = U();
			var dep = Library.CreateDependency("Dep" + u);
			Assert.True(dep > 0, Errors());
			Assert.Equal(0, Library.CreateDependency("Dep" + u));
			Assert.Equal(0, Library.CreateDependency("bad name"));
			Assert.True(Library.UpdateDependency(dep, "Dep2" + u), Errors());
			int a = Library.EnsureParamExists("DA_" + u, "a", "Общие", true), b = Library.EnsureParamExists("DB_" + u, "b", "Общие", true);
			Assert.True(Library.SetParameterDependency(a, dep) && Library.SetParameterDependency(b, dep));
			Assert.Equal(dep, Library.GetParamDependency("DA_" + u.ToUpper()));

			var dependent = new List<Tuple<CLibParamDefInfo, CADLibKernel.Models.Parameter>>();
			// For a, the query lists the other members of its dependency (only b) and returns SQL
			// that takes a value of a as @p.
			Assert.True(Library.GetDependenciesQuery(a, dependent, out var sql), Errors());
			Assert.Equal("DB_" + u.ToUpper(), dependent.Single().Item1.mstrName);
			var obj = NewObject();
			Library.ExecuteNonResultQuery("insert into Parameters_STR (idObject, idParamDef, Value) values ({0}, {1}, 'x'), ({0}, {2}, 'y')".With(obj, a, b));
			Assert.Equal(new[] { "y" }, sql.ToEnumerable(Library.CurrentDbContext.Command, r => r.GetString(0), "@p", "x"));
			Assert.Equal("x", Library.GetParameterValues(a, false).Single().mValue);
			Assert.Contains(Library.GetParameterValues(-2, false), v => (string)v.mValue == "Структурные данные");

			Assert.True(Library.DeleteDependency(dep));
			// After the dependency is deleted, its former members report 0.
			Assert.Equal(0, Library.GetParamDependency("DA_" + u.ToUpper()));
			Library.DeleteParamDef(Library.GetParamDef(a));
			Library.DeleteParamDef(Library.GetParamDef(b));
		}

		[Fact]
		public void CategoriesWithoutGroupFlagsAreShown()
		{
			string u = U(), name = "NF_" + u;
			// A category with no group flag rows is listed and is not read-only.
			int plain = Library.DoCreateParamCategory("NfPlain " + u, 4);
			Library.EnsureParamExists(name, "nf", "NfPlain " + u, true);
			Assert.Contains(plain, Library.GetParamCategories().Select(c => c.idParamCategory));
			Assert.Equal(new[] { (plain, false) }, Library.GetParamCategoryInfo(Library.CurrentDbContext.Command, name.ToLower()).Select(c => (c.idParamCategory, c.Readonly)));
		}

		[Fact]
		public void GroupFlagsHideAndProtectCategoriesOfTheirUsers()
		{
			string u = U(), name = "GF_" + u;
			// The current user is put in a new group so that the group's category flags apply to
			// the calls below.
			var group = Convert.ToInt32(Scalar("insert into SysGroups (SysName, Caption) values (?, ?) returning idSysGroup", "@n", "g" + u, "@c", "g" + u));
			try
			{
				Scalar("insert into SysGroupUsers (idSysGroup, idSysUser) values (?, ?)", "@g", group, "@u", Library.CurrentUser);
				int ro = Library.DoCreateParamCategory("GfRO " + u, 1), hidden = Library.DoCreateParamCategory("GfHidden " + u, 2), shown = Library.DoCreateParamCategory("GfShown " + u, 3);
				var id = Library.EnsureParamExists(name, "gf", "GfRO " + u, true);
				Library.setParamCategory(id, "GfHidden " + u, 2, 0);
				Library.setParamCategory(id, "GfShown " + u, 3, 0);
				// One category is read-only, one hidden and one with neither flag.
				Library.ExecuteNonResultQuery("insert into SysGroupParamCategories (idSysGroup, idParamCategory, IsHidden, IsReadOnly) values ({0}, {1}, 0, 1), ({0}, {2}, 1, 0), ({0}, {3}, 0, 0)".With(group, ro, hidden, shown));
				// The hidden category is left out of the category list, which keeps the order ro,
				// then shown.
				Assert.Equal(new[] { ro, shown }, Library.GetParamCategories().Where(c => c.mstrName.EndsWith(u)).Select(c => c.idParamCategory));
				var info = Library.GetParamCategoryInfo(Library.CurrentDbContext.Command, name.ToLower());
				Assert.Equal(new[] { (ro, true), (shown, false) }, info.Select(c => (c.idParamCategory, c.Readonly)));

				var table = Convert.ToInt32(Scalar("insert into ParamTables (TableName, TableDescription) values (?, 'gf') returning idParamTable", "@t", "gf_" + u));
				Library.ExecuteNonResultQuery("update ParamDefs set idParamTable = {0} where idParamDef = {1}".With(table, id));
				// The table link was set by raw SQL, so the cached definitions are reloaded before
				// being read.
				Library.dmParamDefs.Load();
				Assert.Equal("gf_" + u, (string)Library.dmParamDefs.paramDefsById[id].ParamTable.Single().Name);
				var def = Library.GetParamDefsForTable(table, true).Single();
				// For the table, the definition reports both the hidden and read-only flags and
				// still carries all three categories.
				Assert.Equal((id, true, true, 3), (def.midParamDef, def.mbCatHidden, def.mbCatReadOnly, def.mCategories.Count));
				Library.GetParamValuesTableProperties(table, out var tableName, out var caption);
				Assert.Equal(("gf_" + u, "gf"), (tableName, caption));
				// The definition is unlinked before its table row is deleted.
				Library.ExecuteNonResultQuery("update ParamDefs set idParamTable = null where idParamDef = " + id);
				Library.ExecuteNonResultQuery("delete from ParamTables where idParamTable = " + table);
				Library.DeleteParamDef(Library.GetParamDef(id));
			}
			finally
			{
				// The group is removed in finally so a failed assertion does not leave its flags
				// on the shared user.
				Library.ExecuteNonResultQuery("delete from SysGroups where idSysGroup = " + group);
			}
		}

		[Fact]
		public void TheFensatecAdapterReadsTheDefinitionsOfTheLibraryItConnectsTo()
		{
			string u = U(), cat = "fx_" + u, a = "FXA_" + u.ToUpper(), b = "FXB_" + u.ToUpper();
			Library.EnsureParamExists(a, "Fa", "FxCat " + u, true);
			Library.EnsureParamExists(b, "Fb", "FxCat " + u, true);
			var category = new ObjectCategory(cat, "Fx " + u, "", 0, "");
			category.TableRepresentation.AddRange(new[] { b, a });
			Assert.Equal(EObjectOperationResult.opSuccess, Library.UploadObjectCategories(new List<ObjectCategory> { category }).result);
			// A second library instance connects to the same database, so it sees only what was
			// committed there.
			var other = new TestLibrary();
			Assert.True(other.Connect(TestLibrary.Parameters(TestLibrary.SharedName)), string.Join("; ", other.Errors));
			try
			{
				other.ObjectCategories = new List<Dependencies.ObjectCategory> { new Dependencies.ObjectCategory { idObjectCategory = cat } };
				var defs = other.ParamDefs();
				Assert.Equal(new[] { b + " Fb", a + " Fa" }, defs.Select(d => d.Name + " " + d.Title));
				// a.Substring(4) is this test's upper-cased suffix, which both names end with.
				Assert.Equal(new[] { "FxCat " + u, "FxCat " + u }, other.ParamCategories().Where(c => c.Item1.EndsWith(a.Substring(4))).Select(c => c.Item2.Name));
			}
			finally
			{
				// The second connection is closed even if its assertions fail.
				other.Disconnect();
			}
			Assert.True(Library.DeleteCategory(Library.GetObjectCategory(cat)), Errors());
			Library.DeleteParamDef(Library.GetParamDef(a));
			Library.DeleteParamDef(Library.GetParamDef(b));
		}
	}
}
