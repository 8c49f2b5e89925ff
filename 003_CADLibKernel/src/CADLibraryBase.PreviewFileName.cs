/*
 * Finds an object's preview file by UID through its file links and file categories, returning the
 * file's UID and name joined by an underscore, or an empty string.
 */
using FLib;
using LightweightDataAccess;
using System;
namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		public string GetObjectPreviewFileName(string strUID)
		{
			try
			{
				// The category name matches "Preview" in any case, and with Limit 1 just the first
				// matching file is used.
				dynamic found = CurrentDbContext.QueryFirstOrDefault<object>((dynamic db) => db
				 .Objects()
				 .Where(UID: strUID)
				 .idObject.idObject
				 .ObjectFiles()
				 .idFile.idFile
				 .Files()
				 .idFileCategory.idFileCategory
				 .FileCategories()
				 .Where(SysName: Case.Insensitive("Preview")),
				 (dynamic o, dynamic of, dynamic f, dynamic fc) => f.UID + "_" + f.FileName,
				 new QueryOptions { Limit = opt.to_opt<int>(1) });
				return found ?? string.Empty;
			}
			catch (Exception err) { ReportError(err); }
			// Reached only after ReportError, so a failed query also yields an empty string.
			return "";
		}
	}
}
