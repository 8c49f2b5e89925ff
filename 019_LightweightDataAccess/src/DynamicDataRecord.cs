/*
 * Wraps an IDataReader so that rows can be read by column name, by ordinal or through dynamic
 * member access. Column getters are chosen once from the reader's field types, and each getter
 * turns database nulls into null.
 */
using System ;
using System.Data ;
using System.Dynamic ;

namespace LightweightDataAccess
{
	public class DynamicDataRecord : DynamicObject, IDisposable
	{
		public DynamicDataRecord (IDataReader record)
		{
			mRecord		= record ;
			// Getters are fixed by the field types at construction; int, string, bool and DateTime
			// columns use typed reads, and any other type goes through GetValue.
			mGetValue	= new Func<int,object>[mRecord.FieldCount] ;
			for ( int i = 0 ; i < mRecord.FieldCount ; i++ )
			{
				var	fieldType	= mRecord.GetFieldType(i) ;
				if ( fieldType == typeof(int) )				mGetValue[i]	= makeGetValue<int>(mRecord.GetInt32) ;
				else if ( fieldType == typeof(string) )		mGetValue[i]	= makeGetValue<string>(mRecord.GetString) ;
				else if ( fieldType == typeof(bool) )		mGetValue[i]	= makeGetValue<bool>(mRecord.GetBoolean) ;
				else if ( fieldType == typeof(DateTime) )	mGetValue[i]	= makeGetValue<DateTime>(mRecord.GetDateTime) ;
				else										mGetValue[i]	= makeGetValue<object>(mRecord.GetValue) ;
			}
		}
		private Func<int,object>	makeGetValue<T> (Func<int,T>	get)
		{
			// IsDBNull is checked first, so an int column yields either a boxed int or null, never
			// DBNull.
			return nField => mRecord.IsDBNull(nField) ? (object)null : get(nField) ;
		}

		public bool Read ()
		{
			return mRecord.Read() ;
		}
		public bool MoveNext ()
		{
			return Read() ;
		}

		public override bool TryGetMember (GetMemberBinder binder, out object result)
		{
			// Always reports success; an unknown column name fails inside GetOrdinal instead.
			result = this[binder.Name] ;
			return true ;
		}

		public object this[string strField]
		{
			get
			{
				var nField = mRecord.GetOrdinal(strField) ;
				return mGetValue[nField](nField) ;
			}
		}
		public object this[int nField]
		{
			get	{ return mGetValue[nField](nField) ; }
		}
		public void Dispose ()
		{
			mRecord.Dispose() ;
		}

		private readonly IDataReader		mRecord ;
		private readonly Func<int,object>[]	mGetValue ;
	}
}
