/*
 * Represents one catalog folder of a library as a node. The node carries an SQL condition
 * fragment, its folder id, a directory link, flags, a result set type and a link to its parent
 * node. GetFullFilter joins the stored condition with the main table's root condition when
 * RootFilter is set, and Equals, FullFilterInfo and ContainsObjectCategoryFilter all work on that
 * combined text. Child folders come from the Folders or FileFolders table: GetSubfolders lists
 * their names, while GetFilterFolder looks one up by name and builds a node from the row, routing
 * two system folder names to their own hierarchy folder types. Most members are virtual, so
 * derived folder kinds can change the filter, type, expandability and subfolder handling.
 */
using SyleVik;
using FLib;
using LightweightDataAccess;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace CADLibKernel
{
    public class CLibCatalogFilterItem
    {
        public int nCatID;
        public int nUserFilter;
        public int nDirectory;
        public eFolderFlags nFlags;
        public string mStrName;
        /// <summary>
        /// SQL condition text for this folder. An empty string and a bare WHERE both count as no
        /// condition, as IsFilterEmpty decides.
        /// </summary>
        private string mCoreFilter;
        public int idObject;
        public virtual IsLinkedObjectParam IsLinkedObjectParam { get { return IsLinkedObjectParam.False; } }
        public CLibCatalogFilterItem Parent { get; protected set; }
        /// <summary>
        /// Values handed out by GetPathValues, which GetPathParameters turns into p0, p1, … pairs.
        /// When null, an empty sequence is returned instead.
        /// </summary>
        public object[] ParentParamsValues;

        public string CoreFilter
        {
            get { return mCoreFilter; }
            set { mCoreFilter = value; }
        }
        /// <summary>
        /// Base folders keep their filter as constructed; a derived folder may rebuild CoreFilter
        /// here from the library.
        /// </summary>
        public virtual void UpdateFilter(CADLibraryBase lib)
        {
            
        }
        private EResultSetType resultSetType;
        public EResultSetType ResultSetType { get { return resultSetType; } set { resultSetType = value;} }
        public bool IsRecursive {
            get
            {
                // Only rsMainWithSubs counts as recursive; every other value, including the
                // default, does not.
                return ResultSetType == EResultSetType.rsMainWithSubs;
            }
        }

        private bool mAllObjects;
        public bool IsAllObjectsFolder
        {
            get
            {
                return mAllObjects;
            }
            set
            {
                mAllObjects = value;
            }
        }
        /// <summary>
        /// When set, GetFullFilter appends the main table's root condition, which is picked by file
        /// mode, to the core filter.
        /// </summary>
        public bool RootFilter;
        private bool mIsSearchFolder;
        public bool IsSearchFolder
        {
            get
            {
                return mIsSearchFolder;
            }
            set
            {
                mIsSearchFolder = value;
            }
        }

        public virtual bool IsStructureObjectsFolder
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsBuildingsHierarchyFolder
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsStructureHierarchyFolder
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a lookup of a relation type id by name, compared case-insensitively. Single
        /// quotes are doubled so the name stays inside its SQL literal, e.g. a'b becomes a''b, and
        /// a null name yields an empty literal. As plain SQL the TOP(1) line is live because its
        /// markers are line comments, while limit 1 sits inside a block comment.
        /// </summary>
        public static string GetQueryForRelationType(string relationType)
        {
            var escapedRelationType = relationType?.Replace("'", "''");
            return $@"
select 

--/*ms
TOP(1)
--*/

idRelationType from ObjectsRelationTypes where UPPER(Name)=UPPER('{escapedRelationType}')

/*pg
limit 1
--*/


";
        }

        /// <summary>
        /// Base folders have no parameter set object list and return null, so callers must allow
        /// for null.
        /// </summary>
        public virtual List<CLibObjectInfo> GetParamSetObjectList()
        {
            return null;
        }

        /// <summary>
        /// Default node: empty name and filter, no directory, no flags and no user, and Parent
        /// stays null.
        /// </summary>
        public CLibCatalogFilterItem()
        {
            nCatID = 0;
            nDirectory = 0;
            mStrName = "";
            CoreFilter = "";
            nFlags = eFolderFlags.None;
            nUserFilter = 0;
        }

        /// <summary>
        /// A nonzero nUser narrows the filter to that user's objects by appending to the condition,
        /// e.g. filter O.x=1 with nUser 7 becomes O.x=1 AND O.idSysUser=7.
        /// </summary>
        public CLibCatalogFilterItem
            (CLibCatalogFilterItem parent, int nID, string strName, string strFilter, int dir, bool bFileMode, eFolderFlags flags, EResultSetType resultSetType, int nUser = 0)
        {
            Parent = parent;
            nCatID = nID;
            mStrName = strName;
            CoreFilter = strFilter;
            nDirectory = dir;
            mIsFileDir = bFileMode;
            nFlags = flags;
            nUserFilter = nUser;
            this.resultSetType = resultSetType;
            if (nUserFilter != 0)
                CoreFilter = CoreFilter + " AND O.idSysUser=" + nUser.ToString();
        }
        /// <summary>
        /// No directory, flags or user are set here, and file mode and result set type keep their
        /// defaults.
        /// </summary>
        public CLibCatalogFilterItem(CLibCatalogFilterItem parent, int nID, string strName, string nFilter)
        {
            Parent = parent;
            nCatID = nID;
            mStrName = strName;
            CoreFilter = nFilter;
            nDirectory = 0;
            nFlags = eFolderFlags.None;
            nUserFilter = 0;
        }

        /// <summary>
        /// Expects the columns in order: id, name, filter, directory, flags and, where given, the
        /// result set type. Null filter and directory become "" and 0.
        /// </summary>
        public CLibCatalogFilterItem(CLibCatalogFilterItem parent, IDataRecord reader, bool bIsFileDir = false)
        {
            Parent = parent;
            nCatID = reader.GetInt32(0);
            mStrName = reader.GetString(1);
            if (reader.IsDBNull(2))
                CoreFilter = "";
            else
                CoreFilter = reader.GetString(2);
            if (reader.IsDBNull(3))
                nDirectory = 0;
            else
                nDirectory = reader.GetInt32(3);
            // The flags column must not be null. Only an optional sixth column sets the result set
            // type; without it the type keeps its default.
            nFlags = (eFolderFlags)reader.GetInt32(4);
            if (reader.FieldCount > 5)
                resultSetType = (EResultSetType)reader.GetInt32(5);
            mIsFileDir = bIsFileDir;
            nUserFilter = 0;
        }
        public virtual CADLibraryBase.FilterInfo.E PreferredFilterExpression
        {
            get
            {
                return CADLibraryBase.FilterInfo.E.NoParam;
            }
        }
        /// <summary>
        /// Example: null, "" and "  where " are empty, while "WHERE A=1" is not.
        /// </summary>
        protected bool IsFilterEmpty(string strFilter)
        {
            return string.IsNullOrEmpty(strFilter) || strFilter.Trim().ToUpper() == "WHERE";
        }
        public bool IsCoreFilterEmpty { get { return IsFilterEmpty(CoreFilter); } }
        public virtual string FullFilter => GetFullFilter(CADLibraryBase.FilterInfo.E.NoParam);
        public virtual string GetFullFilter(CADLibraryBase.FilterInfo.E filter)
        {
            // Examples: with RootFilter set and CoreFilter A=1 the result is A=1 AND <root
            // condition>. With RootFilter set and an empty core it is the root condition alone,
            // with no leading AND. With neither it is an empty string. The base ignores the filter
            // argument.
            var rootCondition = RootFilter ? ((IsCoreFilterEmpty ? "": " AND ")+CADLibraryBase.MainTableInfo[mIsFileDir].RootCondition) : "";
            if(!IsCoreFilterEmpty)
                return CoreFilter + rootCondition;
            return rootCondition;
        }

        /// <summary>
        /// Has a value only when the core filter is non-empty, so a folder whose filter is only the
        /// root condition gives none.
        /// </summary>
        public virtual Option<CADLibraryBase.FilterInfo> FullFilterInfo 
            => new CADLibraryBase.FilterInfo("", "", GetFullFilter(CADLibraryBase.FilterInfo.E.NoParam), Empty<string, string>.Dict, IsLinkedObjectParam).ToOption(_ => !IsCoreFilterEmpty);
        /// <summary>
        /// Flattens the path values into name/value pairs for a parameterised command, e.g. values
        /// 5 and x give p0, 5, p1, x.
        /// </summary>
        public object[] GetPathParameters()
        {
            return GetPathValues()
                .Select((val, idx) => new object[] { "p" + idx, val })
                .SelectMany(p => p)
                .ToArray();
        }
        public virtual IEnumerable<object> GetPathValues(bool bIncludeNulls = false)
        {
            return ParentParamsValues ?? Empty<object>.Seq;
        }
        protected bool mIsFileDir;
        public bool IsFileDir
        {
            get
            {
                return mIsFileDir;
            }
            set
            {
                mIsFileDir = value;
            }
        }
        public FolderType FolderType
        {
            get
            {
                return GetFolderType();
            }
        }

        /// <summary>
        /// A directory link decides first, then the search flag, then plain folder. File mode
        /// selects the file variant of directory and folder, but a search folder stays a search
        /// folder in either mode.
        /// </summary>
        protected virtual FolderType GetFolderType()
        {
            if (nDirectory != 0)
            {
                if (!mIsFileDir)
                    return FolderType.ftDirectory;
                else
                    return FolderType.ftFileDirectory;
            }
            else
            if (mIsSearchFolder)
                return FolderType.ftSearchFolder;
            else
            if (!mIsFileDir)
                return FolderType.ftFolder;
            else
                return FolderType.ftFileFolder;
        }
        public bool IsExpandable
        {
            get
            {
                return IsItemExpandable();
            }
        }

        protected virtual bool IsItemExpandable()
        {
            return true;
        }
        
        /// <summary>
        /// Uses only nDirectory, which Equals also compares, so equal items always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return nDirectory;
        }

        public override bool Equals(object obj)
        {
            CLibCatalogFilterItem other = obj as CLibCatalogFilterItem;
            if (other == null) return false;
            // Compares FullFilter, so the root condition and any user restriction count along with
            // id, directory and name.
            return (nCatID == other.nCatID && nDirectory == other.nDirectory && mStrName == other.mStrName && this.FullFilter == other.FullFilter);
        }

        public bool IsSameFolder(FolderType? type, int? idFolder)
        {
            // A null type or id never matches. The id is compared with nCatID and the type with
            // the computed FolderType.
            return type != null && type == this.FolderType && idFolder != null && idFolder == nCatID;
        }

        public bool ContainsObjectCategoryFilter(int idObjectCategory)
        {
            // Tests the full filter text for an equality on idObjectCategory, with optional
            // brackets and spaces. The lookahead stops a longer number from matching: for 12,
            // idObjectCategory = 12 and [idObjectCategory]=12 match, but = 123 does not.
            return Regex.IsMatch(FullFilter, @"\[?idObjectCategory\]?\s*=\s*" + idObjectCategory + @"(?!\d)");
        }

        public virtual void GetSubfolders(CADLibraryBase lib, bool bFileMode, List<string> subfolders)
        {
            // Lists only folders not tied to a directory. nCatID 0 means the top level, whose
            // folders have no parent.
            string strQuery = string.Format("select Name from {0} where {1} is null AND idParentFolder", 
                bFileMode ? "FileFolders" : "Folders", bFileMode ? "idFileDirectory" : "idDirectory");
            if (nCatID == 0)
                strQuery += " is null";
            else
                strQuery = strQuery + "=" + nCatID.ToString();
            strQuery += " order by Name";
            // Each name, sorted by name, is prefixed with F: and appended to the caller's list.
            subfolders.AddRange(strQuery.ToEnumerable(lib.Command, row => "F:" + row.GetString(0)));
        }

        //return item may be a folder in DB or predefined folder index
        public virtual CLibCatalogFilterItem GetSubfolder(Str name, IDataRecord dbRow, bool bFileMode, int idUser)
        {
            // The base ignores name and idUser and builds a plain folder from the row; derived
            // folders may return other kinds.
            return new CLibCatalogFilterItem(this, dbRow, bFileMode);
        }

        public virtual CLibCatalogFilterItem GetFilterFolder(CADLibraryBase lib, string strFolderName, bool bFilesFolders, int idUser)
        {
            return GetFilterFolder(this, lib, strFolderName, bFilesFolders, idUser);
        }
        public static CLibCatalogFilterItem GetFilterFolder(CLibCatalogFilterItem parent, 
            CADLibraryBase lib, string strFolderName, bool bFilesFolders, int idUser)
        {
            // Selects six columns in the order the reader constructor expects. File folders have
            // no result set type column, so the constant 0 is selected as the sixth column.
            string strQuery = string.Format(@"select {0}, Name, Filter, {1}, FolderFlags, {3} from {2} where idParentFolder",
                bFilesFolders ? "idFileFolder" : "idFolder", bFilesFolders ? "idFileDirectory" : "idDirectory",
                bFilesFolders ? "FileFolders" : "Folders", bFilesFolders ? "0" : "ResultSetType");
            if (parent == null)
                strQuery += " is null";
            else
                strQuery = strQuery + "=" + parent.nCatID.ToString();
            // The name is bound as a parameter and compared case-insensitively; a null parent
            // searches the top level.
            strQuery += " AND Upper(Name)=Upper(?)";
            using (var cmd = lib.CreateDbCommand(strQuery, true, "Name", strFolderName))
            using (var reader = cmd.ExecuteReader())
            {
                // Only the first matching row is used, and the node must be built while the reader
                // is still open. If no row matches, null is returned.
                if (reader.Read())
                {
                    // The switch uses the caller's exact spelling, while the database match
                    // ignored case, so a differently cased system name falls through to the
                    // default branch.
                    switch(strFolderName)
                    {
                        case "ProjectHierarchy_SYS":
                            return CustomFolders.BuildingsHierarchy.CBuildingsHierarchyFolder.Create(lib, reader, idUser);
                        case "StructureHierarchy_SYS":
                            return CustomFolders.StructureHierarchy.CStructureHierarchyFolder.Create(lib, reader, idUser);
                        default:
                            return parent == null ? new CLibCatalogFilterItem(null, reader, bFilesFolders) : parent.GetSubfolder(strFolderName, reader, bFilesFolders, idUser);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Base folders do not block the folder edit menu.
        /// </summary>
        public virtual bool GetBlockFolderEditMenu()
        {
            return false;
        }
    }
}
