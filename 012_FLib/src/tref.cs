/*
 * Holds a class reference in a struct; the constructor rejects null, and Value throws for a
 * default tref whose field was never set, so the operators, ToString and GetHashCode throw on one.
 */
using System;

namespace FLib {
	/// <summary>
	/// Value Type CLR reference.
	/// </summary>
	public struct tref<T> where T : class {
		private readonly T value;

		public tref (T val) { if (val == null) throw new ArgumentNullException("tref does not accept null references"); value = val; }
		public T Value { get { if (value == null) throw new InvalidOperationException("Uninitialized tref"); return value; } }
		public static implicit operator T(tref<T> tr) { return tr.Value; }
		public static implicit operator tref<T>(T val) { return new tref<T>(val); }
		/// <summary>
		/// Since T is a class, this compares references, while Equals calls T's own Equals, so the
		/// two can differ.
		/// </summary>
		public static bool operator ==(tref<T> a,tref<T> b) { return a.Value == b.Value; }
		public static bool operator !=(tref<T> a,tref<T> b) { return a.Value != b.Value; }
		public override string ToString() { return Value.ToString(); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override bool Equals(object other) {
			return other != null  && GetType() == other.GetType() && Value.Equals(((tref<T>)other).Value);
		}
	}
}
