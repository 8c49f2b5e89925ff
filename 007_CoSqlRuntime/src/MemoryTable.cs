/*
 * Row storage and formatting helpers for in-memory CoSql tables. MemoryTable<TRow> holds rows in a
 * list exposed through Add, Count, an indexer and enumeration. Subclasses supply the column names,
 * and TableColumn<TRow> pairs a column name with a getter for the row value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoSql.Runtime
{
	public interface IMemoryTableRow
	{
		string SeparatedValues(string separator);
		KeyValuePair<string, string> DefaultAttribute();
		string HtmlPropertyGrid();
	}

	public static class MemoryTable
	{
		/// <summary>
		/// A null cell is written as the text NULL, and any other value through ToString.
		/// </summary>
		public static string FormatDumpTableCell(object value) => value == null ? "NULL" : value.ToString();

		/// <summary>
		/// Reading Value forces the lazy initializer to run.
		/// </summary>
		public static string FormatDumpTableCell<T>(Lazy<T> value) => FormatDumpTableCell(value.Value);
	}

	/// <summary>
	/// In-memory table of a CoSql schema: rows kept in insertion order.
	/// </summary>
	public abstract class MemoryTable<TRow> : IEnumerable<TRow>
	{
		public readonly string SchemaName, TableName;
		readonly List<TRow> rows = new List<TRow>();

		protected MemoryTable(string schemaName, string tableName)
		{
			SchemaName = schemaName;
			TableName = tableName;
		}

		public abstract string ColumnNames(string separator);

		public void Add(TRow row) => rows.Add(row);

		public int Count => rows.Count;

		/// <summary>
		/// The index follows insertion order, and out-of-range indexes throw from the list.
		/// </summary>
		public TRow this[int index] => rows[index];

		public IEnumerator<TRow> GetEnumerator() => rows.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class TableColumn
	{
		public readonly string Name;

		public TableColumn(string name) => Name = name;
	}

	public class TableColumn<TRow> : TableColumn
	{
		public Func<TRow, object> GetValue;

		public TableColumn(string name) : base(name) { }
	}
}
