/*
 * Wraps one parameter type row, taking its id, TypeName and TypeCaption columns. It prints as "#",
 * the id, the name, then the caption in parentheses.
 */
using System.Collections.Concurrent;

using NData;

namespace CADLibKernel.DataModels {
	partial class dmParamDefs {
		public class ParamType {
			public idParamType idType;
			public string Name;
			public string Caption;

			public ParamType(dynamic row) {
				idType = new idParamType(row.idType);
				Name = row.TypeName;
				Caption = row.TypeCaption;
			}

			public override string ToString() { return string.Format("#{0} {1} ({2})", idType, Name, Caption); }
		}
	}
}
