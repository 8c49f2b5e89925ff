/*
 * Presents a sequence of Guid values as a one-column reader read with GetGuid.
 */
using System.Collections.Generic ;

namespace LightweightDataAccess
{
	public class GuidSeqDataReader : EnumerableDataReader<System.Guid>
	{
		public GuidSeqDataReader (IEnumerable<System.Guid>	seq) : base(seq)
		{
		}
		public override System.Guid GetGuid (int i)	{ assertZeroColumnIndex(i) ; return mValue ; }
	}
}
