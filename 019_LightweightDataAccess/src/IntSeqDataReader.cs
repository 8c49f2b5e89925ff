/*
 * Presents a sequence of int values as a one-column reader read with GetInt32.
 */
using System.Collections.Generic ;

namespace LightweightDataAccess
{
	public class IntSeqDataReader : EnumerableDataReader<int>
	{
		public IntSeqDataReader (IEnumerable<int>	seq) : base(seq)
		{
		}
		public override int GetInt32 (int i)	{ assertZeroColumnIndex(i) ; return mValue ; }
	}
}
