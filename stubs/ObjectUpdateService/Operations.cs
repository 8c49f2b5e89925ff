// Stand-in for the operations of the ObjectUpdate SOAP web service (another program, see Service.cs): the ones 003's
// Catalog and Uploader call, under the client's names for them and their arguments, each answered by the kernel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CADLibKernel;
using FLib;

namespace CADLibService
{
	/// <summary>
	/// The operations as the service's library answers them for the user of one request. Objects and files are
	/// given out as "guid/id/category/name" strings; such a string is also the bounding object of a page.
	/// </summary>
	public class Operations
	{
		readonly ServiceLibrary l;
		readonly int nUser;

		public Operations(ServiceLibrary library, int user)
		{
			l = library;
			nUser = user;
		}

		static string[] names(string strNames) => strNames.Split(';');

		static CADLibraryBase.PageData page(int nPageSize, string strBoundingObjectName, bool bForward)
		{
			if (string.IsNullOrEmpty(strBoundingObjectName))
				return new CADLibraryBase.PageData(nPageSize, CADLibraryBase.PageBoundary.Default, EPageDir.Start);
			var fields = strBoundingObjectName.Split(new[] { '/' }, 4);
			return new CADLibraryBase.PageData(nPageSize, new CADLibraryBase.PageBoundary((Str)fields[3].Replace('^', '/'), int.Parse(fields[1])),
				bForward ? EPageDir.Next : EPageDir.Prev);
		}

		public string[] GetFolders(string strPath) => l.GetFolders(strPath).ToArray();

		public string[] GetObjects(string strPath, int nPageSize, string strBoundingObjectName, bool bForward) =>
			l.GetObjects(strPath, page(nPageSize, strBoundingObjectName, bForward)).ToArray();

		public string[] GetFileFolders(string strPath) => l.GetFolders(strPath, true).ToArray();

		public string[] GetFolderFiles(string strPath, int nPageSize, string strBoundingObjectName, bool bForward) =>
			l.GetFiles(strPath, page(nPageSize, strBoundingObjectName, bForward)).ToArray();

		public string[] QueryObjects(string strFilter, int nGuidField, int nIdField, int nSysCatField, int nNameField) =>
			l.QueryObjects(strFilter, nGuidField, nIdField, nSysCatField, nNameField, null).ToArray();

		public string GetObjectStringByID(int nObjectID)
		{
			var o = l.GetLibraryObject(nObjectID);
			return o == null ? null : o.UID + "/" + o.idObject + "/" + o.idObjectCategory + "/" + o.Name.Replace("/", "^");
		}

		public ObjectData GetObject2(string strUID, bool bWithFilesData) => l.GetObject2(strUID, nUser, bWithFilesData);

		public DataFile[] GetFileData2(Guid[] fileUIDs, bool bUnpacked) => fileUIDs.Select(uid => l.GetFileByGUID(uid.ToString(), !bUnpacked)).ToArray();

		public Parameter[] GetObjectParameters(string strUID) => l.GetObjectParameters(strUID, nUser).ToArray();

		public Parameter[] GetFileParameters(string strUID) => l.GetFileParameters(strUID, nUser).ToArray();

		public byte[] GetPreview(string strUID) => (l.GetPreview(strUID) as MemoryStream)?.ToArray();

		public ParamDef[] GetParamDefs(string strNames) => l.GetParamDefs(names(strNames)).ToArray();

		public IconData[] GetIcons(string strNames) => l.GetIcons(names(strNames)).ToArray();

		public FileCategory[] GetFileCategories(string strNames) => l.GetFileCategories(names(strNames)).ToArray();

		public ObjectCategory[] GetObjectCategories(string strNames) => l.GetObjectCategories(names(strNames)).ToArray();

		/// <summary>
		/// An object whose UID the library holds already is not stored again.
		/// </summary>
		public LibOperationResult UploadObjectEx(ObjectData objectData)
		{
			var result = new LibOperationResult { result = EObjectOperationResult.opExists };
			if (l.GetObjectIdByUID(objectData.uid, 0) <= 0)
				l.DownloadObjectFromInternet(objectData, result);
			return result;
		}

		public bool UploadParamDefs(List<ParamDef> paramDefs) => l.UploadParamDefs(paramDefs);

		public LibOperationResult UploadIcons(List<IconData> icons) => l.UploadIcons(icons);

		public LibOperationResult UploadFileCategories(List<FileCategory> fileCategories) => l.UploadFileCategories(fileCategories);

		public LibOperationResult UploadObjectCategories(List<ObjectCategory> objectCategories) => l.UploadObjectCategories(objectCategories);
	}
}
