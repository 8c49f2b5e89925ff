/*
 * Lazily maps a sequence, passing each select call the previous result, with default(U) before the
 * first element.
 */
using System;
using System.Collections.Generic;

namespace NBuild
{
	internal static class IEnumerableExtensions
	{
		public static IEnumerable<U> SelectWithPredecessor<T, U>(
			this IEnumerable<T> seq,
			Func<U, T, U> select)
		{
			// As an iterator, this check runs only when enumeration starts, not at the call.
			if (seq == null)
			{
				throw new ArgumentNullException("seq");
			}
			U pred = default;
			foreach (var x in seq)
			{
				var y = select(pred, x);
				yield return y;
				pred = y;
			}
		}
	}
}
