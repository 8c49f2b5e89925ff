/*
 * Tests the library's folder features against its live database: catalogs defined by filter
 * conditions, nested subcatalogs, directories of hand-picked objects, classifiers that split a
 * catalog into value levels, file catalogs and directories, and the condition and text searches.
 * Each test inserts its own categories, parameter definitions, objects and values through the raw
 * SQL helpers below. It then calls library methods and compares the returned names with expected
 * lists, usually in the order the library returns them. Names carry a random suffix, so
 * like-conditions on that tag keep each test's results apart from rows other tests leave behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibKernel;
using LightweightDataAccess;
using Xunit;
using static CADLibKernel.CADLibraryBase;

namespace Tests
{
	/// <summary>
	/// Folders, directories, classifiers, filters, listing and search on the test library.
	/// </summary>
	public class FolderTests
	{
		/// <summary>
		/// Every test uses this one library instance and its database connection, so created rows
		/// stay between tests; isolation comes from Unique suffixes rather than from cleanup.
		/// </summary>
		static TestLibrary Library => TestLibrary.Shared;

		/// <summary>
		/// xUnit builds a new instance for each test, so the shared error list is emptied before
		/// every test and Ok reports only that test's errors.
		/// </summary>
		public FolderTests() => Library.Errors.Clear();

		static object Scalar(string sql, params object[] args) => sql.Scalar2(Library.CurrentDbContext.Command, args);
		/// <summary>
		/// Converts the returned key to int; the helpers below use it for the keys returned by
		/// their inserts.
		/// </summary>
		static int Id(string sql, params object[] args) => Convert.ToInt32(Scalar(sql, args));
		/// <summary>
		/// Adds a space and the first eight hex digits of a new GUID, so "T25CAT" becomes "T25CAT"
		/// followed by a space and eight hex characters, unique per call.
		/// </summary>
		static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

		/// <summary>
		/// Name and Caption get separate suffixes, so the two columns differ.
		/// </summary>
		static int NewCategory() => Id("insert into ObjectCategories (Name, Caption) values (?, ?) returning idObjectCategory", "@n", Unique("T25CAT"), "@c", Unique("T25 category"));
		/// <summary>
		/// The generated name has no spaces and is upper case: "T25P 1a2b3c4d" becomes
		/// "T25P_1A2B3C4D". Tests that later store int values through SetValue create the
		/// definition with type 2.
		/// </summary>
		static int NewParamDef(int type = 1) => Id("insert into ParamDefs (idType, Name, Caption, Accuracy, ValueType) values (?, ?, ?, -1, 1) returning idParamDef", "@t", type, "@n", Unique("T25P").Replace(' ', '_').ToUpper(), "@c", "T25");
		/// <summary>
		/// A null parent is passed through as a null parameter. The object is owned by the
		/// library's current user.
		/// </summary>
		static int NewObject(string name, int category, int? parent = null) =>
			Id("insert into Objects (Name, idObjectCategory, idParentObject, idSysStatus, idSysUser) values (?, ?, ?, 1, ?) returning idObject", "@n", name, "@c", category, "@p", parent, "@u", Library.CurrentUser);
		/// <summary>
		/// The value's runtime type picks the table: an int goes to Parameters_INT and anything
		/// else to Parameters_STR. Scalar is used only to run the insert.
		/// </summary>
		static void SetValue(int obj, int param, object value) =>
			Scalar("insert into Parameters_" + (value is int ? "INT" : "STR") + " (idObject, idParamDef, Value) values (?, ?, ?)", "@o", obj, "@p", param, "@v", value);
		static List<CLibFilterItem> Conditions(params CLibFilterItem[] items) => items.ToList();
		/// <summary>
		/// Resolves a textual folder path, such as "F:top\\F:sub", and keeps only the name field of
		/// each returned object string.
		/// </summary>
		static IEnumerable<string> Names(string path) => Library.GetObjects(path, PageData.Default).Select(Name);
		/// <summary>
		/// Ok fails the test with the library errors when the list call returns null.
		/// </summary>
		static IEnumerable<string> List(CLibCatalogFilterItem folder) => Ok(Library.GetObjectsList(folder)).Select(o => o.Name);
		/// <summary>
		/// Object strings are separated by slashes. The search test shows that QueryObjects returns
		/// UID, id, category id and name in that order, so index 3 is the name, and the paging code
		/// reads index 1 as the id.
		/// </summary>
		static string Name(string objectString) => objectString.Split('/')[3];
		/// <summary>
		/// Passes the value through so calls can be chained; on null the assertion message joins
		/// the library's collected errors.
		/// </summary>
		static T Ok<T>(T value) where T : class { Assert.True(value != null, string.Join("; ", Library.Errors)); return value; }

		[Fact]
		public void ACatalogOverAParameterListsItsObjectsPagesAndIsFoundByPath()
		{
			// Five objects match both conditions; the "no" object and the object without a value
			// must stay out of the catalog.
			int cat = NewCategory(), param = NewParamDef();
			var tag = Unique("tag");
			var names = Enumerable.Range(1, 5).Select(i => tag + " n" + i).ToList();
			foreach (var name in names)
				SetValue(NewObject(name, cat), param, "yes");
			SetValue(NewObject(tag + " other", cat), param, "no");
			NewObject(tag + " none", cat);

			var folderName = Unique("T25 folder");
			// The first argument is the parent, null here, so the catalog is created at the top
			// level; both conditions must hold for an object to be listed.
			var folder = Library.CreateCatalog(null, folderName, Conditions(new CLibFilterItem(param, "=", "yes"), new CLibFilterItem(-1, "like", tag + "%")), EResultSetType.rsMain);
			// The expected order is the creation order n1..n5, which is also name order.
			Assert.Equal(names, List(Ok(folder)));
			Assert.Equal(5, Library.GetObjectsListCount(folder));

			// A page of size 2 from the start gives n1 and n2.
			var first = Library.GetObjects(folder, new PageData(2, PageBoundary.Default, EPageDir.Start));
			Assert.Equal(names.Take(2), first.Select(Name));
			// A page boundary is the name and id of the row at the page edge, taken from fields 3
			// and 1; paging Next from n2 gives n3 and n4.
			var last = first.Last().Split('/');
			var next = Library.GetObjects(folder, new PageData(2, new PageBoundary(last[3], int.Parse(last[1])), EPageDir.Next));
			Assert.Equal(names.Skip(2).Take(2), next.Select(Name));
			// Paging Prev from the top of the second page (n3) returns the two rows before it,
			// nearest first: n2 then n1.
			var top = next.First().Split('/');
			var back = Library.GetObjects(folder, new PageData(2, new PageBoundary(top[3], int.Parse(top[1])), EPageDir.Prev));
			Assert.Equal(names.Take(2).Reverse(), back.Select(Name));

			// The path is given in upper case but still finds the same folder, so the lookup
			// ignores case.
			var byPath = Library.GetFolderByPath("F:" + folderName.ToUpper());
			Assert.Equal(folder.nCatID, byPath.nCatID);
			Assert.Equal(names, Library.GetObjects("F:" + folderName, PageData.Default).Select(Name));
		}

		[Fact]
		public void SubcatalogsInheritTheirParentsConditionsThroughUpdatesRebuildsAndDeletes()
		{
			// Type 2 with int values 1..4, so the ">" and "<" conditions compare numbers.
			int cat = NewCategory(), param = NewParamDef(2);
			var tag = Unique("sub");
			for (int i = 1; i <= 4; i++)
				SetValue(NewObject(tag + " o" + i, cat), param, i);
			string top = Unique("T25 top"), sub = Unique("T25 sub");
			// The parent keeps values above 1 and the child adds a bound below 4. The subfolder
			// lists only o2 and o3, so the child applies its parent's conditions as well as its
			// own.
			var parent = Ok(Library.CreateCatalog(null, top, Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(param, ">", "1")), EResultSetType.rsMain));
			var child = Ok(Library.CreateCatalog(parent, sub, Conditions(new CLibFilterItem(param, "<", "4")), EResultSetType.rsMain));
			Assert.Equal(new[] { tag + " o2", tag + " o3" }, Names("F:" + top + "\\F:" + sub));
			string from = "", where = "";
			// BuildFilter for the child must return exactly the text stored in the Folders.Filter
			// column.
			Assert.Equal(Scalar("select Filter from Folders where idFolder = ?", "@f", child.nCatID), Library.BuildFilter(child.nCatID, 0, ref from, ref where));

			// Only the parent changes; the child then yields o3 alone (values above 2 and below
			// 4), so the stored child filter follows the parent's update.
			Library.UpdateCatalog(parent, Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(param, ">", "2")), EResultSetType.rsMain);
			Assert.Equal(new[] { tag + " o3" }, Names("F:" + top + "\\F:" + sub));
			Assert.Equal(new[] { tag + " o3", tag + " o4" }, Names("F:" + top));

			// Adds the current user to a new group linked to the parent folder; with that link in
			// place, the folder and its subfolder are listed by GetFolders.
			int group = Id("insert into SysGroups (SysName) values (?) returning idSysGroup", "@n", Unique("T25G"));
			Scalar("insert into SysGroupUsers (idSysGroup, idSysUser) values (?, ?)", "@g", group, "@u", Library.CurrentUser);
			Scalar("insert into SysFolderWorkgroups (idFolder, idSysGroup) values (?, ?)", "@f", parent.nCatID, "@g", group);
			Assert.Contains("F:" + top, Library.GetFolders(""));
			Assert.Equal(new[] { "F:" + sub }, Library.GetFolders("F:" + top));

			// Clearing both stored filters and rebuilding only the parent must restore the child
			// too, since the subfolder still lists o3.
			Scalar("update Folders set Filter = null where idFolder in (?, ?)", "@p", parent.nCatID, "@c", child.nCatID);
			Library.RebuildFolder(parent.nCatID);
			Assert.Equal(new[] { tag + " o3" }, Names("F:" + top + "\\F:" + sub));

			// A folder that has a subfolder cannot be deleted. The errors are cleared first so
			// that the message checked below comes from DeleteFolder.
			Assert.False(Library.CanDeleteFolder(parent, false));
			Library.Errors.Clear();
			Assert.False(Library.DeleteFolder(parent));
			Assert.Contains(Library.Errors, e => e.Contains("вложенные выборки"));
			Assert.True(Library.CanDeleteFolder(child, false));
			// The child goes first; && skips the parent's deletion if the child's fails.
			Assert.True(Library.DeleteFolder(child) && Library.DeleteFolder(parent));
			// The sum of counts over Folders and FilterSource must be zero, so deletion also
			// removes each folder's FilterSource rows. Counts come back as long, hence 0L.
			Assert.Equal(0L, Scalar("select (select count(*) from Folders where idFolder in (?, ?)) + (select count(*) from FilterSource where idFolder in (?, ?))",
				"@p", parent.nCatID, "@c", child.nCatID, "@p2", parent.nCatID, "@c2", child.nCatID));
			Scalar("delete from SysGroups where idSysGroup = ?", "@g", group);
		}

		[Fact]
		public void DirectoriesHoldTheirObjectsAndCopyClearRenameAndDeleteThem()
		{
			int cat = NewCategory();
			var tag = Unique("dir");
			// Each info object gets its database id, which the directory calls use.
			var objects = Enumerable.Range(1, 3).Select(i => new CLibObjectInfo(tag + " d" + i) { idObject = NewObject(tag + " d" + i, cat) }).ToList();
			string caption = Unique("T25 dir"), other = Unique("T25 dir2");
			// Arguments are parent, system name, caption and notes; the caption is the name used
			// in "F:" paths below.
			var dir = Ok(Library.CreateDirectory(null, Unique("T25DIR"), caption, "notes"));
			var dir2 = Ok(Library.CreateDirectory(null, Unique("T25DIR"), other, ""));
			Assert.Equal(FolderType.ftDirectory, dir.FolderType);

			// Adds d1 and d2 with the collection overload and d3 by id, then removes d2, leaving
			// d1 and d3.
			Assert.True(Library.AddToDirectory(objects.Take(2), dir.nDirectory) && Library.AddToDirectory(objects[2].idObject, dir.nDirectory));
			Assert.True(Library.RemoveFromDirectory(objects.Skip(1).Take(1).ToList(), dir.nDirectory));
			Assert.Equal(new[] { tag + " d1", tag + " d3" }, List(dir));

			// dir2 already holds d1, so copying d1 and d3 reports 1, counting only the object it
			// newly adds.
			Assert.True(Library.AddToDirectory(objects[0].idObject, dir2.nDirectory));
			Assert.Equal(1, Library.CopyDirectoryContents(dir.nDirectory, dir2.nDirectory));
			Assert.Equal(new[] { tag + " d1", tag + " d3" }, Names("F:" + other));
			// After clearing, the directory is still found by its caption but lists nothing.
			Library.ClearDirectory(dir.nDirectory);
			Assert.Empty(Names("F:" + caption));

			var renamed = Unique("T25 renamed");
			// Renaming changes the in-memory name, the path lookup, and the SysName and Notes
			// columns; the last check joins them as "T25DIRX changed".
			Library.UpdateDirectory(dir, "T25DIRX", renamed, "changed");
			Assert.Equal(renamed, dir.mStrName);
			Assert.Equal(dir.nCatID, Library.GetFolderByPath("F:" + renamed).nCatID);
			Assert.Equal("T25DIRX changed", Scalar("select SysName || ' ' || Notes from Directories where idDirectory = ?", "@d", dir.nDirectory));

			Assert.True(Library.DeleteFolder(dir) && Library.DeleteFolder(dir2));
			// Deletion must remove the directory row, its object links and its Folders row for
			// both directories.
			Assert.Equal(0L, Scalar("select (select count(*) from Directories where idDirectory in (?, ?)) + (select count(*) from DirectoryObjects where idDirectory in (?, ?)) + (select count(*) from Folders where idDirectory in (?, ?))",
				"@a", dir.nDirectory, "@b", dir2.nDirectory, "@c", dir.nDirectory, "@d", dir2.nDirectory, "@e", dir.nDirectory, "@f", dir2.nDirectory));
		}

		[Fact]
		public void AClassifierSortsItsFoldersObjectsIntoLevelsByParameterValues()
		{
			int cat = NewCategory(), a = NewParamDef(), b = NewParamDef(2);
			var tag = Unique("cls");
			int x1 = NewObject(tag + " x1", cat), x2 = NewObject(tag + " x2", cat), x3 = NewObject(tag + " x3", cat);
			NewObject(tag + " x4", cat);
			// x1 and x2 share "a1" with different b values, x3 has only a, and x4 has neither.
			// This gives two value levels and a node for objects without a value.
			SetValue(x1, a, "a1"); SetValue(x1, b, 1);
			SetValue(x2, a, "a1"); SetValue(x2, b, 2);
			SetValue(x3, a, "a2");
			string top = Unique("T25 ctop"), name = Unique("T25 cls");
			var folder = Ok(Library.CreateCatalog(null, top, Conditions(new CLibFilterItem(-1, "like", tag + "%")), EResultSetType.rsMain));
			var fields = new[] { a, b }.Select(p => new ClassifierParamInfo { idParamDef = p }).ToList();
			// The classifier sits under the catalog and classifies its objects; two fields give
			// MaxLevel 2.
			var cls = Ok(Library.CreateClassifier(false, name, fields, folder, folder.nCatID));
			Assert.Equal(2, cls.mClassifier.MaxLevel);

			var path = "F:" + top + "\\C:" + name;
			Assert.Contains("C:" + name, Library.GetFolders("F:" + top));
			// Level-one nodes are the sorted distinct values of a, then the node for objects with
			// no value. Under "a1" the second level holds 1 and 2 from b.
			Assert.Equal(new[] { "V:a1", "V:a2", "N:<Не определено>" }, Library.GetFolders(path));
			Assert.Equal(new[] { "V:1", "V:2" }, Library.GetFolders(path + "\\V:a1"));
			Assert.Equal(new[] { tag + " x2" }, Names(path + "\\V:a1\\V:2"));
			// The path segment "N:x" reaches the no-value node, as does a bare "N:" in later
			// tests; it lists x4.
			Assert.Equal(new[] { tag + " x4" }, Names(path + "\\N:x"));
			Assert.Equal(2, Library.GetClassifierParameters(path, false).Length);
			// Checks that the value indexes on both parameter tables exist.
			Assert.Equal(2L, Scalar("select count(*) from pg_indexes where indexname in ('ix_parameters_str_value', 'ix_parameters_int_value')"));

			// Excluding x4 from the catalog leaves every object with a value for a, so the
			// no-value node disappears from the classifier without updating it.
			Library.UpdateCatalog(folder, Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(-1, PRED_NOT_LIKE, "%x4")), EResultSetType.rsMain);
			Assert.Equal(new[] { "V:a1", "V:a2" }, Library.GetFolders(path));
			// Dropping the second field makes "a1" a leaf that lists x1 and x2 directly.
			Library.UpdateClassifier(cls.mClassifier, name, fields.Take(1));
			Assert.Equal(1, cls.mClassifier.MaxLevel);
			Assert.Equal(new[] { tag + " x1", tag + " x2" }, Names(path + "\\V:a1"));
			// The catalog cannot be deleted while its classifier exists; the classifier is deleted
			// first.
			Assert.True(Library.CanDeleteFolder(folder, false) == false && Library.DeleteFolder(cls) && Library.DeleteFolder(folder));
		}

		[Fact]
		public void WholeWordSearchFindsTheLastWordOfAName()
		{
			var tag = Unique("word");
			int cat = NewCategory();
			NewObject(tag + " alpha", cat); NewObject(tag + " alphabet", cat);
			var mine = Library.CreateFilter(Conditions(new CLibFilterItem(-1, "like", tag + "%")), true);
			// With these flags "alpha" matches only as a whole word, so the name ending in
			// "alphabet" is excluded.
			Assert.Equal(new[] { tag + " alpha" }, Library.FindObjectsSimple("alpha", true, false, true, mine, PageData.Default).Select(Name));
		}

		[Fact]
		public void FiltersAndTextSearchFindObjectsByNameParametersDateAndStatus()
		{
			int cat = NewCategory(), p = NewParamDef(), n = NewParamDef(2);
			var tag = Unique("find");
			int f1 = NewObject(tag + " alpha", cat), f2 = NewObject(tag + " beta", cat), child = NewObject(tag + " gamma", cat, f1);
			// alpha's value is "Red " plus the tag, gamma (alpha's child) has "red", and beta has
			// "blue" and the number 4217.
			SetValue(f1, p, "Red " + tag); SetValue(f2, p, "blue"); SetValue(child, p, "red"); SetValue(f2, n, 4217);
			var pname = (string)Scalar("select Name from ParamDefs where idParamDef = ?", "@p", p);

			// The query string joins conditions with semicolons; a parameter is written by its
			// name in brackets, and both conditions must hold.
			Assert.Equal(new[] { tag + " alpha" }, Library.FindObjects($"name like {tag}%;[{pname}]=Red {tag}", PageData.Default).Select(Name));
			var mine = Library.CreateFilter(Conditions(new CLibFilterItem(-1, "like", tag + "%")), true);
			// This filter also lists gamma, the child object.
			Assert.Equal(new[] { tag + " alpha", tag + " beta", tag + " gamma" }, List(mine));
			// Each call combines the flags differently; the expected names show what each
			// combination finds within mine, or in the whole library when null is passed.
			Assert.Equal(new[] { tag + " alpha" }, Library.FindObjectsSimple("red", false, true, true, mine, PageData.Default).Select(Name));
			Assert.Equal(new[] { tag + " beta" }, Library.FindObjectsSimple("4217", false, true, false, mine, PageData.Default).Select(Name));
			Assert.Equal(new[] { tag + " beta" }, Library.FindObjectsSimple(tag + " BET", true, false, false, null, PageData.Default).Select(Name));
			// The base filter mine narrows the new one; "red%" matches both "Red ..." and "red",
			// so the prefix match ignores case, and beta's "blue" is excluded.
			Assert.Equal(new[] { tag + " alpha", tag + " gamma" }, List(Library.CreateFilter(Conditions(new CLibFilterItem(p, PRED_LIKE, "red%")), mine, EResultSetType.rsAll)));
			Assert.Equal(new[] { tag + " alpha" }, List(Library.CreateFilterParameters(Conditions(new CLibFilterItem(p, "in", "Red " + tag)), 0, 0)));
			// The collision condition ties the value check to the child named gamma, so alpha is
			// selected even though its own value is not "red".
			Assert.Equal(new[] { tag + " alpha" }, List(Library.CreateFilter(Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItemCollision(p, "=", "red", $"child('{tag} gamma')")))));
			Assert.Equal(new[] { tag + " gamma" }, Library.GetObjectsList("select " + cstrObjectFields + " from Objects O where O.idParentObject = ?", new object[] { "@p", f1 }).Select(o => o.Name));

			// The date is today's UTC date formatted yyyy-MM-dd; the objects made in this test
			// match it, and none falls before PRED_DATE_LAST_DAY.
			var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			Assert.Equal(new[] { tag + " alpha", tag + " beta" }, List(Library.CreateFilter(Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(-4, "=", today)))));
			Assert.Empty(List(Library.CreateFilter(Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(-4, "<", PRED_DATE_LAST_DAY)))));

			// Changing beta's status makes it the only match of the status condition and of
			// GetExpertiseObjects below.
			Scalar("update Objects set idSysStatus = 3 where idObject = ?", "@o", f2);
			var byCategory = Library.CreateFilter(Conditions(new CLibFilterItem(-2, "=", (string)Scalar("select Caption from ObjectCategories where idObjectCategory = ?", "@c", cat)),
				new CLibFilterItem(-5, "=", "В работе")));
			Assert.Equal(new[] { tag + " beta" }, List(byCategory));
			Assert.Equal(new[] { tag + " beta" }, Library.GetExpertiseObjects(mine, PageData.Default, true).Select(Name));
			// Indexes 0 to 3 pick the columns of the select. Substring(37) drops the 36-character
			// UID and its slash, and removing "/cat/" leaves "id/name".
			Assert.Equal(new[] { $"{f1}/{tag} alpha" }, Library.QueryObjects("select O.UID, O.idObject, O.idObjectCategory, O.Name from Objects O where O.idObject = " + f1, 0, 1, 2, 3, null).Select(o => o.Substring(37).Replace($"/{cat}/", "/")));
			Assert.Equal(Convert.ToInt32(Scalar("select count(*) from Objects")), Library.GetObjectsCount());
		}

		[Fact]
		public void ARecursiveCatalogListsTheMatchingObjectsWithTheirParents()
		{
			int cat = NewCategory(), p = NewParamDef();
			var tag = Unique("rec");
			int root = NewObject(tag + " root", cat), mid = NewObject(tag + " mid", cat, root);
			SetValue(NewObject(tag + " leaf", cat, mid), p, "hit");
			SetValue(NewObject(tag + " other", cat), p, "miss");
			// Only the leaf matches; the rsMainWithSubs result type marks the catalog recursive.
			var folder = Ok(Library.CreateCatalog(null, Unique("T25 rec"), Conditions(new CLibFilterItem(p, "=", "hit")), EResultSetType.rsMainWithSubs));
			Assert.True(folder.IsRecursive);
			// The listing adds the leaf's ancestors mid and root in name order, but not "other",
			// which fails the condition.
			Assert.Equal(new[] { tag + " leaf", tag + " mid", tag + " root" }, Ok(Library.GetObjectsListForAllUsers(folder)).Select(o => o.Name));
			Assert.True(Library.DeleteFolder(folder));
		}

		[Fact]
		public void ACatalogOfAllObjectsCountsItsSubobjectsAsItListsThem()
		{
			int cat = NewCategory(), p = NewParamDef();
			var tag = Unique("all");
			int root = NewObject(tag + " root", cat);
			SetValue(root, p, "hit"); SetValue(NewObject(tag + " child", cat, root), p, "hit");
			// Both the root and its child match; rsAll lists the child as well, and the count must
			// agree with the listing.
			var folder = Ok(Library.CreateCatalog(null, Unique("T25 all"), Conditions(new CLibFilterItem(p, "=", "hit")), EResultSetType.rsAll));
			Assert.Equal(new[] { tag + " child", tag + " root" }, List(folder).OrderBy(n => n));
			Assert.Equal(2, Library.GetObjectsListCount(folder));
			Assert.True(Library.DeleteFolder(folder));
		}

		[Fact]
		public void AHierarchicalListClassifierMatchesTheValuesStartingWithItsItemsMasks()
		{
			int cat = NewCategory(), mask = NewParamDef(), code = NewParamDef();
			string maskName = (string)Scalar("select Name from ParamDefs where idParamDef = ?", "@p", mask), codeName = (string)Scalar("select Name from ParamDefs where idParamDef = ?", "@p", code);
			var tag = Unique("hl");
			// A and B are children of the list object, with mask values "01" and "02"; the three
			// items carry codes under those masks.
			int list = NewObject(tag + " list", cat), a = NewObject(tag + " A", cat, list), b = NewObject(tag + " B", cat, list);
			SetValue(a, mask, "01"); SetValue(b, mask, "02");
			foreach (var v in new[] { "01.1", "01.2", "02.1" })
				SetValue(NewObject(tag + " item " + v, cat), code, v);
			var folder = Ok(Library.CreateCatalog(null, Unique("T25 hl"), Conditions(new CLibFilterItem(-1, "like", tag + " item%")), EResultSetType.rsMain));

			// Arguments are the source catalog, the list object, and the names (not ids) of the
			// mask and code parameters.
			var hlc = Ok(Library.CreateHierListClassifier(folder, new CLibObjectInfo(tag + " list") { idObject = list }, maskName, codeName));
			Assert.Equal(FolderType.ftHierListClassifier, hlc.FolderType);
			// Sublevel nodes are the list object's children, A then B; after UpdateFilter, A lists
			// the items whose codes start with its mask "01".
			var items = hlc.GetSublevel(Library).ToList();
			Assert.Equal(new[] { tag + " A", tag + " B" }, items.Select(i => i.mStrName));
			items[0].UpdateFilter(Library);
			Assert.Equal(new[] { tag + " item 01.1", tag + " item 01.2" }, List(items[0]));

			// Points the classifier at A as its list object, checked in the idObjectHList column.
			Library.UpdateHierListClassifier(hlc.nCatID, a, mask, code);
			Assert.Equal((long)a, Convert.ToInt64(Scalar("select idObjectHList from HierListClassifiers where idClassifier = ?", "@c", hlc.nCatID)));
			// The catalog cannot be deleted while the classifier built on it exists.
			Assert.False(Library.DeleteFolder(folder));
			Assert.True(Library.DeleteFolder(hlc) && Library.DeleteFolder(folder));
		}

		[Fact]
		public void FileCatalogsClassifiersAndDirectoriesKeepTheirFiltersAndFiles()
		{
			// Reads the stored filter text of a file folder.
			Func<int, string> filter = id => (string)Scalar("select Filter from FileFolders where idFileFolder = ?", "@f", id);
			string top = Unique("T25 files"), sub = Unique("T25 fsub"), name = Unique("T25 fcls");
			var folder = Ok(Library.CreateFileCatalog(null, top, Conditions(new CLibFilterItem(-10, "like", "t25%"))));
			var child = Ok(Library.CreateFileCatalog(folder, sub, Conditions(new CLibFilterItem(-10, "like", "%.txt"))));
			Assert.Equal(FolderType.ftFileFolder, child.FolderType);
			// The stored child filter holds the child's pattern before the parent's, upper-cased;
			// Assert.Matches treats the expected text as a regular expression.
			Assert.Matches("%.TXT.*T25%", filter(child.nCatID));
			// Updating the parent rewrites the child's stored filter, and RebuildFileFolder on the
			// parent restores a cleared child filter to the same text.
			Library.UpdateFileCatalog(folder, Conditions(new CLibFilterItem(-10, "like", "u25%")));
			var updated = filter(child.nCatID);
			Assert.Matches("%.TXT.*U25%", updated);
			Scalar("update FileFolders set Filter = null where idFileFolder = ?", "@f", child.nCatID);
			Library.RebuildFileFolder(folder.nCatID);
			Assert.Equal(updated, filter(child.nCatID));

			var cls = Ok(Library.CreateClassifier(true, name, new[] { new ClassifierParamInfo { idParamDef = NewParamDef() } }, folder, folder.nCatID));
			Assert.Equal(FolderType.ftFileClassifier, cls.FolderType);
			// With -10 as the first field, the first loaded field of the file classifier reports
			// the system name SYS_FILE_NAME.
			Library.UpdateClassifier(cls.mClassifier, name, new[] { new ClassifierParamInfo { idParamDef = -10 }, new ClassifierParamInfo { idParamDef = NewParamDef() } });
			Assert.Equal(new[] { "SYS_FILE_NAME" }, Library.LoadClassifierFields(cls.nCatID, true).Take(1).Select(f => f.mSysName));
			int group = Id("insert into SysGroups (SysName) values (?) returning idSysGroup", "@n", Unique("T25G"));
			Scalar("insert into SysGroupUsers (idSysGroup, idSysUser) values (?, ?)", "@g", group, "@u", Library.CurrentUser);
			// The group link on the file folder lets GetFolders in file mode list it, with its
			// subcatalog before the classifier.
			Scalar("insert into SysFileFolderWorkgroups (idFileFolder, idSysGroup) values (?, ?)", "@f", folder.nCatID, "@g", group);
			Assert.Contains("F:" + top, Library.GetFolders("", true));
			Assert.Equal(new[] { "F:" + sub, "C:" + name }, Library.GetFolders("F:" + top, true));
			Scalar("delete from SysGroups where idSysGroup = ?", "@g", group);

			var dir = Ok(Library.CreateFileDirectory("T25FD", Unique("T25 fdir"), ""));
			var dir2 = Ok(Library.CreateFileDirectory("T25FD", Unique("T25 fdir"), ""));
			Assert.Equal(FolderType.ftFileDirectory, dir.FolderType);
			// The negative numbers are used as file ids; removing -12 leaves two, and copying
			// reports 2 added to the empty second directory.
			Assert.True(new[] { -11, -12, -13 }.All(f => Library.AddToDirectory(new CLibFileInfo { midFile = f }, dir.nDirectory)));
			Assert.True(Library.RemoveFromDirectory(new CLibFileInfo { midFile = -12 }, dir.nDirectory));
			Assert.Equal(2, Library.CopyFileDirectoryContents(dir.nDirectory, dir2.nDirectory));
			Library.ClearFileDirectory(dir.nDirectory);
			Func<int, long> files = d => (long)Scalar("select count(*) from DirectoryFiles where idFileDirectory = ?", "@d", d);
			Assert.Equal(0L, files(dir.nDirectory));
			Assert.Equal(2L, files(dir2.nDirectory));
			var caption = Unique("T25 frenamed");
			Library.UpdateFileDirectory(dir, "T25FDX", caption, "n");
			// Renaming a file directory updates the Name of its FileFolders row.
			Assert.Equal(caption, Scalar("select Name from FileFolders where idFileDirectory = ?", "@d", dir.nDirectory));

			// The parent stays undeletable after its subcatalog goes, because the classifier
			// remains; deleting the classifier first lets the parent go.
			Assert.True(Library.DeleteFolder(dir) && Library.DeleteFolder(dir2) && Library.DeleteFolder(child));
			Assert.False(Library.DeleteFolder(folder));
			Assert.True(Library.DeleteFolder(cls) && Library.DeleteFolder(folder));
			Assert.Equal(0L, files(dir2.nDirectory) + (long)Scalar("select count(*) from FileFolders where idFileFolder in (?, ?)", "@a", folder.nCatID, "@b", child.nCatID));
		}

		[Fact]
		public void FileCatalogsAndClassifiersListTheirFilesAndAFileFilterItsObjects()
		{
			var category = Unique("T25FC");
			Library.AddFileCategory(category, category, false, false, 0);
			// Spaces become underscores so the tag can start file names.
			var tag = Unique("t25f").Replace(' ', '_');
			var owner = new CLibObjectInfo(tag) { idObject = NewObject(tag + " owner", NewCategory()) };
			var action = EFileReplaceAction.Leave;
			// Uploads a one-byte file for each name, all owned by the same object; the callback
			// always answers Leave, and the ref action is passed along.
			var files = new[] { "a.txt", "b.txt", "c.dat" }.Select(n => Library.UploadFile(new List<CLibObjectInfo> { owner }, category, FLib.Either.ToSecond<string, byte[]>(new byte[] { 1 }), tag + n,
				(o, e, t, c, x) => EFileReplaceAction.Leave, null, ref action)).ToArray();
			// Each upload must return a positive id; otherwise the message lists the library
			// errors.
			Assert.True(files.All(f => f > 0), string.Join("; ", Library.Errors));
			string top = Unique("T25 ftop"), sub = Unique("T25 ftxt"), name = Unique("T25 fcls");
			var folder = Ok(Library.CreateFileCatalog(null, top, Conditions(new CLibFilterItem(-10, "like", tag + "%"))));
			Ok(Library.CreateFileCatalog(folder, sub, Conditions(new CLibFilterItem(-10, "like", "%.txt"))));
			Func<string, PageData, IEnumerable<string>> list = (path, page) => Ok(Library.GetFiles(path, page)).Select(Name);
			// The top catalog lists all three files in name order; the ".txt" subcatalog pages one
			// file at a time.
			Assert.Equal(new[] { tag + "a.txt", tag + "b.txt", tag + "c.dat" }.OrderBy(n => n), list("F:" + top, PageData.Default));
			Assert.Equal(new[] { tag + "a.txt" }, list("F:" + top + "\\F:" + sub, new PageData(1, PageBoundary.Default, EPageDir.Start)));
			// The boundary is the first file's name and id, so Next returns b.txt.
			Assert.Equal(new[] { tag + "b.txt" }, list("F:" + top + "\\F:" + sub, new PageData(1, new PageBoundary(tag + "a.txt", files[0]), EPageDir.Next)));
			// The third argument passes the lower-cased category name; no files are expected then.
			Assert.Empty(Library.GetFiles("F:" + top, PageData.Default, new[] { category.ToLower() }));

			int param = NewParamDef();
			// a.txt gets "x" and c.dat gets "y", while b.txt gets no value and so falls under the
			// no-value node.
			Scalar("insert into FileParameters_STR (idFile, idParamDef, Value) values (?, ?, 'x'), (?, ?, 'y')", "@a", files[0], "@p", param, "@b", files[2], "@q", param);
			var cls = Ok(Library.CreateClassifier(true, name, new[] { new ClassifierParamInfo { idParamDef = param } }, folder, folder.nCatID));
			var path = "F:" + top + "\\C:" + name;
			Assert.Equal(new[] { "V:x", "V:y", "N:<Не определено>" }, Library.GetFolders(path, true));
			Assert.Equal(new[] { tag + "c.dat" }, list(path + "\\V:y", PageData.Default));
			Assert.Equal(new[] { tag + "b.txt" }, list(path + "\\N:", PageData.Default));
			// The classifier's own level lists no files; only its value nodes do.
			Assert.Empty(list(path, PageData.Default));
			Assert.Equal(new[] { param }, Library.GetClassifierParameters(path, true).Select(f => Library.GetParamDefId(f[0])));

			// A filter built from b.txt's id lists the object that owns it.
			Assert.Equal(new[] { tag + " owner" }, List(Library.CreateFileFilter(files[1])));
		}

		[Fact]
		public void CatalogsClassifiersAndSearchReadParametersKeptInADataTable()
		{
			int cat = NewCategory(), kind = NewParamDef(), color = NewParamDef();
			var tag = Unique("dt");
			var objects = Enumerable.Range(1, 4).Select(i => NewObject(tag + " d" + i, cat)).ToArray();
			// d1 to d3 have kind and d4 has none; d1 is red, d2 is blue, and d3 has no color.
			SetValue(objects[0], kind, "k"); SetValue(objects[1], kind, "k"); SetValue(objects[2], kind, "k");
			SetValue(objects[0], color, "red"); SetValue(objects[1], color, "blue");
			// Underscores replace spaces because the name is used as a table name, and pg_indexes
			// is queried by it below.
			var table = Unique("t25_sp").Replace(' ', '_');
			ParameterValueTests.DataTable(Library, table, kind, color);

			string top = Unique("T25 dtop"), name = Unique("T25 dcls");
			// The existence condition on kind keeps d1 to d3 and drops d4.
			var folder = Ok(Library.CreateCatalog(null, top, Conditions(new CLibFilterItem(-1, "like", tag + "%"), new CLibFilterItem(kind, PRED_EXISTS_INTERNATIONAL, "")), EResultSetType.rsMain));
			var cls = Ok(Library.CreateClassifier(false, name, new[] { new ClassifierParamInfo { idParamDef = color } }, folder, folder.nCatID));
			// Maps the table name to the alias PT0 for the classifier's one field.
			Assert.Equal(new Dictionary<string, string> { { table, "PT0" } }, Library.LoadClassifierTables(cls.nCatID, false));
			var path = "F:" + top + "\\C:" + name;
			Assert.Equal(new[] { "V:blue", "V:red", "N:<Не определено>" }, Library.GetFolders(path));
			Assert.Equal(new[] { tag + " d2" }, Names(path + "\\V:blue"));
			Assert.Equal(new[] { tag + " d3" }, Names(path + "\\N:"));
			// "RE" finds red on d1 but not blue on d2.
			Assert.Equal(new[] { tag + " d1" }, Library.FindObjectsSimple("RE", false, true, false, folder, PageData.Default).Select(Name));
			Assert.Equal(1L, Scalar("select count(*) from pg_indexes where tablename = ? and indexname like 'ix%'", "@t", table));
		}

		[Fact]
		public void TheTableViewShowsTheColumnsCommonToTheCategoriesOfAFolder()
		{
			int c1 = NewCategory(), c2 = NewCategory(), p = NewParamDef(), q = NewParamDef(2);
			// Category c1 shows columns q then p and c2 shows only p, so p is the one column they
			// share.
			foreach (var column in new[] { new[] { c1, q, 1 }, new[] { c1, p, 2 }, new[] { c2, p, 1 } })
				Scalar("insert into CatTableDefs (idObjectCategory, idParamDef, ColumnOrder) values (?, ?, ?)", "@c", column[0], "@p", column[1], "@o", column[2]);
			var tag = Unique("tv");
			int o1 = NewObject(tag + " 1", c1), o2 = NewObject(tag + " 2", c2);
			SetValue(o1, p, "one"); SetValue(o1, q, 7); SetValue(o2, p, "two");
			var folder = Ok(Library.CreateCatalog(null, Unique("T25 tv"), Conditions(new CLibFilterItem(-1, "like", tag + "%")), EResultSetType.rsMain));
			Assert.Equal(new[] { p }, Library.GetCommonTableView(folder, IsLinkedObjectParam.False).Select(c => c.mIdParamDef));
			var table = new List<List<string>>();
			// The ref table is filled with one row per line: first the caption "T25" of p, then
			// each object's value of p.
			var objects = Ok(Library.GetObjectsTable(folder, PageData.Default, Library.CurrentUser, ref table));
			Assert.Equal(new[] { tag + " 1", tag + " 2" }, objects.Select(Name));
			Assert.Equal(new[] { "T25", "one", "two" }, table.Select(r => r.Single()));
		}

		[Fact]
		public void LinkedObjectConditionsSelectObjectsByWhatTheyAreLinkedTo()
		{
			int cat = NewCategory(), p = NewParamDef();
			var tag = Unique("lnk");
			var rel = new ObjectRelationType { Name = Unique("T25Rel").Replace(' ', '_'), Caption = "t25" };
			// AddObjectRelationType fills in the relation id through ref; a positive result is
			// required.
			Assert.True(Library.AddObjectRelationType(ref rel) > 0, string.Join("; ", Library.Errors));
			// lamp links to room and chair links to house, while tree has no link.
			int house = NewObject(tag + " house", cat), room = NewObject(tag + " room", cat, house), lamp = NewObject(tag + " lamp", cat), chair = NewObject(tag + " chair", cat);
			NewObject(tag + " tree", cat);
			Assert.True(Library.LinkObjects(lamp, room, rel.Id) && Library.LinkObjects(chair, house, rel.Id));
			SetValue(house, p, "wood"); SetValue(room, p, "stone");
			var mine = Conditions(new CLibFilterItem(-1, "like", tag + "%"));

			var toHouse = new LinkedObjectConditions { RelationTypeName = rel.Name, IncludeLinkedChildren = false, Conditions = Conditions(new CLibFilterItem(-1, "like", tag + " house")) };
			// Without linked children only chair, linked directly to the house, is found; with
			// them, lamp is found through room, a child of house.
			Assert.Equal(new[] { tag + " chair" }, List(Library.CreateFilterWithLinked(mine, false, new[] { toHouse })));
			toHouse.IncludeLinkedChildren = true;
			Assert.Equal(new[] { tag + " chair", tag + " lamp" }, List(Library.CreateFilterWithLinked(mine, false, new[] { toHouse })));
			// The fourth argument applies the name condition to objects linked by this relation,
			// so lamp is found through room.
			Assert.Equal(new[] { tag + " lamp" }, List(Library.CreateFilter(Conditions(mine[0], new CLibFilterItem(-1, "like", "%room", rel.Id)))));

			var folder = Ok(Library.CreateCatalog(null, Unique("T25 lnk"), mine, EResultSetType.rsMain));
			var name = Unique("T25 lcls");
			// The classifier reads p from the object each one is linked to by rel, so lamp falls
			// under "stone" and chair under "wood".
			Ok(Library.CreateClassifier(false, name, new[] { new ClassifierParamInfo { idParamDef = p, idObjectRelationType = rel.Id } }, folder, folder.nCatID));
			var path = "F:" + folder.mStrName + "\\C:" + name;
			// bare is linked to lamp, which has no p, so it appears under the no-value node even
			// though it was created after the classifier.
			Assert.True(Library.LinkObjects(NewObject(tag + " bare", cat), lamp, rel.Id));
			Assert.Equal(new[] { "V:stone", "V:wood", "N:<Не определено>" }, Library.GetFolders(path));
			Assert.Equal(new[] { tag + " lamp" }, Names(path + "\\V:stone"));
			Assert.Equal(new[] { tag + " bare" }, List(Library.GetFolderByPath(path + "\\N:")));
		}

		[Fact]
		public void HierarchyFoldersListTheProjectStructureAndTheObjectsLinkedToIt()
		{
			// Creates relation types whose names are fixed, apart from the last one.
			Func<string, int> relation = n => { var t = new ObjectRelationType { Name = n, Caption = n }; return Library.AddObjectRelationType(ref t); };
			int toBuilding = relation("ObjectToBuildingHierarchy"), toDiscipline = relation("ObjectToDisciplinesHierarchy"), other = relation(Unique("T25Rel").Replace(' ', '_'));
			int level = Library.EnsureParamExists("BUILDINGS_STRUCT_LEVEL", "level", "t25", true);
			int sd = Library.StructureDataCategoryId, cat = NewCategory();
			var tag = Unique("prj");
			int proj = NewObject(tag, sd), bld = NewObject(tag + " bld", sd, proj), room = NewObject(tag + " room", sd, bld);
			int pump = NewObject(tag + " pump", cat), valve = NewObject(tag + " valve", cat), pipe = NewObject(tag + " pipe", cat);
			SetValue(room, level, "room");
			Assert.True(Library.LinkObjects(pump, room, toBuilding) && Library.LinkObjects(valve, bld, toDiscipline) && Library.LinkObjects(pipe, room, other));
			var structure = Conditions(new CLibFilterItem(-2, "=", SYS_CAT_STRUCTURE_DATA_CAPTION));
			// The catalogs use fixed names, so the finally block deletes them even when an
			// assertion fails.
			var folders = new[] { "ProjectHierarchy_SYS", "StructureHierarchy_SYS", "CustomHierarchy_SYS" }.Select(n => Ok(Library.CreateCatalog(null, n, structure, EResultSetType.rsMain))).ToList();
			// The subcatalog goes first in the list, and All deletes in order, so it is removed
			// before its parent.
			folders.Insert(0, Ok(Library.CreateCatalog(folders[0], Unique("T25 sub"), structure, EResultSetType.rsMain)));
			try
			{
				Assert.Contains("F:" + tag, Library.GetFolders("F:ProjectHierarchy_SYS"));
				// Under "R:" the project lists bld as a subfolder and pump, linked to room by the
				// building relation, as its objects.
				Assert.Equal(new[] { "F:" + tag + " bld" }, Library.GetFolders("F:ProjectHierarchy_SYS\\R:" + tag));
				Assert.Equal(new[] { tag + " pump" }, Names("F:ProjectHierarchy_SYS\\R:" + tag));
				Assert.Equal(new[] { tag + " valve" }, Names("F:StructureHierarchy_SYS\\S:" + tag));
				Assert.Empty(Library.GetFolders("F:ProjectHierarchy_SYS\\F:" + folders[0].mStrName));
				Assert.Equal(new[] { tag + " bld" }, Library.GetObjects(Library.GetFolderByPath("H:CustomHierarchy_SYS?" + proj), PageData.Default, IncludeSubobjects.True).Select(Name));
				// "HF:" with the project id lists pipe and pump, both linked to room, but not
				// valve, which is linked to bld.
				Assert.Equal(new[] { tag + " pipe", tag + " pump" }, Names("HF:ProjectHierarchy_SYS?" + proj));
			}
			finally
			{
				Assert.True(folders.All(Library.DeleteFolder));
			}
		}

		[Fact]
		public void TheProjectDocumentsFolderListsTheProjectDocuments()
		{
			int group = Library.EnsureParamExists("SYS_CATEGORY_GROUP", "group", "t25", true), sd = Library.StructureDataCategoryId;
			var tag = Unique("docs");
			SetValue(NewObject(tag + " doc", sd), group, "Документы проекта");
			SetValue(NewObject(tag + " surface", sd), group, "Поверхность");
			var folder = Ok(Library.CreateCatalog(null, "ProjectDocs_SYS", Conditions(new CLibFilterItem(-2, "=", SYS_CAT_STRUCTURE_DATA_CAPTION)), EResultSetType.rsMain));
			try
			{
				// Other rows in the library may match, so the result is narrowed to this test's
				// tag; only the object with the document group value is listed.
				Assert.Equal(new[] { tag + " doc" }, Names("HF:ProjectDocs_SYS").Where(n => n.StartsWith(tag)));
			}
			finally
			{
				Assert.True(Library.DeleteFolder(folder));
			}
		}
	}
}
