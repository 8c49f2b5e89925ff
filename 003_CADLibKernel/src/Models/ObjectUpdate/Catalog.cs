/*
 * Wraps a remote object-update web service as a browsable catalog. Folder, object and file
 * listings start as asynchronous service calls, and each completion event fills the Folder or
 * SearchResults that was passed along as the call's user state. Paging settings are read from a
 * callback on every listing request, and a backward page is reversed before it reaches the folder.
 * Objects are copied into the local library as a chain: one request at a time, where each
 * completion handler moves a shared enumerator forward and issues the next request until the
 * enumerator runs out. Conversions copies kernel data types into the service proxy types, while
 * Empty and Error are leaf items with no children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SylaLia;
using System.ComponentModel;
using FLib;
using CADLibKernel.ObjectUpdate;
using System.Data;
using NExtensions;
using LightweightDataAccess;

namespace CADLibKernel.Models.ObjectUpdate
{
  /// <summary>
  /// Представляет каталог
  /// </summary>
  public class Catalog : ICADLibItem, ICadDataSource, IDisposable
  {
    /// <summary>
    /// Библиотека, к которой подключен каталог
    /// </summary>
    private readonly CADLibraryBase mLibrary;
    /// <summary>
    /// Адрес каталога
    /// </summary>
    public readonly string Address;
    /// <summary>
    /// Имя каталога, которое видит пользователь. Редактируется в приложении
    /// </summary>
    private readonly string mName;
    /// <summary>
    /// Принадлежит библиотеке PrimaryData. Предоставляет сервис для работы с каталогом
    /// </summary>
    private readonly ObjectUpdateService mUpdateService;
    /// <summary>
    /// Корневая директория каталога
    /// </summary>
    private readonly Folder mRootFolder;
    /// <summary>
    /// Состояния для паралельных запросов
    /// </summary>
    private class GetFolderContentsState
    {
      /// <summary>
      /// The folder that the completion handler fills with subfolders, objects or a listing error.
      /// </summary>
      public Folder Folder;
    }
    /// <summary>
    /// Travels unchanged through every request of one download chain, so the handlers can find the
    /// item in progress and the callbacks to report to.
    /// </summary>
    private class GetObjectsState
    {
      /// <summary>
      /// Already moved to the item being processed, so Current is that item; calling MoveNext in a
      /// handler picks the next one or ends the chain.
      /// </summary>
      public IEnumerator<BasketItem> Objects;
      /// <summary>
      /// Set by getObjectCompleted to the local id of the newly downloaded object, and read later
      /// by getFileDataCompleted to attach the fetched files to it.
      /// </summary>
      public int idObjectNew;
      /// <summary>
      /// Called several times for the same item, each time with a status text or error text.
      /// </summary>
      public Action<BasketItem, string> OnCompleteItem;
      /// <summary>
      /// Called once, after the last item's handler finds the enumerator exhausted.
      /// </summary>
      public Action OnCompleteAllObjects;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="library"></param>
    /// <param name="strName"></param>
    /// <param name="strAddress"></param>
    /// <param name="strUser"></param>
    /// <param name="strPassword"></param>
    public Catalog(CADLibraryBase library, string strName, string strAddress, string strUser, string strPassword, Func<PageInfo> getPageInfo)
    {
      mLibrary = library;
      mName = strName;
      Address = strAddress;
      mGetPageInfo = getPageInfo;

      // The root folder has an empty name and the catalog itself as its parent; Subitems reads its
      // subfolders.
      mRootFolder = new ObjectFolder(this.ToFirst<Catalog, Folder>(), "");

      mUpdateService = new ObjectUpdateService();
      mUpdateService.Url = strAddress;
      // Requests go through the system default proxy, using the default credentials of the current
      // process.
      mUpdateService.Proxy = System.Net.WebRequest.DefaultWebProxy;
      mUpdateService.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
      // The user and password are attached to the service calls through its authentication value.
      mUpdateService.AuthenticationValue = new Authentication();
      mUpdateService.AuthenticationValue.User = strUser;
      mUpdateService.AuthenticationValue.Password = strPassword;

      // Each asynchronous call's completion event is routed to a handler below; the user state
      // passed with each call tells the handler which folder, search or chain it belongs to.
      mUpdateService.QueryObjectsCompleted += queryObjectsCompleted;
      mUpdateService.GetFoldersCompleted += getFoldersCompleted;
      mUpdateService.GetObjectsCompleted += getObjectsCompleted;
      mUpdateService.FindObjectsCompleted += findObjectsCompleted;
      mUpdateService.GetObject2Completed += getObjectCompleted;
      mUpdateService.GetFileData2Completed += getFileDataCompleted;
      mUpdateService.GetFileFoldersCompleted += getFileFoldersCompleted;
      mUpdateService.GetFolderFilesCompleted += getFolderFilesCompleted;
    }

    /// <summary>
    /// Уничтожает связанный каталог и освобождает ресурсы
    /// </summary>
    public void Dispose()
    {
      // Unsubscribes the same handlers that the constructor attached, then disposes the service.
      mUpdateService.QueryObjectsCompleted -= queryObjectsCompleted;
      mUpdateService.GetFoldersCompleted -= getFoldersCompleted;
      mUpdateService.GetObjectsCompleted -= getObjectsCompleted;
      mUpdateService.FindObjectsCompleted -= findObjectsCompleted;
      mUpdateService.GetFileData2Completed -= getFileDataCompleted;
      mUpdateService.GetObject2Completed -= getObjectCompleted;
      mUpdateService.GetFileFoldersCompleted -= getFileFoldersCompleted;
      mUpdateService.GetFolderFilesCompleted -= getFolderFilesCompleted;
      mUpdateService.Dispose();
    }

    /// <summary>
    /// Завершить получение Подкаталогов
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="getResult"></param>
    private void getSubfoldersCompleted
      (
        Object sender,
        AsyncCompletedEventArgs e,
        Func<String[]> getResult,
        bool files
      )
    {
      // The state is the GetFolderContentsState created by StartGetSubfolders or
      // StartGetFileFolders.
      GetFolderContentsState state = (GetFolderContentsState)e.UserState;
      // On success, each returned name becomes an ObjectFolder whose parent is the requesting
      // folder; on failure, the folder records the error instead of a list.
      if (e.Error == null)
        state.Folder.SetSubfolders(
          (
            from empty in Empty<ObjectFolder>.Seq
            where false
            select empty
          ).Concat(from strFolder in getResult()
            select new ObjectFolder(state.Folder.ToSecond<Catalog, Folder>(), strFolder)));
      else
        state.Folder.SetSubfolderListingError(e.Error);
    }

    /// <summary>
    /// Завершить получение Элементов(Объекты или Файлы) Папки
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="getResult"></param>
    ///  <param name="bFiles"> признак получения файлов а не объектов </param>
    private void getFolderItemsCompleted
      (
        Object sender,
        AsyncCompletedEventArgs e,
        Func<String[]> getResult,
        bool bFiles
      )
    {
      // The state comes from StartGetFolderObjects or StartGetFolderFiles; bFiles tells the
      // LibObject whether its name denotes a file or an object.
      GetFolderContentsState state = (GetFolderContentsState)e.UserState;
      if (e.Error == null)
      {
        var libObjects = (from strObject in getResult()
          select new LibObject(state.Folder.ToSecond<Catalog, Folder>(), strObject, bFiles));
        // The page direction is read again here rather than stored with the request, so the
        // callback's value at completion time decides the order.
        var pageInfo = mGetPageInfo();
        // A backward page is reversed before it is stored, so the folder sees the items in the
        // opposite order to the one the service returned.
        if (pageInfo.PageDir == EPageDir.Prev)
          state.Folder.SetObjects(libObjects.Reverse());
        else
          state.Folder.SetObjects(libObjects);
      }
      else
        state.Folder.SetObjectListingError(e.Error);
    }

    /// <summary>
    /// Преобразует пути. Исключает ситуации, когда в корне папки-проекта оказывались объекты-нарисованные
    /// </summary>
    /// <param name="path"></param>
    /// <param name="root"></param>
    /// <param name="srcType"></param>
    /// <param name="destType"></param>
    public static void ReplaceTypes(IList<string> path,
      string root,
      string srcType, string destType)
    {
      // Works in place and only when the first token contains root, ignoring case. For example,
      // PROJECTHIERARCHY_SYS, F:A, F:B with F: to R: becomes PROJECTHIERARCHY_SYS, R:A, R:B. An
      // empty path or a non-matching first token leaves the list as it is.
      if (path.Count == 0 || !path[0].ToUpper().Contains(root.ToUpper()))
        return;
      // The first token is never rewritten; every occurrence of srcType in each later token is
      // replaced.
      for (int i = 1; i < path.Count; i++)
        path[i] = path[i].Replace(srcType, destType);
    }
    //------------------
    //-----  Загрузка элементов (Интернет каталоги)
    //------------------
    private readonly Func<PageInfo> mGetPageInfo;

    /// <summary>
    /// Paging settings read from the callback: page size, direction, and the bounding object name,
    /// all passed straight to the service.
    /// </summary>
    public class PageInfo
    {
      public int PageSize;
      public EPageDir PageDir;
      public string BoundingObjectName = "";
    }

    public void StartGetFolderObjects(IEnumerable<string> path, Folder folder)
    {
      // The path is copied into an array so that ReplaceTypes can rewrite the tokens without
      // touching the caller's sequence.
      string[] tokens = path.ToArray();
      // A single-token path has nothing after the root to rewrite.
      if (tokens.Length > 1)
      {
        ReplaceTypes(tokens, "PROJECTHIERARCHY_SYS", "F:", "R:");
        ReplaceTypes(tokens, "STRUCTUREHIERARCHY_SYS", "F:", "S:");
      }
      var pageInfo = mGetPageInfo();
      // The last boolean is true unless the direction is Prev; the state ties the reply to the
      // requesting folder.
      mUpdateService.GetObjectsAsync(tokens.JoinWithBackslash(), pageInfo.PageSize, pageInfo.BoundingObjectName, pageInfo.PageDir != EPageDir.Prev, new GetFolderContentsState()
      {
        Folder = folder
      });
    }

    private void getObjectsCompleted(Object sender, CADLibKernel.ObjectUpdate.GetObjectsCompletedEventArgs e)
    {
      // Object listing completion; the result is read lazily by getFolderItemsCompleted, and only
      // when the call reported no error.
      getFolderItemsCompleted(sender, e, delegate() { return e.Result; }, false);
    }

    public void StartGetSubfolders(IEnumerable<string> path, Folder folder)
    {
      // The same path rewriting as StartGetFolderObjects, so that subfolder and object requests
      // for one folder use the same path.
      string[] tokens = path.ToArray();
      if (tokens.Length > 1)
      {
        ReplaceTypes(tokens, "PROJECTHIERARCHY_SYS", "F:", "R:");
        ReplaceTypes(tokens, "STRUCTUREHIERARCHY_SYS", "F:", "S:");
      }
      // The reply comes back in getFoldersCompleted.
      mUpdateService.GetFoldersAsync(tokens.JoinWithBackslash(), new GetFolderContentsState() { Folder = folder });
    }

    private void getFoldersCompleted(Object sender, CADLibKernel.ObjectUpdate.GetFoldersCompletedEventArgs e)
    {
      // Builds object subfolders from the returned folder names.
      getSubfoldersCompleted(sender, e, delegate() { return e.Result; }, false);
    }

    public void StartGetFolderFiles(IEnumerable<string> path, Folder folder)
    {
      var pageInfo = mGetPageInfo();
      // File listing uses the same paging rules as object listing, but the path is sent without
      // the type rewriting.
      mUpdateService.GetFolderFilesAsync(path.JoinWithBackslash(), pageInfo.PageSize,
          pageInfo.BoundingObjectName,
          (pageInfo.PageDir != EPageDir.Prev),
          new GetFolderContentsState() {Folder = folder});
    }

    private void getFolderFilesCompleted(Object sender, CADLibKernel.ObjectUpdate.GetFolderFilesCompletedEventArgs e)
    {
      // The true flag makes each resulting LibObject a file entry.
      getFolderItemsCompleted(sender,e,delegate(){return e.Result;}, true);
    }

    public void StartGetFileFolders(IEnumerable<string> path, Folder folder)
    {
      // The path is sent as given; the reply comes back in getFileFoldersCompleted.
      mUpdateService.GetFileFoldersAsync(path.JoinWithBackslash(), new GetFolderContentsState() {Folder = folder});
    }

    private void getFileFoldersCompleted(Object sender, CADLibKernel.ObjectUpdate.GetFileFoldersCompletedEventArgs e)
    {
      getSubfoldersCompleted(sender,e,delegate(){return e.Result;},true);
    }

    //-----------------
    //-------- Поиск
    //-----------------
    /// <summary>
    /// Фабрика результатов поиска связывается типом окна. Для каждого типа окна - одна фабрика
    /// </summary>
    /// <param name="strFilter"></param>
    /// <param name="nGuidField"></param>
    /// <param name="nIdField"></param>
    /// <param name="nSysCatField"></param>
    /// <param name="nNameField"></param>
    public void StartSearch(string strFilter, int nGuidField, int nIdField, int nSysCatField, int nNameField, SearchResults SearchResults)
    {
      // The SearchResults goes along as user state and receives either objects or an error in
      // queryObjectsCompleted.
      mUpdateService.QueryObjectsAsync(strFilter, nGuidField, nIdField, nSysCatField, nNameField, SearchResults);
    }

    public string GetObjectStringById(int nObjectID)
    {
      return mUpdateService.GetObjectStringByID(nObjectID);
    }

    private void queryObjectsCompleted(object sender, CADLibKernel.ObjectUpdate.QueryObjectsCompletedEventArgs e)
    {
      // Reading e.Result inside the try throws when the call failed, so a service error ends up in
      // the catch.
      SearchResults srs = (SearchResults)e.UserState;
      try
      {
        // Search hits are created with the catalog itself as parent, not a folder.
        List<LibObject> objs = new List<LibObject>
          (
            from strObject in e.Result
            select new LibObject(this.ToFirst<Catalog, Folder>(), strObject, false)
          );
        srs.AddObjects(objs);
      }
      catch (Exception ex)
      {
        // Reports the inner exception's message, which carries the service error wrapped by the
        // result access.
        srs.AddError(ex.InnerException.Message);
      }
    }

    private void findObjectsCompleted(object sender, CADLibKernel.ObjectUpdate.FindObjectsCompletedEventArgs e)
    {
      // Same handling as queryObjectsCompleted, for the find call's completion.
      SearchResults srs = (SearchResults)e.UserState;
      try
      {
        List<LibObject> objs = new List<LibObject>
        (
          from strObject in e.Result
          select new LibObject(this.ToFirst<Catalog, Folder>(), strObject, false)
        );
        srs.AddObjects(objs);
      }
      catch(Exception ex)
      {
        srs.AddError(ex.InnerException.Message);
      }
    }
    //------------------
    //------- Загрузка элементов
    //------------------
    public void StartGetObjects(IEnumerable<BasketItem> objects, Action<BasketItem,string> onCompleteItem, Action onCompleteAllObjects)
    {
      // An empty sequence starts nothing, so neither callback is ever called.
      if (objects.Any())
      {
        var enumerator = objects.GetEnumerator();
        // Moves onto the first item so that Current is valid in the first completion handler.
        enumerator.MoveNext();
        // Runs before the first object request, so the exchange is prepared before any object is
        // downloaded.
        DataExchange.MakeMergedExchange(mLibrary.GetScriptsDir(), mLibrary.GetExchangeInfo());
        var schemas = ExtendedTable.QuerySchemas(mLibrary.Command, None<string>.Value).ToList();
        GetObjectsState state = new GetObjectsState { Objects = enumerator, OnCompleteItem = onCompleteItem, OnCompleteAllObjects = onCompleteAllObjects};
        // Starts the chain with the first object; getObjectCompleted or getFileDataCompleted
        // requests each following one.
        mUpdateService.GetObject2Async(objects.First().Object.Id, false, state);
      }
    }

    private void getFileDataCompleted(object sender, GetFileData2CompletedEventArgs e)
    {
      // Reached only when getObjectCompleted requested missing files for a new object and returned
      // early, leaving the chain to continue here.
      GetObjectsState state = (GetObjectsState) e.UserState;
      // All file uploads for one object share one transaction: either every file is kept or, on
      // any exception, none are.
      mLibrary.BeginTransaction();
      try
      {
        // Each file is uploaded against the new local object id, with the service UID kept
        // alongside.
        foreach (var file in e.Result)
        {
          mLibrary.UploadInternetFile(state.idObjectNew,
              new DataFile {category = file.category, Data = file.Data, name = file.name}, state.Objects.Current.Object.Id,
              mLibrary.GetFileCacheDir(), this, file.UID);
        }
        mLibrary.CommitTransaction();
        state.OnCompleteItem(state.Objects.Current, "сохранён в БД (+файлы)");
      }
      catch (Exception ex)
      {
        mLibrary.RollbackTransaction();
        // The failure is reported for the current item and the chain still continues with the next
        // object.
        state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("OSHIBKA_ZAGRUZKI", "ошибка загрузки объекта: {0}").With(ex.Message));
      }
      //загрузка следующего объекта или завершение работы
      if (state.Objects.MoveNext())
        mUpdateService.GetObject2Async(state.Objects.Current.Object.Id, false, state);
      else
        state.OnCompleteAllObjects();
    }

    private void getObjectCompleted(object sender, CADLibKernel.ObjectUpdate.GetObject2CompletedEventArgs e)
    {
      // Each call in the chain uses the same state object, so Current here is the object whose
      // data has just arrived.
      GetObjectsState state = (GetObjectsState)e.UserState;
      // The received status is sent before the result is read, even when the call failed.
      state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("POLUCHEN", "получен"));
      try
      {
        // A lookup result of zero or less counts as absent; anything greater means the object is
        // already stored and nothing is downloaded.
        if (mLibrary.GetObjectIdByUID(state.Objects.Current.Object.Id, mLibrary.CurrentUser) <= 0)
        {
          // The service data is first copied into the library's own ObjectData type; the returned
          // id is kept for the file-attachment steps.
          state.idObjectNew = mLibrary.DownloadObject(cloneObjectData(e.Result), this);
          // загрузка файлов присоединенных к объекту
          if (e.Result.Files != null)
          {
            //определить какие файлы новые а какие уже есть в базе - забираем из существующих
            string strExistingFilesQuery = "SELECT UID, idFile FROM Files WHERE UID IN ({0})".With(
              (from f in e.Result.Files select f.UID.ToString().Quote('\'')).JoinWithComma());
            // Each row gives a UID and a local file id; a file that is already stored is attached
            // by id rather than fetched again.
            var existingFiles = strExistingFilesQuery.ToEnumerable(mLibrary.Command, 
              row => TupleExtensions.Tuple(row.GetGuid(0), row.GetInt32(1))).ToList();
            //остальные - запрашиваем
            List<Guid> strGetFiles =
              (
                from f in e.Result.Files where !existingFiles.Any(ff => ff.Item1 == f.UID) select f.UID
              ).ToList();
            //с использованием существующих новые файлы привязываем
            foreach (var existingFile in existingFiles)
              mLibrary.DoAttachObjectFile(state.idObjectNew, existingFile.Item2);
            //и запрашиваем, то чего нет
            if (strGetFiles.Any())
            {
              // Only the missing UIDs are requested. The return skips the chain step below,
              // because getFileDataCompleted saves the files and advances the chain.
              mUpdateService.GetFileData2Async(strGetFiles.ToArray(), true, state);
              state.OnCompleteItem(state.Objects.Current, "Ожидаются файлы");
              return;
            }
            else
            {
              state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("SOKHRANYON", "сохранён в БД"));
            }
          }
          else
          {
            state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("SOKHRANYON", "сохранён в БД"));
          }
        }
        else
        {
          // An object already in the database is only reported; its files are not touched.
          state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("UZHE", "уже содержится в БД"));
        }
      }
      catch (Exception ex)
      {
        // Uses the inner exception when there is one, so the message from a failed service call is
        // shown rather than its wrapper.
        var strMsg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
        state.OnCompleteItem(state.Objects.Current, Common.Lang.Get("OSHIBKA_ZAGRUZKI", "ошибка загрузки объекта: {0}").With(strMsg));
      }
      //загрузка следующего объекта или завершение работы
      if (state.Objects.MoveNext())
        mUpdateService.GetObject2Async(state.Objects.Current.Object.Id, false, state);
      else
        state.OnCompleteAllObjects();
    }

    //--------------
    //---- ICADLibItem members
    //---------------
    public override string ToString()
    {
      // Shows the user-visible name given to the constructor.
      return mName;
    }
    /// <summary>
    /// Имя каталога
    /// </summary>
    public string SystemName { get { return Name; } }
    /// <summary>
    /// Имя каталога
    /// </summary>
    public string Name { get { return mName; } }
    /// <summary>
    /// Имя каталога
    /// </summary>
    public string QName { get { return mName; } }
    /// <summary>
    /// Идентификатор каталога в локальной БД
    /// </summary>
    public int DbId { get { return 0; } }
    /// <summary>
    /// Подэлементы - корневые папки каталога
    /// </summary>
    public IEnumerable<ICADLibItem> Subitems { get { return mRootFolder.Subitems; } }
    /// <summary>
    /// У каталога элементов нет
    /// </summary>
    public IEnumerable<ICADLibItem> Objects { get { return Empty<ICADLibItem>.Seq; } }

    /// <summary>
    /// Joins the names into one string and passes it to a service method that takes a single string
    /// argument.
    /// </summary>
    private static T[] get<T>(Func<string, T[]> getItems, string[] items)
    {
      return getItems(items.JoinWithSemicolon(false));
    }

    public List<FileCategory> GetFileCategories(string[] items)
    {
      // The service returns proxy types; CADLibraryBase.Deserialize turns them into the list that
      // is returned.
      return CADLibraryBase.Deserialize(Catalog.get<CADLibKernel.ObjectUpdate.FileCategory>(mUpdateService.GetFileCategories, items));
    }
    public List<IconData> GetIcons(string[] items)
    {
      return CADLibraryBase.Deserialize(Catalog.get<CADLibKernel.ObjectUpdate.IconData>(mUpdateService.GetIcons, items));
    }
    public List<ObjectCategory> GetObjectCategories(string[] items)
    {
      return CADLibraryBase.Deserialize(Catalog.get<CADLibKernel.ObjectUpdate.ObjectCategory>(mUpdateService.GetObjectCategories, items));
    }
    public List<ParamDef> GetParamDefs(string[] items)
    {
      return CADLibraryBase.Deserialize(Catalog.get<CADLibKernel.ObjectUpdate.ParamDef>(mUpdateService.GetParamDefs, items));
    }

    public List<string> QuerySubfolders(IEnumerable<string> path)
    {
      // A blocking version of StartGetSubfolders, without the path type rewriting.
      return mUpdateService.GetFolders(path.JoinWithBackslash()).ToList();
    }

    public List<string> QueryObjects(IEnumerable<string> path)
    {
      var pageInfo = mGetPageInfo();
      // A blocking version of the object listing, using the same paging callback.
      var objects = mUpdateService.GetObjects(path.JoinWithBackslash(), pageInfo.PageSize, pageInfo.BoundingObjectName, pageInfo.PageDir != EPageDir.Prev).ToList();
      // Reversed in place for a backward page, as in getFolderItemsCompleted.
      if (pageInfo.PageDir == EPageDir.Prev)
        objects.Reverse();
      return objects;
    }

    internal List<CADLibKernel.ObjectUpdate.Parameter> QueryObjectParameters(string strObject) 
     {
      return mUpdateService.GetObjectParameters(strObject).ToList();
    }

    internal List<CADLibKernel.ObjectUpdate.Parameter> QueryFileParameters(string strObject)
    {
      return mUpdateService.GetFileParameters(strObject).ToList();
    }

    internal Option<byte[]> QueryObjectPreview(string strObject)
    {
      // A null preview becomes an empty option.
      return Option.Create(mUpdateService.GetPreview(strObject), Option.IsNotNull);
    }

    //----------------
    //--------- исключение зависимости от веб-службы
    //---------------
    private ObjectData cloneObjectData(CADLibKernel.ObjectUpdate.ObjectData od)
    {
      // Copies the service reply into the kernel's ObjectData; a null file list stays null, and
      // each file keeps only its category, data and name.
      return new ObjectData
      {
        Data = od.Data,
        uid = od.uid,
        Files = od.Files != null
          ? (from f in od.Files select new DataFile {category = f.category, Data = f.Data, name = f.name}).ToList()
          : null
      };
    }
  }

  public static class Conversions
  {
    /// <summary>
    /// Maps a list to an array in the same order; a null or empty list gives null rather than an
    /// empty array, so two items give a two-item array and zero items give null.
    /// </summary>
    public static U[] Convert<T, U>(IList<T> list, Func<T, U> convert)
    {
      if (list != null && list.Count > 0)
      {
        U[] arr = new U[list.Count];
        int i = 0;
        foreach (T item in list)
          arr[i++] = convert(item);
        return arr;
      }
      else
        return null;
    }

    /// <summary>
    /// The object's file list goes through the per-file converter, so an object with no files sends
    /// Files as null.
    /// </summary>
    public static CADLibKernel.ObjectUpdate.ObjectData Convert(this ObjectData val)
    {
      return new CADLibKernel.ObjectUpdate.ObjectData()
      {
        uid = val.uid,
        Data = val.Data,
        Files = Convert(val.Files, Convert)
      };
    }

    public static CADLibKernel.ObjectUpdate.DataFile Convert(this CADLibKernel.DataFile val)
    {
      return new CADLibKernel.ObjectUpdate.DataFile()
      {
        name = val.name,
        category = val.category,
        Data = val.Data
      };
    }

    /// <summary>
    /// Nested categories and variants use the list converter, so an empty list of either becomes
    /// null.
    /// </summary>
    public static CADLibKernel.ObjectUpdate.ParamDef Convert(this CADLibKernel.ParamDef val)
    {
      return new CADLibKernel.ObjectUpdate.ParamDef()
      {
        name = val.name,
        caption = val.caption,
        defaultComment = val.defaultComment,
        defaultValue = val.defaultValue,
        isReadonly = val.isReadonly,
        size = val.size,
        type = val.type,
        Categories = Convert(val.Categories, Convert),
        Variants = Convert(val.Variants, Convert)
      };
    }

    public static CADLibKernel.ObjectUpdate.ParamDefCategory Convert(this CADLibKernel.ParamDefCategory val)
    {
      return new CADLibKernel.ObjectUpdate.ParamDefCategory()
      {
        name = val.name,
        paramOrder = val.paramOrder,
        categoryOrder = val.categoryOrder
      };
    }

    public static CADLibKernel.ObjectUpdate.ParamDefVariant Convert(this ParamDefVariant val)
    {
      return new CADLibKernel.ObjectUpdate.ParamDefVariant()
      {
        value = val.value,
        comment = val.comment
      };
    }

    public static CADLibKernel.ObjectUpdate.IconData Convert(this CADLibKernel.IconData val)
    {
      return new CADLibKernel.ObjectUpdate.IconData()
      {
        name = val.name,
        ImageSmall = val.ImageSmall,
        ImageLarge = val.ImageLarge
      };
    }
    public static CADLibKernel.ObjectUpdate.FileCategory Convert(this CADLibKernel.FileCategory val)
    {
      return new CADLibKernel.ObjectUpdate.FileCategory()
      {
        name = val.name,
        caption = val.caption,
        isUnique = val.isUnique,
        icon = val.icon
      };
    }
    public static CADLibKernel.ObjectUpdate.ObjectCategory Convert(this CADLibKernel.ObjectCategory val)
    {
      return new CADLibKernel.ObjectUpdate.ObjectCategory()
      {
        name = val.name,
        caption = val.caption,
        icon = val.icon,
        nameCalculation = val.nameCalculation,
        nameFormula = val.nameFormula,
        DefaultParameters = Convert(val.DefaultParameters, Convert),
        TableRepresentation = val.TableRepresentation != null ? val.TableRepresentation.ToArray() : null
      };
    }
    public static CADLibKernel.ObjectUpdate.ParameterDefault Convert(this CADLibKernel.ParameterDefault val)
    {
      return new CADLibKernel.ObjectUpdate.ParameterDefault()
      {
        name = val.name,
        value = val.value
      };
    }
  }

  /// <summary>
  /// A leaf item with an empty name, no id and no children.
  /// </summary>
  public class Empty : ICADLibItem
  {
    public string Name { get { return ""; } }
    public string SystemName { get { return Name; } }
    public string QName { get { return Name; } }
    public int DbId { get { return 0; } }

    public IEnumerable<ICADLibItem> Subitems { get { return Empty<ICADLibItem>.Seq; } }
    public IEnumerable<ICADLibItem> Objects { get { return Empty<ICADLibItem>.Seq; } }
  }

  /// <summary>
  /// A leaf item that shows an exception's message as its name, so a failed load can sit in a list
  /// of items.
  /// </summary>
  public class Error : ICADLibItem
  {
    private readonly Exception mError;

    public Error(Exception error)
    {
      mError = error;
    }

    public string SystemName { get { return Name; } }
    public string Name { get { return mError.Message; } }
    public string QName { get { return Name; } }
    public int DbId { get { return 0; } }

    public IEnumerable<ICADLibItem> Subitems { get { return Empty<ICADLibItem>.Seq; } }
    public IEnumerable<ICADLibItem> Objects { get { return Empty<ICADLibItem>.Seq; } }
  }
}
