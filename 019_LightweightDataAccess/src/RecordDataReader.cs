/*
 * Exposes a sequence of records as reader rows, where each column is computed by its own function
 * applied to the current record.
 */
using System;
using System.Collections.Generic;

namespace LightweightDataAccess
{
	public class RecordDataReader<TRecord> : EnumerableDataReader<TRecord>
	{
		public RecordDataReader (IEnumerable<TRecord>	seq, params Func<TRecord,object>[]	getValue) : base(seq)
		{
			mGetValue	= getValue ;
		}
		/// <summary>
		/// One column per function; passing r =&gt; r.Id and r =&gt; r.Name gives FieldCount 2.
		/// </summary>
		public override int FieldCount			{ get { return mGetValue.Length ; } }
		/// <summary>
		/// Only DBNull.Value counts as null here; a plain null returned by a function does not.
		/// </summary>
		public override bool IsDBNull (int i)	{ return mGetValue[i](CurrentValue) == DBNull.Value ; }

		public override object this [int index]	{ get { return GetValue(index) ; } }

		public override object GetValue (int i)	{ return mGetValue[i](CurrentValue) ; }
		/// <summary>
		/// These unbox the function's result, so the function must return exactly that type.
		/// </summary>
		public override int GetInt32 (int i)	{ return (int)mGetValue[i](CurrentValue) ; }
		public override string GetString (int i){ return (string)mGetValue[i](CurrentValue) ; }
		public override bool GetBoolean (int i)	{ return (bool)mGetValue[i](CurrentValue) ; }

		private Func<TRecord,object>[]	mGetValue ;
	}
}
