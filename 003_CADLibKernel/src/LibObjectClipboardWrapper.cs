/*
 * Serializable clipboard payload for objects. It keeps their ids, database name, copy flag and the
 * source folder, where dir doubles as the minicatalog id.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CADLibKernel
{
	[Serializable]
	public class LibObjectClipboardWrapper
	{
		public const string CBD_CADLIB_FORMAT = "CADLIB_OBJECT";

		private IList<int> mData;
		private int mDirectory;
		protected string mDatabase;
		protected bool mCopy;
		public CbdSourceFolderInfo SourceFolder;

		public LibObjectClipboardWrapper(IList<CLibObjectInfo> data, FolderType? srcFolderType, int? srcFolderId, int dir, string strDatabase, bool bCopy)
		{
			mDatabase = strDatabase;
			mCopy = bCopy;
			// Copies just the ids into an array, so later changes to the input list do not reach
			// the payload.
			mData = data.Select(d => d.idObject).ToArray();
			mDirectory = dir;
			SourceFolder = new CbdSourceFolderInfo { FolderType = srcFolderType, FolderId = srcFolderId, MinicatalogId = mDirectory };
		}

		public string Database { get { return mDatabase; } }
		public bool IsCopying { get { return mCopy; } }
		public IList<int> Object { get { return mData; } }
		public int Directory { get { return mDirectory; } }
	}
}
