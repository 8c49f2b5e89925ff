/*
 * Holds one parameter category with its id and name, the definitions linked to it, and a filter
 * that picks from any given definitions those listing this exact category.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using DependencyCollections;

using FLib;

using NExtensions;

namespace CADLibKernel.DataModels {
	partial class dmParamDefs {
		public class ParamCategory {
			public int idParamCategory;
			public Str Name;

			public override string ToString() { return (string)Name; }

			public IEnumerable<ParamDef> GetIncludedParamDefs(IEnumerable<ParamDef> paramDefs) {
				// Matching uses reference equality, so a separate instance with the same id or
				// name does not count.
				return paramDefs.Where(p => p.Categories.Any(c => c == this));
			}

			public readonly IndependentList<ParamDef> ParamDefs = new IndependentList<ParamDef>();
		}
	}
}
