/*
 * Reads and writes parameter definitions in the library database: single definitions by id or by
 * name, their categories, the list of types, and bulk replacement of allowed values and category
 * links. Bulk writes stage rows in a temporary table filled from an in-memory reader through
 * WithTableParams, then copy them into the real table with one INSERT…SELECT.
 */
using FLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LightweightDataAccess;
using NExtensions;
using System.Xml.XPath;
using System.Data.Common;
using System.Data;

namespace CADLibKernel
{
  public partial class CADLibraryBase : IObjectTreeQuery
  {
    public CLibParamDefInfo GetParamDef(int nIdParamDef)
    {
      return CurrentDbContext.QuerySingleOrDefault<CLibParamDefInfo>
        (db => db.ParamDefs.Where(idParamDef: nIdParamDef), 
        row => new CLibParamDefInfo(row, false));
    }
    public CLibParamDefInfo GetParamDef(string strParamName)
    {
      // The name is matched without regard to case.
      return CurrentDbContext.QuerySingleOrDefault<CLibParamDefInfo>
        (db => db.ParamDefs.Where(Name: Case.Insensitive(strParamName)), 
        row => new CLibParamDefInfo(row, false));
    }
    public List<CLibParamCategoryInfo> GetParamDefCategories(int nIdParamDef)
    {
      // The query is marked Distinct, so repeated joined rows collapse into one category entry.
      return CurrentDbContext.QuerySet(
        db => db.ParamCategory().idParamCategory.idParamCategory.ParamCategories().Where(idParamDef: nIdParamDef),
        (pc, pcs) => new CLibParamCategoryInfo(pc, pcs),
        rows => rows.ToList(),
        new QueryOptions { Distinct = true });
    }
    public SortedList<int, string> GetTypesList()
    {
      // Rows are read in type-id order and keyed by idType, mapping each id to its caption.
      return CurrentDbContext.QuerySet(db => db.ParamTypes.OrderBy(idType: true),
          row => new Tuple<int, string>(row.idType, row.TypeCaption),
          rows => rows.ToSortedList(t => t.Item1, t => t.Item2));
    }
    protected void DoSetParamDefCategories(int nParamCurrent, List<int> selCategories)
    {
      // This only inserts rows and removes no existing links for nParamCurrent, so a caller must
      // clear the old links first or it gets duplicates.
      WithTableParams(() => DataExtensions.NonQuery(@"INSERT INTO ParamCategories (idParamDef, idParamCategory) SELECT idParamDef, idParamCategory FROM #tt_ParamCategories", Command),
        new TableParam("tt_ParamCategories", new[] { "idParamDef int not null", "idParamCategory int not null" },
          new TupleSeqDataReader(2, selCategories.Select(c => new object[] { nParamCurrent, c })), true));
    }
    public bool UpdateParamDefValues(int nParamDefId, SortedList<string,string> vals)
    {
      return doTrans(txn =>
      {
        // Old values are deleted inside the same transaction, so the new set replaces them fully
        // or not at all.
        CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamValues.Delete(idParamDef: nParamDefId);
        int nMaxID = GetNewID("ParamValues", vals.Count);
        // Each row's id is nMaxID plus its position; with nMaxID 100 and three values, the ids are
        // 100, 101 and 102. The list key goes to Value and its value to Comment.
        WithTableParams(() => DataExtensions.NonQuery(@"INSERT INTO ParamValues (idParamValue, idParamDef, Value, Comment) SELECT idParamValue, idParamDef, Value, Comment FROM #tt_ParamValues", Command),
          new TableParam("tt_ParamValues", new string[] { "idParamValue int not null", "idParamDef int not null", "Value nvarchar(440)", "Comment nvarchar(1024)" },
            new TupleSeqDataReader(4, vals.Select((v,n) => new object[]{nMaxID + n, nParamDefId, v.Key, v.Value})), true));
      });
    }
    public bool UpdateParamDefs(IDataReader drDeleted, IDataReader drCreatedAndUpdated, IDataReader drCategories, IDataReader drValues, IDataReader drCategory, bool updateExisting, bool logChanges, bool deleteUnusedCategories)
    {
      try
      {
        // Any exception is passed to ReportError and turned into a false result instead of being
        // thrown.
        UpdateParamDefs(CurrentDbContext, drDeleted, drCreatedAndUpdated, drCategories, drValues, drCategory, updateExisting, logChanges, deleteUnusedCategories);
        return true;
      }
      catch (Exception x)
      {
        ReportError(x);
        return false;
      }
    }
  }
}
