/*
 * Integration tests on library objects in the shared database, built from a few helpers: Unique
 * names, a fresh Category, a file attached through a new file category, and a five-object Tree.
 * Each test makes its own tree and category, so counts and names are not disturbed by other tests'
 * rows. The tests pin the numbering of names and element ids, sibling and parent navigation, the
 * rename event, copying and the map from originals to copies, deletion with values and files, and
 * the standard status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CADLibKernel;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Objects of the test library: made, navigated, renamed, copied, deleted and cleaned through
	/// the kernel's public calls.
	/// </summary>
	public class ObjectTests
	{
		static TestLibrary Library => TestLibrary.Shared;

		/// <summary>
		/// args alternate parameter name and value.
		/// </summary>
		internal static object Scalar(string sql, params object[] args) => sql.Scalar2(Library.CurrentDbContext.Command, args);

		/// <summary>
		/// The prefix plus ten hex characters of a new GUID.
		/// </summary>
		internal static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

		/// <summary>A new category of objects (system name returned in name).</summary>
		internal static int Category(out string name)
		{
			name = Unique("t21c");
			var id = Library.CreateCategory(name, name.ToUpper());
			Library.UpdateCategoriesList();
			return id;
		}

		/// <summary>A file (of a new category) uploaded to the object.</summary>
		internal static int AttachFile(CLibObjectInfo o)
		{
			// Each file gets a new file category, whose name also serves as the file name.
			var category = Unique("t21f");
			Library.AddFileCategory(category, category, false, false, 0);
			var action = EFileReplaceAction.Leave;
			// The replace callback always answers Leave; the result is the new file's id.
			return Library.UploadFile(new List<CLibObjectInfo> { o }, category, FLib.Either.ToSecond<string, byte[]>(new byte[] { 2, 1 }), category + ".txt",
				(obj, existing, title, cat, context) => EFileReplaceAction.Leave, null, ref action);
		}

		/// <summary>A root with children a, b, c (b has a child d) as CreateChildObject makes them.</summary>
		internal static CLibObjectInfo[] Tree()
		{
			// A fresh category per tree, so counts by category see only these five objects.
			var root = new CLibObjectInfo(Unique("root")) { idObjectCategory = Category(out _) };
			Library.CreateObjectByTemplate(root);
			var a = Library.CreateChildObject(root, "a");
			var b = Library.CreateChildObject(root, "b");
			var c = Library.CreateChildObject(root, "c");
			var d = Library.CreateChildObject(b, "d");
			return new[] { root, a, b, c, d };
		}

		[Fact]
		public void ObjectsAreMadeFromTemplatesRecordsXmlAndUids()
		{
			var cat = Category(out var catName);
			var template = new CLibObjectInfo("Pump") { idObjectCategory = cat };
			// With true the name is numbered: the first Pump becomes "Pump 1", the second "Pump
			// 2", and the category's LAST_INDEX property reaches 2. The passed object receives its
			// new name and id.
			Library.CreateObjectByTemplate(template, true);
			Library.CreateObjectByTemplate(new CLibObjectInfo("Pump") { idObjectCategory = cat }, true);
			Assert.Equal("Pump 1", template.Name);
			Assert.Equal("2", Library.GetDbProperty(catName.ToUpper() + "_LAST_INDEX", true));
			var made = Library.GetLibraryObject(template.idObject);
			// A top-level object has parent 0 and is owned by the current user.
			Assert.Equal(new object[] { "Pump 1", 0, cat, 3, Library.CurrentUser }, new object[] { made.Name, made.idParentObject, made.idObjectCategory, made.idSysStatus, made.idSysUser });
			Assert.NotEqual(Guid.Empty, made.UID);
			Assert.True((DateTime.Now - made.modifiedDate).Duration() < TimeSpan.FromHours(1));

			var child = Library.CreateChildObject(made, "Motor");
			// The grandchild gets element id 40; the next child of made gets 41 and the uid object
			// below gets 42, so new ids continue from the highest in the tree.
			var grandchild = Library.CreateChildObject(child, "Rotor", 40);
			Assert.Equal(made.idObject, child.idParentObject);
			Assert.Equal(40, Library.GetMaxElementId(child.idObject));
			Assert.Equal(41, (int)Scalar("select idElementLocal from Objects where idObject = ?", "@id", Library.CreateChildObject(made).idObject));
			// An object that was never stored has no id, so no child is made.
			Assert.Null(Library.CreateChildObject(new CLibObjectInfo("none")));

			var uid = Guid.NewGuid();
			var byUid = new CLibObjectInfo("ByUid") { idObjectCategory = cat, idParentObject = grandchild.idObject };
			Library.CreateObjectByTemplateWithGUID(byUid, uid.ToString());
			Assert.Equal(42, (int)Scalar("select idElementLocal from Objects where idObject = ?", "@id", byUid.idObject));
			Assert.Equal(byUid.idObject, Library.GetLibraryObject(uid).idObject);
			// Braces around the uid are accepted.
			Assert.Equal(byUid.idObject, Library.GetObjectIdByUID("{" + uid + "}", Library.CurrentUser));
			Assert.Equal(uid.ToString(), Library.GetObjectUIDById(byUid.idObject));
			// Creation also records the uid in ObjectsShadow as not deleted.
			Assert.Equal(byUid.idObject, (int)Scalar("select idObject from ObjectsShadow where UID = ? and isDeleted = 0", "@uid", uid.ToString()));

			var xml = new XmlDocument();
			// The XML sets element id 7 and tag 3, a parameter with a comment, and one nested
			// element.
			xml.LoadXml($"<Element name='Valve' category='{catName}' id='7' tag='3' uid='{Guid.NewGuid()}'><Parameters><Parameter name='T21_XML' value='DN50' comment='flange'/></Parameters>"
				+ "<Elements><Element name='Seat' category='" + catName + "'/></Elements></Element>");
			// The parameter has to be defined before the XML uses it.
			Library.EnsureParamExists("T21_XML", "xml", "t21", true);
			var valve = Library.CreateObjectFromXML(xml.DocumentElement, made.idObject);
			Assert.Equal(new object[] { "Valve", xml.DocumentElement.GetAttribute("uid"), 7, 3 },
				new object[] { Library.GetObjectName(valve), Library.GetObjectUIDById(valve), (int)Scalar("select idElementLocal from Objects where idObject = ?", "@id", valve), (int)Scalar("select Tag from Objects where idObject = ?", "@id", valve) });
			Assert.Equal("DN50", Library.GetObjectParameterValue(valve, "T21_XML"));
			// The "@?" prefix reads the parameter's comment instead of its value.
			Assert.Equal("flange", Library.GetObjectParameterValue(valve, "@?T21_XML"));
			Assert.Equal("Seat", Library.GetObjectName(Library.GetChildObjects(valve).Single()));
		}

		[Fact]
		public void TheTreeIsWalkedFromAnyObject()
		{
			var t = Tree();
			CLibObjectInfo root = t[0], a = t[1], b = t[2], c = t[3], d = t[4];
			Assert.Equal(b.idObject, Library.GetNextSibling(a.idObject, null));
			// A name finds the next sibling with that name, ignoring case, so b is passed over.
			Assert.Equal(c.idObject, Library.GetNextSibling(a.idObject, "C"));
			// An int of 1 skips one sibling: from a to c, and backwards from c to a.
			Assert.Equal(c.idObject, Library.GetNextSibling(a.idObject, 1));
			Assert.Equal(b.idObject, Library.GetPrevSibling(c.idObject, null));
			Assert.Equal(a.idObject, Library.GetPrevSibling(c.idObject, "a"));
			Assert.Equal(a.idObject, Library.GetPrevSibling(c.idObject, 1));
			// The last child has no next sibling, giving 0.
			Assert.Equal(0, Library.GetNextSibling(c.idObject, null));
			Assert.Equal(root.idObject, Library.GetObjectRootParent(d.idObject));
			// A root is its own root parent.
			Assert.Equal(root.idObject, Library.GetObjectRootParent(root));
			Assert.Equal(b.idObject, Library.GetObjectParent(d.idObject));
			Assert.Equal("d", Library.GetObjectName(d.idObject));
			Assert.Equal(new[] { a.idObject, b.idObject, c.idObject }, Library.GetChildObjects(root.idObject));
			Assert.Equal(new[] { "a", "b", "c" }, Library.GetChildObjects(root).Select(o => o.Name));
			// The hierarchy includes the root itself; order is ignored.
			Assert.Equal(new[] { root, a, b, c, d }.Select(o => o.idObject).OrderBy(i => i), Library.GetLibraryObjectHerarchy(root.idObject).Select(o => o.idObject).OrderBy(i => i));
			Assert.Equal(new[] { a.idObject, d.idObject }, Library.GetLibraryObjects(new[] { d.idObject, a.idObject }).Select(o => o.idObject).OrderBy(i => i));
			var uids = new[] { a, c }.Select(o => Library.GetLibraryObject(o.idObject).UID).ToList();
			Assert.Equal(new[] { "a", "c" }, Library.GetLibraryObjects(uids).Select(o => o.Name).OrderBy(n => n));
			// Every tree object shares the root's fresh category, hence 5.
			Assert.Equal(5, Library.GetLibraryObjectsByCategory(Library.GetObjectCategory(root.idObjectCategory).mSysName).Length);

			// The project's object: a root of the structure data category grouped as the project's information.
			Library.EnsureParamExists(CADLibraryBase.SYS_CATEGORY_GROUP, "group", "t21", true);
			// Reloaded so the new definition is known before the parameter is added.
			Library.dmParamDefs.Load();
			var project = new CLibObjectInfo(Unique("project")) { idObjectCategory = Library.StructureDataCategoryId };
			Library.CreateObjectByTemplate(project);
			Library.AddParameterToObject(project, CADLibraryBase.SYS_CATEGORY_GROUP, "Информация проекта");
			Assert.Equal(Library.StructureDataCategoryId, Library.GetProjectObject().idObjectCategory);
		}

		[Fact]
		public void ObjectsAreRenamedAloneAndInGroups()
		{
			var t = Tree();
			var other = Category(out _);
			var renamed = new List<string>();
			// Collects names in the order the event fires.
			CADLibraryBase.ObjectNameChangedEventHandler onRenamed = (lib, o) => renamed.Add(o.Name);
			Library.OnObjectNameChanged += onRenamed;
			try
			{
				Assert.True(Library.UpdateObjectName(t[1], "a1"));
				Library.SetObjectName(t[2].idObject, "b1");
				// The same name goes to both objects.
				Assert.True(Library.SetObjectName(new List<CLibObjectInfo> { t[3], t[4] }, "cd"));
				// The category changes by caption for the root and d; a keeps its category.
				Assert.True(Library.ModifyObjectParameters(new List<CLibObjectInfo> { t[0], t[4] }, new Dictionary<string, string> { { CADLibraryBase.SYS_CATEGORY, Library.GetObjectCategory(other).mCaption } },
					new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>()));
				Assert.True(Library.ModifyObjectParameters(new List<CLibObjectInfo> { t[0] }, new Dictionary<string, string> { { CADLibraryBase.SYS_NAME, "r1" } },
					new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>(), new Dictionary<string, CLibParamValue>()));
			}
			finally
			{
				// Removed in finally so the shared library keeps no handler after the test.
				Library.OnObjectNameChanged -= onRenamed;
			}
			// Category changes fire no rename event, so there are five names, one per rename.
			Assert.Equal(new[] { "a1", "b1", "cd", "cd", "r1" }, renamed);
			Assert.Equal(new[] { "r1", "a1", "b1", "cd", "cd" }, t.Select(o => Library.GetObjectName(o.idObject)));
			Assert.Equal(new[] { other, t[1].idObjectCategory, other }, new[] { t[0], t[1], t[4] }.Select(o => Library.GetLibraryObject(o.idObject).idObjectCategory));
			// UpdateObjectName refreshes the passed object's modified date, which is compared with
			// UTC here.
			Assert.True((DateTime.UtcNow - t[1].modifiedDate).Duration() < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void CopiesTakeTheSubtreeWithItsValuesAndMapEachObjectToItsCopy()
		{
			var t = Tree();
			Library.EnsureParamExists("T21_COPY", "copy", "t21", true);
			Library.AddParameterToObject(t[4], "T21_COPY", "deep");
			var file = AttachFile(t[4]);
			// The copy goes beside the original with " - Копия" appended and takes the subtree
			// with its parameter values.
			var copy = Library.CopyObject(t[2], 0, true);
			Assert.True(copy != null, string.Join("; ", Library.Errors));
			Assert.Equal(t[2].Name + " - Копия", Library.GetObjectName(copy.idObject));
			Assert.Equal(t[0].idObject, Library.GetObjectParent(copy.idObject));
			var copiedD = Library.GetChildObjects(copy.idObject).Single();
			Assert.Equal(new object[] { "d", "deep" }, new[] { Library.GetObjectName(copiedD), Library.GetObjectParameterValue(copiedD, "T21_COPY") });
			// The copy shares the files: deleting it leaves them to the original.
			Assert.Equal(new[] { t[4].idObject, copiedD }, Library.GetFileObjects(file, false).OrderBy(i => i));
			Library.DeleteObject(Library.GetLibraryObject(copiedD));
			Assert.Equal(new[] { t[4].idObject }, Library.GetFileObjects(file, false));

			// a lies under root, so it is copied along with root and only root appears in the map.
			// The root copy lands at top level with 4 children: a, b, c and the copy of b made
			// above.
			var map = Library.CopyObjects(0, new[] { t[0], t[1] }, true);
			Assert.Equal(new[] { t[0].idObject }, map.Keys);
			var rootCopy = Library.GetLibraryObject(map[t[0].idObject]);
			Assert.Equal(new object[] { t[0].Name, 0, 4 }, new object[] { rootCopy.Name, rootCopy.idParentObject, Library.GetChildObjects(rootCopy.idObject).Count() });
			// Unrelated objects are each copied beside their originals, under root and under b.
			map = Library.CopyObjects(0, new[] { t[1], t[4] }, true);
			Assert.Equal(new[] { t[0].idObject, t[2].idObject }, map.Keys.Select(k => Library.GetObjectParent(map[k])).OrderBy(i => i));
			// With false the map is empty.
			Assert.Empty(Library.CopyObjects(0, new[] { t[1] }, false));

			// Each pair is a source and a target: d is copied under c.
			Library.CopyObjectsToSubobjects(new[] { new[] { t[4].idObject, t[3].idObject } });
			Assert.Equal("d" + " - Копия", Library.GetChildObjects(t[3]).Single().Name);
			var before = Library.GetChildObjects(t[0].idObject).Count();
			Library.CopyObjectsToSameFolder(0, new[] { new[] { t[1].idObject, t[0].idObject } });
			Assert.Equal(before + 1, Library.GetChildObjects(t[0].idObject).Count());
		}

		[Fact]
		public void DeletedSubtreesGoWithTheirValuesAndFilesAndStayInTheShadowUntilCleaned()
		{
			var t = Tree();
			Library.EnsureParamExists("T21_DEL", "del", "t21", true);
			Library.AddParameterToObject(t[4], "T21_DEL", "x");
			// Only the ids of the given objects come back, although d goes with b.
			var deleted = Library.DeleteObjects(new[] { t[2], t[1] });
			Assert.Equal(new[] { t[1].idObject, t[2].idObject }, deleted.OrderBy(i => i));
			Assert.Null(Library.GetLibraryObject(t[4].idObject));
			Assert.Equal(new[] { t[3].idObject }, Library.GetChildObjects(t[0].idObject));
			// d's parameter values are removed with it.
			Assert.Equal(0L, Scalar("select count(*) from Parameters_STR where idObject = ?", "@o", t[4].idObject));
			// The shadow row stays, marked deleted, until cleaning.
			Assert.Equal(1, (int)Scalar("select isDeleted from ObjectsShadow where idObject = ?", "@id", t[4].idObject));
			Assert.True(Library.CleanDeletedObjects());
			Assert.Equal(0L, Scalar("select count(*) from ObjectsShadow where idObject in (?, ?, ?)", "@a", t[1].idObject, "@b", t[2].idObject, "@d", t[4].idObject));

			int file = AttachFile(t[3]), first = AttachFile(t[0]), second = AttachFile(t[0]);
			Library.DeleteObject(t[3]);
			// A file linked only to the deleted object is deleted with it.
			Assert.Equal(0L, Scalar("select count(*) from Files where idFile = ?", "@f", file));
			Library.DeleteTemplateObject(t[0].idObject);
			Assert.Null(Library.GetLibraryObject(t[0].idObject));
			// Its first file is deleted, the other one left without objects.
			Assert.Equal(1L, Scalar("select count(*) from Files where idFile in (?, ?)", "@a", first, "@b", second));
			Assert.Equal(0L, Scalar("select count(*) from ObjectFiles where idFile in (?, ?)", "@a", first, "@b", second));
			// An object already deleted gives an empty result.
			Assert.Empty(Library.DeleteObjects(new[] { t[0] }));
		}

		[Fact]
		public void StandardObjectsAreSharedWithTheirSubobjects()
		{
			var t = Tree();
			Assert.True(Library.MakeStandard(Library.GetLibraryObject(t[2].idObject)));
			// Statuses read root 3, b 1 and d 1: the change reaches b's subobject but not its
			// parent.
			Assert.Equal(new[] { 3, 1, 1 }, new[] { t[0], t[2], t[4] }.Select(o => Library.GetLibraryObject(o.idObject).idSysStatus));
		}
	}
}
