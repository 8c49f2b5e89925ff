/*
 * Builds tuples fluently and reverses the items of a pair.
 */
using System;

namespace NExtensions
{
	public static class TupleExtensions
	{
		public static Tuple<T1,T2> Tuple<T1,T2>( this T1 a, T2 b ) { return System.Tuple.Create( a, b ); }
		/// <summary>
		/// The three-item form is not an extension method and is called as TupleExtensions.Tuple.
		/// </summary>
		public static Tuple<T1,T2,T3> Tuple<T1,T2,T3>( T1 a, T2 b, T3 c ) { return System.Tuple.Create( a, b, c ); }
		public static Tuple<T2,T1> Swap<T1,T2>( this Tuple<T1,T2> t ) { return System.Tuple.Create( t.Item2, t.Item1 ); }
	}
}
