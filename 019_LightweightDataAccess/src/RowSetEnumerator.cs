/*
 * Walks the rows of a DynamicDataRecord and turns each row into a result object. MoveNext advances
 * the reader, and Current runs convertRow over the shared column alias maps on every access, so
 * reading Current twice converts the row twice.
 */
using System.Collections ;
using System.Collections.Generic ;

namespace LightweightDataAccess
{
	internal class RowSetEnumerator<TResultRow> : IEnumerator<TResultRow>
	{
		public RowSetEnumerator (DynamicDataRecord				reader,
								 object[]						columnAliasMaps,
								 System.Func<object[],TResultRow>	convertRow)
		{
			mReader				= reader ;
			mColumnAliasMaps	= columnAliasMaps ;
			mConvertRow			= convertRow ;
		}
		public void Reset ()
		{
			// The reader only moves forward, so restarting is not possible.
			throw new System.NotSupportedException() ;
		}

		public bool MoveNext ()
		{
			return mReader.Read() ;
		}
		public TResultRow Current			{ get { return mConvertRow(mColumnAliasMaps) ; } }
		object IEnumerator.Current	{ get { return mConvertRow(mColumnAliasMaps) ; } }
		public void Dispose ()
		{
			// Disposing the enumerator also disposes the wrapped reader.
			mReader.Dispose() ;
		}

		private readonly DynamicDataRecord		mReader ;
		private readonly object[]				mColumnAliasMaps ;
		private readonly System.Func<object[],TResultRow>	mConvertRow ;
	}
}
