/*
 * Wraps a string in a struct so that null, including the null field of a default Str, always reads
 * back as the empty string through ToString and the string conversion. Equality, hashing and the
 * comparison operators all compare that string ordinally and case-sensitively, so a default Str
 * equals Str.Empty and equal values hash alike.
 */
using System;

namespace FLib
{
	/// <summary>
	/// A type for immutable strings with value semantics
	/// </summary>
	public struct Str {
		private readonly string value;
		public Str (string s) { 
			value = s ?? string.Empty;
		}
		public Str Or(Str alternative) {
			// Whitespace-only text counts as empty here, so a Str holding three spaces returns the
			// alternative.
			if (IsEmptyOrWhiteSpace) {
				return alternative;
			} else {
				return this;
			}
		}
		// define value semantics in otherwords, it behaves like it is a primitive
		public int Length { get { return ToString().Length; }}
		public char this[int index] => ToString()[index];
		public static readonly Str Empty = (Str)String.Empty;
		public static implicit operator string(Str str) { return str.value ?? String.Empty; }
		public static implicit operator Option<Str>(Str str) { return Option.Create(str, !str.IsEmptyOrWhiteSpace); }
		public static implicit operator Str(string str) { return new Str(str); }
		public override string ToString() { return value ?? String.Empty; }
        public override bool Equals(object obj) {
            if (obj != null && GetType() == obj.GetType()) {
                return ToString().Equals(((Str)obj).ToString());
            }
            return false;
        }
		public override int GetHashCode() { return ToString().GetHashCode(); }
		public bool IsEmptyOrWhiteSpace { get { return String.IsNullOrWhiteSpace(value); } }
		public static bool operator ==(Str a,Str b) { return a.ToString() == b.ToString(); }
		public static bool operator !=(Str a,Str b) { return a.ToString() != b.ToString(); }
		/// <summary>
		/// A null string never equals any Str here, since ToString never returns null.
		/// </summary>
		public static bool operator ==(Str a,string b) { return a.ToString() == b; }
		public static bool operator !=(Str a,string b) { return a.ToString() != b; }
		public static bool operator ==(string a,Str b) { return a == b.ToString(); }
		public static bool operator !=(string a,Str b) { return a != b.ToString(); }
	}
}
