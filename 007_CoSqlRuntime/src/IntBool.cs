/*
 * A boolean that converts to and from the ints 0 and 1, and that enumerates as zero or one Unit
 * items, so a foreach body runs once for true and not at all for false. Every path that builds an
 * IntBool from an int, including the implicit conversion and the == and != operators with an int,
 * throws ArgumentException for any value other than 0 or 1. For example, comparing a value with 2
 * throws rather than returning false.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoSql.Runtime
{
	// ReSharper disable once InconsistentNaming
	public readonly struct IntBool: IEquatable<IntBool>, IComparable<IntBool>, IEnumerable<Unit>
	{
		private readonly bool boolValue;

		public IntBool(bool value) => boolValue = value;
		public IntBool(int value) 
		{
			// Both -1 and 2 are rejected.
			if (value!=0 && value!=1) throw new ArgumentException();
			boolValue = value == 1;
		}
		
		public bool Value => boolValue;
		
		public override string ToString() => boolValue.ToString();

		public int AsInt => boolValue ? 1 : 0;

		public override int GetHashCode() => boolValue.GetHashCode();

		/// <summary>
		/// Holds when obj equals either the bool or its 0/1 int, so for true both Equals(true) and
		/// Equals(1) hold.
		/// </summary>
		public override bool Equals(object obj) =>
			obj != null && (obj.Equals(boolValue) || obj.Equals(AsInt));
		
		public bool Equals(IntBool other) => boolValue==other.boolValue;

		public static implicit operator bool(IntBool value) => value.boolValue;
		public static implicit operator int (IntBool value) => value.AsInt;
		
		public static implicit operator IntBool(int  value) => new(value);
		public static implicit operator IntBool(bool value) => new(value);

		/// <summary>
		/// The int side goes through the constructor, so x == 5 throws instead of returning false.
		/// </summary>
		public static bool operator ==(IntBool left, int right) => left.AsInt == new IntBool(right).AsInt;
		public static bool operator ==(int left, IntBool right) => new IntBool(left).AsInt == right.AsInt;
		public static bool operator !=(IntBool left, int right) => !(left.AsInt == new IntBool(right).AsInt);
		public static bool operator !=(int left, IntBool right) => !(new IntBool(left).AsInt == right.AsInt);
		bool IEquatable<IntBool>.Equals(IntBool other) => Value == other.Value;

		/// <summary>
		/// Orders false before true.
		/// </summary>
		int IComparable<IntBool>.CompareTo(IntBool other) =>
			Value == other.Value ? 0 : !Value ? -1 : 1;
		
		
		/// <summary>
		/// Counts MoveNext calls up to max, which is 1 for true and 0 for false. Current is always
		/// Unit.Value.
		/// </summary>
		class IntBoolEnumerator : IEnumerator<Unit>
		{
			private int cur;

			private readonly int max;
			public IntBoolEnumerator(int m) => max = m;
			public Unit Current => current();

			object IEnumerator.          Current => current();
			public void Dispose() { }

			public bool MoveNext()
			{
				// With max 1, the first call returns true and every later call returns false until
				// Reset.
				if (cur < max) { cur++; return true; }
				return false;
			}
			
			public void Reset() => cur = 0;
			private Unit current() => Unit.Value;
		}
		public IEnumerator<Unit> GetEnumerator() => new IntBoolEnumerator(boolValue ? 1 : 0); 
		IEnumerator IEnumerable.            GetEnumerator() => new IntBoolEnumerator(boolValue ? 1 : 0);
	}
}
