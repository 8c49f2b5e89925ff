/*
 * Builds catalog folders that list objects as a building hierarchy. The static Create finds a top
 * object by name and builds a one-item filter. It then rewrites the generated "parent is null"
 * condition so the folder selects that object's children instead. GetSubfolders turns every object
 * the filter matches into an "F:"-prefixed subfolder name. GetSubfolder and GetFilterFolder wrap
 * such names in CHierarchyObjectFolder, which repeats the same rewrite with its own object id to
 * reach the next level down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using LightweightDataAccess;
using CADLibKernel;
using Common;
using NExtensions;


namespace CADLibKernel.CustomFolders.BuildingsHierarchy
{
    public class CBuildingsHierarchyFolder : CLibCatalogFilterItem
    {
        /// <summary>
        /// Name of the system folder whose filter items the reader-based Create loads; it is
        /// compared case-insensitively.
        /// </summary>
        public const string SysName = "ProjectHierarchy_SYS";
        private const string RelTypeName = "ObjectToBuildingHierarchy";
        public override bool IsBuildingsHierarchyFolder
        {
            get { return true; }
        }

        private CBuildingsHierarchyFolder(IDataReader reader)
            : base(null, reader, false)
        {
        }

        public CBuildingsHierarchyFolder(
            CLibCatalogFilterItem parent,
            int nID,
            string strName,
            string strFilter,
            int dir,
            bool bFileMode,
            eFolderFlags flags,
            int nUser = 0)
            : base(parent, nID, strName, strFilter, dir, bFileMode, flags,
            EResultSetType.rsMain, nUser)
        {
        }

        /// <summary>
        /// Queries the filter-source rows of the folder named SysName and converts each row to a
        /// CLibFilterItem. The list is passed to lib.CreateFilter for nUser, and the returned
        /// folder is built from the reader row.
        /// </summary>
        public static CBuildingsHierarchyFolder Create(CADLibraryBase lib, IDataReader reader, int nUser)
        {
            lib.CurrentDbContext.QuerySet<CLibFilterItem, CLibCatalogFilterItem>(
                db => db
                    .FilterSource()
                    .idFolder
                    .idFolder
                    .Folders()
                    .Where(Name: Case.Insensitive(SysName)),
                (fs, f) => new CLibFilterItem(fs.idParameter, fs.Condition, fs.Value),
                rows => lib.CreateFilter(rows.ToList(), false, nUser));
            return new CBuildingsHierarchyFolder(reader);
        }

        public static CLibCatalogFilterItem Create(CADLibraryBase lib,
            CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            // The match ignores case, and if several objects match, the first one returned is
            // used. When none matches, no folder is created and null is returned.
            CLibObjectInfo root = lib.GetObjectsList(fltRoot, false).FirstOrDefault(x => 
                string.Equals(x.Name, strFolderName, StringComparison.OrdinalIgnoreCase));
            if (root == null)
            {
                return null;
            }
            // The project object's id becomes both the parent id in the rewritten filter and the
            // folder's idObject.
            int nIdProject = root.idObject;
            int nRootRelationTypeId = GetRelType(lib);

            List<CLibFilterItem> filter = new List<CLibFilterItem>();
            filter.Add(new CLibFilterItem(-2, "=", "Структурные данные")); //Все объекты - часть иерархии
            string objectTable, otherFilterCond;
            // The table part and the condition part are concatenated to form the folder's filter
            // string.
            lib.CreateFilterString(out objectTable, out otherFilterCond, filter, false);

            CBuildingsHierarchyFolder folder = new CBuildingsHierarchyFolder(null, 0, "", objectTable + otherFilterCond,
                0, false, eFolderFlags.None);

            // Matches "(O.idParentObject is null)" with optional brackets around the column and
            // any whitespace. With nIdProject 42, "(O.[idParentObject] IS NULL)" becomes
            // "(O.idParentObject = 42)". If the pattern is absent, the filter stays unchanged.
            folder.CoreFilter = Regex.Replace(folder.CoreFilter,
                @"\(O\.\[?idParentObject\]?\s+is\s+null\)",
                "(O.idParentObject = {0})".With(nIdProject),
                RegexOptions.IgnoreCase);
            folder.IsAllObjectsFolder = true;
            folder.idObject = nIdProject;
            return folder;
        }

        public static int GetRelType(CADLibraryBase lib)
        {
            int result = (int)lib.SelectSingleLong(GetQueryForRelationType(RelTypeName));
            return result;
        }

        public override void GetSubfolders(CADLibraryBase lib, bool bFileMode, System.Collections.Generic.List<string> subfolders)
        {
            //запрос на проверку, существует ли у объектов иерархия
            DbContext db = lib.CurrentDbContext;
            db.QuerySingle<int>(
                q => q.ObjectsRelationTypes.Where(Name: Case.Insensitive(RelTypeName)),
                row => (int)row.idRelationType,
                new QueryOptions { Limit = FLib.opt.to_opt(1) });
            // Names are added as they come, so two objects with the same name give two equal
            // entries.
            foreach (CLibObjectInfo obj in lib.GetObjectsList(this, false))
            {
                subfolders.Add("F:" + obj.Name);
            }
        }
        /// <summary>
        /// Ignores dbRow, bFileMode and idUser. Every child folder starts at UnknownLevel with
        /// object id 0.
        /// </summary>
        public override CLibCatalogFilterItem GetSubfolder(FLib.Str name, IDataRecord dbRow, bool bFileMode, int idUser)
        {
            return new CHierarchyObjectFolder(name, HierarchyLevelType.UnknownLevel, 0);
        }

    }

    /// <summary>
    /// A hierarchy node below the project level, whose name, level and object id are fixed when it
    /// is constructed.
    /// </summary>
    public class CHierarchyObjectFolder : CLibCatalogFilterItem
    {
        FLib.Str name;

        HierarchyLevelType hierLevel;

        private int mIdObject;

        public int idObject { get { return mIdObject; } }

        HierarchyLevelType Level { get { return hierLevel; } }

        public CHierarchyObjectFolder(FLib.Str name, HierarchyLevelType hierLevel, int idobject)
        {
            this.name = name;
            this.hierLevel = hierLevel;
            this.mIdObject = idobject;
        }

        /// <summary>
        /// Builds a fresh filter from the same single item on each call and points its parent
        /// condition at mIdObject. A folder created with id 0 therefore lists objects whose
        /// idParentObject equals 0.
        /// </summary>
        public override void GetSubfolders(CADLibraryBase lib, bool bFileMode, System.Collections.Generic.List<string> subfolders)
        {
            DbContext db = lib.CurrentDbContext;
            db.QuerySingleOrDefault<int>(
                q => q.ObjectsRelationTypes.Where(Name: Case.Insensitive("OBJECTTOBUILDINGHIERARCHY")),
                row => (int)row.idRelationType,
                new QueryOptions { Limit = FLib.opt.to_opt(1) });
            List<CLibFilterItem> filter = new List<CLibFilterItem>();
            filter.Add(new CLibFilterItem(-2, "=", "Структурные данные")); //Все объекты - часть иерархии
            CLibCatalogFilterItem folder = lib.CreateFilter(filter, false);
            folder.CoreFilter = Regex.Replace(folder.CoreFilter,
            @"\(O\.\[?idParentObject\]?\s+is\s+null\)",
            "(O.idParentObject = {0})".With(mIdObject),
            RegexOptions.IgnoreCase);
            folder.IsAllObjectsFolder = true;
            foreach (CLibObjectInfo obj in lib.GetObjectsList(folder, false))
            {
                subfolders.Add("F:" + obj.Name);
            }
        }
        public override CLibCatalogFilterItem GetSubfolder(FLib.Str name, IDataRecord dbRow, bool bFileMode, int idUser)
        {
            return base.GetSubfolder(name, dbRow, bFileMode, idUser);
        }
        /// <summary>
        /// Ignores lib, bFilesFolders and idUser and wraps the given name with UnknownLevel and
        /// object id 0.
        /// </summary>
        public override CLibCatalogFilterItem GetFilterFolder(CADLibraryBase lib, string strFolderName, bool bFilesFolders, int idUser)
        {
            return new CHierarchyObjectFolder((FLib.Str)strFolderName, HierarchyLevelType.UnknownLevel, 0);
        }

    }
}
