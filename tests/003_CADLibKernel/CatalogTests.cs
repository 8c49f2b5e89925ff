/*
 * Runs the kernel's Catalog and Uploader against a CADLibService.Service started in-process over a
 * second library database. The service listens on a free loopback port. The Remote is built
 * lazily, once per run: a login, a category with three objects, a parameter, a file, and a catalog
 * folder reachable through a workgroup. Every test reads remote.Value first, so the service is
 * listening before any request. Results arrive asynchronously, so assertions poll through wait, up
 * to 30 seconds. Random tags keep the seeded names apart from other data in the shared databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CADLibKernel;
using CADLibKernel.Models.ObjectUpdate;
using FLib;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 003's Catalog and Uploader against the ObjectUpdate stand-in (stubs/ObjectUpdateService), started on a free
	/// local port over a second library database of its own.
	/// </summary>
	public class CatalogTests
	{
		static TestLibrary Library => TestLibrary.Shared;
		/// <summary>
		/// The Remote passes this login to AddUserToDatabase, and the service checks the SOAP
		/// Authentication header against it on every request.
		/// </summary>
		const string Login = "catalog_reader", Password = "pw-28";

		/// <summary>
		/// The service's library (made once per run), the stand-in's URL, and what the service holds: a category
		/// with three objects (the first with a parameter value and a file) and a catalog folder listing them.
		/// </summary>
		class Remote
		{
			public TestLibrary Library;
			/// <summary>
			/// Tag is eight hex characters of a new Guid. Category, Param, FileCategory and Folder
			/// are all derived from it.
			/// </summary>
			public string Url, Tag = Guid.NewGuid().ToString("N").Substring(0, 8), Category, Param, FileCategory, Folder;
			public Guid FileUid = Guid.NewGuid();
			public byte[] FileData = Encoding.UTF8.GetBytes("file of the remote object");
		}

		/// <summary>
		/// Lazy&lt;T&gt; with a factory runs it once, thread-safely. If the factory throws, the
		/// exception is cached and rethrown to every test that reads Value.
		/// </summary>
		static readonly Lazy<Remote> remote = new Lazy<Remote>(() =>
		{
			var r = new Remote();
			var name = TestLibrary.SharedName + "_svc";
			r.Library = new TestLibrary();
			if (!r.Library.Create(TestLibrary.Parameters(name)))
				throw new Exception("The service library was not made: " + string.Join("; ", r.Library.Errors));
			var svc = r.Library;
			svc.AddUserToDatabase(Login, Password, new[] { new KeyValuePair<string, string>("Alias", "Catalog reader") });
			r.Category = "CAT_" + r.Tag;
			r.Param = "P_" + r.Tag.ToUpper();
			r.FileCategory = "FCAT_" + r.Tag;
			r.Folder = "F_" + r.Tag;
			var idCategory = svc.CreateCategory(r.Category, "Category " + r.Tag);
			// The objects are named Tag_a, Tag_b and Tag_c, in that order. The paging test relies
			// on this order.
			var ids = new[] { "a", "b", "c" }.Select(n => svc.CreateObjectRecord(r.Tag + "_" + n, idCategory, 0, 0, 0, 0)).ToList();
			svc.SetParameter(new List<CLibObjectInfo> { svc.GetLibraryObject(ids[0]) }, r.Param, "Param " + r.Tag, "Common", "value " + r.Tag);
			svc.AddFileCategory(r.FileCategory, "Files " + r.Tag, false, true, 0);
			svc.UploadObjectFile(ids[0], new DataFile { name = r.Tag + ".txt", category = r.FileCategory, Data = r.FileData, UID = r.FileUid });
			// The folder's contents come from its filter item, and the tests expect it to list the
			// three objects.
			var folder = svc.CreateCatalog(null, r.Folder, new List<CLibFilterItem> { new CLibFilterItem(-2, "=", "Category " + r.Tag) }, EResultSetType.rsMain);
			// The service's session lists the folder through a workgroup of its user.
			var group = Convert.ToInt32("INSERT INTO SysGroups (SysName, Caption) VALUES (?, ?) RETURNING idSysGroup".Scalar2(svc.CurrentDbContext.Command, "@n", r.Tag, "@c", r.Tag));
			svc.ExecuteNonResultQuery($"INSERT INTO SysGroupUsers VALUES ({group}, {svc.CurrentUser}); INSERT INTO SysFolderWorkgroups (idFolder, idSysGroup) VALUES ({folder.nCatID}, {group})");
			Assert.True(svc.Errors.Count == 0, string.Join("; ", svc.Errors));

			// Port 0 lets the operating system pick a free port. The TcpListener is stopped again
			// so HttpListener can bind the same port.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			// The Service is never disposed. Its background thread keeps answering until the test
			// process ends. The "+" host in the prefix also matches localhost.
			new CADLibService.Service(TestLibrary.Parameters(name), $"http://+:{port}/CADLibService/");
			r.Url = $"http://localhost:{port}/CADLibService/ObjectUpdateService.asmx";
			return r;
		});

		/// <summary>
		/// Returns the last value even when done never holds. A timeout therefore shows up as the
		/// caller's assertion failing, not as wait throwing.
		/// </summary>
		static T wait<T>(Func<T> get, Func<T, bool> done)
		{
			for (var until = DateTime.Now.AddSeconds(30); ; Thread.Sleep(50))
			{
				var value = get();
				if (done(value) || DateTime.Now > until)
					return value;
			}
		}

		/// <summary>
		/// Count() enumerates the items afresh on each poll, until at least one item has loaded.
		/// </summary>
		static List<ICADLibItem> loaded(Func<IEnumerable<ICADLibItem>> items) => wait(items, i => i.Count() > 0).ToList();

		/// <summary>
		/// The page object is captured by the lambda, so changing its fields later changes the
		/// paging of later queries on the same Catalog.
		/// </summary>
		static Catalog catalog(Catalog.PageInfo page, string password = Password) => new Catalog(Library, "remote", remote.Value.Url, Login, password, () => page);

		[Fact]
		public void AFolderOfTheServiceIsBrowsedAndPagedForwardAndBack()
		{
			var r = remote.Value;
			// Page size 2 splits the three objects into pages of 2 and 1.
			var page = new Catalog.PageInfo { PageSize = 2 };
			var c = catalog(page);
			var folder = (Folder)loaded(() => c.Subitems).Single(f => f.Name == r.Folder);
			var first = loaded(() => folder.Objects).Cast<LibObject>().ToList();
			Assert.Equal(new[] { r.Tag + "_a", r.Tag + "_b" }, first.Select(o => o.Name));
			// Id holds the object's UID, and nID must equal the id the service's library gives
			// that UID.
			Assert.Equal(r.Library.GetObjectIdByUID(first[0].Id, 0), first[0].nID);

			// The bounding object is the last object of page one, given as its QName, so Next
			// returns what follows it: only Tag_c.
			page.BoundingObjectName = first[1].QName;
			page.PageDir = EPageDir.Next;
			var second = c.QueryObjects(new[] { folder.QName });
			Assert.Equal(new[] { r.Tag + "_c" }, second.Select(s => new LibObject(c.ToFirst<Catalog, Folder>(), s, false).Name));
			page.BoundingObjectName = second[0];
			// Going back from Tag_c must return page one, in the same order.
			page.PageDir = EPageDir.Prev;
			Assert.Equal(first.Select(o => o.QName), c.QueryObjects(new[] { folder.QName }));

			// A login the service does not know gets the fault in place of the folders.
			var wrong = catalog(new Catalog.PageInfo(), "wrong");
			// The service rejects the login, and the catalog shows the fault as a single Error
			// item whose name carries the message.
			var refused = loaded(() => wrong.Subitems).Single();
			Assert.IsType<Error>(refused);
			Assert.Contains("Access denied", refused.Name);
		}

		[Fact]
		public void ASearchListsWhatItsQueryFindsAndCountsAFailedOneAsAnError()
		{
			var r = remote.Value;
			var c = catalog(new Catalog.PageInfo());
			var found = new SearchResults("found", 1);
			// Trace of the indices: UID is column 3, idObject 2, idObjectCategory 1 and Name 0.
			// They are passed in the order guid, id, category, name.
			c.StartSearch($"SELECT O.Name, O.idObjectCategory, O.idObject, O.UID FROM Objects O WHERE O.Name LIKE '{r.Tag}%' ORDER BY O.Name", 3, 2, 1, 0, found);
			var objects = loaded(() => found.Objects).Cast<LibObject>().ToList();
			Assert.Equal(new[] { "a", "b", "c" }.Select(n => r.Tag + "_" + n), objects.Select(o => o.Name));
			Assert.Equal(r.Library.GetCategoryByName(r.Category), objects[0].nSysCategoryID);
			// The string built from an id must match the QName of the search result, in the form
			// guid/id/category/name.
			Assert.Equal(objects[0].QName, c.GetObjectStringById(objects[0].nID));
			Assert.Contains(objects[0].Parameters, p => p.name == r.Param && p.value == "value " + r.Tag);

			var failed = new SearchResults("failed", 1);
			// The query fails in the service's database and comes back as a SOAP fault. The
			// search's name is then expected to report one error.
			c.StartSearch("SELECT no_such_column FROM Objects", 0, 1, 2, 3, failed);
			Assert.Contains("ошибок: 1", wait(() => failed.Name, n => n.Contains("ошибок")));
		}

		[Fact]
		public void AnObjectIsDownloadedWithItsParametersAndFilesOnceOnly()
		{
			var r = remote.Value;
			var c = catalog(new Catalog.PageInfo());
			var found = new SearchResults("a", 1);
			// Here the columns are selected in guid, id, category, name order, so the indices are
			// 0 to 3.
			c.StartSearch($"SELECT UID, idObject, idObjectCategory, Name FROM Objects WHERE Name = '{r.Tag}_a'", 0, 1, 2, 3, found);
			var item = new BasketItem { Object = (LibObject)loaded(() => found.Objects).Single() };
			// The parameter definition, file category and object category are copied from the
			// service into the local library before the object is downloaded.
			Assert.True(Library.UploadParamDefs(c.GetParamDefs(new[] { r.Param })));
			Assert.Equal(EObjectOperationResult.opSuccess, Library.UploadFileCategories(c.GetFileCategories(new[] { r.FileCategory })).result);
			Assert.Equal(EObjectOperationResult.opSuccess, Library.UploadObjectCategories(c.GetObjectCategories(new[] { r.Category })).result);

			var messages = new List<string>();
			// Messages may arrive on another thread, hence the lock. done.Set is the completion
			// callback, and the helper waits at most 30 seconds for it.
			Action download = () =>
			{
				var done = new ManualResetEventSlim();
				c.StartGetObjects(new[] { item }, (i, m) => { lock (messages) messages.Add(m); }, done.Set);
				Assert.True(done.Wait(30000));
			};
			download();
			var idObject = (int)Library.GetObjectIdByUID(item.Object.Id, 0);
			Assert.True(idObject > 0, string.Join("; ", messages));
			Assert.Equal(r.Tag + "_a", Library.GetLibraryObject(idObject).Name);
			Assert.Contains(Library.GetObjectParameters(idObject), p => p.name == r.Param && p.value == "value " + r.Tag);
			Assert.Equal(new[] { r.FileUid }, Library.GetObject2(item.Object.Id, 0, false).Files.Select(f => f.UID));
			Assert.Equal(r.FileData, Library.GetFileByGUID(r.FileUid.ToString()).Data);

			// The object is now present locally, so the second download ends with the
			// already-present message instead of copying it again.
			download();
			Assert.Equal("уже содержится в БД", messages.Last());
		}

		[Fact]
		public void AnObjectWhoseCategoryTheServiceLacksIsUploadedAfterItsCategory()
		{
			var r = remote.Value;
			var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			// The category is new, so the service does not have it yet.
			var idObject = Library.CreateObjectRecord("up_" + tag, Library.CreateCategory("UPCAT_" + tag, "Uploaded " + tag), 0, 0, 0, Library.CurrentUser);
			var obj = Library.GetLibraryObject(idObject);
			var completed = new List<Option<Either<string, string>>>();
			// The first callback checks that every item handed over is the object being uploaded.
			// The second records each completion under a lock, since completions come from another
			// thread.
			var uploader = new Uploader(Library, r.Url, new CADLibKernel.ObjectUpdate.Authentication { User = Login, Password = Password },
				(i, o) => Assert.Equal(obj.idObject, o.idObject), (i, result) => { lock (completed) completed.Add(result); });

			// opNeedsData names the category, which goes up (one completion), then the object does (another).
			uploader.Upload(new[] { obj });
			// Waiting for at least two completions and then asserting exactly two also catches an
			// extra completion.
			wait(() => completed.Count, n => n >= 2);
			Assert.Equal(2, completed.Count);
			// A completion without a value counts as success.
			Assert.All(completed, result => Assert.False(result.HasValue));
			var idRemote = (int)r.Library.GetObjectIdByUID(obj.UID.ToString(), 0);
			Assert.Equal("up_" + tag, r.Library.GetLibraryObject(idRemote).Name);
			Assert.Equal(r.Library.GetCategoryByName("UPCAT_" + tag), r.Library.GetLibraryObject(idRemote).idObjectCategory);

			// The service's UploadObjectEx answers opExists for a UID it already holds. One branch
			// of the Either passes the message through and the other prefixes "error: ", so the
			// assertion also checks which side the message came on.
			uploader.Upload(new[] { obj });
			wait(() => completed.Count, n => n >= 3);
			Assert.Equal("Объект уже существует", completed[2].Select(e => e.Select(m => m, m => "error: " + m), null));
		}
	}
}
