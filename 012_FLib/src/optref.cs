/*
 * optref<T> is a struct option for reference types that stores only the reference and treats null
 * as no value, so it keeps no separate flag. Constructing from null, converting null implicitly or
 * using default all give an empty optref equal to optref<T>.none. Like opt, the FromValue methods
 * run the delegate only for a present value, and the enumerator yields that value once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FLib
{
	/// <summary>
	/// A very limited but inexpensive alternative to <see cref="Option{T}"/> implementation where <code>T</code> is a reference type.
	/// </summary>
	public static class optref
	{
		public static optref<T> to_optref<T>( this T val ) where T : class
		{
			return new optref<T>( val );
		}
	}

	public struct optref<T> : IEnumerable<T>
		where T : class
	{
		readonly T value;

    public static readonly optref<T> none;

		/// <summary>
		/// Passing null makes an empty optref; e.g. new optref&lt;string&gt;(null).HasValue is
		/// false.
		/// </summary>
		public optref( T val )
		{
			value = val;
		}

		private class OptionEnumerator : IEnumerator<T>
		{
			private optref<T> opt_value;
			private bool has_current = false;

			public OptionEnumerator( optref<T> opt_value )
			{
				this.opt_value = opt_value;
			}

			private T get_current()
			{
				if( has_current )
				{
					T result;
					result = default(T);
					// Copies the held reference out through the closure; MoveNext has already
					// checked that it is present.
					opt_value.Do( ( val ) => { result = val; } );
					return result;
				} else
					throw new InvalidOperationException( "no current element" );
			}

			public T Current { get { return get_current(); } }

			public void Dispose() {}
			object IEnumerator.Current { get { return get_current(); } }

			public bool MoveNext()
			{
				// True once when a reference is held, then false until Reset.
				if( has_current || ! opt_value.HasValue )
					return false;
				return ( has_current = true );
			}

			public void Reset()
			{
				has_current = false;
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new OptionEnumerator( this );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new OptionEnumerator( this );
		}

		#region freestyle

		public bool HasValue { get { return ( null != value ); } }

		public bool Do( Action<T> action )
		{
			if( HasValue ) { action.Invoke( value ); }
			// HasValue is read again after the action, but the action can't change the stored
			// reference.
			return HasValue;
		}

		public optref<U> FromValue<U>( Func<T, optref<U>> func ) where U : class
		{
			if( HasValue ) { return func.Invoke( value ); }

			return optref<U>.none;
		}

		public opt<U> FromValue<U>( Func<T, opt<U>> func ) where U : struct
		{
			if( HasValue ) { return func.Invoke( value ); }

			return opt<U>.none;
		}

		public U FromValue<U>( Func<T, U> func, U defaultValue ) where U : struct
		{
			if( HasValue ) { return func.Invoke( value ); }

			return defaultValue;
		}

		public IEnumerable<U> FromValueOrEmpty<U>( Func<T, IEnumerable<U>> func )
		{
			if( HasValue ) { return func.Invoke( value ); }

			return Empty<U>.Seq;
		}

		#endregion freestyle

		#region base ext

		public static implicit operator optref<T>( T val )
		{
			return new optref<T>( val );
		}

		public static bool operator ==( optref<T> a, optref<T> b )
		{
			// With T constrained to class, == compares references, while Equals below calls
			// value.Equals, which a type may override. Two empties are equal under both.
			return a.value == b.value;
		}

		public static bool operator !=( optref<T> a, optref<T> b )
		{
			return a.value != b.value;
		}

		/// <summary>
		/// if[A hasValue] then A else B.
		/// </summary>
		public static optref<T> operator |( optref<T> a, optref<T> b )
		{
			// Picks a unless it holds null, in which case b is returned as is.
			return a.HasValue ? a : b;
		}

		public override string ToString()
		{
			return HasValue ? value.ToString() : "(undefined)";
		}

		public override int GetHashCode()
		{
			// Empty optrefs hash to 0, the same as a held object whose hash is 0.
			return HasValue ? value.GetHashCode() : 0;
		}

		public override bool Equals( object other )
		{
			// Two empty optrefs are equal, as with ==.
			return other != null
				   && other.GetType() == this.GetType()
				   && ( this.HasValue
					   ? value.Equals( ( (optref<T>)other ).value )
					   : ! ( (optref<T>)other ).HasValue );
		}
		#endregion ext
	}
}
