/*
 * Serializable clipboard payload for one folder, holding only its id; type and minicatalog stay
 * default.
 */
using System;


namespace CADLibKernel
{
	[Serializable]
	public class LibFolderClipboardWrapper
	{
		public const string CBD_CADLIB_FORMAT = "CADLIB_FOLDER";

		public readonly CbdSourceFolderInfo SourceFolder;

		public LibFolderClipboardWrapper(int idFolder)
		{
			SourceFolder = new CbdSourceFolderInfo{ FolderId = idFolder };
		}
	}
}
