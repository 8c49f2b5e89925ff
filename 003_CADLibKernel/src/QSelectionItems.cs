/*
 * Defines the catalog-tree items of the user section and a measurement record loaded from a data
 * row. Each filter item sets a display name, an id and a CoreFilter SQL fragment that continues a
 * query on objects aliased O. Fragments that begin with a comma add a second table to that query's
 * FROM list and join it in the WHERE clause. Every filter keeps only top-level objects, those with
 * a null idParentObject, and none of these items can be expanded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace CADLibKernel
{
    public class CLibUserFilterItem : CLibCatalogFilterItem
    {
	    public CLibUserFilterItem()
        { }

        //конструктор для секции ПОЛЬЗОВАТЕЛЬ        
	    public CLibUserFilterItem(dynamic row)
        {
            nCatID = row.idSysUser;
            mStrName = row.Name;
            initialize();
        }

        public CLibUserFilterItem(DbDataReader reader)
        {
            // Expects the reader's first column to hold the user id as an int and its second
            // column the name as a string.
            nCatID = reader.GetInt32(0);
            mStrName = reader.GetString(1);
            initialize();
        }

        private void initialize()
        {
            // The user id is written into the SQL text as a number, so this filter selects that
            // user's own top-level objects.
            CoreFilter = "WHERE (O.idSysUser=" + nCatID.ToString() + " AND O.idParentObject is null)";
        }

        protected override FolderType GetFolderType()
        {
            return FolderType.ftUser;
        }

        protected override bool IsItemExpandable()
        {
            return false;
        }


    }



    //Пункт Избранное в пользовательской секции
    public class CLibUserFavoritesItem : CLibCatalogFilterItem
    {
	    public CLibUserFavoritesItem()
        { }

        public CLibUserFavoritesItem(int nUser)
	    {
            nCatID = nUser;
		    mStrName = Common.Lang.Get("IZBRANNOE", "Избранное");
            // Joins UserFavorites to the objects by idObject and keeps only the rows that the
            // given user added to favorites.
            CoreFilter = ", UserFavorites UF WHERE (O.idObject=UF.idObject) AND (UF.idSysUser=" + nCatID.ToString() + " AND O.idParentObject is null)";
	    }
        public CLibUserFavoritesItem(int nUser, CADLibraryBase mLib)
        {
            nCatID = nUser;
            mStrName = Common.Lang.Get("IZBRANNOE", "Избранное");
            // Same as the constructor above, but also drops objects whose category equals the
            // library's StructureDataCategoryId.
            CoreFilter = ", UserFavorites UF WHERE (O.idObject=UF.idObject) AND (UF.idSysUser=" + nCatID.ToString() + " AND O.idParentObject is null AND O.idObjectCategory <> " + mLib.StructureDataCategoryId.ToString() + ")";
        }

        protected override FolderType GetFolderType()
        {
            return FolderType.ftFavorites;
        }

        protected override bool IsItemExpandable()
        {
            return false;
        }


    }


    //Пункт Все пользователи в пользовательской секции
    public class CLibAllUsersItem : CLibCatalogFilterItem
    {
	    public CLibAllUsersItem(int nUser)
        {
            mStrName = Common.Lang.Get("POLZOVATELI", "Пользователи");
            // Selects other users' top-level objects: objects owned by nUser are excluded, and
            // only those with idSysStatus above 1 remain. nCatID keeps its default value here.
            CoreFilter = "WHERE (O.idSysUser <> " + nUser.ToString() + " AND O.idSysStatus > 1 AND O.idParentObject is null)";
        }

        protected override FolderType GetFolderType()
        {
            return FolderType.ftUsers;
        }

        protected override bool IsItemExpandable()
        {
            return false;
        }

    }

    //Пункт Часто используемые в пользовательской секции
    public class CLibUserMRUItem : CLibCatalogFilterItem
    {
        public CLibUserMRUItem()
        { }

        public CLibUserMRUItem(int nUser)
        {
            nCatID = nUser;
            mStrName = Common.Lang.Get("CHASTO", "Часто используемые объекты");
            // MRUObjects takes the alias UF, as UserFavorites does in the favorites filter, so the
            // WHERE part has the same shape with a different table.
            CoreFilter = ", MRUObjects UF WHERE (O.idObject=UF.idObject) AND (UF.idSysUser=" + nCatID.ToString() + " AND O.idParentObject is null)";
        }

        public CLibUserMRUItem(int nUser, CADLibraryBase mLib)
        {
            nCatID = nUser;
            mStrName = Common.Lang.Get("CHASTO", "Часто используемые объекты");
            CoreFilter = ", MRUObjects UF WHERE (O.idObject=UF.idObject) AND (UF.idSysUser=" + nCatID.ToString()
                + " AND O.idParentObject is null AND O.idObjectCategory<>" + mLib.StructureDataCategoryId.ToString()  + ")";
        }

        protected override FolderType GetFolderType()
        {
            return FolderType.ftMRU;
        }

        protected override bool IsItemExpandable()
        {
            return false;
        }

    }

    #region Пункты для ед.измерения

    public class CMeasurement
    {
        public Int32 m_nId;
        public String m_strSysName;
        public String m_strCaption;
        public List<CMeasureUnit> m_measureUnits;

        public CMeasurement()
        {
            m_nId = 0;
            m_strSysName = "";
            m_strCaption = "";
        }
        public CMeasurement(dynamic row)
        {
            Load(row);
        }

        /// <summary>
        /// A null row returns early and leaves the fields at their defaults: 0 and null strings,
        /// not the empty strings that the parameterless constructor sets.
        /// </summary>
        protected void Load(dynamic row)
        {
            if (row == null)
            {
                return;
            }
            m_nId = (int) row.idMeasurement;
            m_strSysName = (string)row.SysName;
            m_strCaption = (string)row.Caption;
        }
    }

    #endregion
}
