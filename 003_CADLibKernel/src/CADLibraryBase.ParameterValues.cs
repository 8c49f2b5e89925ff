/*
 * Reads parameter categories, value lists and parameter definitions from the library database.
 * Category and commented-value lookups go through CurrentDbContext.QuerySet and fold their rows
 * into sorted lists. The other value lookups build SQL text and pass it to DoGetParameterValues,
 * which turns each row into a CLibParamValue. GetParameterValues picks a fixed query for some
 * negative ids, a preset date list, or a generated query for positive ids. QueryParamDefs combines
 * system parameter definitions held in memory with rows read from ParamDefs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
        public System.Collections.Generic.SortedList<int, string> GetParameterCategoriesAll()
		{
			return CurrentDbContext.QuerySet(
				db => db.ParamCategory,
				row => Tuple.Create((int)row.idParamCategory, (string)row.Name),
				rows => rows.ToSortedList(r => r.Item1, r => r.Item2),
				null);
		}

		/// <summary>
		/// Unlike GetParameterCategoriesAll, this returns only the categories linked through
		/// ParamCategories to the given definition, keyed by category id.
		/// </summary>
		public System.Collections.Generic.SortedList<int, string> GetParameterCategories(int nIdParamDef)
		{
			return CurrentDbContext.QuerySet(
				db => db
				.ParamCategory()
				.idParamCategory
				.idParamCategory
				.ParamCategories()
				.Where(idParamDef: nIdParamDef),
				row => Tuple.Create((int)row.idParamCategory, (string)row.Name),
				rows => rows.ToSortedList(r => r.Item1, r => r.Item2),
				null);
		}

		/// <summary>
		/// Keys are the values themselves, so a repeated value keeps only the comment of its
		/// first row.
		/// </summary>
		public System.Collections.Generic.SortedList<string, string> GetParameterValuesCommented(int nIdParamDef)
		{
			return CurrentDbContext.QuerySet(
				db => db
				.ParamValues
				.Where(idParamDef: nIdParamDef)
				.OrderBy(Value: true),
				row => Tuple.Create((string)row.Value, (string)row.Comment),
				rows => rows.GroupBy(r => r.Item1).Select(g => g.First()).ToSortedList(r => r.Item1, r => r.Item2),
				null);
		}

		public System.Collections.Generic.List<CLibParamValue> GetParamDefValues(int nIdParamDef)
		{
			// Because idParamValue is among the distinct columns, a value stored under several ids
			// comes back once per id, ordered by id first.
			var strQry = string.Format("select distinct Value, Comment, idParamValue from ParamValues where idParamDef={0} order by idParamValue, Value, Comment", nIdParamDef);

			return DoGetParameterValues(strQry);
		}

		public System.Collections.Generic.List<CLibParamValue> DoGetParameterValues(string strQry)
		{
			return strQry.ToEnumerable(Command, row => {
				// A row whose first column is DBNull becomes null and is filtered out below, so
				// results never hold a null value; the second column is turned into text.
				return row.IsDBNull(0) ? null : new CLibParamValue(row.GetValue(0), row.GetValue(1).ToString());
			}).Where(pv => pv != null).ToList();
		}

        public List<CLibParamValue> GetParameterValues(int nParamDefId, bool bFileMode)
        {
            // Id 0 returns an empty list without touching the database.
            if (nParamDefId == 0)
            {
                return Empty<CLibParamValue>.List;
            }

            string strQry;

            // Negative ids name built-in sources; each query selects a value column and a comment
            // column, using '' where the table has no comment, because DoGetParameterValues reads
            // both positions.
            if (nParamDefId < 0)
            {
                switch (nParamDefId)
                {
                    case -12:
                        strQry = "select distinct Caption, SysName from FileCategories order by Caption";
                        break;

                    case -11:
                        strQry = "select distinct Caption, Extension from FileTypes order by Caption";
                        break;

                    case -2:
                        strQry = "select distinct Caption, '' from ObjectCategories order by Caption";
                        break;

                    case -3:
                        strQry = "select distinct Name, '' from SysUsers order by Name";
                        break;
                    case -4: // Date time parameter predefined values (http://msdn.microsoft.com/ru-ru/library/system.datetime.aspx)
                        // The date presets are returned directly, with no query.
                        return new[] { PRED_DATE_NOW, PRED_DATE_LAST_DAY, PRED_DATE_LAST_WEEK, PRED_DATE_LAST_MONTH, PRED_DATE_LAST_YEAR }.Select(pred => new CLibParamValue(pred)).ToList();
                    case -5:
                        strQry = "select distinct Caption, '' from SysStatuses order by Caption";
                        break;
                    default:
                        // Negative ids not listed above, such as -1, yield an empty list.
                        return Empty<CLibParamValue>.List;
                }
            }
            else
            {
                // Positive ids get a query built from the value table chosen by bFileMode.
                strQry = GetParamValuesQuery(new idParamDef(nParamDefId), bFileMode);
            }

            return DoGetParameterValues(strQry);
        }



        private string GetParamValuesQuery(idParamDef nParamDefId, bool bFileMode)
        {
            return GetParamValuesTable(bFileMode, (int)nParamDefId, bCommentMode: false).MakeParamDefValuesQuery();
        }



        public Dictionary<int, Dictionary<string, object>> QueryParamDefs(IEnumerable<int> paramDefIds, IEnumerable<string> fields)
        {
            // idParamDef is added if the caller left it out, because the fetched rows are keyed by
            // it below.
            var fieldsList = fields.Any(f => f == "idParamDef")
                ? fields.ToList()
                : fields.Concat("idParamDef".ToEnumerable()).ToList();

            // Both filters are lazy and are evaluated again each time they are enumerated.
            var systemParamIds = paramDefIds.Where(id => SystemParameters.IsSystemParameter(id));
            var otherIds = paramDefIds.Where(FLib.Func.Not<int>(id => SystemParameters.IsSystemParameter(id)));

            Dictionary<int, Dictionary<string, object>> systemParamDefs = 
                systemParamIds.Select(id=> SystemParameters.Instance.Params.First(p => p.Id == id))
                .ToDictionary(p => p.Id, p => p.ToDictionary());

            // When every id is a system parameter, no SQL is issued.
            if (otherIds.Any())
            {
                var otherParamsDefs = 
                    ("SELECT {0} FROM ParamDefs WHERE idParamDef IN ({1})"
                    .With(fieldsList.JoinWithComma(doEmbrace: true), otherIds.JoinWithComma(doEmbrace: true)))
                    .ToEnumerable(Command, row =>
                        row
                            .ToEnumerable(withDbNull: false)
                            .Select((value, pos) => TupleExtensions.Tuple(fieldsList[pos], value))
                            .ToDictionary(t => t.Item1, t => t.Item2)
                    ).ToDictionary(p => (int)p["idParamDef"]);

                return systemParamDefs.Merge(otherParamsDefs);
            }
            else
            {
                return systemParamDefs;
            }
        }
	}
}
