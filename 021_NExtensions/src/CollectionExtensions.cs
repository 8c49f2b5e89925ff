/*
 * Small standalone helpers for sequences, dictionaries and string joining; most wrap LINQ or
 * string.Join. The pair helpers flatten lists into the shape name, value, name, value and regroup
 * them. Lookups that may miss return FLib's Option, built from the found flag through
 * Option.Create.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using FLib;

namespace NExtensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// This is infinite, so it must be bounded with Take or Zip, or enumeration never ends.
		/// </summary>
		public static IEnumerable<T> Inf<T>( this T x ) { while( true ) yield return x; }
		public static IEnumerable<T> ToEnumerable<T>( this T x ) { yield return x; }
		public static IEnumerable<T> OrEmpty<T>( this IEnumerable<T> s ) { return s ?? Enumerable.Empty<T>(); }
		// Static only: as an extension it would clash with Enumerable.First.
		public static T First<T>( IEnumerable<T> s ) { return s.First(); }

		public static void Iter<T>( this IEnumerable<T> s, Action<T> action ) { foreach( var x in s ) action( x ); }
		/// <summary>
		/// Enumerates only to run the side effects of a lazy sequence; the items are discarded.
		/// </summary>
		public static void Iter<T>( this IEnumerable<T> s ) { foreach( var x in s ) { } }
		/// <summary>
		/// Results of f are discarded; EachF below behaves the same.
		/// </summary>
		public static void IterF<T,R>( this IEnumerable<T> s, Func<T,R> f ) { foreach( var x in s ) f( x ); }
		public static void EachF<T,R>( this IEnumerable<T> s, Func<T,R> f ) { foreach( var x in s ) f( x ); }

		// Item i is followed by separator i, except the last item.
		public static string JoinWith<T>( this IEnumerable<T> s, IEnumerable<string> separators ) {
			var sb = new System.Text.StringBuilder();
			bool first = true;
			using( var sep = separators.GetEnumerator() )
				foreach( var x in s ) {
					// A separator is taken only before the second and later items. For example,
					// {a, b, c} with {"-", "+"} gives "a-b+c". Once the separators run out, the
					// remaining items are appended with nothing between them.
					if( !first && sep.MoveNext() ) sb.Append( sep.Current );
					first = false;
					sb.Append( x );
				}
			return sb.ToString();
		}
		public static string JoinWith( this IEnumerable<string> s, string separator ) { return string.Join( separator, s ); }
		/// <summary>
		/// doEmbrace adds a space after each comma: {1, 2} gives "1,2" or "1, 2".
		/// </summary>
		public static string JoinWithComma<T>( this IEnumerable<T> s, bool doEmbrace = false ) { return string.Join( doEmbrace ? ", " : ",", s ); }
		public static string JoinWithSemicolon<T>( this IEnumerable<T> s, bool doEmbrace ) { return string.Join( doEmbrace ? "; " : ";", s ); }
		public static string JoinWithAnd<T>( this IEnumerable<T> s ) { return string.Join( " AND ", s ); }
		public static string JoinWithOr<T>( this IEnumerable<T> s ) { return string.Join( " OR ", s ); }
		public static string JoinWithBackslash<T>( this IEnumerable<T> s ) { return string.Join( "\\", s ); }
		public static string JoinWithSpace<T>( this IEnumerable<T> s ) { return string.Join( " ", s ); }
		public static string JoinWithTab<T>( this IEnumerable<T> s ) { return string.Join( "\t", s ); }
		public static string JoinWithNewLine<T>( this IEnumerable<T> s ) { return string.Join( Environment.NewLine, s ); }

		// (a0,a1), (a2,a3), ...; an odd last item is dropped.
		public static IEnumerable<R> Pairwise<T,R>( this IEnumerable<T> s, Func<T,T,R> f ) {
			using( var e = s.GetEnumerator() )
				while( e.MoveNext() ) {
					var a = e.Current;
					// An odd count ends here: {1, 2, 3} with addition yields only 3.
					if( !e.MoveNext() ) yield break;
					yield return f( a, e.Current );
				}
		}
		/// <summary>
		/// Items are cast from object when the result is enumerated, so an item of the wrong type
		/// throws InvalidCastException at that point.
		/// </summary>
		public static IEnumerable<R> Pairwise<T1,T2,R>( this IEnumerable<object> s, Func<T1,T2,R> f ) { return s.Pairwise( ( a, b ) => f( (T1)a, (T2)b ) ); }
		/// <summary>
		/// Zip stops at the shorter list: names {a, b} with values {1, 2, 3} give a, 1, b, 2.
		/// </summary>
		public static IEnumerable<object> ZipPairwise( this IEnumerable<object> names, IEnumerable<object> values ) { return names.Zip( values, ( n, v ) => new[] { n, v } ).SelectMany( p => p ); }
		public static IEnumerable<object> ZipPairwise<T,U>( this IEnumerable<T> names, IEnumerable<U> values, Func<T,object> name, Func<U,object> value ) {
			return names.Select( name ).ZipPairwise( values.Select( value ) );
		}
		public static IEnumerable<object> UnzipPairwise( this IEnumerable<Tuple<string,object>> s ) { return s.SelectMany( t => new[] { t.Item1, t.Item2 } ); }
		/// <summary>
		/// The cast goes through object, so R must be a type that both items' runtime types convert
		/// to by reference or unboxing; otherwise InvalidCastException is thrown.
		/// </summary>
		public static IEnumerable<R> UnzipPairwise<T1,T2,R>( this IEnumerable<Tuple<T1,T2>> s ) { return s.SelectMany( t => new[] { (R)(object)t.Item1, (R)(object)t.Item2 } ); }

		/// <summary>
		/// On a miss, v is default(V) and found is false.
		/// </summary>
		public static Option<V> TryGet<K,V>( this IDictionary<K,V> d, K key ) { V v; bool found = d.TryGetValue( key, out v ); return Option.Create( v, found ); }
		public static V TryGet<K,V>( this IDictionary<K,V> d, K key, V defaultValue ) { V v; return d.TryGetValue( key, out v ) ? v : defaultValue; }
		public static Option<V> SafeValue<K,V>( this IDictionary<K,V> d, K key ) { return d.TryGet( key ); }
		public static object SafeValue( this DbConnectionStringBuilder b, string key, object defaultValue ) { object v; return b.TryGetValue( key, out v ) ? v : defaultValue; }
		// A new dictionary: the second one's entries win over the first's.
		public static Dictionary<K,V> Merge<K,V>( this Dictionary<K,V> a, Dictionary<K,V> b, IEqualityComparer<K> comparer = null ) {
			// If comparer differs from a's and makes two of a's keys equal, this constructor
			// throws ArgumentException.
			var r = new Dictionary<K,V>( a, comparer ?? a.Comparer );
			// The indexer overwrites, which is why b's values win.
			foreach( var kv in b ) r[ kv.Key ] = kv.Value;
			return r;
		}
		public static bool TryAdd<K,V>( this Dictionary<K,V> d, K key, V value ) { if( d.ContainsKey( key ) ) return false; d.Add( key, value ); return true; }

		public static SortedList<K,V> ToSortedList<T,K,V>( this IEnumerable<T> s, Func<T,K> key, Func<T,V> value ) {
			var r = new SortedList<K,V>();
			// SortedList.Add throws on a duplicate or null key.
			foreach( var x in s ) r.Add( key( x ), value( x ) );
			return r;
		}
		/// <summary>
		/// Keys that are equal collapse into one, and a null comparer means default equality.
		/// </summary>
		public static HashSet<K> ToHashSet<T,K>( this IEnumerable<T> s, Func<T,K> key, IEqualityComparer<K> comparer = null ) { return new HashSet<K>( s.Select( key ), comparer ); }

		public static bool StartsWith<T>( this List<T> list, List<T> prefix ) { return list.Count >= prefix.Count && list.Take( prefix.Count ).SequenceEqual( prefix ); }
		public static Option<int> IndexOf<T>( this IEnumerable<T> s, Func<T,bool> predicate ) {
			int i = 0;
			// Returns the zero-based index of the first match, or None when nothing matches or the
			// sequence is empty.
			foreach( var x in s ) { if( predicate( x ) ) return new Option<int>( i ); i++; }
			return None<int>.Value;
		}
		public static bool EqualsItemwise<T>( this IEnumerable<T> a, IEnumerable<T> b ) { return a.SequenceEqual( b ); }
		public static bool EqualsAny<T>( this T x, params T[] values ) { return values.Contains( x ); }

		/// <summary>
		/// A null receiver skips f and gives default(R).
		/// </summary>
		public static R From<T,R>( this T x, Func<T,R> f ) where T : class { return x == null ? default( R ) : f( x ); }
		public static IEnumerable<R> FromOrEmpty<T,R>( this T x, Func<T,IEnumerable<R>> f ) where T : class { return x == null ? Enumerable.Empty<R>() : f( x ); }

		public static bool IsPositive( this int n ) { return n > 0; }
		public static bool IsNegative( this int n ) { return n < 0; }
	}
}
