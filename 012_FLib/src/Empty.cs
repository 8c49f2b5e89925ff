/*
 * Seq, Array and IList all share one zero-length array per T. List and Dict build a new empty
 * collection on each read.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace FLib
{
	public static class Empty<T> 
	{
		static readonly T[] seq = new T[0];

		public static IEnumerable<T> Seq { get { return Empty<T>.seq; } }
		public static T[] Array { get { return Empty<T>.seq; } }
		/// <summary>
		/// Through IList the array is read-only, so Add throws NotSupportedException.
		/// </summary>
		public static IList<T> IList { get { return Empty<T>.seq; } }
		public static List<T> List { get { return Empty<T>.seq.ToList(); } }
	}

	public static class Empty<T1,T2> 
	{
		public static IDictionary<T1,T2> IDict { get { return Empty<T1,T2>.Dict; } }		
		public static Dictionary<T1,T2> Dict { get { return new Dictionary<T1, T2>(); } }				
	}
}
