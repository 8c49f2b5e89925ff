/*
 * Loads and caches the library's parameter types, definitions and categories, and links
 * definitions and categories to each other in both directions. Load clears every lookup, then runs
 * four queries in a fixed order: types, definitions with their left-joined tables, categories,
 * then the links. The links resolve their ids against the two dictionaries filled before them, so
 * that query must run last. The library comes in as a delegate that is called again for each
 * query, so every query reads the database context current at that call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using DependencyCollections;
using LightweightDataAccess;
using NData;
using NExtensions;

namespace CADLibKernel.DataModels {
	public partial class dmParamDefs {
		readonly Func<CADLibraryBase> library;

		public readonly SortedList<idParamType, ParamType> paramTypes = new SortedList<idParamType, ParamType>();
		public readonly IndependentDictionary<int, ParamCategory> categoriesById = new IndependentDictionary<int, ParamCategory>();
		public readonly SortedList<string, ParamCategory> categoriesByName =
			new SortedList<string, ParamCategory>(StringComparer.CurrentCultureIgnoreCase);
		public readonly IndependentDictionary<int, ParamDef> paramDefsById = new IndependentDictionary<int, ParamDef>();
		/// <summary>
		/// Name lookups ignore case under the current culture.
		/// </summary>
		public readonly SortedList<string, ParamDef> paramDefsByName = new SortedList<string, ParamDef>(StringComparer.CurrentCultureIgnoreCase);

		public dmParamDefs(Func<CADLibraryBase> library) {
			this.library = library;
		}

		public void Clear() {
			paramTypes.Clear();
			categoriesById.Clear();
			categoriesByName.Clear();
			paramDefsById.Clear();
			paramDefsByName.Clear();
		}

		/// <summary>
		/// Returns the distinct categories of the given definitions in first-seen order,
		/// deduplicated by name ignoring case rather than by id, so categories named "Pipe" and
		/// "PIPE" yield only the first.
		/// </summary>
		public static IEnumerable<ParamCategory> GetCategories(IEnumerable<ParamDef> paramDefs) {
			var dic = new Dictionary<string, ParamCategory>(StringComparer.CurrentCultureIgnoreCase);
			var list = new List<ParamCategory>();
			foreach (var paramDef in paramDefs)
				foreach (ParamCategory paramCategory in paramDef.Categories) {
					ParamCategory pCat;
					if (!dic.TryGetValue((string)paramCategory.Name, out pCat)) {
						dic.Add((string)paramCategory.Name, paramCategory);
						list.Add(paramCategory);
					}
				}
			return list;
		}

		public void Load() {
			Clear();

			library().CurrentDbContext.QuerySet(db => db.ParamTypes, row => new ParamType(row),
				rows => rows.Iter(row => { paramTypes.Add(row.idType, row); }));

			library().CurrentDbContext.QuerySet(db => db.ParamDefs().idParamTable.idParamTable.ParamTables(eJoin.Left),
				(pd, pt) => new ParamDef(pd, pt),
				rows => rows.Iter(row => {
					paramDefsById.Add(row.idParamDef, row);
					// SortedList.Add throws on an existing key, so two definitions whose names
					// differ only in case stop the load partway.
					paramDefsByName.Add((string)row.Name, row);
				}));

			library().CurrentDbContext.QuerySet(db => db.ParamCategory.OrderBy(CategoryOrder: true),
				row => new ParamCategory { idParamCategory = row.idParamCategory, Name = row.Name },
				rows => rows.Iter(row => {
					categoriesById.Add(row.idParamCategory, row);
					categoriesByName.Add((string)row.Name, row);
				}));

			library().CurrentDbContext.QuerySet(db => db.ParamCategory().idParamCategory.idParamCategory.ParamCategories().OrderBy(ParamOrder: true),
				(pc, pcs) => {
					ParamCategory paramCategory = null;
					ParamDef paramDef = null;
					// A link whose category or definition id was not loaded is skipped without
					// error.
					if (categoriesById.TryGetValue(pc.idParamCategory, out paramCategory))
						if (paramDefsById.TryGetValue(pcs.idParamDef, out paramDef)) {
							paramDef.Categories.Add(paramCategory);
							paramCategory.ParamDefs.Add(paramDef);
						}
					// The returned zero is never used, because the linking happens as each row is
					// projected.
					return 0;
				}, rows => rows.Iter(_ => { }));
		}
	}
}
