using System;
using System.Data;
using System.Data.Common;
using FLib;
using LightweightDataAccess;

namespace SylaLia
{
	/// <summary> A callback to read a row from one data stream to another. </summary>.
	/// <param name="stream"> The stream. </param>
	/// <param name="visitor"> The object that consumes the columns we read one at a time. </param>
	public delegate void DStreamReader(IO.ImportTableStream stream, IDataExchangeColumnVisitor visitor);

	/// <summary> A callback to retrieve a value from a query result and pass it to be stored as some type of value. </summary>.
	/// <param name="row"> The data row. </param>
	/// <param name="column_index"> Zero-based index of the column in the row. </param>
	/// <param name="visitor"> The object that consumes the columns we read one at a time. </param>
	public delegate void DValueGetter(IDataRecord row, int column_index, IDataExchangeColumnVisitor visitor);

	/// <summary> Interface for column visitor used by value getter. </summary>
	public interface IDataExchangeColumnVisitor
	{
		/// <summary>
		/// Called instead of a typed Visit when the column value is null.
		/// </summary>
		void VisitNull();
		/// <summary>
		/// Each column read calls exactly one of these, chosen by the column's value type.
		/// </summary>
		void Visit(string value);
		void Visit(int value);
		void Visit(short value);
		void Visit(byte value);
		void Visit(double value);
		void Visit(DateTime value);
		void Visit(Boolean value);
		void Visit(Guid value);
		/// <summary>
		/// Receives binary data already read into memory, unlike the overload below.
		/// </summary>
		void VisitBinary(Byte[] data);

		/// <summary> Read a binary column direct from the database. </summary>
		/// <param name="row"> The Table. </param>
		/// <param name="column"> int index of the column. </param>
		void VisitBinary(IDataRecord row, int column);
	}
}
