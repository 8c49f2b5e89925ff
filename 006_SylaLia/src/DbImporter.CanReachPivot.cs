using System.Collections.Generic;
using System.Linq;
using NExtensions;

namespace SylaLia {

	public partial class DbImporter {

		public partial class DbContainer {

			partial class TableQuery {
				/// <summary>
				/// True if the pivot is this table or is reached through links that avoid the tables
				/// already passed.
				/// </summary>
				bool canReachPivot(IEnumerable<TableQuery> passed) {
					var passedAndThis=passed.Concat(this.ToEnumerable()).ToList();
					return IsPivot || Ancestors.Concat(Descendants).Any(t=>!passedAndThis.Contains(t) && t.canReachPivot(passedAndThis));
				}
			}
		}
	}
}
