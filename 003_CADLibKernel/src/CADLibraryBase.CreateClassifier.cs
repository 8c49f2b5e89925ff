/*
 * Creates classifier definitions in the database and turns them into in-memory filter items.
 * CreateClassifier chooses the object or file table names and passes them to DoCreateClassifier.
 * Inside one transaction, DoCreateClassifier builds the parent catalog's filter, inserts the
 * classifier row and saves its parameters through DoSaveClassifierParams. It then builds the
 * classifier object from the stored fields and tables. Hierarchical-list classifiers are created
 * and updated on their own table, with no parameter rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NData;
using FLib;
using NExtensions;
using NBuild;
using System.Drawing.Design;
using CADLib;
using LightweightDataAccess;
using SyleVik;

namespace CADLibKernel
{
  public partial class CADLibraryBase : IObjectTreeQuery
  {
    /// <summary>
    /// The string arguments are table and column names spliced into SQL. On any exception it rolls
    /// back, reports the error and returns null.
    /// </summary>
    protected CLibClassifierFilterItem DoCreateClassifier(bool bFileMode, string strClassifiers, string strIdClassifier,
      string strClassifierParams, string strClassifierSysParams,
      string strClassifierName, IEnumerable<ClassifierParamInfo> fields, CLibCatalogFilterItem parentCatalog, int nParentCatalog, string rootFilterWhere = "")
    {
      CLibClassifierFilterItem ret = null;
      try
      {
        BeginTransaction();
        string strTables = "", strWhere = "";
        // A parent of 0 means a root classifier: its FROM and WHERE stay empty and idParentFolder
        // is stored as NULL.
        if (nParentCatalog > 0)
        {
          List<CLibFilterItem> filters = new List<CLibFilterItem>();
          if (bFileMode) BuildFileFilter(nParentCatalog, 0, filters, null, ref strTables, ref strWhere);
          else BuildFilter(nParentCatalog, 0, filters, (Dictionary<string, string>)null, ref strTables, ref strWhere);
        }
        // This holds the id column name, not an id value.
        string idClassifier = strIdClassifier;
        int nID = GetNewID(strClassifiers, 1);
        var id = nParentCatalog == 0 ? (object)null : nParentCatalog;
        if (bFileMode)
          CurrentDbContext.Table(DataExtensions.DefaultTimeout).FileClassifiers.Insert(idFileClassifier: nID, idParentFolder: id, Name: strClassifierName, FilterFrom: strTables, FilterWhere: strWhere);
        else
          CurrentDbContext.Table(DataExtensions.DefaultTimeout).Classifiers.Insert(idClassifier: nID, idParentFolder: id, Name: strClassifierName, FilterFrom: strTables, FilterWhere: strWhere);
        // Numbering happens before the split, so ParamOrder runs across both tables. For example,
        // ids 5, -3 and 7 get 1, 2 and 3: the params table stores orders 1 and 3 and the
        // sys-params table stores 2.
        var fieldsNumbered = fields.Number(1);

        DoSaveClassifierParams(bFileMode, strClassifierParams, idClassifier,
          fieldsNumbered.Where(f => f.Item.idParamDef.IsPositive()), nID);
        DoSaveClassifierParams(bFileMode, strClassifierSysParams, idClassifier,
          fieldsNumbered.Where(f => f.Item.idParamDef.IsNegative()), nID);
        // Only object classifiers are indexed; file classifiers skip this step.
        if (!bFileMode) IndexClassifier(nID);
        CommitTransaction();
        // The structure-objects exclusion is added to the WHERE clause unless in file mode or the
        // parent is itself the structure-objects folder. rootFilterWhere is appended before that
        // exclusion is applied.
        CLibClassifier cl = new CLibClassifier(nID, strClassifierName, strTables,
          (bFileMode || (parentCatalog != null && parentCatalog.IsStructureObjectsFolder)) ?
            strWhere + rootFilterWhere :
            AddStructureObjectsExcludeToWhere(strWhere + rootFilterWhere),
          bFileMode, LoadClassifierFields(nID, bFileMode), LoadClassifierTables(nID, bFileMode));
        ret = new CLibClassifierFilterItem(parentCatalog, nID, strClassifierName, cl.GetFilter(new List<object>(), 0, "", this),
          cl) { RootFilter = true };
      }
      catch (Exception ex)
      {
        RollbackTransaction();
        ReportError(ex);
      }
      return ret;

    }

    /// <summary>
    /// In file mode rootFilterWhere is not passed on, so the default empty string is used.
    /// </summary>
    public CLibClassifierFilterItem CreateClassifier(bool bFileMode, string strClassifierName, IEnumerable<ClassifierParamInfo> fields, CLibCatalogFilterItem parentFolder, int nParentCatalog, string rootFilterWhere = "")
    {
      if (bFileMode)
        return DoCreateClassifier(bFileMode, "FileClassifiers", "idFileClassifier",
          "FileClassifierParams", "FileClassifierSysParams", strClassifierName, fields, parentFolder, nParentCatalog);
      else
        return DoCreateClassifier(bFileMode, "Classifiers", "idClassifier",
          "ClassifierParams", "ClassifierSysParams", strClassifierName, fields, parentFolder, nParentCatalog, rootFilterWhere);
    }

    /// <summary>
    /// Returns null when the lambda fails and rollbackOnError reports failure. Unknown parameter
    /// names surface as failures there.
    /// </summary>
    public HierListClassifier CreateHierListClassifier(CLibCatalogFilterItem parentFolder, CLibObjectInfo hierListObject, string maskParamName, string paramName)
    {
      HierListClassifier ret = null;
      if (rollbackOnError(() =>
      {
        int nID = GetNewID("HierListClassifiers", 1);
        int idMaskParamDef = GetParamDef(maskParamName).midParamDef, idParamDef = GetParamDef(paramName).midParamDef;
        // The object is built before the insert, but it is only returned if the whole lambda
        // succeeds.
        ret = new HierListClassifier(CLIB_FILTER_SYSTYPES.SYSTP_OBJ_HIERLIST, nID, parentFolder, hierListObject.idObject,
          maskParamName, idParamDef) { mStrName = hierListObject.Name };
        // A null parentFolder stores the classifier at the root with a NULL parent.
        CurrentDbContext.Table(DataExtensions.DefaultTimeout).HierListClassifiers.Insert(idParentFolder: parentFolder == null ? null : (int?)parentFolder.nCatID,
          idClassifier: nID, idObjectHList: hierListObject.idObject, idParamDefMask: idMaskParamDef, idParamDef: idParamDef);
      })) return ret; else return null;
    }

    /// <summary>
    /// Rewrites the list object, mask parameter and value parameter of the row matching
    /// idClassifier.
    /// </summary>
    public void UpdateHierListClassifier(int idClassifier, int idObject, int idMask, int idParamDef)
    {
      CurrentDbContext.Table(DataExtensions.DefaultTimeout).HierListClassifiers.
        Update(idObjectHList: idObject,
        idParamDefMask: idMask, idParamDef: idParamDef).Where(idClassifier: idClassifier);
    }

    /// <summary>
    /// The rows are first loaded into a temporary table named tt_ plus the target table name. They
    /// are then copied with INSERT ... SELECT inside WithTableParams.
    /// </summary>
    protected void DoSaveClassifierParams(bool bFileMode, string strClassifierParams, string strIdClassifier, IEnumerable<NumberedItem<ClassifierParamInfo>> fields, int nID)
    {
      WithTableParams(() =>
        {
          if (bFileMode)
            DataExtensions.NonQuery(@"
INSERT INTO " + strClassifierParams + @" (" + strIdClassifier + @", idParamDef, ParamOrder)
    SELECT " + strIdClassifier + ", idParamDef, ParamOrder FROM " + (Dbcp.ServerType == EServerType.MSSQL ? "#tt_" : "tt_") + strClassifierParams, Command);
          else
            DataExtensions.NonQuery(@"
INSERT INTO " + strClassifierParams + @" (" + strIdClassifier + @", idParamDef, ParamOrder, IsLinkedObjectParam, idObjectRelationType, ObjectLinkDirection)
    SELECT " + strIdClassifier + ", idParamDef, ParamOrder, IsLinkedObjectParam, idObjectRelationType, ObjectLinkDirection FROM " + (Dbcp.ServerType == EServerType.MSSQL ? "#tt_" : "tt_") + strClassifierParams, Command);
        },
      new TableParam("tt_" + strClassifierParams, new string[] { 
        strIdClassifier + @" INT NOT NULL",
        "idParamDef INT NOT NULL",
        "ParamOrder INT NOT NULL",
        "IsLinkedObjectParam {0} NOT NULL".With(Dbcp.ServerType == EServerType.MSSQL ? "bit" : "bool"),
        "idObjectRelationType INT NULL",
        "ObjectLinkDirection {0} null".With(Dbcp.ServerType == EServerType.MSSQL ? "bit" : "bool") },
      new TupleSeqDataReader(6, fields.Select(f => new object[] { nID, f.Item.idParamDef, f.Number,
          Connection.MakeDbBool(f.Item.idObjectRelationType.HasValue), 
          f.Item.idObjectRelationType.HasValue ? f.Item.idObjectRelationType.FromValue(ort => ort, 0) : (int?)null, 
          f.Item.idObjectRelationType.HasValue ? (object)Connection.MakeDbBool(true) : null })), true));
    }

  }
}
