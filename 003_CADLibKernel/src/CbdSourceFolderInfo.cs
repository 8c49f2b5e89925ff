/*
 * Serializable clipboard source: folder type, folder id and minicatalog.
 */
using System;


namespace CADLibKernel
{
	[Serializable]
	public class CbdSourceFolderInfo
	{
		public FolderType? FolderType;
		public int? FolderId;
		public int MinicatalogId;
	}
}
