/*
 * Presents a sequence of strings as a one-column reader read with GetString.
 */
using System.Collections.Generic ;

namespace LightweightDataAccess
{
	public class StringSeqDataReader : EnumerableDataReader<string>
	{
		public StringSeqDataReader (IEnumerable<string>	seq) : base(seq)
		{
		}
		public override string GetString (int i)	{ assertZeroColumnIndex(i) ; return mValue ; }
	}
}
