/*
 * Exercises the kernel's object categories, icons, applications, publications and relation types
 * on the shared test library. U() gives eight hex characters of a new Guid, and every name is
 * suffixed with it so repeated runs on one database do not collide. Most tests delete what they
 * made before returning. Bmp supplies in-memory bitmap bytes for icons. NewObject places objects
 * in category 2, which the second test asserts is MiscCategoryId. Errors() joins the library's
 * error list into assertion messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CADLibKernel;
using LightweightDataAccess;
using Xunit;
using RelType = CADLibKernel.CADLibraryBase.ObjectRelationType;

namespace Tests
{
	/// <summary>
	/// Object categories, icons, applications, publications, relation types and links on the
	/// test library.
	/// </summary>
	public class CategoryTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		static string U() => Guid.NewGuid().ToString("N").Substring(0, 8);
		static string Errors() => string.Join("; ", Library.Errors);
		/// <summary>
		/// Fills a size×size square with one colour, then turns the bottom-right pixel white. Tests
		/// that read pixels back look at (1,1), away from that corner.
		/// </summary>
		static byte[] Bmp(int size, Color color)
		{
			using (var bmp = new Bitmap(size, size))
			using (var ms = new MemoryStream())
			{
				using (var g = Graphics.FromImage(bmp))
					g.Clear(color);
				bmp.SetPixel(size - 1, size - 1, Color.White);
				bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
				return ms.ToArray();
			}
		}
		/// <summary>
		/// The U() suffix keeps object names unique. parent defaults to 0, and the creator is the
		/// current user.
		/// </summary>
		static int NewObject(string name, int category, int parent = 0) =>
			Library.CreateObjectRecord(name + U(), category, parent, 0, -1, Library.CurrentUser);

		[Fact]
		public void ACategoryIsMadeWithItsIconDefaultsAndTableColumnsReadEditedAndDeleted()
		{
			string u = U(), icon = "ico_" + u, name = "cat_" + u, pA = "CT_A_" + u, pB = "CT_B_" + u;
			Assert.True(Library.CreateImage(icon, Bmp(16, Color.Red), Bmp(32, Color.Red)) > 0, Errors());
			// Per ParamDef's constructor, the arguments are name, title, data type, length,
			// nullability, default value and constraint.
			Assert.True(Library.UploadParamDefs(new List<ParamDef> { new ParamDef(pA, "A", 1, 10, false, "", ""), new ParamDef(pB, "B", 2, 0, false, "", "") }), Errors());
			// The icon is named in upper case, yet info.Icons.name later equals the original, so
			// the icon lookup ignores case. The caption formula refers to pA, and the calculated
			// flag is 1.
			var cat = new ObjectCategory(name, "Категория " + u, icon.ToUpper(), 1, "{" + pA + "}");
			cat.DefaultParameters.Add(new ParameterDefault { name = pA, value = "x", comment = "cx" });
			cat.TableRepresentation.AddRange(new[] { pB, pA });
			var missing = new ObjectCategory("cat2_" + u, "К2 " + u, "nope_" + u, 0, "");
			missing.TableRepresentation.Add("nope_" + u);
			// The icon and table parameter here do not exist, so the upload is refused with
			// opNeedsData. The result lists the missing icon name.
			var refused = Library.UploadObjectCategories(new List<ObjectCategory> { missing });
			Assert.Equal(EObjectOperationResult.opNeedsData, refused.result);
			Assert.Equal(new[] { "nope_" + u }, refused.Icons);
			// The good category is uploaded only after the refused one, so the refusal is checked
			// on its own.
			Assert.Equal(EObjectOperationResult.opSuccess, Library.UploadObjectCategories(new List<ObjectCategory> { cat }).result);

			// Lookup by the upper-cased system name finds the same id as lookup by the original
			// name.
			var id = Library.GetObjectCategoryId(name.ToUpper());
			Assert.Equal(id, Library.GetCategoryByName(name));
			var info = Library.GetCategoryInfo(id);
			Assert.Equal(("Категория " + u, (short)1, "{" + pA + "}"), (info.mCaption, info.mnIsCalculated, info.mstrFormula));
			Assert.Equal(icon, info.Icons.name);
			Assert.Equal(new KeyValuePair<string, string>("x", "cx"), info.DefaultParameters[pA]);
			// Table columns keep the order they were added in, pB before pA.
			Assert.Equal(new[] { pB, pA }, info.TableRepresentationParams);
			Assert.Equal("Категория " + u, Library.GetObjectCategoryCaption(name));
			Assert.Equal(id, Library.GetObjectCategory(name).idCategory);
			Library.UpdateCategoriesList();
			// After the refresh, the list is keyed by caption.
			Assert.Equal(id, Library.GetCategoriesList()["Категория " + u].idCategory);
			string formula = null;
			// Returns 1 for a calculated name and passes the formula back through the ref
			// argument.
			Assert.Equal(1, Library.IsObjectNameCalculated(new CLibObjectInfo("o") { idObjectCategory = id }, ref formula));
			Assert.Equal("{" + pA + "}", formula);
			var exported = Library.GetObjectCategories(new[] { name }).Single();
			// The export names the icon, carries the single default parameter and both table
			// columns.
			Assert.Equal((icon, pA, 2), (exported.icon, exported.DefaultParameters.Single().name, exported.TableRepresentation.Count));

			var edited = Library.GetObjectCategory(id);
			edited.mCaption = "Изменена " + u;
			Assert.True(Library.UpdateCategory(edited), Errors());
			Assert.Equal("Изменена " + u, Library.GetObjectCategory(id).mCaption);

			var obj = NewObject("o", id);
			// Deletion is refused while an object still uses the category. Once the object row is
			// removed directly, it succeeds.
			Assert.False(Library.DeleteCategory(edited));
			Assert.True(Library.ExecuteNonResultQuery("delete from Objects where idObject = " + obj));
			Assert.True(Library.DeleteCategory(edited), Errors());
			Assert.Null(Library.GetObjectCategory(id));
			// count(*) on PostgreSQL is bigint, hence 0L. The category's default parameters are
			// gone with it.
			Assert.Equal(0L, "select count(*) from ParametersDefault where idObjectCategory = ?".Scalar2(Library.CurrentDbContext.Command, "@id", id));
		}

		[Fact]
		public void CategoryNamesAreUniqueAndTheSystemOnesKept()
		{
			// Without arguments, a system name starting with "cat" and a caption are generated,
			// and both differ from the next category's.
			var made = Library.CreateCategory();
			Assert.NotNull(made);
			Assert.StartsWith("cat", made.mSysName);
			var other = Library.CreateCategory();
			Assert.NotEqual(made.mSysName, other.mSysName);
			Assert.NotEqual(made.mCaption, other.mCaption);
			Library.Errors.Clear();
			var (otherId, otherCaption) = (other.idCategory, other.mCaption);
			other.mCaption = made.mCaption;
			// A duplicate caption is refused with an error about uniqueness. The category object
			// gets its own id and caption back afterwards.
			Assert.False(Library.UpdateCategory(other));
			Assert.Contains(Library.Errors, e => e.Contains("уникальным"));
			Assert.Equal((otherId, otherCaption), (other.idCategory, other.mCaption));
			var named = Library.CreateCategory("n_" + U(), "N " + U());
			Assert.True(named > 0);

			// The system categories have fixed ids 1 and 2, and the object-data file category is
			// looked up by its system name.
			Assert.Equal(1, Library.StructureDataCategoryId);
			Assert.Equal(2, Library.MiscCategoryId);
			Assert.True(Library.ObjectDataFileCategoryId > 0, Errors());
			Assert.Equal(Library.ObjectDataFileCategoryId, Library.GetFileCategoryId(CADLibraryBase.SYS_FILE_CAT_OBJECT_DATA));
			Library.Errors.Clear();
			// Deleting a system category is refused, and the error names structure_data.
			Assert.False(Library.DeleteCategory(Library.GetObjectCategory(Library.StructureDataCategoryId)));
			Assert.Contains(Library.Errors, e => e.Contains("structure_data"));
			foreach (var c in new[] { made, other, Library.GetObjectCategory(named) })
				Assert.True(Library.DeleteCategory(c), Errors());
		}

		[Fact]
		public void AnIconIsReplacedRenamedAndRefusedForDeletionWhileUsed()
		{
			string u = U(), name = "Ico_" + u;
			// No large image is given, so ImageLarge stays null until it is replaced.
			var id = Library.CreateImage(name, Bmp(16, Color.Blue), null);
			Assert.True(id > 0, Errors());
			// Icon lookups ignore case. An unknown name gives 0.
			Assert.Equal(id, Library.GetIconId(name.ToUpper()));
			Assert.Equal(id, Library.GetImageIdByName(name.ToLower()));
			Assert.Equal(0, Library.GetImageIdByName("none_" + u));
			Assert.False(Library.IsImageNew(id));
			Assert.Null(Library.GetIcon(id).ImageLarge);

			var file = Path.Combine(Path.GetTempPath(), name + ".bmp");
			File.WriteAllBytes(file, Bmp(32, Color.Green));
			// The new image is read from a temporary file, which can be deleted straight after. It
			// shows up as the 32-pixel green large image.
			Library.ReplaceImage(id, file, false);
			File.Delete(file);
			var large = Library.GetIcons(new[] { name }).Single().ImageLarge;
			using (var img = new Bitmap(new MemoryStream(large)))
				Assert.Equal((32, Color.Green.ToArgb()), (img.Width, img.GetPixel(1, 1).ToArgb()));

			var other = Library.CreateImage("Ico2_" + u, Bmp(16, Color.Blue), Bmp(32, Color.Blue));
			// Renaming to a name another icon holds is refused. A free name is accepted.
			Assert.False(Library.RenameImage(other, name));
			Assert.True(Library.RenameImage(other, "Ico3_" + u));
			Assert.Equal("Ico3_" + u, Library.GetIcon(other).name);

			var cat = Library.GetObjectCategory(Library.CreateCategory("ci_" + u, "ci " + u));
			cat.idIcon = id;
			Assert.True(Library.UpdateCategory(cat), Errors());
			// An icon used by a category cannot be erased until that category is gone. An unused
			// icon can.
			Assert.False(Library.CanEraseImage(id));
			Assert.True(Library.CanEraseImage(other));
			Assert.True(Library.DeleteCategory(cat), Errors());
			Assert.True(Library.CanEraseImage(id));
			Library.DeleteImage(id);
			Library.DeleteImage(other);
			Assert.Null(Library.GetIcon(id));
			// After deletion the icon is gone both by id and by name.
			Assert.Equal(0, Library.GetIconId(name));
		}

		[Fact]
		public void ApplicationsAreAddedLinkedToCategoriesAndDeleted()
		{
			string u = U();
			var name = Library.GetUniqueAppName();
			var app = Library.AddApplication(name.ToLower() + u, Library.GetUniqueAppCaption() + u, "export");
			Assert.True(app > 0, Errors());
			// Lower-cased name plus u was taken above, so the same name in another case returns
			// -1.
			Assert.Equal(-1, Library.AddApplication(name + u, "other " + u, ""));
			Assert.Equal(app, Library.GetApplicationId(name.ToLower() + u));
			Assert.True(Library.UpdateApplication(app, "app_" + u, "Приложение " + u, "exp2"));
			// The update renamed the application, and the new name is found in upper case too.
			Assert.Equal(app, Library.GetApplicationId("APP_" + u));

			var cat = Library.GetObjectCategory(Library.CreateCategory("ca_" + u, "ca " + u));
			Assert.True(Library.AddCategoryApplication(app, cat));
			// Linking the same application to the same category twice is refused.
			Assert.False(Library.AddCategoryApplication(app, cat));
			Assert.True(Library.UpdateApplicationCommand(cat, "app_" + u, true, "ins"));
			Assert.True(Library.UpdateApplicationCommand(cat, "app_" + u, false, "apply"));
			// true sets InsertCmd and false sets ApplyCmd, so the two joined give "ins apply".
			Assert.Equal("ins apply", "select InsertCmd || ' ' || ApplyCmd from ObjectApplications where idApplication = ?".Scalar2(Library.CurrentDbContext.Command, "@a", app));
			Assert.True(Library.DeleteObjectApplication(cat, "app_" + u));
			// Removing a link that does not exist returns false.
			Assert.False(Library.DeleteObjectApplication(cat, "none_" + u));
			// The link is made again so that DeleteApplication is shown removing an application
			// still linked to a category.
			Assert.True(Library.AddCategoryApplication(app, cat));
			Assert.True(Library.DeleteApplication(app));
			Assert.Equal(0, Library.GetApplicationId("app_" + u));
			Assert.True(Library.DeleteCategory(cat), Errors());
			Assert.StartsWith("GRP", Library.GetUniqueGroupName());
		}

		[Fact]
		public void APublicationIsMadeOncePerFileAndItsStateSet()
		{
			var pub = Library.GetOrCreatePublicationId("Pub 'a'", 1000001, 5);
			// A second call with the same file id returns the existing publication, whatever name
			// it is given.
			Assert.Equal(pub, Library.GetOrCreatePublicationId("again", 1000001));
			Library.SetPublicationState(pub, 3);
			Assert.True(Library.GetPublicationProperties(pub, out var state, out var user, out var file, out var obj));
			Assert.Equal((3, Library.CurrentUser, 1000001, 5), (state, user, file, obj));
			var other = Library.GetOrCreatePublicationId();
			Assert.True(Library.GetPublicationProperties(other, out state, out user, out file, out obj));
			// Without arguments, the publication has state 1, file -1 and object -1.
			Assert.Equal((1, -1, -1), (state, file, obj));
			Library.DeletePublication(pub);
			Library.DeletePublication(other);
			// A deleted publication yields false.
			Assert.False(Library.GetPublicationProperties(pub, out state, out user, out file, out obj));
		}

		[Fact]
		public void RelationTypesLinkObjectsBothWaysAndAHierarchyFollowsTheNamedRelation()
		{
			string u = U();
			var rel = new RelType { Name = "PartOf_" + u, Caption = "Часть " + u, IsHardLink1 = true };
			// Passed by ref, so Id and IconId are filled in. The icon is created from the two
			// bitmaps.
			Assert.True(Library.AddObjectRelationType(ref rel, "RelIco_" + u, Bmp(16, Color.Red), Bmp(32, Color.Red)) > 0, Errors());
			Assert.True(rel.IconId > 0);
			var again = new RelType { Name = rel.Name.ToUpper(), Caption = "x" };
			// The same name in upper case returns the existing id instead of adding a type.
			Assert.Equal(rel.Id, Library.AddObjectRelationType(ref again));
			var read = Library.GetObjectRelationTypeByName(rel.Name.ToLower());
			Assert.Equal((rel.Id, true, false, rel.IconId), (read.Id, read.IsHardLink1, read.IsHardLink2, read.IconId));
			read.Caption = "Часть2 " + u;
			read.IsHardLink2 = true;
			Assert.Equal(rel.Id, Library.UpdateObjectRelationType(ref read));
			var byId = Library.GetObjectRelationTypeById(rel.Id);
			Assert.Equal(("Часть2 " + u, true), (byId.Caption, byId.IsHardLink2));
			var byName = new RelType { Name = rel.Name, Caption = "Часть3 " + u, IsHardLink1 = true, IsHardLink2 = true, IconId = rel.IconId };
			// This value has no Id set, yet it updates the same type, so the type is matched by
			// name.
			Assert.Equal(rel.Id, Library.UpdateObjectRelationType(ref byName));
			Assert.Equal("Часть3 " + u, Library.GetObjectRelationTypeById(rel.Id).Caption);
			Assert.Contains(Library.GetObjectRelationTypes(), t => t.Id == rel.Id);

			// child has root as its parent. All five objects are in category 2.
			int root = NewObject("root", 2), child = NewObject("child", 2, root), a = NewObject("a", 2), b = NewObject("b", 2), c = NewObject("c", 2);
			Assert.True(Library.LinkObjects(child, a, rel));
			// Linking a pair that is already linked still returns true.
			Assert.True(Library.LinkObjects(child, a, rel));
			Assert.True(Library.LinkObjects(new[] { a }, new[] { b, a }, rel.Id));
			Assert.True(Library.LinkObjects(c, b, rel));
			Assert.Equal(new[] { a }, Library.GetLinkedObjectsRight(child, rel));
			Assert.Equal(new[] { child }, Library.GetLinkedObjectsLeft(a, rel));
			// Both directions count: a links to b, and child links to a. a is not listed as linked
			// to itself.
			Assert.Equal(new[] { b, child }.OrderBy(x => x), Library.GetLinkedObjects(a, rel).OrderBy(x => x));
			Assert.Empty(Library.GetLinkedObjectLinksTypes(root));
			// root has no links of its own. With the second argument true, the type of child's
			// links is reported for root.
			Assert.Equal(new[] { rel.Id }, Library.GetLinkedObjectLinksTypes(root, true).Select(t => t.Id));

			var hierarchy = "select idObject from spGetObjectHierarchyEx(?, ?) order by idObject".ToEnumerable(Library.CurrentDbContext.Command, r => r.GetInt32(0), "@id", root, "@rel", rel.Name.ToUpper()).ToList();
			// The hierarchy runs root, child (by parent), a (child to a), then b (a to b). c links
			// to b from the other side and is left out.
			Assert.Equal(new[] { root, child, a, b }, hierarchy);

			Assert.Equal(1, Library.RemoveObjectLinks(b, rel, a));
			// Calls return how many links they removed, and together these two must remove 2.
			// Afterwards a has no links of this type.
			Assert.Equal(2, Library.RemoveObjectLinks(0, rel.Id, 0) + Library.RemoveObjectLinks(c, null));
			Assert.Empty(Library.GetLinkedObjects(a, rel));
			Library.DeleteObjectRelationType(rel);
			Assert.Null(Library.GetObjectRelationTypeByName(rel.Name));
		}

		[Fact]
		public void ProjectDocumentsAreFoundThroughThreeRelations()
		{
			string u = U();
			// Three relation types, made in order: project to model, model to frame, frame to
			// document.
			var types = new[] { "toModel", "toFrame", "toDoc" }.Select(n =>
			{
				var t = new RelType { Name = n + u, Caption = n + u };
				Library.AddObjectRelationType(ref t);
				return t;
			}).ToArray();
			int project = NewObject("p", 2), model = NewObject("m", 2), frame = NewObject("f", 2), doc = NewObject("d", 2);
			// Each link goes from the lower item to the higher one: model to project, frame to
			// model, document to frame.
			Library.LinkObjects(model, project, types[0]);
			Library.LinkObjects(frame, model, types[1]);
			Library.LinkObjects(doc, frame, types[2]);
			// The three types are followed in the order given, from the project down to its
			// document.
			Assert.Equal(new[] { doc }, Library.GetProjectDocumentList(project, types[0], types[1], types[2]));
			foreach (var t in types)
				Library.DeleteObjectRelationType(t);
		}
	}
}
