/*
 * Option<T> is a struct holding zero or one value, and it enumerates as a sequence of that length.
 * The static Option class builds instances, and None<T>.Value is the shared empty one. A default
 * Option<T> has no value, so an unset field reads as empty. Most members branch on HasValue and
 * call a delegate only when a value is present; otherwise they fall back to a default, None or an
 * exception. A held null still counts as a present value.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace FLib
{
	public static class None<T> { 
          /// <summary>
          /// Option.Create&lt;T&gt;() reads this same field while it is being initialized, getting
          /// default(Option&lt;T&gt;), which already has no value.
          /// </summary>
          public static Option<T> Value = Option.Create<T>();
    }
	
	/// <summary>
	/// Represents an immutable tuple that has at most one value and resembles an IEnumerable with the zero or one value.
	/// <see cref="opt{T}"/> is a simplier alternative for simple struct value types
	/// </summary> 
	public struct Option<T> : IEnumerable<T>
	{

		#region body

		/// <summary>
		/// Any argument, null included, becomes a present value; only the default struct state is
		/// empty.
		/// </summary>
		public Option( T value )
		{
			this.value = value;
			this.hasValue = true;
		}

		#endregion body

		#region model

		private readonly T value;
		private readonly bool hasValue;
	
		#endregion model

		#region declarations

		/// <summary>
		/// Return the string representation of contained value.
		/// </summary>
		public override string ToString()
		{
			return (! HasValue) ? "{None}" : ( value == null ? "{null}" : value.ToString() );
		}
		
		public override int GetHashCode()
		{
			// Empty options and options holding null both hash to 0.
			return this.Select( val => val == null ? 0 : val.GetHashCode(), 0 );
		}
		
		public override bool Equals( object obj )
		{
			// Only a boxed Option<T> of exactly this T can be equal; null and every other type
			// give false.
			return obj != null && ( obj.GetType() == typeof( Option<T> ) ) && Equals((Option<T>)obj);
		}

		/// <summary>
		/// An empty option equals only another empty one.
		/// </summary>
		public bool Equals( Option<T> other )
		{
			if( ! other.HasValue ) // no other [need for faster]
			{
				return ! HasValue;
			}
			// Both must hold values, compared with object.Equals, so a stored null equals only a
			// stored null.
			return SelectOrFalse( ay => other.SelectOrFalse( by => object.Equals( ay, by ) ) );
		}
		
		public bool HasValue { get { return hasValue; } }

		public T ValueOr( T defaultValue ) { return HasValue ? value : defaultValue; }
		/// <summary>
		/// Throws InvalidOperationException without a message when empty.
		/// </summary>
		public T ValueOrError() { if( hasValue ) return value; throw new InvalidOperationException(); }
		public U Select<U>( Func<T ,U> f, U defaultValue ) { return HasValue ? f( value ) : defaultValue; }
        public U SelectOrCalc<U>( Func<T,U> f, Func<U> calcDefaultValue ) { return HasValue ? f( value ) : calcDefaultValue(); }

		public void Do( Action<T> action ) {
			if( HasValue ) { action( value ); }
		}
		
		public void Do( Action<T> action, out bool done ) {
			// done is assigned before the action runs, so the caller's variable already tells
			// whether a value was present even if action throws.
			if( done = HasValue ) { action( value ); }
		}
		
		public void DoIf( bool predicate, Action<T> action ) {
			if( predicate && HasValue ) { action( value ); }
		}
		
		public void DoIf( Predicate<T> predicate, Action<T> action, out bool done ) {
			// predicate is only called when a value is present, because && short-circuits.
			if( done = (HasValue && predicate(value) )) { action( value ); }
		}

		public void Do( Action<T> action, Action defaultAction ) {
			if( HasValue ) { action( value ); } else { defaultAction(); }
		}

		public Option<T> With( Func<T, Option<T>> bind ) {
		    return HasValue ? bind( value ) : None<T>.Value;
		}

		/// <summary>
		/// f's result is wrapped with ToOption, so f returning null still gives an option with a
		/// value.
		/// </summary>
		public Option<U> SelectOrNone<U>( Func<T ,U> f ) { return this.Select( ( val ) => f( val ).ToOption(), None<U>.Value ); }
		public Option<U> SelectOrNone<U>( Func<T ,Option<U>> f ) { return this.Select( ( val ) => f( val ), None<U>.Value ); }
		
		public bool SelectOrFalse( Func<T,bool> p ) { return this.Select( p, false ); }
		public bool SelectOrTrue( Func<T,bool> p ) { return this.Select( p, true ); }
		public IEnumerable<U> SelectOrEmpty<U>( Func<T ,IEnumerable<U>> f ) { return this.Select( f, Empty<U>.Seq ); }

		public U SelectOrError<U>( Func<T,U> f ) { return f( ValueOrError() ); }
		
		/// <summary>
		/// A held value that isn't a U makes the cast throw InvalidCastException; None comes back
		/// only when this option is empty.
		/// </summary>
		public Option<U> CastOrNone<U>() where U : T { return this.Select( ( val ) => ((U)val).ToOption(), None<U>.Value ); }

		public IEnumerator<T> GetEnumerator() { return new OptionEnumerator<T>( this ); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return new OptionEnumerator<T>( this ); }

		public static Option<T> operator |(Option<T> a, Option<T> b)
		{
			// Picks the first operand that has a value; e.g. empty | (holding 2) gives holding 2,
			// and (holding 1) | (holding 2) gives holding 1.
			return a.HasValue ? a : b;
		}

		
		#endregion declarations

	}

	public static class Option 
	{
		#region create extensions
		
		/// <summary>
		/// Always gives a present value, even for null; ToNonNullOption treats null as empty
		/// instead.
		/// </summary>
		public static Option<T> ToOption<T>( this T value ) { return Create( value, true ); }
		public static Option<T> ToOption<T>( this T value, Predicate<T> hasValue ) { return Create( value, hasValue ); }
		/// <summary>
		/// select runs only when hasValue accepts the value.
		/// </summary>
		public static Option<U> ToOption<T,U>( this T value, Predicate<T> hasValue, Func<T,U> select ) { return ( ! hasValue( value ) ) ? None<U>.Value : Create( select( value ), true ); }
		
		public static Option<IEnumerable<T>> ToNonEmptyOption<T>( this IEnumerable<T> seq ) { return Create( seq, IsNotEmpty ); }
		
		public static Option<T> ToNonNullOption<T>( this T value ) where T : class { return Create( value, IsNotNull ); }

    #endregion
		
		internal static Option<T> Create<T>() { return None<T>.Value; }
		
		/// <summary>
		/// Create option that may have first element of the specified <see cref="IEnumerable{T}"/>
		/// </summary>
		public static Option<T> CreateFirst<T>( IEnumerable<T> seq ) { return seq.Any() ? Create( seq.First(), true ) : None<T>.Value; }

		public static Option<T> Create<T>( T value, Predicate<T> hasValue ) { return Create( value, hasValue(value) ); }
		
		public static Option<T> Create<T,U>( U value, Func<U,T> valueSelector, Predicate<U> hasValue ) { return hasValue( value ) ? Create( valueSelector( value ), true ) : None<T>.Value; }

		/// <summary>
		/// makeValue runs only when hasValue is true.
		/// </summary>
		public static Option<T> Create<T>( Func<T> makeValue, bool hasValue ) { return hasValue==false ? None<T>.Value : Create( makeValue(), true ); }

		/// <summary>
		/// Every creator in Option either ends here or returns None&lt;T&gt;.Value.
		/// </summary>
		public static Option<T> Create<T>( T value, bool hasValue ) { return hasValue==false ? None<T>.Value : new Option<T>( value ); }

		public static bool IsNotNull<T>( T value ) where T : class { return value != null; }
		public static bool IsNotNegative(int value) { return value >= 0; }
		public static bool IsNotEmpty<T>( IEnumerable<T> seq ) { return seq.Any(); }
	}

	
	/// <summary>
	/// Yields the option's value once. The first MoveNext returns true only if the option has a
	/// value, and later calls return false until Reset. Current throws unless MoveNext last
	/// succeeded.
	/// </summary>
	internal class OptionEnumerator<T>: IEnumerator<T>
	{
		private Option<T> opt_value;
		private bool has_current = false;

		public OptionEnumerator( Option<T> opt_value )
		{
			this.opt_value = opt_value;
		}

		private T get_current()
		{
			if( has_current )
				return opt_value.ValueOrError();
			else
				throw new InvalidOperationException( "no current element" );
		}
			
		public T Current { get { return get_current(); } }
		
		public void Dispose() {}
		object System.Collections.IEnumerator.Current { get { return get_current(); } }
		
		public bool MoveNext()
		{
			if( has_current || ! opt_value.HasValue )
				return false;
			return (has_current = true);
		}
		
		public void Reset()
		{
			has_current = false;
		}
	}	

}
