/*
 * String helpers: format shortcuts, case-insensitive comparisons, quoting, masking passwords in
 * connection strings, and parsing enums into FLib's Option.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FLib;

namespace NExtensions
{
	public static class StringExtensions
	{
		public static string With( this string fmt, params object[] args ) { return string.Format( fmt, args ); }
		public static string Fmt( this string fmt, params object[] args ) { return string.Format( fmt, args ); }
		public static string Formatted( this string fmt, params object[] args ) { return string.Format( fmt, args ); }

		/// <summary>
		/// EqualsCCIC follows the current culture's casing rules, while EqualsNoCase compares
		/// ordinally, so the two can disagree for some letters.
		/// </summary>
		public static bool EqualsCCIC( this string a, string b ) { return string.Equals( a, b, StringComparison.CurrentCultureIgnoreCase ); }
		public static bool EqualsNoCase( this string a, string b ) { return string.Equals( a, b, StringComparison.OrdinalIgnoreCase ); }
		public static bool IsNullOrWhiteSpace( this string s ) { return string.IsNullOrWhiteSpace( s ); }

		// Embedded quotes are not doubled: callers double them first (CADLibraryBase.UniqueNames.cs).
		public static string Quote( this string s, char q = '"' ) { return q + s + q; }
		/// <summary>
		/// A string that is only whitespace counts the same as null or empty.
		/// </summary>
		public static string Or( this string s, string alternative ) { return string.IsNullOrWhiteSpace( s ) ? alternative : s; }
		public static string Remove( this string s, Func<char,bool> predicate ) { return new string( s.Where( c => !predicate( c ) ).ToArray() ); }

		public static string HidePassword( this string connectionString ) {
			// The value up to the next ';' is masked and the key keeps its own case: "Server=x;PWD
			// = abc" becomes "Server=x;PWD=***". Null input gives "".
			return Regex.Replace( connectionString ?? "", @"\b(password|pwd)\s*=\s*[^;]*", "$1=***", RegexOptions.IgnoreCase );
		}

		public static Option<TEnum> TryParseEnumValue<TEnum>( this string s ) where TEnum : struct {
			TEnum value;
			// Case is ignored, and Enum.TryParse also accepts numeric strings, even those that
			// match no named value.
			bool parsed = Enum.TryParse( s, true, out value );
			return Option.Create( value, parsed );
		}

		public static object[] Pair( this string name, object value ) { return new[] { name, value }; }
		public static KeyValuePair<K,V> ToKeyValuePair<K,V>( this K key, V value ) { return new KeyValuePair<K,V>( key, value ); }
	}
}
