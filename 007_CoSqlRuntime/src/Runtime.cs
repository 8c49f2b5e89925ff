/*
 * Declares the shared runtime types: a connection abstraction that builds commands from named or
 * positional SQL text, per-dialect command variants, a unit value for sequences, simple input and
 * output holders, and a helper that creates Lazy values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace CoSql.Runtime
{
	public interface IConnection
	{
		DbConnection InnerConnection { get; }
		/// <summary>
		/// Takes both spellings of the command so an implementation can use whichever parameter
		/// style its provider accepts.
		/// </summary>
		DbCommand CreateCommand(string named_params_cmd, string positional_params_cmd);
		DbDataAdapter CreateAdapter(DbCommand cmd);
		void AddParameter(DbCommand cmd, string name, object value);
		void AddParameters(DbCommand cmd, IList<KeyValuePair<string, object>> named_params, IList<KeyValuePair<string, object>> positional_params);
	}

	/// <summary>
	/// One command in the dialect of each server, in dbms order: mssql, pgsql, sqlite.
	/// </summary>
	public class SqlCommandInfo
	{
		public readonly Variant[] Variants;

		/// <summary>
		/// The position of each variant selects the dialect, in the order given in the summary.
		/// </summary>
		public SqlCommandInfo(params Variant[] variants) => Variants = variants;

		/// <summary>
		/// The command with named (@name) and with positional (?) parameter markers.
		/// </summary>
		public class Variant
		{
			public Command Named, Positional;
		}

		public class Command
		{
			public string Text;
			public IList<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
		}
	}

	public struct Unit
	{
		/// <summary>
		/// Single holds exactly one default Unit, and Empty holds none.
		/// </summary>
		public static readonly Unit Value;
		public static readonly IEnumerable<Unit> Single = new[] { Value };
		public static readonly IEnumerable<Unit> Empty = new Unit[0];
	}

	public class InputVar<T>
	{
		public T Value { get; set; }
	}

	public class OutputVar<T>
	{
		public T Value { get; set; }
	}

	public class ETypeResolved : Exception { }

	public static class VarInit
	{
		/// <summary>
		/// Uses the Lazy constructor that takes only a factory.
		/// </summary>
		public static Lazy<T> CreateLazy<T>(Func<T> init) => new Lazy<T>(init);
	}
}
