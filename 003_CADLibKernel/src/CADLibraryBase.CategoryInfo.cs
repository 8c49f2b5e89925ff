/*
 * Reads one object category's full record, then fills optional parts with separate queries on the
 * current database context: the icon, default parameter values keyed by parameter name, and the
 * table-column parameter names.
 */
using System;
using System.Data;
using Npgsql;
using System.Collections.Generic;
using System.Linq;
using LightweightDataAccess;
using CoSql.Runtime;
using NAlgorithms;
using NExtensions;
using Ionic;
using Ionic.Zip;
using NLog;

namespace CADLibKernel
{
  public partial class CADLibraryBase : IObjectTreeQuery
  {
    #region IEngineeringBaseManager Members
    public CLibCategoryFullInfo GetCategoryInfo(int nCategoryId, bool bReadIcon = true
      , bool bReadDefaultParams = true, bool bReadParamsTable = true)
    {
      CLibCategoryFullInfo resultCat = this.CurrentDbContext.QuerySingleOrDefault<CLibCategoryFullInfo>(db => db.ObjectCategories.Where(idObjectCategory: nCategoryId)
        , row => new CLibCategoryFullInfo(row));

      // A missing category row yields null, and no further queries run.
      if (resultCat == null) return null;
      else if (bReadIcon && resultCat.idIcon > 0)
      {
        // Runs only when the category row refers to an icon, meaning idIcon is positive.
        resultCat.Icons = GetIcon(resultCat.idIcon);
      }

      if (bReadDefaultParams)
      {
        // A later row with the same parameter name overwrites the earlier one, and a null comment
        // becomes an empty string.
        this.CurrentDbContext.QuerySet(db => db.ParametersDefault().Where(idObjectCategory: nCategoryId).idParamDef.idParamDef.ParamDefs()
        , (deflt, paramdef) => new Tuple<string, string, string>(paramdef.Name, deflt.Value, deflt.Comment ?? "")
        , rows => rows.Iter(row => resultCat.DefaultParameters[row.Item1] = new KeyValuePair<string, string>(row.Item2, row.Item3))
        , new QueryOptions() { Distinct = true });
      }

      if (bReadParamsTable)
      {
        // Column names are sorted on ColumnOrder.
        resultCat.TableRepresentationParams = this.CurrentDbContext
          .QuerySet(db => db.CatTableDefs().Where(idObjectCategory: nCategoryId).OrderBy(ColumnOrder: true).idParamDef.idParamDef.ParamDefs(), (ctd, col) => (string)col.Name
          , rows => rows.ToList());
      }

      return resultCat;
    }

    #endregion
  }
}
