using System;
using System.Linq ;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using FLib ;
using NLog ;

namespace LightweightDataAccess
{
	/// <typeparam name="TResultRow">the type of result rows</typeparam>
	internal class RowSetEnumerable<TResultRow> : IEnumerable<TResultRow>, IEnumerable, IDisposable
	{
		/// <summary>
		/// The data reader and the column alias maps are initialized when GetEnumerator() is called by C# foreach.
		/// </summary>
		/// <param name="dbCommand">a command object that executes actual SQL statement</param>
		/// <param name="columnAliasMapMakers">functions making the column alias maps to be initialized in GetEnumerator()</param>
		/// <param name="convertRow">function to convert an array of column alias maps to the ResultRow</param>
		public RowSetEnumerable (IDbCommand		dbCommand,
								 IEnumerable<Func<DynamicDataRecord,ColumnAliasMap>>	columnAliasMapMakers,
								 Func<object[],TResultRow>	convertRow)
		{
			mDbCommand				= dbCommand ;
			mColumnAliasMapMakers	= columnAliasMapMakers ;
			mConvertRow				= convertRow ;
		}

		/// <summary>
		/// Note the returned enumerator is not thread-safe.
		/// </summary>
		public IEnumerator<TResultRow>	GetEnumerator ()
		{
			// The query runs on each enumeration, so enumerating twice executes it twice.
			var	dataReader	= mDbCommand.DetectLostDbmsLink(c => c.ExecuteReader()) ;
			// A null reader yields an empty sequence rather than an error.
			if ( dataReader != null )
			{
				var dataRecord = new DynamicDataRecord(dataReader) ;
				// Alias maps are built once per enumeration from the live record, so they must
				// exist before the first MoveNext.
				return new RowSetEnumerator<TResultRow>(dataRecord, mColumnAliasMapMakers.Select(make => make(dataRecord)).ToArray(), mConvertRow) ;
			}
			else
				return Empty<TResultRow>.Seq.GetEnumerator() ;
		}

			private static	NLog.Logger	LOG	= LogManager.GetCurrentClassLogger() ;
			IEnumerator IEnumerable.GetEnumerator ()
			{
				return GetEnumerator() ;
			}

		/// <summary>
		/// Dispose the command.
		/// </summary>
		public void Dispose ()
		{
			// Only the command is disposed here; the reader belongs to the enumerator and closes
			// when foreach disposes it.
			mDbCommand.Dispose() ;
		}

		private readonly IDbCommand	mDbCommand ;
		private readonly IEnumerable<Func<DynamicDataRecord,ColumnAliasMap>>	mColumnAliasMapMakers ;
		private readonly Func<object[],TResultRow>	mConvertRow ;
	}
}
