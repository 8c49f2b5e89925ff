using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using Common;
using Ionic.Zip;
using Npgsql;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
    /// <summary>
    /// класс, содержащий свойства и методы, которые понадобятся при работе с бд объектной модели.
    /// </summary>

    public partial class CADLibraryBase: IObjectTreeQuery
    {
        #region File Categories

        /// <summary>
        /// Обновляет категорию файлов
        /// </summary>
        /// <param name="nIdFileCategory">Refers to idFileCategory field in FileCategories table of DB</param>
        /// <param name="strSysName">Refers to SysName field in FileCategories table of DB</param>
        /// <param name="strCaption">Refers to Caption field in FileCategories table of DB</param>
        /// <param name="bUnique">Refers to Unique field in FileCategories table of DB</param>
        /// <param name="bIsAutonomous">Refers to IsAutonomous field in FileCategories table of DB</param>
        /// <param name="icon">PNG-иконка категории файлов</param>
        public bool UpdateFileCategory(int nIdFileCategory, string strSysName, string strCaption,
            bool bUnique, bool bIsAutonomous, string icon)
        {
            return this.doTrans(txn => ((LightweightDataAccess.DbContext)txn).SP().spUpdateFileCategory( 
                idFileCategory: nIdFileCategory, 
                SysName: strSysName, 
                Caption: strCaption, 
                IsUnique: bUnique,
                IsAutonomous: bIsAutonomous, 
                idIcon: icon));
        }

        #endregion File Categories

        #region File Types

        /// <summary>
        /// Удаляет непривязанные файлы
        /// </summary>
        public bool RemoveUnusedFiles()
        {
            return this.doTrans(_ => { this.DoRemoveUnusedFiles(); });
        }

        /// <summary>
        /// Удаляет непривязанные файлы
        /// </summary>
        private void DoRemoveUnusedFiles()
        {
            this.SP().spFilesClean();
        }

        /// <summary>
        /// Проверяет расширение файла на допустимость. Не должно начинаться с точки.
        /// </summary>
        /// <param name="strExt"></param>
        /// <exception cref="System.Exception"></exception>
        private void validateFileExtension(string strExt)
        {
            if (strExt.StartsWith("."))
                throw (new System.Exception("Расширение не может начинаться с точки."));
        }

        /// <summary>
        /// Обновление расширения типа файла
        /// </summary>
        /// <param name="nIdExt">Refers to idFileType field in FileTypes table of DB</param>
        /// <param name="strExt">Refers to Extension field in FileTypes table of DB</param>

        public bool UpdateFileExtension(int nIdExt, 
            string strExt)
        {
            return this.doTrans(txn =>
            {
                this.validateFileExtension(strExt);
                // The current row nIdExt is passed so that keeping its own extension does not
                // count as a duplicate.
                if (this.IsUnique("FileTypes", "idFileType", "Extension", nIdExt, strExt, true) == false)
                    throw new System.Exception(Lang.Get("RASSHIRENIE", "Расширение должно быть уникальным."));
                this.CurrentDbContext.Table().FileTypes.Update(Extension: strExt).Where(idFileType: nIdExt);
            });
        }

        public bool CanDeleteFileType(int nIdFileType)
        {
            try
            {
                var db = this.CurrentDbContext;

                // Limit 1 stops the query at the first file of this type; any returned row means
                // the type is still in use.
                if (db.QuerySingleOrDefault<int?>(tables => tables.Files.Where(idFileType: nIdFileType),
                    row => (int?)row.idFileType,
                    new LightweightDataAccess.QueryOptions {Limit = FLib.opt.to_opt(1)}).HasValue)
                    throw new System.Exception(Lang.Get("NEVOZMOZHNO_UDALIT_TIP", 
                        "Невозможно удалить тип файла, так как в базе есть файлы этого типа."));
                return true;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }

        public bool DeleteFileType(int nIdFileType)
        {
            try
            {
                BeginTransaction();
                CurrentDbContext.Table().FileTypes.Delete(idFileType: nIdFileType);
                CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                // Rollback runs on any failure after BeginTransaction, including a failed commit.
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// Создает тип файлов
        /// </summary>
        /// <param name="strExt">Refers to Extension field in FileTypes table of DB</param>
        /// <param name="strCaption">Refers to Caption field in FileTypes table of DB</param>
        /// <returns>-1 в случае ошибки, или idFileType нового типа в случае успеха</returns>

        public int CreateFileType(ref string strExt, string strCaption)
        {
            int nIdExt = -1;
            // A local copy is used because a ref parameter cannot be captured inside the lambda
            // passed to doTrans.
            string ext = strExt;
            if (doTrans(txn =>
            {
                this.validateFileExtension(ext);
                // An empty extension is replaced by a generated unique name with the "EX" prefix;
                // a leading dot is still rejected first, so only a truly empty string gets a
                // generated name.
                if (ext.Length == 0)
                    ext = GetUniqueName("FileTypes", "Extension", 1, "EX");
                // Zero is passed as the row id because the new type has no row yet, so every
                // existing extension counts against uniqueness.
                if (this.IsUnique("FileTypes", "idFileType", "Extension", 0, ext, true) == false)
                    throw new System.Exception(Lang.Get("RASSHIRENIE", "Расширение должно быть уникальным."));
                nIdExt = GetNewID("FileTypes", 1);
                ((LightweightDataAccess.DbContext)txn).Table().FileTypes.Insert(idFileType: nIdExt, Extension: ext, Caption: strCaption);
            }))
            {
                // The generated or validated extension is written back to the caller only when the
                // transaction succeeds; on failure strExt keeps its original value and -1 is
                // returned.
                strExt = ext;
                return nIdExt;
            }
            return -1;
        }

        private int GetBinFileType()
        {
            if (m_nBinFileTypeId > 0)
                return m_nBinFileTypeId;
            string strExt = "BIN";
            m_nBinFileTypeId = CreateFileType(ref strExt, "Бинарный файл");
            // A failed creation is cached as 0, and since only values above 0 skip creation, the
            // next call tries to create the type again.
            if (m_nBinFileTypeId < 0)
                m_nBinFileTypeId = 0;
            return m_nBinFileTypeId;
        }

        /// <summary>
        /// Shares the cached id field with GetXMLFileType, so whichever runs first fixes the
        /// caption of the "XML" type; a later call returns that same id.
        /// </summary>
        private int GetObjectTemplateFileType()
        {
            if (m_nXMLFileTypeId > 0)
                return m_nXMLFileTypeId;
            string strExt = "XML";
            m_nXMLFileTypeId = CreateFileType(ref strExt, "Шаблон проверки");
            if (m_nXMLFileTypeId < 0)
                m_nXMLFileTypeId = 0;
            return m_nXMLFileTypeId;
        }

        private int GetXMLFileType()
        {
            if (m_nXMLFileTypeId > 0)
                return m_nXMLFileTypeId;
            string strExt = "XML";
            m_nXMLFileTypeId = CreateFileType(ref strExt, "Файл XML");
            if (m_nXMLFileTypeId < 0)
                m_nXMLFileTypeId = 0;
            return m_nXMLFileTypeId;
        }

        /// <summary>
        /// Обновление описания типа файла
        /// </summary>
        /// <param name="nIdExt">Refers to idFileType field in FileTypes table of DB</param>
        /// <param name="strCaption">Refers to Caption field in FileTypes table of DB</param>
        /// <returns>Возвращает true в случае успеха</returns>

        public bool UpdateFileExtensionDesc(int nIdExt, string strCaption)
        {
            return this.doTrans(txn => ((LightweightDataAccess.DbContext)txn).Table().FileTypes.Update(Caption: strCaption).Where(idFileType: nIdExt));
        }
        
        public Dictionary<SyleVik.EDbInfo, object> LoadDbInfo()
        {
            // Property names are upper-cased so the enum lookup below matches regardless of the
            // case stored in DbInfo, and DBNull is turned into null. Two names that differ only in
            // case would give a duplicate key and make ToDictionary throw.
            Dictionary<string, object> dbInfoDict = "SELECT DBPROPERTY, DBPROPValue FROM DbInfo"
                .ToEnumerable(this.Command, prop => 
                    (prop.GetString(0).ToUpperInvariant()).ToKeyValuePair(prop.GetValue(1)))
                .ToDictionary(
                    prop => prop.Key, 
                    prop => prop.Value == DBNull.Value ? null : prop.Value);

            Dictionary<SyleVik.EDbInfo, object> DbInfo = new Dictionary<SyleVik.EDbInfo, object>();

            // Walks the enum names rather than the table rows, so rows with no matching enum
            // member are dropped and members with no row are absent from the result.
            foreach (string p in Enum.GetNames(typeof(SyleVik.EDbInfo)).Select(p => p.ToUpperInvariant()))
            {
                SyleVik.EDbInfo cp;
                object val;
                // Parsing ignores case, so the upper-cased name still maps back to its enum
                // member.
                if (dbInfoDict.TryGetValue(p, out val) && Enum.TryParse(p, true, out cp))
                {
                    DbInfo.Add(cp, val);
                }
            }

            return DbInfo;
        }

        public string GetDbProperty(string strProp, bool bReloadProperties = false)
        {
            return this.GetDbPropertyDefault(strProp, null, bReloadProperties);
        }

        /// <summary>
        /// strDefaultValue is returned only when the property is absent; a property that is present
        /// is returned as stored, even when empty.
        /// </summary>
        public string GetDbPropertyDefault(string strProp, string strDefaultValue, bool bReloadProperties = false)
        {
            string sProp;
            Dictionary<string, string> props = this.GetDbProperties(bReloadProperties);
            if (props.TryGetValue(strProp, out sProp))
                return sProp;

            return strDefaultValue;
        }

        #endregion File Types
    }
}
