/*
 * Represents one parameter definition built from a definition row and a left-joined table row.
 * Equality and hashing use only the numeric id, so two instances loaded separately compare equal
 * and share a hash bucket.
 */
using System.Collections.Concurrent;

using DependencyCollections;

using FLib;

using NExtensions;

namespace CADLibKernel.DataModels {
	partial class dmParamDefs {
		public class ParamDef {
			public int idParamDef;
			public Str Name;
			public Str Caption;
			public int? idType;
			public int? Size;
			public string DefaultValue;
			public string DefaultValueComment;
			public readonly IndependentList<ParamCategory> Categories = new IndependentList<ParamCategory>();
			public optref<ParamTable> ParamTable;

			public ParamDef(dynamic paramDef, dynamic paramTable) {
				idParamDef = paramDef.idParamDef;
				Name = paramDef.Name;
				Caption = paramDef.Caption;
				idType = paramDef.idType;
				Size = paramDef.Size;
				DefaultValue = paramDef.DefaultValue;
				DefaultValueComment = paramDef.DefaultValueComment;
				// When the left join found no table, the table id is null and ParamTable stays
				// unset.
				if (paramTable.idParamTable != null)
					ParamTable = optref.to_optref(new ParamTable(paramTable));
			}

			/// <summary>
			/// The string form comes from Caption combined with Name through Or.
			/// </summary>
			public override string ToString() { return (string)Caption.Or(Name); }
			public override int GetHashCode() { return idParamDef.GetHashCode(); }

			public override bool Equals(object obj) {
				return obj != null && obj.GetType() == GetType() && ((ParamDef)obj).idParamDef == idParamDef;
			}

			/// <summary>
			/// An id of zero or below marks a system definition, so id -3 gives true and id 5
			/// false.
			/// </summary>
			public bool IsSystem { get { return idParamDef <= 0; } }
		}
	}
}
