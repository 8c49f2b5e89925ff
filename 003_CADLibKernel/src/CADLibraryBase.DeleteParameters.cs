/*
 * Deletes object and file parameter values through stored procedures, resolves parameter names to
 * definition ids, and collects one object's parameter values from three typed tables. Bulk
 * deletion sends the object ids and definition ids together as table parameters. Single-file
 * deletion runs inside doTrans. Name lookup first maps reserved "SYS_" names to fixed ids, then
 * falls back to a case-insensitive query of parameter definitions that yields 0 when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using NLog;
using NData;
using CoSql;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
  public partial class CADLibraryBase: IObjectTreeQuery 
  {
    //
    // Parameter definitions
    //

    public void DeleteObjectParameters(IEnumerable<idObject> objects, IEnumerable<idParamDef> parms)
    {
      // Each id sequence is streamed through an IntSeqDataReader into a table parameter with one
      // non-null int column, and the stored procedure runs with both tables.
      CurrentDbContext.WithTableParams(() =>
        CurrentDbContext.SP(DataExtensions.DefaultTimeout).spDeleteObjectParametersMOMP(),
        new TableParam(
          "tt_InputObjects"
          ,new[] {"idObject int not null"}
          ,new IntSeqDataReader( objects.Select(x => x.Value) )
          ,true
        )
        ,new TableParam(
          "tt_InputParamDef"
          ,new string[] {"idParamDef int not null"}
          ,new IntSeqDataReader(parms.Select(x => x.Value) )
          ,true
          )
        );

    }

    public void DeleteFileParameter(int idFile, string strName)
    {
      doTrans((DbTransactionInfo info) => DoDeleteFileParameter(idFile, strName));
    }

    public int GetParamDefIdWithSystem(string strParamName)
    {
      // A name must be longer than four characters, so "SYS_" alone goes to the database lookup.
      // Both checks compare upper-cased text, and a "SYS_" name that matches no constant also
      // falls through to GetParamDefId.
      if (strParamName.Length > 4 && strParamName.Substring(0, 4).ToUpper() == "SYS_")
      {
        switch (strParamName.ToUpper())
        {
          // Object system names map to -1 through -6, while file system names return their own id
          // constants.
          case SYS_NAME:
            return -1;
          case SYS_CATEGORY:
            return -2;
          case SYS_USER:
            return -3;
          case SYS_MODIFIED:
            return -4;
          case SYS_STATUS:
            return -5;
          case SYS_ELEMENT_INDEX:
            return -6;
          case SYS_FILE_NAME:
            return SYS_FILE_NAME_ID;
          case SYS_FILE_TYPE:
            return SYS_FILE_TYPE_ID;
          case SYS_FILE_CATEGORY:
            return SYS_FILE_CATEGORY_ID;
          case SYS_FILE_MODIFIED:
            return SYS_FILE_MODIFIED_ID;
          case SYS_FILE_UID:
            return SYS_FILE_UID_ID;
        }
      }
      return GetParamDefId(strParamName);
    }

		public int GetParamDefId(string strParamName)
		{
			try
			{
        // Single quotes are doubled before matching. A missing name and a caught exception both
        // give 0, and the exception is passed to ReportError first.
        int? res = CurrentDbContext.QuerySingleOrDefault<int?>(
          db => db.ParamDefs.Where(Name: Case.Insensitive(strParamName.Replace("'", "''")))
          ,row => (int?)row.idParamDef);
        return res ?? 0;
			}
			catch (Exception exc)
			{
				ReportError(exc);
				return 0;
			}
    }

    protected void DoDeleteParameter(int idObject, int nParamId)
    {
      SP(0).spDelObjectParameterById(
        idObject: idObject, idParamDef: nParamId);
    }

    protected void DoDeleteParameter(int idObject, string strName)
    {
      SP(0).spDelObjectParameterByName(
        idObject: idObject, paramName: strName);
    }

    /// <summary>
    /// These delete helpers open no transaction themselves; DeleteFileParameter wraps this one in
    /// doTrans.
    /// </summary>
    protected void DoDeleteFileParameter(int idFile, string strName)
    {
      SP(0).spDelFileParameterByName(
        idFile: idFile, paramName: strName);
    }

    protected Dictionary<int, CLibParamValue> GetObjectParamValuesExt(CLibObjectInfo obj)
    {
      // Values from the STR, INT and DBL tables merge into one map keyed by idParamDef.
      // Dictionary.Add throws if the same definition id is found twice.
      var res = new Dictionary<int, CLibParamValue>();
        
      GetObjectParamValuesFromTable(
        obj
        ,db => db.Parameters_STR
        ,res
      );

      GetObjectParamValuesFromTable(
        obj
        ,db => db.Parameters_INT
        ,res
      );

      GetObjectParamValuesFromTable(
        obj
        ,db => db.Parameters_DBL
        ,res
      );

      return res;
    }

    private void GetObjectParamValuesFromTable(CLibObjectInfo obj, Func<dynamic, dynamic> table, Dictionary<int, CLibParamValue> res)
    {
      // Rows of the chosen table are filtered by the object's id, and each becomes a
      // value-and-comment pair added to the shared map.
      CurrentDbContext.QuerySet<KeyValuePair<int, CLibParamValue>>(
        db => table(db).Where(idObject: obj.idObject)
        ,row => new KeyValuePair<int, CLibParamValue>(row.idParamDef, new CLibParamValue(row.Value, row.Comment))
        ,rows => rows.Iter(kv => res.Add(kv.Key, kv.Value))
      );
    }
	}
}
