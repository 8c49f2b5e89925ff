/*
 * Creates icon records with their image data, finds and caches the ids of system object and file
 * categories and of a system group parameter, and checks and saves category edits. Both
 * CreateImage overloads get a new Icons id, insert the row, upload the images and commit in one
 * transaction; on any exception they roll back, report the error and return 0. The id properties
 * keep only a positive id in their fields, so a missing item is looked up again on every call.
 * DoUpdateCategory uses StructureDataCategoryId and IsUnique for its checks before writing through
 * doTrans.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using CADLibKernel.DataModels;
using Ionic.Zip;
using LightweightDataAccess;

namespace CADLibKernel
{
    /// <summary>
    /// Библиотека на независимом от BD уровне
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region ICADLibrary Member

        public int CreateImage(string strName, string strImagePath, bool bSmallImages)
        {
            try
            {
                BeginTransaction();

                int nImageId = GetNewID("Icons", 1);
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Icons.Insert(idIcon: nImageId, Name: strName);

                // A path longer than four characters that ends in ".ico" (any case) is uploaded as
                // both the small and the big image, so bSmallImages is ignored; "a.ICO" gives
                // both, while "x.png" gives only the size chosen by bSmallImages.
                if (strImagePath.Length > 4 && strImagePath.Substring(strImagePath.Length - 4).ToLower() == ".ico")
                {
                    UploadImage(nImageId, strImagePath, true);
                    UploadImage(nImageId, strImagePath, false);
                }
                else
                    UploadImage(nImageId, strImagePath, bSmallImages);

                CommitTransaction();

                return nImageId;
            }
            catch (Exception e)
            {
                // Rolling back removes the icon row if a later upload fails; callers get 0 instead
                // of an exception, so 0 marks failure.
                RollbackTransaction();
                ReportError(e);
                return 0;
            }
        } // CreateImage()

        public int CreateImage(string strName, byte[] imgSmall, byte[] imgBig)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(strName))
                    throw new Exception("Необходимо указать имя strName");
                // Either image may be null, but not both; only the non-null ones are uploaded, and
                // null checks run before the transaction opens.
                if ((null == imgBig) && (null == imgSmall))
                    throw new Exception("Необходимо указать данные картинки imgSmall и/или imgBig");

                BeginTransaction();

                int nImageId = GetNewID("Icons", 1);
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Icons.Insert(idIcon: nImageId, Name: strName);
                if (null != imgSmall)
                    UploadImage(nImageId, imgSmall, true);
                if (null != imgBig)
                    UploadImage(nImageId, imgBig, false);

                CommitTransaction();

                return nImageId;
            } // try
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return 0;
            } // catch
        } // CreateImage()

        public bool IsImageNew(int idImage)
        {
            // An icon counts as new when its Name is null, empty or whitespace.
            return string.IsNullOrWhiteSpace(
                CurrentDbContext.QuerySingleOrDefault<dynamic>(
                db => db.Icons.Where(idIcon: idImage),
                row => row.Name));
        }

        public int MiscCategoryId
        {
            get
            {
                // Zero is never cached, so while the category is missing every call queries again.
                if (m_nMiscCategory > 0)
                    return m_nMiscCategory;

                // The name is matched case-insensitively, unlike StructureDataCategoryId, which
                // compares the literal 'structure_data' in raw SQL.
                int? idMiscCategory = CurrentDbContext.QuerySingleOrDefault<int?>(
                    db => db.ObjectCategories.Where(Name: Case.Insensitive(SYS_CAT_MISC)),
                    row => (int?)row.idObjectCategory);
                if (idMiscCategory == null)
                    return 0;

                m_nMiscCategory = idMiscCategory.Value;
                return m_nMiscCategory;
            }
        } // MiscCategoryId

        public int StructureDataCategoryId
        {
            get
            {
                if (m_nStructureDataCategory > 0)
                    return m_nStructureDataCategory;

                object res = "select idObjectCategory from ObjectCategories where Name='structure_data'".Scalar(Command);
                if (res == null)
                    return 0;

                // The cast unboxes, so the scalar must come back as a boxed int.
                m_nStructureDataCategory = (int)res;
                return m_nStructureDataCategory;
            }
        } // StructureDataCategoryId

        public int ObjectDataFileCategoryId
        {
            get
            {
                if (m_nObjectDataFileCategory > 0)
                    return m_nObjectDataFileCategory;

                m_nObjectDataFileCategory = GetFileCategoryId(SYS_FILE_CAT_OBJECT_DATA);
                // Unlike the other properties, this getter creates the file category when none is
                // found, so reading it can write to the database.
                if (m_nObjectDataFileCategory <= 0)
                    m_nObjectDataFileCategory = AddFileCategory(SYS_FILE_CAT_OBJECT_DATA, "Данные объекта", true, true, 1);

                return m_nObjectDataFileCategory;
            }
        } // ObjectDataFileCategoryId

        public int StructureDataGroupParamId
        {
            get
            {
                if (m_nStructureDataGroupParamId > 0)
                    return m_nStructureDataGroupParamId;

                dmParamDefs.ParamDef paramDef;
                // The id comes from the in-memory paramDefsByName dictionary rather than a query;
                // an absent entry returns 0 and is not cached.
                if (!dmParamDefs.paramDefsByName.TryGetValue(SYS_CATEGORY_GROUP, out paramDef))
                    return 0;

                m_nStructureDataGroupParamId = paramDef.idParamDef;
                return m_nStructureDataGroupParamId;
            }
        }

        #endregion

        #region Обновить параметры категории DoUpdateCategory()
        protected bool DoUpdateCategory(CLibCategoryInfo lci)
        {
            // An edit to the structure_data category is refused only when IsCalculated and Formula
            // are both unchanged; changing either one lets the update go ahead.
            if (lci.idCategory == StructureDataCategoryId)
            {
                CLibCategoryInfo oldCat = CurrentDbContext.QuerySingleOrDefault(
                    db => db.ObjectCategories.Where(idObjectCategory: StructureDataCategoryId),
                    row => new CLibCategoryInfo(row));
                if ((lci.mnIsCalculated == oldCat.mnIsCalculated) && (lci.mstrFormula == oldCat.mstrFormula))
                {
                    ReportUserError(Common.Lang.Get("SYS_CAT_DENY", "Невозможно изменить системную категорию") + " structure_data");
                    return false;
                }
            }
            // Name and then Caption are checked with the category's own id passed in; both
            // failures report the same message and nothing is written.
            bool bUnique = IsUnique("ObjectCategories", "idObjectCategory", "Name", lci.idCategory, lci.mSysName, false);
            if (!bUnique)
            {
                ReportUserError(Common.Lang.Get("IMYA_KATEGORII", "Имя категории должно быть уникальным"));
                return false;
            }
            bUnique = IsUnique("ObjectCategories", "idObjectCategory", "Caption", lci.idCategory, lci.mCaption, false);
            if (!bUnique)
            {
                ReportUserError(Common.Lang.Get("IMYA_KATEGORII", "Имя категории должно быть уникальным"));
                return false;
            }

            // An idIcon of zero or less is stored as null, and the result of doTrans is what the
            // caller gets back.
            bool bTxnResult = doTrans(txn =>
            {
                ((DbContext)txn).Table(DataExtensions.DefaultTimeout).ObjectCategories.Update(Name: lci.mSysName, Caption: lci.mCaption, idIcon: lci.idIcon > 0 ? (object)lci.idIcon : null, IsNameCalculated: lci.mnIsCalculated, NameFormula: lci.mstrFormula).Where(idObjectCategory: lci.idCategory);
            });
            return bTxnResult;
        }
        #endregion
    } // CADLibrary class
}
