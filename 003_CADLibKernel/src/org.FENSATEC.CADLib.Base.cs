/*
 * Reads parameter definitions and parameter categories from the default database. ParamDefs first
 * gathers the names of parameter definitions linked to the kernel's selected object categories,
 * then runs a SQL query restricted to those names and sorted by column order. ParamCategories
 * joins categories to definitions and pairs each definition name with its category data. Each call
 * builds and returns a new list, reading only ObjectCategories and Database.DefaultDb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Dependencies;
using FlexDriver;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns a list of accessible Parameters within this kernel.
        /// </summary>
        /// <returns></returns>
        public List<Dependencies.ParamDef> ParamDefs()
        {
            List<Dependencies.ParamDef> list = new List<Dependencies.ParamDef>();

            Database database = Database.DefaultDb;
            string sql;

            // When ObjectCategories is null or its first entry is "*", no query runs and the
            // returned list is empty.
            if (this.ObjectCategories != null && this.ObjectCategories[0].idObjectCategory != "*") // "*"==all ObjectCategories
            {
                sql = @"select paramdef.name, paramdef.title, paramdef.data_type, 
                        paramdef.char_length,  paramdef.""null"", paramdef.default_value, paramdef.constraint_expression
                    from (paramdef inner join paramcategory on paramdef.idparamdef = paramcategory.idparamdef)
                        where paramcategory.idparamcategory='ParamDefs'";

                List<string> strs = new List<string>();
                // Each joined row yields a definition name and the category name, so a definition
                // in several categories can appear more than once.
                foreach (var pdOc in database.Select(
                    db => db.ParamDefs().idParamDef.idParamDef.CatTableDefs().OrderBy(ColumnOrder: true).idObjectCategory.idObjectCategory.ObjectCategories(),
                    (pd, ctd, oc) => new Tuple<string, string>(pd.Name, oc.Name)))
                {
                    if (this.ObjectCategories.Any(c => c.idObjectCategory == pdOc.Item2))
                    {
                        // Doubling single quotes keeps the name a valid SQL literal, e.g. O'Brien
                        // becomes 'O''Brien'; a null name becomes ''.
                        strs.Add("'" + (pdOc.Item1 ?? string.Empty).Replace("'", "''") + "'");
                    }
                }

                // If no definition matched, the query is skipped, so an empty IN list is never
                // sent.
                if (strs.Count > 0)
                {
                    sql += " and paramcategory.idparamdef in (" + string.Join(",", strs) + ")";
                    sql += " order by paramcategory.columnorder";

                    database.DataRead(delegate (IDataRecord row)
                    {
                        // A null char_length becomes 0, and any nonzero "null" flag means the
                        // parameter accepts null.
                        list.Add(new Dependencies.ParamDef(row.GetString(0), row.GetString(1), row.GetInt32(2), row.IsDBNull(3) ? 0 : row.GetInt32(3)
                            , row.GetInt16(4) != 0, row.GetString(5), row.GetString(6)));
                    }, sql);
                }
            }

            return list;
        }



        /// <summary>
        /// Returns a list of Parameter Categories within this kernel.
        /// </summary>
        /// <returns></returns>
        public List<Tuple<string, Dependencies.ParamDefCategory>> ParamCategories()
        {
            List<Tuple<string, Dependencies.ParamDefCategory>> list = new List<Tuple<string, Dependencies.ParamDefCategory>>();

            // One tuple is added per joined row, keyed by the definition name.
            list.AddRange(Database.DefaultDb.Select(
                db => db.ParamCategory().idParamCategory.idParamCategory.ParamCategories().idParamDef.idParamDef.ParamDefs(),
                (pc, pcs, pd) => new Tuple<string, Dependencies.ParamDefCategory>(pd.Name, new Dependencies.ParamDefCategory(pc.Name, pc.CategoryOrder, pcs.ParamOrder))));

            return list;
        }


    }
}
