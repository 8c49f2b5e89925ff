/*
 * Keeps library categories in the database and in two in-memory lookups, mCatListByName keyed by
 * caption and mCatListById keyed by id. Update and delete change those lookups only after the
 * database step succeeds. Icon and single-category queries report any exception and return -1 or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LightweightDataAccess;
using NData;
using NExtensions;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		#region Categories
		public bool UpdateCategory(CLibCategoryInfo lci)
		{
			if (DoUpdateCategory(lci))
			{
				// Matches the old entry by system name rather than caption, so an edited caption
				// does not leave its previous key behind.
				var c = mCatListByName.Values.FirstOrDefault((CLibCategoryInfo cat) => cat.mSysName.EqualsCCIC(lci.mSysName));
				if (c != null)
				{
					mCatListByName.RemoveAt(mCatListByName.IndexOfValue(c));
				}
				// The indexer adds or replaces, so re-saving an unchanged caption just overwrites
				// its entry.
				mCatListByName[lci.mCaption] = lci;
				mCatListById[lci.idCategory] = lci;
				return true;
			}
			// On a failed update the object is reloaded from its database row, discarding the
			// unsaved edits held in lci. The id is read first: the columns are found by running
			// the reader on a stand-in row, which overwrites lci.
			int idCategory = lci.idCategory;
			CurrentDbContext.QuerySet<CLibCategoryInfo>((db) => db.ObjectCategories.Where(idObjectCategory: idCategory),
        (row) => { lci.Read(row); return lci; },
        (rows) => rows.Iter());
			return false;
		}
		public bool DeleteCategory(CLibCategoryInfo lci)
		{
			// The structure-data category is never deletable, whatever it contains.
			if (lci.idCategory == StructureDataCategoryId)
			{
				ReportUserError(Common.Lang.Get("NEVOZMOZHNO_UDALIT_SYS_KATEGORIYU", "Невозможно удалить системную категорию: ") + lci.mCaption + " (" + lci.mSysName + ")");
				return false;
			}
			if (!CanEraseCategory(lci.idCategory))
			{
				ReportUserError(Common.Lang.Get("NEVOZMOZHNO_UDALIT_KATEGORIYU", "Невозможно удалить категорию объектов, так как существуют принадлежащие ей объекты."));
				return false;
			}
			// The two dependent definition tables are cleared before the category row, all in one
			// transaction; the caches change only if it succeeds.
			bool flag = doTrans(txn =>
			{
				txn.Table(DataExtensions.DefaultTimeout).CatTableDefs.Delete(idObjectCategory: lci.idCategory);
				txn.Table(DataExtensions.DefaultTimeout).ParametersDefault.Delete(idObjectCategory: lci.idCategory);
				txn.Table(DataExtensions.DefaultTimeout).ObjectCategories.Delete(idObjectCategory: lci.idCategory);
			});
			if (flag)
			{
        mCatListByName.Remove(lci.mCaption);
        mCatListById.Remove(lci.idCategory);
				return true;
			}
			return false;
		}
		protected bool CanEraseCategory(int idCat)
		{
			// Deletion is allowed only when no object rows still reference this category.
			int num = CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Count().Where(idObjectCategory: idCat).Go();
			return num == 0;
		}
		#endregion
		#region Icons
		public int GetIconId(string strName)
		{
			try
			{
				// With no matching icon the query yields null, which becomes 0, so 0 means not
				// found and -1 means an error.
				return CurrentDbContext.QueryFirstOrDefault<int?>(
				(db) => db.Icons.Where(Name: Case.Insensitive(strName)),
				(ico) => ico.idIcon).GetValueOrDefault();
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return -1;
			}
		}
		#endregion
		#region Queries
		public CLibCategoryInfo GetObjectCategory(int nCat)
		{
			try
			{
				return CurrentDbContext.QuerySingleOrDefault<CLibCategoryInfo>(
				(db) => db.ObjectCategories.Where(idObjectCategory: nCat),
				(row) => new CLibCategoryInfo(row));
			}
			catch (Exception ex)
			{
				ReportError(ex);
				return null;
			}
		}
		#endregion
	}
}
