/*
 * opt<T> is a struct option for value types: a value plus a hasValue flag, and both the default
 * instance and opt<T>.none are empty. Values enter through the constructor, to_opt, Create from a
 * nullable, or implicit conversion from T. Assigning opt.none converts to the empty opt<T> for the
 * target's T. The FromValue methods call the delegate only when a value is present and otherwise
 * return an empty result or the given default.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace FLib
{
	/// <summary>
	/// A very limited but inexpensive alternative to <see cref="Option{T}"/> implementation where <code>T</code> is a value type.
	/// </summary>
	public static class opt 
	{
		public static opt<T> to_opt<T>( this T val ) where T : struct
		{
			return new opt<T>( val );
		}
		
		/// <summary>
		/// Converts implicitly to the empty opt&lt;T&gt; of whatever T the target needs, so one
		/// marker serves every T.
		/// </summary>
		public static readonly None none;

		public struct None {}
	}

	public struct opt<T> : IEnumerable<T>, IEnumerable
		where T : struct
	{
		readonly T value;
		readonly bool hasValue;

	    public static readonly opt<T> none;

		/// <summary>
		/// A null nullable gives none; e.g. Create((int?)5) holds 5.
		/// </summary>
		public static opt<T> Create( T? value )
		{
			if( value.HasValue == false ) return opt<T>.none;

            return new opt<T>( value.Value );
		}
		
		public opt( T val )
		{
			value = val;
			hasValue = true;
		}

		private class OptionEnumerator : IEnumerator<T> 
		{
			private opt<T> opt_value;
			private bool has_current = false;
	
			public OptionEnumerator( opt<T> opt_value )
			{
				this.opt_value = opt_value;
			}
	
			private T get_current()
			{
				if( has_current ) {
					T result;
					result = default(T);
					// Do copies the held value out through the closure; MoveNext has already
					// checked that a value is present, so result isn't left at default(T).
					opt_value.Do( val => result = val );
					return result;
				} else
					throw new InvalidOperationException( "no current element" );
			}
				
			public T Current { get { return get_current(); } }
			
			public void Dispose() {}
			object IEnumerator.Current { get { return get_current(); } }
			
			public bool MoveNext()
			{
				// True once when a value is present, then false until Reset.
				if( has_current || ! opt_value.HasValue )
					return false;
				return (has_current = true);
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

		public bool HasValue { get { return hasValue; } }

		public bool Do( Action<T> action )
		{
		  if( hasValue )  action.Invoke( value );
		  // Returns whether action ran.
		  return hasValue;
		}

		public T ValueOr( T defaultValue ) 
		{
			return ( HasValue ? value : defaultValue );
		}

		public optref<U> FromValue<U>( Func<T, optref<U>> func ) 
			where U : class
		{
			if( HasValue ) { return func( value ); }

      return optref<U>.none;
		}
		
		public opt<U> FromValue<U>( Func<T, opt<U>> func ) 
			where U : struct
		{
			if( HasValue ) { return func( value ); }

      return opt<U>.none;
		}

		public U FromValue<U>( Func<T, U> func, U defaultValue ) 
			where U : struct
		{
			if( HasValue ) { return func( value ); }

      return defaultValue;
		}

		public IEnumerable<U> FromValueOrEmpty<U>( Func<T,IEnumerable<U>> func ) 
		{
			if( HasValue ) { return func( value ); }

			return Empty<U>.Seq;
		}

		#endregion freestyle

	
		#region base ext

		public static implicit operator opt<T>( T val )
		{
			return new opt<T>( val );
		}

		public static implicit operator opt<T>( opt.None _ )
		{
			return none;
		}

		/// <summary>
		/// Empty options hold default(T), so two empties compare equal. An opt&lt;int&gt; holding 0
		/// is still unequal to none, because hasValue differs.
		/// </summary>
		public static bool operator== ( opt<T> a, opt<T> b )
		{
			return a.hasValue == b.hasValue && a.value.Equals( b.value );
		}

		public static bool operator!= ( opt<T> a, opt<T> b )
		{
			return ! ( a == b );
		}

		/// <summary>
		/// if[A hasValue] then A else B.
		/// </summary>
		public static opt<T> operator| ( opt<T> a, opt<T> b )
		{
			// Picks a when it has a value, else b as is, even if b is also empty.
			return a.HasValue ? a : b;
		}

		public override string ToString()
		{
			return HasValue ? value.ToString() : "(undefined)";
		}

		public override int GetHashCode()
		{
			// none and an opt holding a value whose hash is 0 both hash to 0.
			return HasValue ? value.GetHashCode() : 0;
		}

		public override bool Equals( object other )
		{
			// Two empty options are equal, as with ==.
			return other != null
				   && other.GetType() == this.GetType()
				   && ( this.HasValue
					   ? value.Equals( ((opt<T>)other).value )
					   : ! ((opt<T>)other).HasValue );
		}
		#endregion ext
	}


}
