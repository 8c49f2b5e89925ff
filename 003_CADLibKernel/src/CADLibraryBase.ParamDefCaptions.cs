/*
 * Loads parameter definitions and looks up their captions from the current database context.
 * GetParamDefs fills a dictionary of definitions keyed by id, then runs a second query whose
 * category rows are appended to the matching definition's list, so the definitions query must run
 * first. The two caption lookups each query one definition and fall back to a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SyleVik;
using Dependency;
using FLib;
using NBuild;
using NData;
using NExtensions;
using LightweightDataAccess;
using SylaLia;


namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        public static List<CLibParamDefInfo> GetParamDefs(DbContext dbContext)
        {
            // Keyed by definition id so category rows can find their owner; Add throws if two rows
            // share an id.
            Dictionary<int, CLibParamDefInfo> paramDefs = new Dictionary<int, CLibParamDefInfo>();

            dbContext.QuerySet<CLibParamDefInfo>(
                db => db.ParamDefs,
                row => new CLibParamDefInfo(row, false)
                {
                    mCategories = new List<CLibParamCategoryInfo>(),
                },
                rows => rows.Iter(row => paramDefs.Add(row.midParamDef, row))
                );

            dbContext.QuerySet<KeyValuePair<int, CLibParamCategoryInfo>>(
                db => db.ParamCategory().OrderBy(Name: true).idParamCategory.idParamCategory.ParamCategories(),
                (pc, pcs) =>
                    new KeyValuePair<int, CLibParamCategoryInfo>
                    (
                        pcs.idParamDef,
                        new CLibParamCategoryInfo()
                        {
                            mstrName = pc.Name,
                            idCategoryOrder = pc.CategoryOrder,
                            idParamOrder = pcs.ParamOrder,
                        }
                    ),
                rows => rows.Iter(row => paramDefs[row.Key].mCategories.Add(row.Value))
                );

            return paramDefs.Values.ToList<CLibParamDefInfo>();
        }

        public string GetParamDefCaption(int nParam)
        {
            // A null caption or any exception gives an empty string, so callers never receive
            // null.
            try
            {
                return (CurrentDbContext.QuerySingleOrDefault<string>(
                        db => db.ParamDefs.Where(idParamDef: nParam),
                        row => (string)row.Caption
                    )) ?? string.Empty;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetParamDefCaption(string strParamDefName)
        {
            // The name is matched case-insensitively, and a missing caption or any exception
            // returns the name itself as the caption.
            try
            {
                return (CurrentDbContext.QuerySingleOrDefault<string>(
                        db => db.ParamDefs.Where(Name: Case.Insensitive(strParamDefName)),
                        row => (string)row.Caption
                    )) ?? strParamDefName;
            }
            catch (Exception)
            {
                return strParamDefName;
            }
        }
    }
}
