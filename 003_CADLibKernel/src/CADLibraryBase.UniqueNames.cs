using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Common;
using CADLib;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using CADLibKernel;
using System.IO;
using Dependency;
using System.Security;
using Ionic.Zip;
using System.Drawing;
using System.ComponentModel.Design;
using LightweightDataAccess;
using NExtensions;
using FLib;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Implementation of IObjectTreeQuery

        /// <summary>
        /// Возвращает список всех типов связей (не только сульт) для дочерних и подчиненных объектов для указанного объекта
        /// </summary>
        /// <param name="nKeyObjectId">ID объекта</param>
        /// <param name="bIncludeWholeHierarchy">false - только для указанного объекта, 
        /// true - для всех объектов иерархии, начиная с указанного объекта</param>
        /// <returns>Множество всех типов связей</returns>
        public SortedSet<ObjectRelationType> GetLinkedObjectLinksTypes(int nKeyObjectId, bool bIncludeWholeHierarchy = false)
        {
            if (IsConnected == false) return null;

            try
            {
                // Both queries add to one SortedSet, so a relation type found in both directions
                // appears only once. The ordering comes from the comparison that
                // ObjectRelationType provides.
                var types = new SortedSet<ObjectRelationType>();
                (bIncludeWholeHierarchy
                    ? "select C.idRelationType,C.Name,C.Caption,C.LinkType1,C.LinkType2,C.idIcon from ObjectsRelationTypes C where C.idRelationType in (select distinct idRelType from ObjectsRelations ORel inner join spGetObjectHierarchyEx({0}, NULL) OH on OH.idObject=ORel.idObject1)"
                    : "select C.idRelationType,C.Name,C.Caption,C.LinkType1,C.LinkType2,C.idIcon from ObjectsRelationTypes C where C.idRelationType in (select distinct idRelType from ObjectsRelations O where idObject1={0})")
                .Fmt(nKeyObjectId)
                .ToDynamicEnumerable(CurrentDbContext).Select(row => new ObjectRelationType(row))
                .EachF(types.Add);

                (bIncludeWholeHierarchy
                    ? "select C.idRelationType,C.Name,C.Caption,C.LinkType1,C.LinkType2,C.idIcon from ObjectsRelationTypes C where C.idRelationType in (select distinct idRelType from ObjectsRelations ORel inner join spGetObjectHierarchyEx({0}, NULL) OH on OH.idObject=ORel.idObject2)"
                    : "select C.idRelationType,C.Name,C.Caption,C.LinkType1,C.LinkType2,C.idIcon from ObjectsRelationTypes C where C.idRelationType in (select distinct idRelType from ObjectsRelations O where idObject2={0})")
                .Fmt(nKeyObjectId)
                .ToDynamicEnumerable(CurrentDbContext).Select(row => new ObjectRelationType(row))
                .EachF(types.Add);

                return types;
            }
            catch (Exception ex)
            {
                // Any error is reported and null is returned, the same as when not connected.
                // Callers must handle null, not an empty set.
                ReportError(ex);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Возвращает имя иконки по ее id в базе.
        /// </summary>
        /// <param name="nIcon">id иконки</param>
        /// <returns>Имя иконки</returns>
        public string GetIconName(int nIcon)
        {
            ImageInfo imgInfo;
            // An unknown icon id gives an empty string, not null.
            if (!mImagesIndex.TryGetValue(nIcon, out imgInfo))
                return string.Empty;

            return imgInfo.mName;
        }

        /// <summary>
        /// Добавление новой категории объектов.
        /// </summary>
        /// <param name="strName">Системное имя категории</param>
        /// <param name="strCaption">Отображаемое имя категории</param>
        /// <returns>id созданной категории или 0 в случае ошибки</returns>
        public int CreateCategory(string strName, string strCaption)
        {
            // The id is reserved before the insert. If the insert fails, 0 is returned and the
            // reserved id goes unused.
            int nID = GetNewID("ObjectCategories", 1);
            return CreateCategory(nID, strName, strCaption);
        }

        /// <summary>
        /// Добавление новой категории объектов
        /// </summary>
        /// <param name="strName">Системное имя категории</param>
        /// <param name="strCaption">Отображаемое имя категории</param>
        /// <param name="idIcon">id иконки</param>
        /// <param name="calcState">Состояние имени категории</param>
        /// <param name="strFormula">Формула для генерации имени объекта этой категории</param>
        /// <returns>id вновь созданной категории или 0 в случае неудачи</returns>
        protected int DoCreateCategory(string strName, string strCaption, int idIcon, short calcState, string strFormula)
        {
            int nID = GetNewID("ObjectCategories", 1);
            // An icon id of 0 or below is stored as NULL. This method works outside doTrans and
            // lets exceptions reach the caller, unlike the overload taking nID.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).ObjectCategories
                .Insert(idObjectCategory: nID, Name: strName, Caption: strCaption,
                idIcon: idIcon > 0 ? (object)idIcon : null, IsNameCalculated: calcState, NameFormula: strFormula)
                ;

            return nID;

        }

        /// <summary>
        /// Добавление новой категории объектов с указанным id.
        /// </summary>
        /// <param name="nID">Идентификатор категории</param>
        /// <param name="strName">Системное имя категории</param>
        /// <param name="strCaption">Отображаемое имя категории</param>
        /// <returns>id созданной категории или 0 в случае ошибки</returns>
        protected int CreateCategory(int nID, string strName, string strCaption)
        {
            if (!doTrans(txn => txn.Table(DataExtensions.DefaultTimeout).ObjectCategories.Insert(idObjectCategory: nID,
                                            Name: strName, Caption: strCaption)))
                return 0;

            return nID;
        }

        public CLibCategoryInfo CreateCategory()
        {
            int CategoryId = GetNewID("ObjectCategories", 1);

            // проверим что сгенерированный Sys Name и Caption являются уникальными
            string SysName = GetUniqueCatName(CategoryId, "Name", "cat");
            // Names and captions are numbered on their own, so the suffix on the caption may
            // differ from the suffix on the system name and from CategoryId.
            string Caption = GetUniqueCatName(CategoryId, "Caption", Lang.Get("NOVAYA", "Новая категория"));

            // CreateCategory returns 0 when its transaction fails. That case returns null before
            // the caches below are touched.
            CategoryId = CreateCategory(CategoryId, SysName, Caption);
            if (CategoryId <= 0)
                return null;

            // Create category object
            CLibCategoryInfo NewCategory = new CLibCategoryInfo();
            NewCategory.idCategory = CategoryId;
            NewCategory.mSysName = SysName;
            NewCategory.mCaption = Caption;

            //	Добавим элемент в списки
            mCatListById.Add(CategoryId, NewCategory);
            // This lookup is keyed by caption, not by system name.
            mCatListByName.Add(NewCategory.mCaption, NewCategory);

            return (NewCategory);
        }

        /// <summary>
        /// Генерация уникального имени для сущности библиотеки.
        /// </summary>
        /// <param name="strTable">Имя таблицы</param>
        /// <param name="strField">Имя поля в таблице</param>
        /// <param name="nID">Идентификатор</param>
        /// <param name="strPrefix">Префикс имени, по которому выбираются строки</param>
        /// <returns>Уникальное имя</returns>
        protected string GetUniqueName(string strTable, string strField, int nID, string strPrefix)
        {
            string strName = "";
            // Names are compared as strings, so max() is lexicographic: "GRP9" sorts above "GRP12"
            // and yields 10, not 13. The loop below then steps up until a name is free.
            using (DbCommandInfo SelectCommand = CreateDbCommand("select max(" + strField + ") from " + strTable + " where " +
                strField + " like ?", true, "Prefix", strPrefix + "%"))
            {
                object objValue = SelectCommand.ExecuteScalar();
                // Null or DBNull means no row starts with the prefix, so the search begins at the
                // given nID.
                if (objValue != null && objValue != DBNull.Value)
                {
                    try
                    {
                        // Takes the digits after the prefix from the largest matching value and
                        // adds one. With prefix "GRP" and max "GRP12" this gives 13. Any value
                        // whose tail is not a number throws, and the catch keeps the incoming nID.
                        int nNewID = Convert.ToInt32(objValue.ToString().Substring(strPrefix.Length)) + 1;
                        if (nNewID > nID)
                            nID = nNewID;
                    }
                    catch (Exception)
                    {
                        // error - do nothing
                    }
                }
            }

            // проверим что имя действительно уникально
            using (DbCommandInfo CheckName = CreateDbCommand("select count(*) from " + strTable + " where " +
                    strField + " = ?", true, "Name", string.Empty))
            {
                int nCount = 0;
                // Loops until count(*) is zero. The command is built once and only its parameter
                // value changes on each pass.
                do
                {
                    // Every candidate name is the prefix followed by the number with no separator.
                    // Prefixes that end in a space or underscore keep their own separator.
                    strName = strPrefix + nID.ToString();
                    CheckName.Command.Parameters[0].Value = strName;
                    nCount = Convert.ToInt32(CheckName.ExecuteScalar());
                    // nID moves on by 10, not 1, after every check, including the last. The
                    // returned name is built before the step, so the final increment is discarded.
                    nID += 10;
                }
                while (nCount > 0);
            }

            return strName;
        }

        public string GetUniqueFileCategoryName()
        {
            return GetUniqueName("FileCategories", "SysName", 1, "FILECAT_");
        }

        public string GetUniqueFileCategoryCaption()
        {
            return GetUniqueName("FileCategories", "Caption", 1, Lang.Get("KATEGORIYA_", "Категория_"));
        }

        public string GetUniqueGroupName()
        {
            return GetUniqueName("SysGroups", "SysName", 1, "GRP");
        }

        public string GetUniqueGroupCaption()
        {
            return GetUniqueName("SysGroups", "Caption", 1, Lang.Get("GRUPPA",  "Группа "));
        }

        public string GetUniqueRoleName()
        {
            return GetUniqueName("SysRoles", "Name", 1, "ROLE");
        }

        public string GetUniqueRoleCaption()
        {
            return GetUniqueName("SysRoles", "Caption", 1, Lang.Get("ROL",  "Роль"));
        }

        public string GetUniqueAppName()
        {
            return GetUniqueName("Applications", "Name", 1, "APP");
        }

        public string GetUniqueAppCaption()
        {
            return GetUniqueName("Applications", "Caption", 1, Lang.Get("PRILOZHENIE", "Приложение "));
        }

        public string GetUniqueDirName(string strBase)
        {
            return GetUniqueName("Directories", "SysName", 1, strBase);
        }

        public string GetUniqueFileDirName(string strBase)
        {
            return GetUniqueName("FileDirectories", "SysName", 1, strBase);
        }

        public string GetUniqueParamTableName()
        {
            return GetUniqueName("ParamTables", "TableName", 1, "PARAM_TABLE_");
        }

        public string GetUniqueParamTableCaption()
        {
            return GetUniqueName("ParamTables", "TableDescription", 1, Lang.Get("TABLICA", "Таблица параметров "));
        }

        /// <summary>
        /// Генерация уникальных имен для элементов классификатора.
        /// </summary>
        /// <param name="nID">ID</param>
        /// <param name="strField">Системное имя/отображаемое имя</param>
        /// <param name="strPrefix">Префикс имени, по которому выбираются строки</param>
        /// <returns>Уникальное имя</returns>
        protected string GetUniqueCatName(int nID, string strField, string strPrefix)
        {
            return GetUniqueName("ObjectCategories", strField, nID, strPrefix);
        }

        public Dictionary<string, CLibParamCategoryInfo> GetParamCategoriesList()
        {
            try
            {
                // The dictionary keys are upper-cased names, so lookups must upper-case too. Two
                // names that differ only in case make ToDictionary throw, and the catch then
                // returns an empty dictionary.
                return CurrentDbContext.QuerySet(db => db.ParamCategory.OrderBy(Name: true), row => new CLibParamCategoryInfo(row.Name)
                {
                    idCategoryOrder = row.CategoryOrder, idParamOrder = 0
                },
                    rows => rows.ToDictionary(info => info.mstrName.ToUpper()), null);
            }
            catch (Exception ex)
            {
                ReportError(ex);
                // On error this returns a shared empty instance, which callers should not modify.
                return Empty<string, CLibParamCategoryInfo>.Dict;
            }
        }

        static string makeInList(IEnumerable<string> values)
        {
            // Each value has its single quotes doubled, is upper-cased and wrapped in quotes, so
            // it can go in an IN list matched against UPPER(I.Name).
            return values.Select(v => v.Replace("'", "''").ToUpper().Quote('\'')).JoinWithComma(true);
        }

        /// <summary>
        /// Получить иконки объектов из БД.
        /// </summary>
        /// <param name="icoList">
        /// список обязательных иконок. Они помечаются как использованные.
        /// Если null - выбрать все
        /// </param>
        /// <returns>Массив иконок с именами, размером и собственно картинками</returns>
        public List<IconData> GetIcons(string[] icoList = null)
        {
            try
            {
                // A null icoList returns every icon. An empty array produces "in (  )", whose
                // outcome is left to the database.
                return ("select I.Name, I.ImageSmall, I.ImageLarge from Icons I" +
                    (icoList != null ?
                    " where UPPER(I.Name) in ( {0} )".Fmt(makeInList(icoList)) : string.Empty))
                    .ToEnumerable(Command, row => new IconData(row.GetString(0)) { ImageSmall = ReadImageBytes((IDataReader)row, 1), ImageLarge = ReadImageBytes((IDataReader)row, 2) }).ToList();
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return Empty<IconData>.List;
            }
        }

        /// <summary>
        /// Get icon data for specified icon ID.
        /// </summary>
        public IconData GetIcon(int nIconId)
        {
            // Returns null when no icon has this id. Errors are not caught here, unlike in
            // GetIcons.
            return
                ("select Name, ImageSmall, ImageLarge from Icons where idIcon = ?")
                .ToEnumerable(Command, row => new IconData(row.GetString(0)) { ImageSmall = ReadImageBytes((IDataReader)row, 1), ImageLarge = ReadImageBytes((IDataReader)row, 2) }, new object[] { "@idIcon", nIconId })
                .FirstOrDefault();
        }

        public static byte[] ReadImageBytes(IDataReader reader, int nCol)
        {
            // A NULL column gives null rather than an empty array.
            if (reader.IsDBNull(nCol))
                return null;

            using (var memstream = ReadIntoMemoryStream(reader, nCol))
                return memstream.ToArray();
        }

        public static Image ReadImage(DbDataReader reader, int nCol)
        {
            if (reader.IsDBNull(nCol))
                return null;

            MemoryStream memstream = ReadIntoMemoryStream(reader, nCol);
            {
                // The stream is left open, as the Image from Image.FromStream needs it for
                // as long as the Image stays in use.
                return Image.FromStream(memstream);
            }
        }

        /// <summary>
        /// Получить описания параметров объектов из БД.
        /// </summary>
        /// <returns>Массив с описаниями свойств объектов в библиотеке</returns>
        public List<CLibParamDefInfo> GetParamDefs()
        {
            try
            {
                return GetParamDefs(CurrentDbContext);
            }
            catch (Exception ex)
            {
                // The transaction is rolled back before the error is reported, so the caller gets
                // an empty list and no open transaction is left behind.
                RollbackTransaction();
                ReportError(ex);
                return Empty<CLibParamDefInfo>.List;
            }
        }
    }
}
