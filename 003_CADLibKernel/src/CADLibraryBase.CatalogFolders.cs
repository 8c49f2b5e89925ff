/*
 * Creates catalog folders and rebuilds their SQL filters, with one path for object folders
 * (Folders, FilterSource, MainTableInfo[false]) and a parallel one for file folders (FileFolders,
 * FileFilterSource, MainTableInfo[true]). A folder's filter comes from BuildFilter, which combines
 * the folder's own conditions with those taken from its parent. The filter text is then stored on
 * the folder record. When a folder changes, its descendants are collected breadth-first and each
 * is rebuilt from its stored conditions, followed by its classifier filters. Creation runs in a
 * transaction; on any exception it is rolled back, the error is reported and null is returned.
 */
namespace CADLibKernel
{
  using System;
  using System.Collections.Generic;
  using System.Data.Common;
  using System.Data;
  using System.IO;
  using System.Linq;
  using Dependency;
  using NData;
  using FLib;
  using LightweightDataAccess;

  public partial class CADLibraryBase : IObjectTreeQuery
  {
    /// <summary>
    /// Hands the file-side table and key names, the file classifier set and the file-folder
    /// classifier indexing procedure to the shared DoUpdateCatalog routine, always for the main
    /// result set type.
    /// </summary>
    public void UpdateFileCatalog(CLibCatalogFilterItem catSelected, List<CLibFilterItem> conditions)
    {
      this.DoUpdateCatalog(true,
                      "FileFolders", "idFileFolder",
                      "FileFilterSource", "idFileFilterSource",
                      db => db.FileClassifiers,
                      (sp, caty) => sp.spIndexFileFolderClassifiers(idFolder: caty),
                      true,
                      catSelected,
                      conditions,
                      EResultSetType.rsMain);
    }
    
    /// <summary>
    /// strFolders and strIdFolder are placed directly into the SQL text, while nCatID is bound as a
    /// parameter. Each collected pair is (folder id, direct parent id), and nCatID itself is not
    /// among them.
    /// </summary>
    protected void DoUpdateSubfolderFilters(string strFolders, string strIdFolder, bool bIsFile, int nCatID ,EResultSetType parentFolderResultSetType)
    {
      List<Tuple<int, int>> descendants = new List<Tuple<int, int>>();

      // A single command is built once and reused for every level by rebinding its only parameter.
      using (DbCommandInfo cmd = CreateDbCommand(String.Format("select {0} from {1} where idParentFolder=?", strIdFolder, strFolders),
                               true, "p_pf", nCatID))
      {
        using (DbDataReader reader = cmd.ExecuteReader())
        {
          while (reader.Read())
          {
            descendants.Add(Tuple.Create(reader.GetInt32(0), nCatID));
          }
        }

        // retrieve all descendants level by level
        int start = 0;
        // start..end marks the folders found on the previous level. For example, if 1 has children
        // 2 and 3 and 2 has child 4, the first window holds [(2,1),(3,1)], the next pass adds
        // (4,2), and the loop stops when a pass adds nothing.
        int end = descendants.Count;

        while (end > start)
        {
          for (int i = start; i < end; i++)
          {
            cmd.Command.Parameters[0].Value = descendants[i].Item1;
            using (DbDataReader reader = cmd.ExecuteReader())
            {
              while (reader.Read())
              {
                // The parent stored here is the folder that was just queried, so every pair keeps
                // its direct parent for the later rebuild.
                descendants.Add(Tuple.Create(reader.GetInt32(0), descendants[i].Item1));
              }
            }
          }

          start = end;
          end = descendants.Count;
        }
      }

      // The list is in level order, so each folder is rebuilt only after its parent has been
      // rebuilt.
      if (bIsFile)
      {
        foreach (var nSubCatID in descendants)
        {
          // These start empty for every folder. UpdateFileFolder fills them through ref, and the
          // classifier update then reuses the same FROM/WHERE text.
          string strFrom = "";
          string strWhere = "";
          // The folder's own conditions are reloaded from FileFilterSource rather than being
          // passed in by the caller.
          UpdateFileFolder(nSubCatID.Item1, "", nSubCatID.Item2, 0,
            this.getConditions(
              t => t.Where(idFileFolder: nSubCatID.Item1),
              db => db.FileFilterSource), ref strFrom, ref strWhere);

          UpdateFileClassifierFilters(nSubCatID.Item1, strFrom, strWhere);
        }
      }
      else
      {
        foreach (var nSubCatID in descendants)
        {
          string strFrom = "";
          string strWhere = "";
          UpdateFolder(nSubCatID.Item1, "", nSubCatID.Item2, 0,
            this.getConditions(
              t => t.Where(idFolder: nSubCatID.Item1),
              db => db.FilterSource
            ), parentFolderResultSetType, ref strFrom, ref strWhere);

          UpdateClassifierFilters(nSubCatID.Item1, strFrom, strWhere);
        }
      }
    }

    /// <summary>
    /// Applies the table selector and then the where selector to the current context. Each row is
    /// mapped to a CLibFilterItem of (idParameter, Condition, Value) and collected into a list.
    /// Because the selectors are dynamic, column names are only checked at run time.
    /// </summary>
    private List<CLibFilterItem> getConditions(Func<dynamic,dynamic> where, Func<dynamic,dynamic> table)
    {
      return CurrentDbContext.QuerySet<CLibFilterItem, List<CLibFilterItem>>(
          db => where(table(db)),
          f => new CLibFilterItem(f.idParameter, f.Condition, f.Value),
          rows => rows.ToList()
        , null
        );

    }

    protected void UpdateSubfolderFilters(int nCatID, EResultSetType parentFolderResultSetType)
    {
      this.DoUpdateSubfolderFilters("Folders", "idFolder", false, nCatID, parentFolderResultSetType);
    }

    /// <summary>
    /// File folders have no result-set variant, so the main type is always used.
    /// </summary>
    protected void UpdateFileSubfolderFilters(int nCatID)
    {
      this.DoUpdateSubfolderFilters("FileFolders", "idFileFolder", true, nCatID, EResultSetType.rsMain);
    }

    /// <summary>
    /// nCatID is passed where the other calls pass the parent id, and the own-condition list is
    /// empty. The result is therefore the filter a new, condition-free child of nCatID would
    /// receive, built on the object main table and returned for the main result set.
    /// </summary>
    public string BuildFilter(int nCatID, int nDirectory, ref string strFrom, ref string strWhere)
    {
      var conditions = new List<CLibFilterItem>();
      BuildFilter(MainTableInfo[false], nCatID, nDirectory, conditions, null, ref strFrom, ref strWhere, InheritCatalogConditions, GenerateCondition);
      return GetCatalogFilter(strFrom, strWhere, EResultSetType.rsMain);
    }

    public CLibCatalogFilterItem CreateFileCatalog(CLibCatalogFilterItem parentCatalog, String strCatName, List<CLibFilterItem> conditions)
    {
      CLibCatalogFilterItem catalog = null;
      try
      {
        BeginTransaction();
        // With no parent catalog, 0 is used as the parent id.
        int nIDParent = 0;
        if (parentCatalog != null)
          nIDParent = parentCatalog.nCatID;
        int nFolderID = CreateFileFolderRecord(nIDParent, strCatName, 0, eFolderFlags.None);
        this.CreateFileFilterSource(conditions, nFolderID);
        string strFrom = "";
        string strWhere = "";
        string strFilter = UpdateFileFolder(nFolderID, strCatName, nIDParent, 0, conditions, ref strFrom, ref strWhere);

        CommitTransaction();
        catalog = new CLibCatalogFilterItem(parentCatalog, nFolderID, strCatName, strFilter, 0, true, eFolderFlags.None, EResultSetType.rsMain, 0);
      }
      catch (Exception e)
      {
        RollbackTransaction();
        ReportError(e);
      }
      return catalog;
    }

    public CLibCatalogFilterItem CreateCatalog(CLibCatalogFilterItem parentCatalog, String strCatalogName, List<CLibFilterItem> conditions, EResultSetType resultSetType)
    {
      CLibCatalogFilterItem catalog = null;
      try
      {
        BeginTransaction();
        int nIDParent = 0;
        if (parentCatalog != null)
          nIDParent = parentCatalog.nCatID;
        int nFolderID = CreateFolderRecord(nIDParent, strCatalogName, 0, eFolderFlags.None, resultSetType);
        this.CreateFilterSource(conditions, nFolderID);
        String strFrom = "";
        String strWhere = "";
        string strFilter = UpdateFolder(nFolderID, strCatalogName, nIDParent, 0, conditions, resultSetType, ref strFrom, ref strWhere);
        // The exclusion is added only to the returned filter, because spUpdateFolder has already
        // stored the filter without it.
        strFilter = AddStructureObjectsExcludeToWhere(strFilter);
        CommitTransaction();
        catalog = new CLibCatalogFilterItem(parentCatalog, nFolderID, strCatalogName, strFilter, 0, false, eFolderFlags.None, resultSetType, 0);
      }
      catch (Exception e)
      {
        RollbackTransaction();
        ReportError(e);
      }
      return catalog;
    }

    /// <summary>
    /// A null condition list is treated as empty. Table aliases are collected here but not written
    /// anywhere, unlike in UpdateFolder.
    /// </summary>
    private string UpdateFileFolder(int nFolderID, string strCatName, int nParentCatalog, int nDirectory, List<CLibFilterItem> conditions, ref string strFrom, ref string strWhere)
    {
      String strCatalogFilter = "";
      if (conditions == null)
        conditions = new List<CLibFilterItem>();

      var tableAliases = new Dictionary<string, string>();
      var mainTableInfo = MainTableInfo[true];
      BuildFilter(
        mainTableInfo,
        nParentCatalog, nDirectory, conditions, tableAliases,
        ref strFrom, ref strWhere,
        InheritFileCatalogConditions, GenerateFileCondition);
      strCatalogFilter = GetFileCatalogFilter(strFrom, strWhere);

      SP(0).spUpdateFileFolder(idFolder: nFolderID, name: strCatName, filter: strCatalogFilter);

      return strCatalogFilter;
    }

    /// <summary>
    /// Builds the object folder filter, stores it together with the result set type, and then
    /// records every table alias that BuildFilter added.
    /// </summary>
    private string UpdateFolder(int nFolderID, string strCatName, int nParentCatalog, int nDirectory, List<CLibFilterItem> conditions, EResultSetType resultSetType, ref string strFrom, ref string strWhere)
    {
      String strCatalogFilter = "";
      if (conditions == null)
        conditions = new List<CLibFilterItem>();

      var tableAliases = new Dictionary<string, string>();
      var mainTableInfo = MainTableInfo[false];
      BuildFilter(
        mainTableInfo,
        nParentCatalog, nDirectory, conditions, tableAliases,
        ref strFrom, ref strWhere,
        InheritCatalogConditions, GenerateCondition);
      strCatalogFilter = GetCatalogFilter(strFrom, strWhere, resultSetType);
      SP(0).spUpdateFolder(idFolder: nFolderID, name: strCatName, filter: strCatalogFilter, rsType: resultSetType);
      // Each key is a table name and its value is the alias used in the generated FROM text.
      foreach (var tableAlias in tableAliases)
      {
        // FolderTables
        SP(0).spAddFolderTable(idFolder: nFolderID, tableName: tableAlias.Key, Alias: tableAlias.Value);
      }

      return strCatalogFilter;
    }

 }
}
