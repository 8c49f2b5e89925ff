/*
 * Wraps an ADO.NET DataTable so its rows can be enumerated as DataRow values, and defines a cursor
 * record that holds a table, an enumerator over its rows, the current row and four state flags.
 * CoCursor.Create builds such a cursor, taking the row type from the return type of the delegate
 * it is passed.
 */
using System.Collections.Generic;
using System.Data;
namespace CoSql.Runtime
{
	public class
	CoDataTable : IEnumerable<DataRow>
	{
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
			dataTable.AsEnumerable().GetEnumerator();

		public System.Collections.Generic.IEnumerator<System.Data.DataRow> GetEnumerator() =>
			dataTable.AsEnumerable().GetEnumerator();
		
		private readonly DataTable dataTable;
		public CoDataTable(DataTable dataTable) => this.dataTable = dataTable;
		
		/// <summary>
		/// One shared instance wrapping a new table with no rows, so enumerating it yields nothing.
		/// </summary>
		public static readonly CoDataTable Empty = new CoDataTable(new ());
	}

	public class CoCursor
	{
		/// <summary>
		/// The delegate is not invoked; only its return type fixes TRow, and the cursor starts with
		/// just Table set.
		/// </summary>
		public static CoCursor<TTable, TRow> Create<TTable,TRow>(TTable table, System.Func<TRow> a) =>
			new CoCursor<TTable,TRow>() { Table = table }; 
	}
	
	///<summary>QUERY / LOAD 의 결과 셋을 처리하기위한 Cursor</summary>	
	public class CoCursor<TTable,TRow>
	{
		public TTable Table;
		public System.Collections.Generic.IEnumerator<TRow> Cursor;
		public TRow    Row;
		public bool HasRows, Join, AnyJoin, NullIter;
	}
}
