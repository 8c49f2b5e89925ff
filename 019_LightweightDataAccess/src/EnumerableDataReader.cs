/*
 * Exposes an in-memory sequence through IDataReader, one item per row, so it can feed code that
 * reads rows. The base class holds the enumerator and the current item. Subclasses widen rows by
 * overriding FieldCount and GetValue, and every typed getter casts GetValue's result.
 * IntTupleSeqDataReader boxes each int array into an object array and hands it to
 * TupleSeqDataReader with a declared width.
 */
using System ;
using System.Collections.Generic ;
using System.Data ;
using System.Linq ;

namespace LightweightDataAccess
{
	/// <summary>
	/// Forward-only reader over a sequence, one value per row; by default a single column 0
	/// holding the item itself. Usable as a bulk-copy source.
	/// </summary>
	public abstract class EnumerableDataReader<T> : IDataReader
	{
		/// <summary>
		/// The enumerator is taken once here, and the sequence is walked lazily as Read is called,
		/// so the reader can be read through only once.
		/// </summary>
		protected EnumerableDataReader (IEnumerable<T>	seq)	{ mSeq = seq.GetEnumerator() ; }

		public bool Read ()
		{
			if ( !mSeq.MoveNext() )
				return false ;
			// The item is cached so that every getter returns the same row until the next Read.
			mValue = mSeq.Current ;
			return true ;
		}
		protected T CurrentValue	{ get { return mValue ; } }
		protected void assertZeroColumnIndex (int i)	{ if ( i != 0 ) throw new ArgumentException("Недопустимый индекс: " + i) ; }

		public virtual int FieldCount				{ get { return 1 ; } }
		/// <summary>
		/// Both null and DBNull.Value count as a null field.
		/// </summary>
		public virtual bool IsDBNull (int i)		{ return GetValue(i) == null || GetValue(i) == DBNull.Value ; }
		public virtual object this [int i]			{ get { return GetValue(i) ; } }
		public virtual object GetValue (int i)		{ assertZeroColumnIndex(i) ; return mValue ; }
		/// <summary>
		/// This is an unboxing cast, so the stored type must match exactly: a boxed long read here
		/// throws InvalidCastException.
		/// </summary>
		public virtual int GetInt32 (int i)			{ return (int)GetValue(i) ; }
		public virtual string GetString (int i)		{ return (string)GetValue(i) ; }
		public virtual bool GetBoolean (int i)		{ return (bool)GetValue(i) ; }
		public virtual Guid GetGuid (int i)			{ return (Guid)GetValue(i) ; }
		public virtual Type GetFieldType (int i)	{ return typeof(T) ; }

		/// <summary>
		/// GetOrdinal always throws, so lookup by name is never supported.
		/// </summary>
		public object this [string name]			{ get { return GetValue(GetOrdinal(name)) ; } }
		public int GetOrdinal (string name)			{ throw new NotSupportedException() ; }
		public string GetName (int i)				{ return "Column" + i ; }
		public string GetDataTypeName (int i)		{ return GetFieldType(i).Name ; }
		/// <summary>
		/// values must have at least FieldCount slots; the method returns FieldCount.
		/// </summary>
		public int GetValues (object[] values)		{ for ( int i = 0 ; i < FieldCount ; i++ ) values[i] = GetValue(i) ; return FieldCount ; }
		public byte GetByte (int i)					{ return (byte)GetValue(i) ; }
		public char GetChar (int i)					{ return (char)GetValue(i) ; }
		public short GetInt16 (int i)				{ return (short)GetValue(i) ; }
		public long GetInt64 (int i)				{ return (long)GetValue(i) ; }
		public float GetFloat (int i)				{ return (float)GetValue(i) ; }
		public double GetDouble (int i)				{ return (double)GetValue(i) ; }
		public decimal GetDecimal (int i)			{ return (decimal)GetValue(i) ; }
		public DateTime GetDateTime (int i)			{ return (DateTime)GetValue(i) ; }
		public long GetBytes (int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)	{ throw new NotSupportedException() ; }
		public long GetChars (int i, long fieldoffset, char[] buffer, int bufferoffset, int length)	{ throw new NotSupportedException() ; }
		public IDataReader GetData (int i)			{ throw new NotSupportedException() ; }

		public int Depth							{ get { return 0 ; } }
		public bool IsClosed						{ get { return false ; } }
		public int RecordsAffected					{ get { return 0 ; } }
		public DataTable GetSchemaTable ()			{ return null ; }
		public bool NextResult ()					{ return false ; }
		/// <summary>
		/// Disposes the enumerator, but IsClosed keeps reporting false.
		/// </summary>
		public void Close ()						{ mSeq.Dispose() ; }
		public void Dispose ()						{ Close() ; }

		protected T							mValue ;
		private readonly IEnumerator<T>		mSeq ;
	}

	/// <summary>
	/// Rows of ints of a declared width, e.g. (idObject, idParentObject) pairs.
	/// </summary>
	public class IntTupleSeqDataReader : TupleSeqDataReader
	{
		/// <summary>
		/// Each int array is boxed element by element, so {5, 7} becomes an object array {5, 7}.
		/// The width is passed separately and is not checked against the arrays here.
		/// </summary>
		public IntTupleSeqDataReader (int nFieldCount, IEnumerable<int[]> seq) : base(nFieldCount, seq.Select(t => t.Cast<object>().ToArray()))	{ }
		public IntTupleSeqDataReader (IEnumerable<int[]> seq, int nFieldCount) : this(nFieldCount, seq)	{ }
	}
}
