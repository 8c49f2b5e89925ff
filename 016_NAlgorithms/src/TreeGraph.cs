using System;
using System.Collections.Generic;
using System.Linq;
using FLib;

namespace NAlgorithms
{
	public static class TreeGraph
	{
		/// <summary>Pre-order walk from root (level 0) down.</summary>
		public static IEnumerable<R> DepthFirst<T, R>( this T root, Func<T, IEnumerable<T>> children, Func<T, int, R> select )
		{
			return DepthFirst( root, children, ( parent, item, level ) => select( item, level ), select );
		}

		/// <summary>Pre-order walk; each child's result is made from its parent's result.</summary>
		public static IEnumerable<R> DepthFirst<T, R>( this T root, Func<T, IEnumerable<T>> children, Func<R, T, int, R> selectChild, Func<T, int, R> selectRoot )
		{
			var stack = new Stack<Tuple<T, R, int>>();
			stack.Push( Tuple.Create( root, selectRoot( root, 0 ), 0 ) );
			while( stack.Count > 0 ) {
				var top = stack.Pop();
				yield return top.Item2;
				foreach( var child in children( top.Item1 ).Reverse() )
					stack.Push( Tuple.Create( child, selectChild( top.Item2, child, top.Item3 + 1 ), top.Item3 + 1 ) );
			}
		}

		/// <summary>The item first, then its parents up to the root.</summary>
		public static IEnumerable<T> GetReversedPath<T>( this T item, Func<T, Option<T>> parent )
		{
			for( var cur = item.ToOption(); cur.HasValue; cur = parent( cur.ValueOrError() ) )
				yield return cur.ValueOrError();
		}

		/// <summary>The item first, then its parents up to the root; stops at null.</summary>
		public static IEnumerable<T> GetReversedPath2<T>( this T item, Func<T, T> parent ) where T : class
		{
			for( var cur = item; cur != null; cur = parent( cur ) )
				yield return cur;
		}
	}

	/// <summary>A range whose missing bound is infinite; bounds are inclusive.</summary>
	public class InfRange<T> where T : IComparable<T>
	{
		public InfRange( Option<T> low, Option<T> high ) { Low = low; High = high; }

		public Option<T> Low { get; }
		public Option<T> High { get; }

		public bool Contains( T x ) => Low.Select( l => l.CompareTo( x ) <= 0, true ) && High.Select( h => x.CompareTo( h ) <= 0, true );

		public bool Equals( Option<T> low, Option<T> high ) => same( Low, low ) && same( High, high );

		static bool same( Option<T> a, Option<T> b ) => a.HasValue == b.HasValue && a.Select( x => x.CompareTo( b.ValueOrError() ) == 0, true );
	}

	public class IntRange
	{
		public IntRange( int low, int high ) { Low = low; High = high; }

		public int Low { get; }
		public int High { get; }
	}
}
