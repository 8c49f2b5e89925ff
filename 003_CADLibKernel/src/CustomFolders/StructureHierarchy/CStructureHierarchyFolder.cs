/*
 * Builds catalog folders that present a structure hierarchy. One factory wraps a data-reader row.
 * The other finds a named object under a root folder and returns a folder whose filter lists that
 * object's children: it generates a standard filter string, then rewrites its root-level parent
 * test. Subfolders are reported as the names of the objects the folder lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel.CustomFolders.StructureHierarchy
{
    public class CStructureHierarchyFolder : CLibCatalogFilterItem
    {
        /// <summary>
        /// Folder name that the reader-based factory matches, ignoring case, when it queries filter
        /// rows.
        /// </summary>
        public const string SysName = "StructureHierarchy_SYS";
        /// <summary>
        /// Relation type name looked up by GetRelType and GetSubfolders.
        /// </summary>
        public const string RelTypeName = "ObjectToDisciplinesHierarchy";

        public override bool IsStructureHierarchyFolder { get { return true; } }

        private CStructureHierarchyFolder (IDataReader reader) : base (null, reader, false)
        {

        }

        public CStructureHierarchyFolder (CLibCatalogFilterItem parent, 
            int nID, string strName, string strFilter, 
            int dir, bool bFileMode, eFolderFlags flags, int nUser = 0) : base (parent, nID, strName, strFilter, dir, bFileMode, flags, EResultSetType.rsMain, nUser)
        {
        }

        public static CStructureHierarchyFolder Create (CADLibraryBase lib, IDataReader reader, int nUser)
        {
            var fltDis = lib.CurrentDbContext.QuerySet<CLibFilterItem, CLibCatalogFilterItem> (
                db => db.FilterSource().idFolder.idFolder.Folders().Where (Name: Case.Insensitive (SysName)), 
                (fs, f) => new CLibFilterItem(fs.idParameter, fs.Condition, fs.Value), rows => lib.CreateFilter (rows.ToList(), false, nUser)
            );
            return new CStructureHierarchyFolder(reader);
        }

        public static CLibCatalogFilterItem Create (CADLibraryBase lib,
            CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            // The name match ignores case. When several objects match, the first one listed wins;
            // when none match, null is returned.
            CLibObjectInfo oi = lib.GetObjectsList(fltRoot, false).FirstOrDefault(x => string.Equals(x.Name, strFolderName, StringComparison.OrdinalIgnoreCase));

            if (oi == null) 
                return null;
            int idFolder = oi.idObject;

            GetRelType(lib);

            List<CLibFilterItem> filterList = new List<CLibFilterItem>();
            filterList.Add (new CLibFilterItem (-2, "=", "Структурные данные"));
            string strCondition, strJoin;
            lib.CreateFilterString (out strCondition, out strJoin, filterList, false, "");

            // The regex below turns the generated root test into a parent test. With idFolder 42,
            // "(O.[idParentObject] is null)" becomes "(O.idParentObject = 42)". Square brackets
            // are optional, spacing may vary and case is ignored. A filter without that test is
            // left unchanged.
            CStructureHierarchyFolder fx = new CStructureHierarchyFolder (
                null, 0, "", strCondition + strJoin, 0, false, eFolderFlags.None);
            // где O.idParentObj
            fx.CoreFilter = System.Text.RegularExpressions.Regex.Replace(fx.CoreFilter, @"\(O\.\[?idParentObject\]?\s+is\s+null\)",
                "(O.idParentObject = {0})".With(idFolder), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            fx.IsAllObjectsFolder = true;
            fx.idObject = idFolder;

            return fx;
        }

        public static int GetRelType (CADLibraryBase lib)
        {
            // Takes the single value returned by the relation-type query for RelTypeName and
            // narrows it to int.
            return (int) lib.SelectSingleLong (CLibCatalogFilterItem.GetQueryForRelationType (RelTypeName));
        }

        public override void GetSubfolders(CADLibraryBase lib, bool bFileMode, List<string> subfolders)
        {
            int relType = lib.CurrentDbContext.QuerySingle<int> (
                db => db.ObjectsRelationTypes.Where (Name: Case.Insensitive (RelTypeName)),
                row => (int) row.idRelationType,
                new QueryOptions() { Limit = 1 }
            );
            // Appends to the caller's list without clearing it; each listed object adds its name
            // prefixed with "F:".
            foreach (var io in lib.GetObjectsList(this, false))
                subfolders.Add("F:" + io.Name);
        }
    }
}
