/*
 * Client calls to a SOAP service for catalog data: folders, objects, files, parameters, parameter
 * definitions, icons and categories. Each blocking method passes its arguments to Invoke under the
 * operation name and casts the first element of the returned array to its result type. Each Async
 * method starts the same operation through InvokeAsync. When that call ends, it raises the
 * matching Completed event with the results, error, cancellation flag and userState copied into
 * typed event args. IsLocalFileSystemWebService only inspects a URL and sends nothing.
 */
using System;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace CADLibKernel.ObjectUpdate
{
	public partial class ObjectUpdateService
	{
		/// <summary>
		/// Raised from the GetObject2Async completion callback; handlers get the operation's
		/// results, error, cancellation flag and userState.
		/// </summary>
		public event GetObject2CompletedEventHandler GetObject2Completed;

		/// <summary>
		/// True only for an absolute URL whose host is localhost, in any letter case, and whose
		/// port is 1024 or higher. Example: localhost with port 8090 gives true. The same host with
		/// no port takes the scheme default, 80 for http, so it gives false. Any other host gives
		/// false whatever the port.
		/// </summary>
		private bool IsLocalFileSystemWebService(string url)
		{
			// Null or empty means no URL is set, which counts as not local rather than as an
			// error.
			if (string.IsNullOrEmpty(url))
				return false;
			// A non-empty string that is not a valid absolute URI makes the Uri constructor throw
			// UriFormatException, which is not caught here.
			var wsUri = new Uri(url);
			return wsUri.Port >= 1024 && string.Compare(wsUri.Host, "localHost", StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// The AuthenticationValue member goes out as a SOAP header with the call. Document/literal
		/// wrapped style puts the parameters inside one element named after the operation, in the
		/// request and response namespaces given.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/QueryObjects", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] QueryObjects(string strFilter, int nGuidField, int nIdField, int nSysCatField, int nNameField) => (string[])Invoke("QueryObjects", new object[] { strFilter, nGuidField, nIdField, nSysCatField, nNameField })[0];

		/// <summary>
		/// The completion delegate is created on the first call and kept in its field by ??=, so
		/// later calls reuse it. When the call ends, it casts its argument to
		/// InvokeCompletedEventArgs and raises QueryObjectsCompleted only if a handler is attached.
		/// The userState given here comes back as UserState, so handlers can tell concurrent calls
		/// apart.
		/// </summary>
		public void QueryObjectsAsync(string strFilter, int nGuidField, int nIdField, int nSysCatField, int nNameField, object userState) => InvokeAsync("QueryObjects", new object[] { strFilter, nGuidField, nIdField, nSysCatField, nNameField },
			QueryObjectsOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; QueryObjectsCompleted?.Invoke(this, new QueryObjectsCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// The name given to Invoke must match this method's name, and the array must follow its
		/// parameter order, because the values are bound by position to the parameters of the
		/// method carrying the attribute.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFolders", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] GetFolders(string strPath) => (string[])Invoke("GetFolders", new object[] { strPath })[0];

		/// <summary>
		/// Same pattern as QueryObjectsAsync: one cached callback, one event, userState passed
		/// through unchanged.
		/// </summary>
		public void GetFoldersAsync(string strPath, object userState) => InvokeAsync("GetFolders", new object[] { strPath },
			GetFoldersOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetFoldersCompleted?.Invoke(this, new GetFoldersCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// The page size, bounding object name and direction flag go to the service unchanged; this
		/// side does no paging of its own and returns whatever array comes back.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObjects", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] GetObjects(string strPath, int nPageSize, string strBoundingObjectName, bool bForward) => (string[])Invoke("GetObjects", new object[] { strPath, nPageSize, strBoundingObjectName, bForward })[0];

		public void GetObjectsAsync(string strPath, int nPageSize, string strBoundingObjectName, bool bForward, object userState) => InvokeAsync("GetObjects", new object[] { strPath, nPageSize, strBoundingObjectName, bForward },
			GetObjectsOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetObjectsCompleted?.Invoke(this, new GetObjectsCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// A null result stays null after the cast; a result of another type would throw
		/// InvalidCastException.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFileFolders", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] GetFileFolders(string strPath) => (string[])Invoke("GetFileFolders", new object[] { strPath })[0];

		public void GetFileFoldersAsync(string strPath, object userState) => InvokeAsync("GetFileFolders", new object[] { strPath },
			GetFileFoldersOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetFileFoldersCompleted?.Invoke(this, new GetFileFoldersCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// Takes the same paging arguments as GetObjects and sends them to the GetFolderFiles
		/// operation.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFolderFiles", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string[] GetFolderFiles(string strPath, int nPageSize, string strBoundingObjectName, bool bForward) => (string[])Invoke("GetFolderFiles", new object[] { strPath, nPageSize, strBoundingObjectName, bForward })[0];

		public void GetFolderFilesAsync(string strPath, int nPageSize, string strBoundingObjectName, bool bForward, object userState) => InvokeAsync("GetFolderFiles", new object[] { strPath, nPageSize, strBoundingObjectName, bForward },
			GetFolderFilesOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetFolderFilesCompleted?.Invoke(this, new GetFolderFilesCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// bWithFilesData is only forwarded; what the returned ObjectData holds is decided by the
		/// service.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObject2", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public ObjectData GetObject2(string strUID, bool bWithFilesData) => (ObjectData)Invoke("GetObject2", new object[] { strUID, bWithFilesData })[0];

		/// <summary>
		/// Completion raises GetObject2Completed, the event declared at the top of this part of the
		/// class.
		/// </summary>
		public void GetObject2Async(string strUID, bool bWithFilesData, object userState) => InvokeAsync("GetObject2", new object[] { strUID, bWithFilesData },
			GetObject2OperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetObject2Completed?.Invoke(this, new GetObject2CompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// fileUIDs goes as one array argument, and the result array is cast as a whole, with no
		/// per-file check here.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFileData2", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public DataFile[] GetFileData2(Guid[] fileUIDs, bool bUnpacked) => (DataFile[])Invoke("GetFileData2", new object[] { fileUIDs, bUnpacked })[0];

		public void GetFileData2Async(Guid[] fileUIDs, bool bUnpacked, object userState) => InvokeAsync("GetFileData2", new object[] { fileUIDs, bUnpacked },
			GetFileData2OperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; GetFileData2Completed?.Invoke(this, new GetFileData2CompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// Blocks the caller's thread until the response arrives or Invoke throws.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObjectStringByID", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetObjectStringByID(int nObjectID) => (string)Invoke("GetObjectStringByID", new object[] { nObjectID })[0];

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObjectParameters", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Parameter[] GetObjectParameters(string strUID) => (Parameter[])Invoke("GetObjectParameters", new object[] { strUID })[0];

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFileParameters", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Parameter[] GetFileParameters(string strUID) => (Parameter[])Invoke("GetFileParameters", new object[] { strUID })[0];

		/// <summary>
		/// The preview comes back as raw bytes; their format is not checked here.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetPreview", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public byte[] GetPreview(string strUID) => (byte[])Invoke("GetPreview", new object[] { strUID })[0];

		/// <summary>
		/// strNames is sent as a single string argument; this side neither splits nor checks it.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetParamDefs", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public ParamDef[] GetParamDefs(string strNames) => (ParamDef[])Invoke("GetParamDefs", new object[] { strNames })[0];

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetIcons", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public IconData[] GetIcons(string strNames) => (IconData[])Invoke("GetIcons", new object[] { strNames })[0];

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetFileCategories", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public FileCategory[] GetFileCategories(string strNames) => (FileCategory[])Invoke("GetFileCategories", new object[] { strNames })[0];

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/GetObjectCategories", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public ObjectCategory[] GetObjectCategories(string strNames) => (ObjectCategory[])Invoke("GetObjectCategories", new object[] { strNames })[0];

		/// <summary>
		/// The returned LibOperationResult is passed back unexamined; SOAP faults and transport
		/// errors surface from Invoke as exceptions instead.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadObjectEx", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LibOperationResult UploadObjectEx(ObjectData objectData) => (LibOperationResult)Invoke("UploadObjectEx", new object[] { objectData })[0];

		/// <summary>
		/// Returns at once, so a failed upload does not throw from here; the error arrives in the
		/// UploadObjectExCompleted event args.
		/// </summary>
		public void UploadObjectExAsync(ObjectData objectData, object userState) => InvokeAsync("UploadObjectEx", new object[] { objectData },
			UploadObjectExOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; UploadObjectExCompleted?.Invoke(this, new UploadObjectExCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		/// <summary>
		/// The bool is unboxed from the first result, so a null result would throw
		/// NullReferenceException on the cast.
		/// </summary>
		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadParamDefs", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool UploadParamDefs(ParamDef[] paramDefs) => (bool)Invoke("UploadParamDefs", new object[] { paramDefs })[0];

		/// <summary>
		/// Completion reports through UploadParamDefsCompleted; the bool answer is in its results.
		/// </summary>
		public void UploadParamDefsAsync(ParamDef[] paramDefs, object userState) => InvokeAsync("UploadParamDefs", new object[] { paramDefs },
			UploadParamDefsOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; UploadParamDefsCompleted?.Invoke(this, new UploadParamDefsCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadIcons", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LibOperationResult UploadIcons(IconData[] icons) => (LibOperationResult)Invoke("UploadIcons", new object[] { icons })[0];

		public void UploadIconsAsync(IconData[] icons, object userState) => InvokeAsync("UploadIcons", new object[] { icons },
			UploadIconsOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; UploadIconsCompleted?.Invoke(this, new UploadIconsCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadFileCategories", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LibOperationResult UploadFileCategories(FileCategory[] fileCategories) => (LibOperationResult)Invoke("UploadFileCategories", new object[] { fileCategories })[0];

		public void UploadFileCategoriesAsync(FileCategory[] fileCategories, object userState) => InvokeAsync("UploadFileCategories", new object[] { fileCategories },
			UploadFileCategoriesOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; UploadFileCategoriesCompleted?.Invoke(this, new UploadFileCategoriesCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);

		[SoapHeader("AuthenticationValue")]
		[SoapDocumentMethod("http://zenvalia.com/UploadObjectCategories", RequestNamespace = "http://zenvalia.com/", ResponseNamespace = "http://zenvalia.com/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LibOperationResult UploadObjectCategories(ObjectCategory[] objectCategories) => (LibOperationResult)Invoke("UploadObjectCategories", new object[] { objectCategories })[0];

		/// <summary>
		/// Like the other Async methods here, it returns at once; completion is only reported
		/// through UploadObjectCategoriesCompleted.
		/// </summary>
		public void UploadObjectCategoriesAsync(ObjectCategory[] objectCategories, object userState) => InvokeAsync("UploadObjectCategories", new object[] { objectCategories },
			UploadObjectCategoriesOperationCompleted ??= arg => { var a = (InvokeCompletedEventArgs)arg; UploadObjectCategoriesCompleted?.Invoke(this, new UploadObjectCategoriesCompletedEventArgs(a.Results, a.Error, a.Cancelled, a.UserState)); }, userState);
	}
}
