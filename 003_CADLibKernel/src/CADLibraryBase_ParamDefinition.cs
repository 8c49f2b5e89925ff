/*
 * Creates parameter definitions, exports all of them to XML, and keeps the Applications table and
 * its category links in ObjectApplications. Generated names, uniqueness checks and reads run
 * before each write, and every write goes through doTrans. Failures come back as 0, -1 or false
 * depending on the method.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using CADLibKernel.DataExchangeUnit;
using CADLibKernel.XmlWrappers;
using Common;
using LightweightDataAccess;
using NAlgorithms;
using NBuild;
using NData;
using NExtensions;

namespace CADLibKernel
{
	public partial class CADLibraryBase
	{

		public int CreateParamDef()
		{
			int nID = GetNewID("ParamDefs", 1);

			string strParamSysname = GetUniqueName("ParamDefs", "Name", nID, "ATTR");
			// New rows get the "ATTR" system name and a localized caption, both made unique for
			// this ID. The name is upper-cased only when it is inserted.
			string strParamCaption = GetUniqueName("ParamDefs", "Caption", nID, Lang.Get("NOVYI_PARAMETR", "Новый параметр "));

			if (!doTrans( txn =>
			{
			   txn.Table(DataExtensions.DefaultTimeout).ParamDefs.Insert(idParamDef:nID, idType: 1, Name:strParamSysname.ToUpper(), Caption:strParamCaption, Size:-1, Readonly:0, DefaultValue:"");

			   // Each new parameter starts in the single category 2, set inside the same
			   // transaction as the insert.
			   DoSetParamDefCategories(nID, 2.ToEnumerable().ToList());

			} ))
				return 0;

			return nID;
		}

		public void ExportParameters(string strFileName)
		{
			XDocument doc = new XDocument();
			ParamDefsXmlImport.ExportParameters(this, X_PARAMETERS.CreateNew(doc));
			doc.Save(strFileName);
		}

		public string ExportParameters()
		{
			XDocument doc = new XDocument();
			ParamDefsXmlImport.ExportParameters(this, X_PARAMETERS.CreateNew(doc));
			// XDocument.ToString leaves out the XML declaration, so one is added here by hand,
			// unlike the file overload where Save writes it.
			return "<?xml version=\"1.0\" ?>" + doc.ToString();
		}



		public int AddApplication(string strSysname, string strCaption, string strExportCmd)
		{
			// Upper-casing before the check makes the Name comparison and the stored value use the
			// same form.
			strSysname = strSysname.ToUpper();
			// -1 matches no existing record, so every current row counts as a clash.
			if (!IsUnique("Applications", "idApplication", "Name", -1, strSysname))
			{
				ReportUserError(Lang.Get("SISTEMNOE_IMYA_PRILOZHENIYA",
										 "Системное имя приложения должно быть уникальным"));
				return -1;
			}

			if (!IsUnique("Applications", "idApplication", "Caption", -1, strCaption))
			{
				ReportUserError(Lang.Get("NAZVANIE_PRILOZHENIYA", "Название приложения должно быть уникальным"));
				return -1;
			}

			return doTrans(txn =>
			{

				int nId = GetNewID("Applications", 1);

				txn.Table(DataExtensions.DefaultTimeout).Applications.Insert(idApplication: nId, Name: strSysname,
					Caption: strCaption, ExportCmd:strExportCmd);

				return nId;

			},-1);

		}

		public bool DeleteApplication(int p)
		{
			return doTrans(txn =>
			{
				// Links are deleted first so no ObjectApplications row is left pointing at a
				// removed application.
				txn.Table(DataExtensions.DefaultTimeout).ObjectApplications.Delete(idApplication: p);
				txn.Table(DataExtensions.DefaultTimeout).Applications.Delete(idApplication: p);
			});
		}

		public bool UpdateApplication(int nApplication, string strSysname, string strCaption, string strCmd)
		{
			strSysname = strSysname.ToUpper();
			// Passing nApplication leaves out the record's own row, so keeping its current name is
			// allowed.
			if (!IsUnique("Applications", "idApplication", "Name", nApplication, strSysname))
			{
				ReportUserError(Lang.Get("SISTEMNOE_IMYA_PRILOZHENIYA", "Системное имя приложения должно быть уникальным"));
				return false;
			}

			if (!IsUnique("Applications", "idApplication", "Caption", nApplication, strCaption))
			{
				ReportUserError(Lang.Get("NAZVANIE_PRILOZHENIYA", "Название приложения должно быть уникальным"));
				return false;
			}

			return doTrans(txn =>
			{
				txn.Table(DataExtensions.DefaultTimeout).Applications.Update(Name: strSysname, Caption: strCaption, ExportCmd: strCmd).Where(idApplication: nApplication);
			});
		}

		public bool AddCategoryApplication(int nApplication, CLibCategoryInfo cLibCategoryInfo)
		{
			// An existing link gives false, the same result as a failed insert.
			if ((int)CurrentDbContext.Table(DataExtensions.DefaultTimeout).ObjectApplications.Count().Where(idApplication:nApplication, idObjectCategory:cLibCategoryInfo.idCategory).Go() > 0)
				return false;

			return doTrans(txn =>
			{
				txn.Table(DataExtensions.DefaultTimeout).ObjectApplications.Insert(idApplication:nApplication, idObjectCategory:cLibCategoryInfo.idCategory);
			});
		}
	}
}
