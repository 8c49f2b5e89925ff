/*
 * Small reusable delegates and combinators for Func and Predicate values. They cover constants,
 * identity, composition, argument swapping and boolean combination, and each combinator returns a
 * new lambda over the delegates it is given.
 */
using System;

namespace FLib
{
	public static class Func 
	{
		public static T Identity<T>( T value ) { return value; }

		public static T Apply<T>( Func<T> f ) { return f(); }
				
		public static bool True() { return true; }		
		public static bool True<T1>( T1 a ) { return true; }
		public static bool True<T1,T2>( T1 a, T2 b ) { return true; }
		
		public static bool False() { return false; }		
		public static bool False<T1>( T1 a ) { return false; }
		public static bool False<T1,T2>( T1 a, T2 b ) { return false; }
		
		/// <summary>
		/// Right to left: g runs first; with g = x =&gt; x + 1 and f = x =&gt; x * 2, the result
		/// maps 3 to 8.
		/// </summary>
		public static Func<V,T> Compose<V,U,T>( Func<U,T> f, Func<V,U> g ) { return a => f( g( a ) ); }

		public static Func<T1,bool> Not<T1>( Func<T1,bool> func ) { return a => !func(a); }
		/// <summary>
		/// &amp;&amp; and || short-circuit, so right is only called when left doesn't already
		/// decide the result.
		/// </summary>
		public static Func<T1,bool> And<T1>( Func<T1,bool> left, Func<T1,bool> right ) { return a => left(a) && right(a); }
		public static Func<T1,bool> Or<T1>( Func<T1,bool> left, Func<T1,bool> right ) { return a => left(a) || right(a); }
		
		/// <summary>
		/// Swap 1st and 2nd arguments.
		/// </summary>
		public static Func<T,T,U> Swap<T,U>( this Func<T,T,U> func ) { return (left,right) => func(right,left); }
		
		/// <summary>
		/// Swapping the arguments reverses sort order: if cmp(1,2) &lt; 0, then Swap(cmp)(1,2) &gt;
		/// 0.
		/// </summary>
		public static Comparison<T> Swap<T>( this Comparison<T> cmp ) { return (left,right) => cmp(right,left); }
		
		public static bool IsPositive( int num ) { return num > 0; }
		public static bool IsNegative( int num ) { return num < 0; }
		
		public static bool IsNotNull<T>( T value ) where T : class { return value != null; }
		
	}
	
	public static class Predicate
	{
		/// <summary>
		/// Same combinators as in Func, for Predicate&lt;T&gt; delegates, with the same
		/// short-circuiting.
		/// </summary>
		public static Predicate<T1> Not<T1>( Predicate<T1> func ) { return a => !func(a); }
		public static Predicate<T1> And<T1>( Predicate<T1> left, Predicate<T1> right ) { return a => left(a) && right(a); }
		public static Predicate<T1> Or<T1>( Predicate<T1> left, Predicate<T1> right ) { return a => left(a) || right(a); }
	}
}
