/*
 * Drives the library's file operations end to end against the shared test database, one scenario
 * per test. Helpers give categories and objects unique suffixes so a run does not meet rows from
 * earlier runs, upload byte arrays through the kernel, and read counts back with raw SQL. Replace
 * prompts go to Ask, which records each context in asked and returns the static answer. Both
 * fields are shared by all tests, so a test that changes answer sets it back to Leave at its end.
 * Two private CADLibraryBase methods are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using CADLibKernel;
using FLib;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The kernel's file jobs on the test library: upload, download, attach, detach, delete, file
	/// parameters, checkout locks, file categories and types.
	/// </summary>
	public class FileTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		static string Unique(string name) => name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Runs one SQL statement on the current connection; the arguments after the text come as
		/// name and value pairs, matching the ? placeholders in order.
		/// </summary>
		static object Scalar(string sql, params object[] args) => sql.Scalar2(Library.CurrentDbContext.Command, args);
		static string Errors => string.Join("; ", Library.Errors);

		/// <summary>
		/// Created once, on first use, and shared by every object NewObject makes; the insert's
		/// returning clause yields the new id.
		/// </summary>
		static readonly Lazy<int> objectCategory = new Lazy<int>(() => Convert.ToInt32(Scalar(
			"insert into ObjectCategories (Name, Caption) values (?, ?) returning idObjectCategory", "@n", Unique("files_cat"), "@c", "Files test")));

		/// <summary>
		/// Creates an object record in the shared category, under an optional parent, and returns
		/// an info object holding its new id, category and parent, which is the form the upload and
		/// attach calls take.
		/// </summary>
		static CLibObjectInfo NewObject(int parent = 0)
		{
			var name = Unique("obj");
			return new CLibObjectInfo(name) { idObject = Library.CreateObjectRecord(name, objectCategory.Value, parent, 0, -1, Library.CurrentUser), idObjectCategory = objectCategory.Value, idParentObject = parent };
		}

		// A file category of this name (kept when the code's own name is given and it exists).
		static int Category(string sysName, bool unique = false)
		{
			var id = Library.GetFileCategoryId(sysName);
			// The caption is the name plus " caption"; the unique-category test relies on that
			// text to name the category by its caption.
			return id > 0 ? id : Library.AddFileCategory(sysName, sysName + " caption", unique, false, 0);
		}

		/// <summary>
		/// Shared replace answer for Ask; tests set it before an upload that may prompt and reset
		/// it to Leave afterwards.
		/// </summary>
		static EFileReplaceAction answer = EFileReplaceAction.Leave;
		static readonly List<EFileReplaceContext> asked = new List<EFileReplaceContext>();
		/// <summary>
		/// Replace callback handed to uploads and attaches: it logs why it was asked and answers
		/// with the current field value, so a test can both see that a prompt happened and steer
		/// its outcome.
		/// </summary>
		static EFileReplaceAction Ask(CLibObjectInfo o, string existing, string title, string category, EFileReplaceContext context)
		{
			asked.Add(context);
			return answer;
		}

		/// <summary>
		/// Uploads in-memory bytes under the given name to the listed objects, or to none if the
		/// list is empty; the ref action starts at Leave on each call and is discarded afterwards.
		/// </summary>
		static int Upload(string category, byte[] data, string name, params CLibObjectInfo[] objects)
		{
			var action = EFileReplaceAction.Leave;
			return Library.UploadFile(objects.ToList(), category, Either.ToSecond<string, byte[]>(data), name, Ask, null, ref action);
		}

		/// <summary>
		/// A repeatable pattern of n bytes; the product wraps to a byte, so i = 37 gives 259, which
		/// is stored as 3.
		/// </summary>
		static byte[] Bytes(int n) => Enumerable.Range(0, n).Select(i => (byte)(i * 7)).ToArray();
		/// <summary>
		/// Each call uses its own new folder under the temp directory, which the caller must create
		/// before writing.
		/// </summary>
		static string TempPath(string name) => Path.Combine(Path.GetTempPath(), Unique("cadlib24"), name);
		/// <summary>
		/// Number of objects the file is linked to; 0 means the file is unattached, though its row
		/// may still exist.
		/// </summary>
		static int Links(int idFile) => Library.GetFileObjects(idFile, false).Count;
		/// <summary>
		/// Whether the Files row still exists (1) or has been deleted (0).
		/// </summary>
		static int FileCount(int idFile) => Convert.ToInt32(Scalar("select count(*) from Files where idFile = ?", "@id", idFile));

		[Fact]
		public void UploadedBytesComeBackByEveryReadAndDownload()
		{
			var cat = Unique("DOC");
			Category(cat);
			var obj = NewObject();
			var data = Bytes(2500);
			var path = TempPath("drawing.dwg");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			var action = EFileReplaceAction.Leave;
			// The category is passed in lower case, so the lookup is expected to ignore case; the
			// file is stored embedded.
			var id = Library.UploadFile(new List<CLibObjectInfo> { obj }, cat.ToLower(), path, eAddFileMode.Embedded, Ask, null, ref action);
			Assert.True(id > 0, Errors);

			Assert.EndsWith("drawing.dwg", Library.GetFileName(id));
			Assert.True(Library.IsValidFile(id));
			var info = Library.GetFileInfoById(id);
			Assert.Equal(Library.GetFileCategoryId(cat), info.midFileCategory);
			Assert.False(info.isExternal);
			Assert.Equal(id, Library.GetFileInfoByUID(info.mUID).midFile);
			Assert.Equal(id, Library.GetFileIdByGUID(info.mUID.ToString()));
			Assert.Equal(data, Library.GetFileByGUID(info.mUID.ToString()).Data);
			// With true, the returned data is gzip-compressed, so it is decompressed before being
			// compared with the source bytes.
			var file = Library.GetFile(id, true);
			Assert.Equal(cat, file.category);
			using (var gz = new GZipStream(new MemoryStream(file.Data), CompressionMode.Decompress))
			using (var ms = new MemoryStream()) { gz.CopyTo(ms); Assert.Equal(data, ms.ToArray()); }
			Assert.True(Library.GetFileSysParams(id, out var name, out var type, out var fileCat, out var modified));
			// The type comes from the .dwg extension, upper-cased.
			Assert.Equal(new object[] { "DWG", cat }, new object[] { type, fileCat });

			var copy = path + ".copy";
			Assert.True(Library.DownloadFile(id, copy));
			Assert.Equal(data, File.ReadAllBytes(copy));
			// A one-byte local file dated a day ahead counts as up to date and is left alone;
			// dated 30 years back, it is rewritten with the stored bytes. Both calls return true.
			File.WriteAllBytes(copy, new byte[1]);
			File.SetLastWriteTime(copy, DateTime.Now.AddDays(1));
			Assert.True(Library.DownloadFileIfOutdated(id, copy));
			Assert.Single(File.ReadAllBytes(copy));
			File.SetLastWriteTime(copy, DateTime.Now.AddYears(-30));
			Assert.True(Library.DownloadFileIfOutdated(id, copy));
			Assert.Equal(data, File.ReadAllBytes(copy));
			Assert.Equal("DWG (*.DWG)|*.DWG", Library.GetFilterForFile(id));
			byte[] got = null;
			// Two more sinks are checked: a callback that receives the bytes, and a writer over a
			// memory stream. An unknown id gives false.
			Assert.True(Library.DownloadFile(id, (bytes, len) => got = bytes));
			Assert.Equal(data, got);
			var ms2 = new MemoryStream();
			Assert.True(Library.DownloadFile(id, new BinaryWriter(ms2)));
			Assert.Equal(data, ms2.ToArray());
			Assert.False(Library.DownloadFile(-1, copy));

			var exported = new FileInfo(path + ".exp");
			// Exporting by object id and category writes the object's file of that category to the
			// given path.
			Assert.True(Library.ExportFile(Either.ToFirst<int, Guid>(obj.idObject), cat, exported));
			Assert.Equal(data, File.ReadAllBytes(exported.FullName));
			File.WriteAllBytes(exported.FullName, new byte[1]);
			// The dates are forced so that the stored file (2003) and the object (2001) bracket
			// the local copy (2002); with these values the second export is expected to restore
			// the full contents over the one-byte copy.
			Scalar("update Files set ModifiedDate = ? where idFile = ?", "@d", new DateTime(2003, 1, 1), "@id", id);
			Scalar("update Objects set ModifiedDate = ? where idObject = ?", "@d", new DateTime(2001, 1, 1), "@id", obj.idObject);
			File.SetLastWriteTime(exported.FullName, new DateTime(2002, 1, 1));
			Assert.True(Library.ExportFile(Either.ToFirst<int, Guid>(obj.idObject), cat, exported));
			Assert.Equal(data, File.ReadAllBytes(exported.FullName));
			var zipped = new FileInfo(path + ".zip");
			// Exporting by file id writes a zip whose first entry is expected to be named "doc"
			// and to hold the original bytes.
			Assert.True(Library.ExportFile(id, zipped));
			using (var unzipped = new MemoryStream())
			{
				Assert.Equal("doc", CADLibraryBase.ExtractZipFirstEntry(File.OpenRead(zipped.FullName), unzipped));
				Assert.Equal(data, unzipped.ToArray());
			}

			var uid = Library.GetObjectUIDById(obj.idObject);
			// Each entry reads file UID, name and size, here ending in /2500 for the 2500 uploaded
			// bytes.
			Assert.Equal(new[] { info.mUID + "/" + name + "/2500" }, Library.GetObjectFiles(uid, true));
			Assert.Equal(info.mUID, Library.GetObjectFileFirst(obj.idObject, false).UID);
			Assert.Equal(new[] { obj.idObject }, Library.GetFileObjects(id, true));
			// The int overload returns the id of the object's file in that category. An unknown
			// category id, offset by 100000, makes the string overload return false.
			Assert.True(Library.ObjectGetFileOfCategory(obj.idObject, info.midFileCategory, out int found) && found == id);
			Assert.False(Library.ObjectGetFileOfCategory(obj.idObject, info.midFileCategory + 100000, out string none));
			Assert.Contains(Library.GetFilesList(null), f => f.midFile == id && f.mFileName == name);
			// The extra filter keeps only files whose id is at most this one; with the page data
			// given, the query is expected to yield exactly one row.
			var query = Library.GetFilesQuery(null, CADLibraryBase.FilterInfo.E.Auto, CADLibraryBase.cstrFileFields, Library.CurrentUser,
				new CADLibraryBase.PageData(1, CADLibraryBase.PageBoundary.Default, EPageDir.Start), EGetObjectsQueryOrder.True, "", " AND F.idFile <= " + id);
			Assert.Single(query.ToEnumerable(Library.CurrentDbContext.Command, row => row.GetInt32(0)));
			Assert.True(Library.GetFilesCount() > 0);
		}

		[Fact]
		public void PreviewParametricXmlAndLinkedFilesAreFoundByTheirObject()
		{
			// These fixed category names are reused across runs; Category creates them only when
			// they are missing.
			Category("Preview");
			Category("Parametric");
			var parent = NewObject();
			var child = NewObject(parent.idObject);
			var png = Bytes(300);
			// The preview and parametric files go to the child object, and the preview category is
			// given in lower case.
			var preview = Upload("preview", png, "p.png", child);
			Assert.True(preview > 0, Errors);
			Assert.True(Upload("Parametric", System.Text.Encoding.UTF8.GetBytes("<Parametric><Graphics/></Parametric>"), "p.xml", child) > 0, Errors);
			var uid = Library.GetObjectUIDById(child.idObject);

			Assert.Equal(png, ((MemoryStream)Library.GetPreview(uid)).ToArray());
			Assert.Equal(Library.GetFileInfoById(preview).mUID + "_p.png", Library.GetObjectPreviewFileName(uid));
			// The parametric XML is read back as a document; the parent, which has none, gives
			// null.
			Assert.Equal("Parametric", Library.DownloadXmlParametric(child.idObject).DocumentElement.Name);
			Assert.Null(Library.DownloadXmlParametric(parent.idObject));
			// With true, the preview attached to the child reports the parent's id instead of the
			// child's.
			Assert.Equal(new[] { parent.idObject }, Library.GetFileObjects(preview, true));

			var action = EFileReplaceAction.Leave;
			// A path passed as the first Either case is stored as an external link, not uploaded;
			// it is attached to no object and does not count as a valid file.
			var url = Library.UploadFile(new List<CLibObjectInfo>(), "preview", Either.ToFirst<string, byte[]>(@"\\share\x.png"), "x.png", Ask, null, ref action);
			var info = Library.GetFileInfoById(url);
			Assert.True(info.isExternal && info.url == @"\\share\x.png" && !Library.IsValidFile(url), Errors);
		}

		[Fact]
		public void ReplacedContentsAndReUploadedFilesKeepTheirId()
		{
			var cat = Unique("REPL");
			Category(cat, true);
			var obj = NewObject();
			var id = Upload(cat, Bytes(10), "a.txt", obj);
			// Contents are swapped under the same id. The bytes overload can also rename the file,
			// but only after the new extension has been registered as a file type.
			Assert.True(Library.ReplaceFileContents(id, Bytes(20)));
			Assert.Equal(Bytes(20), Library.GetFile(id, false).Data);
			var ext = Unique("R").ToUpper();
			Library.CreateFileType(ref ext, "Replaced");
			Assert.True(Library.ReplaceFileContents(id, Bytes(30), "b." + ext), Errors);
			Assert.Equal(new object[] { "b." + ext, 30 }, new object[] { Library.GetFileName(id), Library.GetFile(id, false).Data.Length });
			// The file's type is switched to the newly registered extension.
			Assert.Equal(ext, Scalar("select T.Extension from Files F join FileTypes T on T.idFileType = F.idFileType where F.idFile = ?", "@id", id));
			var path = TempPath("c.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, Bytes(40));
			// The path overload reads the new contents from disk.
			Assert.True(Library.ReplaceFileContents(id, path));
			Assert.Equal(Bytes(40), Library.GetFile(id, false).Data);
			// An extension with no registered type makes the replace fail.
			Assert.False(Library.ReplaceFileContents(id, Bytes(1), Unique("x.") + "unknown_ext"));

			// A known UID is replaced in place; a new file of a unique category takes the place of the old one.
			var uid = Library.GetFileInfoById(id).mUID;
			var objectUid = Guid.Parse(Library.GetObjectUIDById(obj.idObject));
			// With the same UID, the name, contents and size change, but the single link stays.
			Assert.True(Library.UploadObjectFiles(Library.CurrentUser, objectUid, new[] { new DataFile { name = "d.txt", category = cat, UID = uid, Data = Bytes(50) } }));
			Assert.Equal(new object[] { "d.txt", 50, 1 }, new object[] { Library.GetFileName(id), Library.GetFile(id, false).Data.Length, Links(id) });
			var newUid = Guid.NewGuid();
			// A new UID in the unique category, given in lower case, unlinks the old file and
			// links the new one.
			Library.UploadObjectFile(obj.idObject, new DataFile { name = "e.dat", category = cat.ToLower(), UID = newUid, Data = Bytes(60) });
			Assert.Equal(0, Links(id));
			Assert.Equal(new[] { obj.idObject }, Library.GetFileObjects(Library.GetFileIdByGUID(newUid.ToString()), false));
			// An object GUID that matches nothing gives false.
			Assert.False(Library.UploadObjectFiles(Library.CurrentUser, Guid.NewGuid(), new DataFile[0]));

			// Create-then-attach and the internet upload add two more files, so together with
			// e.dat the object holds three.
			var other = Library.DoCreateFile("f.bin", cat, Either.ToSecond<string, byte[]>(Bytes(5)));
			Library.DoAttachObjectFile(obj.idObject, other);
			Library.UploadInternetFile(obj.idObject, new DataFile { name = "g.bin", category = cat, Data = Bytes(6) }, null, null, null, Guid.NewGuid());
			Assert.Equal(3, Library.GetObjectFiles(Library.GetObjectUIDById(obj.idObject)).Count);
			// An unknown category makes DoCreateFile return 0 and makes UploadInternetFile throw.
			Assert.Equal(0, Library.DoCreateFile("h.bin", Unique("nocat"), Either.ToSecond<string, byte[]>(Bytes(5))));
			Assert.Throws<Exception>(() => Library.UploadInternetFile(obj.idObject, new DataFile { name = "g.bin", category = Unique("nocat"), Data = Bytes(6) }, null, null));
		}

		[Fact]
		public void AFileAttachedToTwoObjectsIsDetachedFromOneAtATime()
		{
			var cat = Unique("ATT");
			Category(cat);
			CLibObjectInfo a = NewObject(), b = NewObject(), c = NewObject();
			// Uploaded with no objects, then attached to three objects at once.
			var id = Upload(cat, Bytes(8), "shared.txt");
			Assert.True(Library.AttachFileToObjects(id, new[] { a, b, c }, Ask, null, null), Errors);
			Assert.Equal(3, Links(id));
			// RemoveFile and DetachFile each unlink one object only and leave the others linked.
			Assert.True(Library.RemoveFile(a, id));
			Assert.Equal(new[] { b.idObject, c.idObject }, Library.GetFileObjects(id, false).OrderBy(x => x));
			Assert.True(Library.DetachFile(new[] { b.idObject }, id));
			Assert.Equal(new[] { c.idObject }, Library.GetFileObjects(id, false));
			var second = Upload(cat, Bytes(9), "second.txt", c);
			// Removing all of c's files drops the links to both files but keeps their rows;
			// RemoveUnusedFiles then deletes the unlinked rows.
			Assert.True(Library.RemoveAllFiles(c));
			Assert.Equal(0, Links(id) + Links(second));
			Assert.Equal(2, FileCount(id) + FileCount(second));
			Assert.True(Library.RemoveUnusedFiles());
			Assert.Equal(0, FileCount(id) + FileCount(second));
		}

		[Fact]
		public void AUniqueCategoryRefusesASecondFileOfAnObject()
		{
			var cat = Unique("ONE");
			var idCat = Category(cat, true);
			var obj = NewObject();
			var first = Upload(cat, Bytes(3), "first.txt", obj);
			asked.Clear();
			// With Leave, a second file for the same object in a unique category prompts once with
			// UniqueCategory and stays unattached, while the first file keeps its link.
			answer = EFileReplaceAction.Leave;
			var second = Upload(cat, Bytes(4), "second.txt", obj);
			Assert.Equal(EFileReplaceContext.UniqueCategory, Assert.Single(asked));
			Assert.Equal(new[] { first }, new[] { first, second }.Where(f => Links(f) > 0));
			// Cancel aborts the upload, which returns 0.
			answer = EFileReplaceAction.Cancel;
			Assert.Equal(0, Upload(cat, Bytes(4), "third.txt", obj));
			answer = EFileReplaceAction.Leave;
			// Reusing the existing name first.txt prompts with UniqueName as well.
			Assert.True(Upload(cat, Bytes(4), "first.txt", obj) > 0);
			Assert.Contains(EFileReplaceContext.UniqueName, asked);

			// Taking the unique category is refused while the object holds a file of it.
			var plain = Unique("TWO");
			Category(plain);
			var other = Upload(plain, Bytes(5), "other.txt", obj);
			Library.Errors.Clear();
			// The category is named by its caption here. The change is refused with exactly one
			// error, and the file keeps its old category.
			Library.AddParameterToFile(Library.GetFileInfoById(other), CADLibraryBase.SYS_FILE_CATEGORY, cat + " caption");
			Assert.Single(Library.Errors);
			Assert.NotEqual(idCat, Library.GetFileInfoById(other).midFileCategory);

			// With Replace, attaching the second file displaces the first, which is deleted
			// outright.
			answer = EFileReplaceAction.Replace;
			Assert.True(Library.AttachFileToObjects(second, new[] { obj }, Ask, null, null), Errors);
			Assert.Equal(new[] { obj.idObject }, Library.GetFileObjects(second, false));
			Assert.Equal(0, FileCount(first));
			// SYS_FILE_NAME renames the file. An upload named RENAMED.txt then replaces it, so the
			// name match ignores case.
			Library.AddParameterToFile(Library.GetFileInfoById(other), CADLibraryBase.SYS_FILE_NAME, "renamed.txt");
			Assert.Equal("renamed.txt", Library.GetFileName(other));
			var same = Upload(plain, Bytes(6), "RENAMED.txt", obj);
			Assert.Equal(new[] { 0, 1 }, new[] { Links(other), Links(same) });
			// Restores the shared answer for the other tests.
			answer = EFileReplaceAction.Leave;
		}

		[Fact]
		public void FilesAreDeletedAloneInSetsAndByCategory()
		{
			var cat = Unique("DEL");
			var idCat = Category(cat);
			var obj = NewObject();
			// Five files of 1 to 5 bytes, named 0.txt to 4.txt, all on one object.
			var ids = Enumerable.Range(0, 5).Select(i => Upload(cat, Bytes(i + 1), i + ".txt", obj)).ToArray();
			Assert.True(Library.DeleteFile(ids[0]));
			// Single and set deletion remove the rows, leaving the last two files.
			Library.DeleteFiles(ids.Skip(1).Take(2));
			Assert.Equal(new[] { 0, 0, 0, 1, 1 }, ids.Select(FileCount));
			Assert.Equal(2, Library.GetObjectFiles(Library.GetObjectUIDById(obj.idObject)).Count);

			// The private RemoveFilesByCategory is called through reflection with the category in
			// lower case; it deletes the object's remaining files of that category.
			var removeByCategory = typeof(CADLibraryBase).GetMethod("RemoveFilesByCategory", BindingFlags.Instance | BindingFlags.NonPublic);
			removeByCategory.Invoke(Library, new object[] { obj.idObject, cat.ToLower() });
			Assert.Equal(new[] { 0, 0 }, ids.Skip(3).Select(FileCount));

			var more = Enumerable.Range(0, 2).Select(i => Upload(cat, Bytes(i + 1), i + ".txt", obj)).ToArray();
			Library.Errors.Clear();
			// A category that still holds files cannot be deleted.
			Assert.False(Library.DeleteFileCategory(idCat));
			// The private int overload of RemoveAllFiles is picked by its parameter type. It
			// deletes the object's files, after which the category can be deleted and its id
			// lookup gives 0.
			var removeAll = typeof(CADLibraryBase).GetMethod("RemoveAllFiles", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
			removeAll.Invoke(Library, new object[] { obj.idObject });
			Assert.Equal(0, more.Sum(FileCount));
			Assert.True(Library.DeleteFileCategory(idCat), Errors);
			Assert.Equal(0, Library.GetFileCategoryId(cat));

			// A copy shares the template's file; deleting the template deletes its file with it.
			var template = NewObject();
			// The category was deleted above, so this call creates it again.
			Category(cat);
			var shared = Upload(cat, Bytes(3), "t.txt", template);
			var copy = Library.CopyObject(template, 0, true);
			Assert.Equal(new[] { template.idObject, copy.idObject }, Library.GetFileObjects(shared, false).OrderBy(x => x));
			// Deleting the template removes its record, whose name lookup now gives null, and the
			// shared file, while the copy keeps its name.
			Library.DeleteTemplateObject(template.idObject);
			Assert.Equal(new object[] { 0, 0, null, copy.Name }, new object[] { FileCount(shared), Links(shared), Library.GetObjectName(template.idObject), Library.GetObjectName(copy.idObject) });
		}

		[Fact]
		public void FileParametersAreSetReadDeletedAndCleaned()
		{
			var cat = Unique("PAR");
			var idCat = Category(cat);
			string p1 = Unique("FP1"), p2 = Unique("FP2");
			// Two parameter definitions with unique names; only d1 gets a default value in this
			// category.
			var d1 = Convert.ToInt32(Scalar("insert into ParamDefs (idType, Name, Caption) values (1, ?, ?) returning idParamDef", "@n", p1, "@c", "P one"));
			var d2 = Convert.ToInt32(Scalar("insert into ParamDefs (idType, Name, Caption) values (1, ?, ?) returning idParamDef", "@n", p2, "@c", "P two"));
			Scalar("insert into FileParametersDefault (idFileCategory, idParamDef, Value) values (?, ?, ?)", "@c", idCat, "@d", d1, "@v", "dflt");
			// Defaults are looked up both by lower-cased category name and by id, and both give
			// the same keys.
			var defaults = Library.GetFileCategoryDefaultParams(cat.ToLower());
			Assert.Equal("dflt", defaults[d1].mValue);
			Assert.Equal(defaults.Keys, Library.GetFileCategoryDefaultParams(idCat).Keys);

			var action = EFileReplaceAction.Leave;
			// Passing the defaults to the upload writes d1's default onto the new file.
			var id = Library.UploadFile(new List<CLibObjectInfo>(), cat, Either.ToSecond<string, byte[]>(Bytes(4)), "p.txt", Ask, defaults, ref action);
			var file = Library.GetFileInfoById(id);
			// coalesce turns a stored null into '<null>', so a C# null here means the row does not
			// exist.
			string Value(int def) => (string)Scalar("select coalesce(Value, '<null>') from FileParameters_STR where idFile = ? and idParamDef = ?", "@f", id, "@d", def);
			Assert.Equal("dflt", Value(d1));
			// Adding by definition id stores an empty value, adding by lower-cased name stores the
			// given value, and DoSetFileParameter overwrites d1.
			Library.AddParameterToFile(file, d2);
			Assert.Equal("", Value(d2));
			Library.AddParameterToFile(file, p2.ToLower(), "v2");
			Assert.True(Library.DoSetFileParameter(id, p1, "v1"));
			Assert.Equal(new[] { "v1", "v2" }, new[] { Value(d1), Value(d2) });
			var pcat = Unique("FPCat");
			// Puts d1 under a parameter category, which GetFileParameters then reports.
			Library.setParamCategory(d1, pcat, 1, 1);
			var read = Library.GetFileParameters(file.mUID.ToString(), Library.CurrentUser);
			// The first three entries are name, category and type; after the fourth, only p1
			// remains, with its value and category.
			Assert.Equal(new[] { "p.txt", cat, "TXT" }, read.Take(3).Select(p => p.value));
			Assert.Equal((p1, "v1", pcat), read.Skip(4).Select(p => (p.name, p.value, p.category)).Single());
			// Deleting one parameter removes its row; RemoveAllParams removes the rest.
			Library.DeleteFileParameter(id, p1);
			Assert.Null(Value(d1));
			Library.RemoveAllParams(file);
			Assert.Null(Value(d2));
			Library.Errors.Clear();
			// An unknown parameter name adds nothing except one error.
			Library.AddParameterToFile(file, Unique("nope"), "v");
			Assert.Single(Library.Errors);

			Library.AddParameterToFile(file, p1, "again");
			// The file has a parameter and no object links, and the cleanup is expected to delete
			// both the file row and its parameter rows.
			Library.CleanupFileParams(id);
			Assert.Equal(0, FileCount(id));
			Assert.Equal(0L, Scalar("select count(*) from FileParameters_STR where idFile = ?", "@f", id));
		}

		[Fact]
		public void CheckoutLocksOfProjectDocumentsAreFoundAndCleared()
		{
			Category("CLProjectDoc");
			// The two checkout definitions are created only if missing, so reruns do not add
			// duplicates.
			foreach (var name in new[] { "PROJECT_CHECKOUT_GUID", "PROJECT_CHECKOUT_USER" })
				Scalar("insert into ParamDefs (idType, Name) select 1, ? where not exists (select 1 from ParamDefs where Name = ?) returning 1", "@n", name, "@m", name);
			var project = Guid.NewGuid();
			var doc = Upload("CLProjectDoc", Bytes(2), "project.xml", NewObject());
			var other = Upload("CLProjectDoc", Bytes(2), "other.xml", NewObject());
			foreach (var f in new[] { doc, other })
			{
				// Only doc gets the project GUID, upper-cased; other gets a random GUID, and both
				// get a user.
				Library.DoSetFileParameter(f, "PROJECT_CHECKOUT_GUID", f == doc ? project.ToString().ToUpper() : Guid.NewGuid().ToString().ToUpper());
				Library.DoSetFileParameter(f, "PROJECT_CHECKOUT_USER", "me");
			}
			// The project GUID finds doc. Clearing doc's block removes only its lock; other keeps
			// both parameters until the no-argument call clears every lock.
			Assert.Equal(doc, Library.GetFileBlocked(project));
			Library.CleanFileBlock(doc);
			Assert.Equal(0, Library.GetFileBlocked(project));
			Assert.Equal(2L, Scalar("select count(*) from FileParameters_STR where idFile = ?", "@f", other));
			Library.CleanFileBlock();
			Assert.Equal(0L, Scalar("select count(*) from FileParameters_STR where idFile = ?", "@f", other));

			// The grid cleanup is expected to empty the whole CustomLocks table, not just this
			// row.
			Scalar("insert into CustomLocks (Name, idSysUser) values (?, ?) returning 1", "@n", Unique("grid"), "@u", Library.CurrentUser);
			Library.CleanCoordGridBlock();
			Assert.Equal(0L, Scalar("select count(*) from CustomLocks"));
		}

		[Fact]
		public void FileCategoriesAndTypesAreAdministered()
		{
			var cat = Unique("ADM");
			// Created as non-unique and autonomous with icon 7. The lookup ignores case, and an
			// unknown name gives 0.
			var id = Library.AddFileCategory(cat, "Caption", false, true, 7);
			Assert.Equal(id, Library.GetFileCategoryId(cat.ToLower()));
			Assert.Equal(0, Library.GetFileCategoryId(Unique("none")));
			Assert.True(Library.UpdateFileCategory(id, cat, "New caption", true, false, 9));
			// The concatenation checks caption, flags and icon in one string; the file's icon id
			// is then 9, returned as a long.
			Assert.Equal("New caption 1 0 9", Scalar("select Caption || ' ' || IsUnique::int || ' ' || IsAutonomous::int || ' ' || idIcon from FileCategories where idFileCategory = ?", "@id", id));
			var file = Upload(cat, Bytes(1), "icon.txt");
			Assert.Equal(9L, Library.GetFileIconId(file));
			var png = Bytes(64);
			// Passing base64 image bytes in place of an icon id stores an icon named FILECAT_ plus
			// the category, with the same bytes as both small and large image.
			Assert.True(Library.UpdateFileCategory(id, cat, "New caption", true, false, Convert.ToBase64String(png)), Errors);
			var icon = Library.GetIcon((int)Library.GetFileIconId(file));
			Assert.Equal("FILECAT_" + cat, icon.name);
			Assert.Equal(new[] { png, png }, new[] { icon.ImageSmall, icon.ImageLarge });

			var ext = Unique("E").ToUpper();
			// Creates a new type. The same extension in another case gives -1, and so does an
			// extension with a dot. An empty extension is filled in by the call with a generated
			// name starting with EX.
			var type = Library.CreateFileType(ref ext, "Ext file");
			Assert.True(type > 0, Errors);
			var dup = ext.ToLower();
			Assert.Equal(-1, Library.CreateFileType(ref dup, "again"));
			var dotted = ".x";
			Assert.Equal(-1, Library.CreateFileType(ref dotted, "dotted"));
			var empty = "";
			Assert.True(Library.CreateFileType(ref empty, "generated") > 0 && empty.StartsWith("EX"), Errors);
			Assert.True(Library.UpdateFileExtensionDesc(type, "Described"));
			// Renaming to the generated extension, which is already in use, fails; a fresh name
			// succeeds and keeps the description.
			Assert.False(Library.UpdateFileExtension(type, empty));
			var renamed = ext + "R";
			Assert.True(Library.UpdateFileExtension(type, renamed));
			Assert.Equal("Described", Scalar("select Caption from FileTypes where Extension = ?", "@e", renamed));

			// An upload with the lower-cased extension picks up the type.
			var typed = Upload(cat, Bytes(1), "typed." + renamed.ToLower());
			Assert.Equal(type, Library.GetFileInfoById(typed).midFileType);
			Library.Errors.Clear();
			// A type in use cannot be deleted and logs one error; once the file is deleted, the
			// type can be.
			Assert.False(Library.CanDeleteFileType(type));
			Assert.Single(Library.Errors);
			Library.DeleteFile(typed);
			Assert.True(Library.CanDeleteFileType(type));
			Assert.True(Library.DeleteFileType(type));
			Assert.Equal(0L, Scalar("select count(*) from FileTypes where idFileType = ?", "@id", type));
			// The category's last file is deleted so that the category itself can be deleted.
			Library.DeleteFile(file);
			Assert.True(Library.DeleteFileCategory(id));
		}
	}
}
