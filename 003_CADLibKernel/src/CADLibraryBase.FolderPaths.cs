/*
 * Turns textual folder paths into catalog filter items. A path is a chain of backslash-separated
 * segments, each a type letter, a colon and a name. GetFolderByPath splits the path and walks the
 * segments from left to right, starting from null. Each segment is resolved by GetFolder against
 * the item that the previous segment produced. Classifier segments are read from the database, V
 * and N segments narrow a classifier by one level, and R, S and H segments go to the custom
 * hierarchy folder types. GetSubClassifiers writes child segments in the same V:/N: form that
 * GetFolder parses back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data.Common;
using NData;
using FLib;
using SyleVik;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data;

namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        /// <summary>
        /// Appends one path segment to strRes for each child of cls at the next classifier level,
        /// so the caller can build child paths.
        /// </summary>
        private void GetSubClassifiers(List<String> strRes, CLibClassifierFilterItem cls, bool bFilesFolders) 
        {
            // At the deepest level there are no children, so nothing is appended.
            if (cls.mLevel >= cls.mClassifier.MaxLevel)
                return;
            // The current path values are passed on. Each child with a value yields "V:" plus that
            // value, or "V:" alone when the value is null. An undefined child yields the localized
            // entry, whose default text begins with "N:".
            loadLevelClassifiers(cls.GetPathValues(true).ToList(), cls,
                delegate(dynamic _, string name) { return name; },
                delegate(CLibClassifierFilterItem subCls) { strRes.Add("V:" + (subCls.strValue != null ? subCls.strValue.ToString() : "")); },
                delegate(CLibClassifierFilterItem undefSubCls) { strRes.Add(Common.Lang.Get("NE_OPREDELENO", "N:<Не определено>")); }
                );
        }

        public CLibCatalogFilterItem GetFolderByPath(string strPath, bool bFilesFolders = false)
        {
            CLibCatalogFilterItem fltRoot = null;
            string[] vs = strPath.Split('\\');

            // A well-formed path has one colon per segment, that is one more colon than
            // backslashes. Otherwise some backslashes are taken to belong inside names. Example:
            // "C:Parts\V:A\B" has 2 backslashes and 2 colons. "V:A" starts a new segment, and "B"
            // has no colon, so it is rejoined as "V:A\B", giving 2 segments.
            var cntSl = strPath.Count(x => x == '\\');
            var cntCl = strPath.Count(x => x == ':');
            if (cntSl+1 != cntCl && vs.Length > 0)
            {
                var list = new List<string> { vs[0] };
                for (var k = 1; k < vs.Length; ++k)
                    if (vs[k].IndexOf(':') != -1)
                        list.Add(vs[k]);
                    else
                        list[list.Count - 1] = list[list.Count - 1] + "\\" + vs[k];
                vs = list.ToArray();
            }

            // Each segment is resolved against the item from the previous one. The first segment
            // sees null, which means the top level.
            foreach (string strItem in vs)
                fltRoot = GetFolder(fltRoot, strItem, bFilesFolders);
            return fltRoot;
        }

        private CLibCatalogFilterItem GetFolder(CLibCatalogFilterItem fltRoot, string strItem, bool bFilesFolders)
        {
            // Only the text between the first and second colon becomes the name. A segment without
            // a colon throws IndexOutOfRangeException here.
            string[] splitItem = strItem.Split(':');
            char type = splitItem[0][0];
            string folderName = splitItem[1];

            switch (type)
            {
                case 'F':
                    return GetFilterFolder(fltRoot, folderName, bFilesFolders);
                case 'C':
                    return GetClassifierFolder(fltRoot, folderName, bFilesFolders);
                case 'V':
                    return GetClassifierValueFolder(fltRoot, folderName, bFilesFolders);
                case 'N':
                    // N segments ignore their name and use the "$$NULL$$" marker, which
                    // GetClassifierValueFolder treats as the undefined value.
                    return GetClassifierValueFolder(fltRoot, "$$NULL$$", bFilesFolders);
                case 'R':
                    return GetBuildingHierarchyFolder(fltRoot, folderName, bFilesFolders);
                case 'S':
                    return GetStructureHierarchyFolder(fltRoot, folderName, bFilesFolders);
                case 'H':
                    // H segments pass the whole segment, prefix included, instead of the name
                    // alone.
                    return GetHierarchyFolder(fltRoot, strItem, bFilesFolders);
                default:
                    throw new Exception("Invalid path format");
            }
        }

        private CLibCatalogFilterItem GetBuildingHierarchyFolder(CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            return CustomFolders.BuildingsHierarchy.CBuildingsHierarchyFolder.Create(this, fltRoot, strFolderName, bFilesFolders);
        }

        private CLibCatalogFilterItem GetStructureHierarchyFolder(CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            return CustomFolders.StructureHierarchy.CStructureHierarchyFolder.Create(this, fltRoot, strFolderName, bFilesFolders);
        }

        private CLibCatalogFilterItem GetHierarchyFolder(CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            return CustomFolders.CHierarchyFolder.GetFilterFolder(fltRoot, this, strFolderName, bFilesFolders);
        }

        public CLibCatalogFilterItem GetFolderByPath(string strPath, Func<dynamic, dynamic> query, Func<dynamic, int> getId, bool bFilesFolders)
        {
            string[] vs = strPath.Split('\\');

            // The first segment is looked up among folders whose parent is null.
            var fltRoot = getFolder(tableDisp => query(tableDisp).Where(idParentFolder: (int?)null), getId, vs[0], bFilesFolders);

            // The lambda reads fltRoot when getFolder runs the query, before the assignment, so
            // each lookup is limited to children of the previous segment's folder.
            foreach (string strItem in vs.Skip(1))
                fltRoot = getFolder(tableDisp => query(tableDisp).Where(idParentFolder: fltRoot.nCatID), getId, strItem, bFilesFolders);

            if (fltRoot == null)
                throw new Exception("Folder is not found.");

            return fltRoot;
        }

        CLibCatalogFilterItem getFolder(Func<dynamic, dynamic> query, Func<dynamic, int> getId, string strItem, bool bFilesFolders)
        {
            // Only "C:" segments are accepted. Substring(2) drops the letter and the colon.
            char type = strItem[0];
            string folderName = strItem.Substring(2);
            if (type == 'C')
                return getClassifierFolder(query, getId, folderName, bFilesFolders);
            throw new Exception("Invalid path format");
        }

        private CLibCatalogFilterItem GetClassifierValueFolder(CLibCatalogFilterItem fltRoot, string strFolderName, bool bFilesFolders)
        {
            // fltRoot must be a classifier item. A null or non-classifier root throws here or on
            // the next line.
            CLibClassifierFilterItem cls = (CLibClassifierFilterItem)fltRoot;
            // A value folder cannot go below the classifier's last level, so the result is null.
            if (cls.mLevel >= cls.mClassifier.MaxLevel)
                return null;
            // The loop walks up mLevel ancestors and inserts each value at the front, so the
            // values run from root to current. Example: a level-2 item "B" whose parent holds "A"
            // gives ["A","B"].
            var values = new List<object>(); {
                CLibClassifierFilterItem cur = cls;
                for (int i = 0; i < cls.mLevel; ++i)
                {
                    values.Insert(0, cur.strValue);
                    cur = cur.ParentClassifier;
                }
            }
            // The new item sits one level deeper. Its caption comes from the classifier entry at
            // index level-1.
            int level = cls.mLevel + 1;
            CLibClassifierFilterItem rootFilter;
            // The undefined branch builds its filter from GetFilterOthers, where the named branch
            // uses GetFilter with the given value.
            if (strFolderName.ToUpper() == "$$NULL$$")
                rootFilter = new CLibClassifierFilterItem(cls, cls.nCatID, Common.Lang.Get("NE_OPREDELENO_67", "<Не определено>"),
                             cls.mClassifier.GetFilterOthers(values, level, this), cls.mClassifier, level, "$$NULL$$",
                             bFilesFolders) { RootFilter = true };
            else
                rootFilter = new CLibClassifierFilterItem(cls, cls.nCatID, cls.mClassifier[level - 1].mCaption,
                             cls.mClassifier.GetFilter(values, level, strFolderName, this), cls.mClassifier,
                             level, strFolderName, bFilesFolders) { RootFilter = true };
            return rootFilter;
        }

        private CLibCatalogFilterItem getClassifierFolder(Func<dynamic, dynamic> query, Func<dynamic, int> getId, string strItem, bool bIsFile)
        {
            // The query matches the name case-insensitively and orders by name, then takes the
            // first row or none.
            var rowTable = CurrentDbContext.QueryFirstOrDefault<CLibClassifier>
                (
                    db => query(db)
                          .Where(Name: LightweightDataAccess.Case.Insensitive(strItem))
                          .OrderBy(Name: true),
                    row => new CLibClassifier(getId(row), row.Name, row.FilterFrom, row.FilterWhere, bIsFile, LoadClassifierFields(getId(row), bIsFile), LoadClassifierTables(getId(row), bIsFile))
                );
            // When no classifier matches, this throws rather than returning null.
            if (rowTable == null)
                throw new Exception("Folder is not found");
            // A top-level classifier item has no parent, level 0 and an empty value list.
            return new CLibClassifierFilterItem(null, rowTable.ClassifierId, rowTable.Name, rowTable.GetFilter(FLib.Empty<dynamic>.List, 0, "", this), rowTable) { IsFileDir = bIsFile };
        }

        CLibCatalogFilterItem GetClassifierFolder(CLibCatalogFilterItem fltRoot, string strItem, bool bIsFile)
        {
            // bIsFile picks the id column and the table, choosing between file classifiers and
            // ordinary classifiers. Upper on both sides makes the name match case-insensitive.
            string sql = String.Format(@"select {0}, Name, FilterFrom, FilterWhere from {1} where Upper(Name)=Upper(?) AND idParentFolder ",
                                       bIsFile ? "idFileClassifier" : "idClassifier",
                                       bIsFile ? "FileClassifiers" : "Classifiers");
            // A null root means top-level classifiers, so a parent id of null is required.
            // Otherwise the parent's integer nCatID is appended directly to the SQL text.
            if (fltRoot == null)
                sql += @"is null";
            else
                sql += @"=" + fltRoot.nCatID;
            sql += @" order by Name";
            // The name is passed as a command parameter instead of being placed in the SQL text.
            using (var sqlCmd = CreateDbCommand(sql, true, "Name", strItem))
                using (var rows = sqlCmd.ExecuteReader())
                    if (rows.HasRows)
                    {
                        var where = new List<dynamic>();
                        // Only the first row, in name order, is used. The method returns from
                        // inside the loop.
                        while (rows.Read())
                        {
                            int idClassifier = rows.GetInt32(0);
                            string Name = rows.GetString(1);
                            string FilterFrom = rows.GetString(2);
                            string FilterWhere = rows.GetString(3);
                            CLibClassifier cls = new CLibClassifier(idClassifier, Name, FilterFrom, FilterWhere,
                                           bIsFile, LoadClassifierFields(idClassifier, bIsFile),
                                           LoadClassifierTables(idClassifier, bIsFile));
                            return new CLibClassifierFilterItem(fltRoot, idClassifier, Name,
                                                                cls.GetFilter(where, 0, "", this), cls) { RootFilter = true };
                        }
                    }
            // Reached only when no row matches, unlike getClassifierFolder, which throws in that
            // case.
            return null;
        }
    }
}
