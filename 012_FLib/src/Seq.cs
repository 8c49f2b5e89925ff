using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FLib
{
	// Here's an idea sourced from Effective C#... given that IEnumerable<T>
	// declares GetEnumerator covariantly then we can observe it as being immutable
	// thus making the struct type immutable and safe for equality test in the manner we need
	public struct Seq<T> : IEnumerable<T>
	{
		/// <summary>
		/// Never null once built through a constructor, but default(Seq&lt;T&gt;) leaves it null,
		/// so both enumerators fall back to Empty.
		/// </summary>
		private readonly IEnumerable<T> seq;
		public Seq(IEnumerable<T> s) {
			seq = s ?? Seq<T>.Empty;
		}
		IEnumerator<T> IEnumerable<T>.GetEnumerator () {
			return (seq ?? Seq<T>.Empty).GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator () {
			return (seq ?? Seq<T>.Empty).GetEnumerator ();
		}

		/// <summary>
		/// Must stay non-null; the constructor and both enumerators substitute it for a null
		/// sequence.
		/// </summary>
		public static readonly Seq<T> Empty = new Seq<T>(FLib.Empty<T>.Array);

		/// <summary>
		/// A null list becomes an empty Seq rather than a null reference.
		/// </summary>
		public static implicit operator Seq<T>(List<T> en) {
			return new Seq<T>(en);
		}
	}

    public static class Seq
    {
		public static Seq<T> Create<T>(IEnumerable<T> s) 
		{
			return new Seq<T>(s);
		}

		/// <summary>
		/// A null source yields an empty Seq, so callers can enumerate without a null check.
		/// </summary>
		public static Seq<T> ToSeq<T>(this IEnumerable<T> s)
		{
			return new Seq<T>(s);
		}
	}
}
