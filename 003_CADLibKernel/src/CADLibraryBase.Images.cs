/*
 * Part of the library base class that handles classifier field definitions and icon images.
 * Classifier reads turn database rows into parameter definitions and a table-to-alias map.
 * Classifier updates rewrite the stored parameters, rename the classifier, reload its fields and
 * reindex it, all inside one transaction that is rolled back and reported on any exception. The
 * image methods read blobs out of data records, turn image files into BMP bytes after checking
 * their size, and write those bytes into the small or large column of the Icons table. The
 * remaining image methods map categories and icons to list indexes through the mCatListById and
 * mImagesIndex caches, and check, rename, delete and find icons.
 */
#region Refs

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using FLib;
using LightweightDataAccess;
using Microsoft.CSharp.RuntimeBinder;
using NData;
using NExtensions;

#endregion

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public IList<CLibClassifier.CLibParamDef> LoadClassifierFields(int nClsId, bool bFileMode)
        {
            // The first converter builds a definition from a row joined to its parameter
            // definition pd. The second builds one from the system parameter list, looked up by
            // the row's idParamDef. In both, the link flag and relation type come from the
            // classifier row itself.
            return LoadClassifierFields<CLibClassifier.CLibParamDef>(
                nClsId,
                bFileMode,
                (cp, pd) => new CLibClassifier.CLibParamDef(cp.idParamDef, pd.idType, pd.Name, pd.Caption, classifierLink(bFileMode, cp), classifierRelation(bFileMode, cp)),
                cp => new CLibClassifier.CLibParamDef(cp.idParamDef, sysp(cp.idParamDef).DataType, sysp(cp.idParamDef).Name,
                    sysp(cp.idParamDef).Caption, classifierLink(bFileMode, cp), classifierRelation(bFileMode, cp)));
        }

        // The SQL layer first reads the converter's columns with a placeholder row (ids of 1), so
        // an id that names no system parameter gives an empty definition.
        static SysParamDef sysp(int nParamId) => SystemParameters.Instance.Params.FirstOrDefault(p => p.Id == nParamId) ?? new SysParamDef();

        // In file mode a field is never a linked object's and has no relation type.
        IsLinkedObjectParam classifierLink(bool bFileMode, dynamic cp) => new IsLinkedObjectParam(!bFileMode && (bool)Connection.DbBool(cp.IsLinkedObjectParam));
        /// <summary>
        /// Yields a relation only outside file mode and only when the row's idObjectRelationType is
        /// not null, otherwise none.
        /// </summary>
        opt<idObjectRelationType> classifierRelation(bool bFileMode, dynamic cp) =>
            !bFileMode && cp.idObjectRelationType != null ? new opt<idObjectRelationType>(new idObjectRelationType((int)cp.idObjectRelationType)) : opt<idObjectRelationType>.none;

        public Dictionary<string, string> LoadClassifierTables(int nClsId, bool bFileMode)
        {
            // Maps each table name to the folder alias for the classifier's parent folder. In file
            // mode it returns an empty map without querying. DISTINCT applies to the pair, so one
            // table listed under two aliases makes ToDictionary throw on the duplicate key.
            return bFileMode
                ? new Dictionary<string, string>()
                : LightweightDataAccess.DataExtensions.ToEnumerable(
                    ("SELECT DISTINCT T.TableName, F.Alias FROM FolderTables F, ParamTables T, Classifiers C " +
                    "WHERE F.idParamTable = T.idParamTable " +
                    "AND C.idParentFolder = F.idFolder " +
                    "AND C.idClassifier = {0}").With(nClsId),
                    this.Command,
                    row => new KeyValuePair<string, string>(row.GetString(0), row.GetString(1)))
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public void DoUpdateClassifier(bool bFileMode, string strClassifiers, string strIdClassifier, string strClassifierParams, string strClassifierSysParams, DIndexFolders indexFolders,
            CLibClassifier lc, string strName, IEnumerable<ClassifierParamInfo> fields)
        {
            try
            {
                // Every step below shares this transaction, so a failure in any of them undoes the
                // deletes as well.
                BeginTransaction();

                lc.Name = strName;

                // Existing rows in both the parameter table and the system-parameter table are
                // removed first, so the saves below write the full field list afresh.
                DoDeleteClassifierParams(strClassifierParams, strIdClassifier, lc.ClassifierId);
                DoDeleteClassifierParams(strClassifierSysParams, strIdClassifier, lc.ClassifierId);

                var numberedFields = fields.Number(1);

                // The fields are split by the sign of idParamDef: positive ids go to the parameter
                // table here, negative ids to the system-parameter table in the next call.
                DoSaveClassifierParams(bFileMode,
                    strClassifierParams, strIdClassifier, 
                    numberedFields.Where(f => f.Item.idParamDef.IsPositive()),
                    lc.ClassifierId);

                DoSaveClassifierParams(bFileMode,
                    strClassifierSysParams, strIdClassifier, 
                    numberedFields.Where(f => f.Item.idParamDef.IsNegative()),
                    lc.ClassifierId);

                string strSqlText = string.Format("update {0} set Name=? where {1}={2}", strClassifiers, strIdClassifier, lc.ClassifierId);
             
                using (DbCommandInfo cmd = CreateDbCommand(strSqlText, true, "p_name", strName))
                    cmd.ExecuteNonQuery();

                // The fields are reloaded after the saves and inside the transaction, so the
                // reload reads the rows just written.
                lc.ReloadFields(this);

                // Reindexing comes last, once name and parameters are stored, through the
                // procedure the caller picked for this mode.
                indexFolders(SP(0), lc.ClassifierId);

                CommitTransaction();
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
            }
        }

        public void UpdateClassifier(CLibClassifier lc, string strName, IEnumerable<ClassifierParamInfo> parms)
        {
            // File-mode classifiers live in their own set of tables and use their own index
            // procedure, so only the names and the indexer differ between the two branches.
            if (lc.IsFileMode)
            {
                // сохраняем сделанные изменения
                // бегаем по fields и добавляем каждый параметр

                DoUpdateClassifier(lc.IsFileMode, "FileClassifiers", "idFileClassifier", "FileClassifierParams", "FileClassifierSysParams",
                    (sp, cls) => sp.spIndexFileClassifier(idClassifier: cls),
                    lc, strName, parms);
            }
            else
            {
                DoUpdateClassifier(lc.IsFileMode, "Classifiers", "idClassifier", "ClassifierParams", "ClassifierSysParams",
                    (sp, cls) => sp.spIndexClassifier(idClassifier:cls),
                    lc, strName, parms);
            }
        }

        private void IndexClassifier(int idClassifier)
        {
            SP(0).spIndexClassifier(idClassifier: idClassifier);
        }

        public static MemoryStream ReadIntoMemoryStream(IDataRecord reader, int nField)
        {
            MemoryStream ms = new MemoryStream(256);

            ReadIntoStream(reader, nField, ms);

            return ms;
        }

        /// <summary>
        /// Copies the field in 256-byte chunks until a read returns less than a full buffer. For
        /// example, a 600-byte field reads 256, 256, then 88, and writes the 88 after the loop. A
        /// field of exactly 512 bytes ends with a read of 0 and a write of 0 bytes. A null field
        /// writes nothing.
        /// </summary>
        public static void ReadIntoStream(IDataRecord reader, int nField, Stream ms)
        {
            const int BUFFER_SIZE = 256;

            byte[] buffer = new byte[BUFFER_SIZE];

            long retval = 0L;
            int startIndex = 0;

            if (!reader.IsDBNull(nField))
            {
                retval = reader.GetBytes(nField, startIndex, buffer, 0, BUFFER_SIZE);

                while (retval == BUFFER_SIZE)
                {
                    ms.Write(buffer, 0, BUFFER_SIZE);
                    startIndex += BUFFER_SIZE;

                    retval = reader.GetBytes(nField, startIndex, buffer, 0, BUFFER_SIZE);
                }

                ms.Write(buffer, 0, (int)retval);
            }

            ms.Flush();
            // The position is rewound so the caller can read the stream from its start.
            ms.Position = 0;
        }

        protected Image LoadImage(IDataRecord reader, int nField)
        {
            // The stream is left open because the returned image keeps reading from it.
            MemoryStream ms = ReadIntoMemoryStream(reader, nField);
            {
                try
                {
                    // A null or non-image field gives an empty or unreadable stream, so FromStream
                    // throws and the method returns null.
                    return Image.FromStream(ms);
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        public int GetImageIndexByCategoryId(int nCatID)
        {
            try
            {
                // Any failure finding the category, or its icon, gives index 0.
                return GetImageIndexByIconId(mCatListById[nCatID].idIcon);
            }
            catch (Exception e)
            {
                return 0;                
            }
        }

        public int GetImageIndexByIconId(int p)
        {
            try
            {
                // Non-positive ids and ids missing from mImagesIndex map to index 0.
                if (p > 0 && mImagesIndex.ContainsKey(p))
                {
                    return mImagesIndex[p].nIdx;
                }
                else
                    return 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts other rows whose trimmed field equals the trimmed value. With bIgnoreCase both
        /// sides are upper-cased, so "Gear " clashes with "gear". The row with nPrimaryKey itself
        /// is excluded, so keeping an item's own name passes. Single quotes in the value are
        /// doubled so it stays one SQL literal.
        /// </summary>
        protected bool IsUnique(string strTable, string strPrimaryKey, string strField, int nPrimaryKey, string strValue, bool bIgnoreCase = false)
        {
            int count = LightweightDataAccess.DataExtensions.ScalarInt((
                "SELECT COUNT(*) FROM {0} " +
                "WHERE ({5}(LTRIM(RTRIM({1}))) = {5}(LTRIM(RTRIM('{2}')))) " +
                "AND ({3} <> {4})").With(strTable, strField, strValue.Replace("'", "''"), strPrimaryKey, nPrimaryKey,
                bIgnoreCase ? "UPPER" : string.Empty),
                strCmd => (mTransaction != null) ? mTransaction.Command(strCmd) : mConnection.Command(strCmd));

            if (count == 0)
                return true;
            else
                return false;
        }
        
        public void ReplaceImage(int nID, string strPath, bool bSmall)
        {
            try
            {
                BeginTransaction();

                // When the file cannot be read, UploadImage returns without updating and the error
                // has already been reported, so the commit then commits nothing.
                UploadImage(nID, strPath, bSmall);

                CommitTransaction();
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
            }
        }
        
        /// <summary>
        /// Both sizes are prepared before any update, so if either conversion fails the icon row is
        /// left unchanged.
        /// </summary>
        protected void UploadIcon(int nID, string strPath)
        {
            byte[] small = GetImageData(strPath, true);

            if (small == null)
                return;

            byte[] large = GetImageData(strPath, false);

            if (large == null)
                return;

            string strSQLText = @"update Icons set ImageSmall = ?, ImageLarge = ? where idIcon = ?";

            ExecuteDbCommand(strSQLText, true, "p_imageSmall", small, "p_imageLarge", large, "p_nID", nID);
        }

        protected void UploadImage(int nID, string strPath, bool bSmall)
        {
            byte[] image = GetImageData(strPath, bSmall);

            if (image == null)
                return;

            UploadImage(nID, image, bSmall);
        }

        protected void UploadImage(int nID, byte[] image, bool bSmall)
        {
            // bSmall picks which of the two image columns receives the bytes.
            string strSQLText = @"update Icons set " + (bSmall ? "ImageSmall" : "ImageLarge") + " = ? where idIcon = ?";

            ExecuteDbCommand(strSQLText, true, "p_image", image, "p_nID", nID);
        }
        /// <summary>
        /// Walks every pixel and sets those equal to transColor to Color.Transparent, working in
        /// place on the given bitmap.
        /// </summary>
        protected void ReplaceTransparentColor(ref Bitmap bmp, Color transColor)
        {
            try
            {
                int imageWidth = bmp.Width;
                int imageHeight = bmp.Height;

                for (int xPixel = 0; xPixel < imageWidth; xPixel++)
                {
                    for (int yPixel = 0; yPixel < imageHeight; yPixel++)
                    {
                        if (bmp.GetPixel(xPixel, yPixel) == transColor)
                            bmp.SetPixel(xPixel, yPixel, Color.Transparent);
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }

        protected byte[] GetImageData(string strPath, bool bSmall)
        {
            try
            {
                // The extension is taken from the last four characters, case-insensitively. A path
                // shorter than four characters throws here, and the catch reports it and returns
                // null.
                if (strPath.Substring(strPath.Length - 4).ToLower() == ".ico")
                {
                    Size sz;

                    // The small icon uses ID_TYPE_CALCULATED for both sides and the large one uses
                    // 32 by 32. The Icon constructor then loads the image in the file that best
                    // fits that size.
                    if (bSmall)
                        sz = new Size(ID_TYPE_CALCULATED, ID_TYPE_CALCULATED);
                    else
                        sz = new Size(32, 32);

                    Icon ico = new Icon(strPath, sz);
                    Bitmap bmp = ico.ToBitmap();
                    ico.Dispose();

                    // Fully transparent black pixels from the icon are replaced with
                    // Color.Transparent before saving.
                    ReplaceTransparentColor(ref bmp, Color.FromArgb(0, 0, 0, 0));

                    return GetBmpBytes(bmp);
                }
                else
                    using (Image img = Image.FromFile(strPath))
                    {
                        // Non-icon files are not resized, so a size mismatch throws a warning,
                        // which the catch reports before returning null.
                        if (bSmall)
                        {
                            if (img.Size.Width != ID_TYPE_CALCULATED || img.Size.Height != ID_TYPE_CALCULATED)
                                throw new CLWarningException(Common.Lang.Get("RAZMER", "Размер рисунка должен быть 16 x 16 точек."));
                        }
                        else
                        {
                            if (img.Size.Width != 32 || img.Size.Height != 32)
                                throw new CLWarningException(Common.Lang.Get("RAZMER_RISUNKA", "Размер рисунка должен быть 32 x 32 точек."));
                        }

                        //Get a bitmap.
                        if (img is System.Drawing.Bitmap)
                        {
                            Bitmap bmp1 = (Bitmap)img;
                            // A corner pixel's color is taken as the background and turned
                            // transparent. bmp1 is the same object as img, so the bytes saved
                            // below include that change.
                            Color transColor = bmp1.GetPixel(bmp1.Height - 1, bmp1.Width - 1);

                            ReplaceTransparentColor(ref bmp1, transColor);
                            
                            return GetBmpBytes(img);
                        }
                    
                        return GetBmpBytes(img);
                    }
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return null;
            }
        }

        /// <summary>
        /// The image is always stored as BMP, whatever the format of the source file.
        /// </summary>
        static byte[] GetBmpBytes(Image bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Bmp);
                byte[] result = ms.ToArray();
                ms.Close();

                return result;
            }
        }

        private static ImageCodecInfo GetEncoder(ImageFormat imageFormat)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == imageFormat.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        public bool CanEraseImage(int nImage)
        {
            // An icon may be erased only when no ObjectCategories row refers to it.
            return (long)CurrentDbContext.Table(DataExtensions.DefaultTimeout).ObjectCategories.Count().Where(idIcon: nImage).Go() == 0;
        }

        public bool RenameImage(int nImage, string strNewName)
        {
            if (string.IsNullOrWhiteSpace(strNewName))
            {
                ReportUserError(Common.Lang.Get("IMYA_ZNACHKA", "Имя значка не должно быть пустым."));
                return false;
            }

            // The uniqueness check is case-sensitive and ignores the icon's own row, so renaming
            // an icon to its current name is allowed.
            if (!IsUnique("Icons", "idIcon","Name", nImage, strNewName, false))
            {
                ReportUserError(Common.Lang.Get("IMYA_ZNACHKA_DOLZHNO", "Имя значка должно быть уникальным."));
                return false;
            }

            // Returns the outcome of the transaction that updates the Name column.
            return doTrans(txn => txn.Table(DataExtensions.DefaultTimeout).Icons.Update(Name: strNewName).Where(idIcon: nImage));
        }

        public void DeleteImage(int nImage)
        {
            doTrans(txn => txn.Table(DataExtensions.DefaultTimeout).Icons.Delete(idIcon: nImage));
        }

        public int GetImageIdByName(string strName)
        {
            // The text carries two marked variants of the same existence check: read as plain SQL,
            // the first is live and the one marked pg sits inside a block comment. The lookup
            // returns 0 when no icon name matches, ignoring case. Otherwise a second query fetches
            // the id.
            if (SelectSingleLong(@"--/*ms
IF EXISTS (select idIcon from Icons where UPPER(Name)=UPPER(?)) select 1 else select 0
--*/
/*pg
select case when exists (select idIcon from Icons where UPPER(Name)=UPPER(?)) then 1 else 0 end
--*/", strName) == 0)
                return 0;
            else
                return (int)SelectSingleLong("select idIcon from Icons where UPPER(Name)=UPPER(?)", strName);
        }
    }
}
