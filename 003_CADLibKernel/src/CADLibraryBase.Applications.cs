/*
 * Links object categories to applications. An application code is turned into its numeric id by a
 * case-insensitive name lookup. That id and the category id then pick the ObjectApplications rows
 * that are deleted or have a command updated inside a transaction. The file also reads a
 * category's name formula and imports one parameter value onto an object.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using FLib;
using NData;
using LightweightDataAccess;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		public int GetApplicationId(string strAppID)
		{
            // No matching application gives null, which GetValueOrDefault turns into 0.
            return CurrentDbContext.QueryFirstOrDefault<int?>(
                db => db.Applications.Where(Name: Case.Insensitive(strAppID)),
                row => (int)row.idApplication
            ).GetValueOrDefault();
        }

		/// <summary>
		/// remove relationship between object category and App
		/// </summary>
		public bool DeleteObjectApplication(CLibCategoryInfo category, string strAppID)
		{
            int objIdApp = GetApplicationId(strAppID);
			// An id of 0 or less means the application is unknown, so it returns false without
			// opening a transaction.
			if(objIdApp <= 0)
			{
				return false;
			}
            return doTrans((txn) => {
                txn.Table(DataExtensions.DefaultTimeout).ObjectApplications.Delete(idApplication: objIdApp, idObjectCategory: category.idCategory);
            });
		}

		public bool UpdateApplicationCommand(CLibCategoryInfo lci , string strAppCode , bool bIsInsertCmd ,string strCommand)
		{
            int objIdApp = GetApplicationId(strAppCode);
			if(objIdApp <= 0)
			{
				return false;
			}
			// The flag picks the column: InsertCmd when true, ApplyCmd otherwise.
			if(bIsInsertCmd)
			{
                return doTrans((txn) => {
                    txn.Table(DataExtensions.DefaultTimeout).ObjectApplications.Update(InsertCmd: strCommand).Where(idApplication: objIdApp, idObjectCategory: lci.idCategory);
                });
			}
            return doTrans((txn) => {
                txn.Table(DataExtensions.DefaultTimeout).ObjectApplications.Update(ApplyCmd: strCommand).Where(idApplication: objIdApp, idObjectCategory: lci.idCategory);
            });
		}

		public short IsObjectNameCalculated(CLibObjectInfo mActiveObject , ref string strFormula)
		{
			// Finds the object's category by its idObjectCategory.
			CLibCategoryInfo objParentCat = mCatListById[mActiveObject.idObjectCategory];
			strFormula = objParentCat.mstrFormula;
			return objParentCat.mnIsCalculated;
		}

		protected void ImportObjectParameter(int nObj , string strAttrName , string strAttrValue , string strParamCategory)
		{
			// Called before DoSetParameter so the parameter exists when its value is set.
			EnsureParamExists(strAttrName, strAttrName, strParamCategory, true);

			DoSetParameter(nObj, strAttrName, strAttrValue);
		}

	}// End of Class CADLibraryBase
}//end of Namespace CADLibKernel
