/*
 * Models a value that is exactly one of two alternatives, a first of type T or a second of type U,
 * through two private nested subclasses made by the Either extension methods. Consumers branch
 * with Select, Do or Bind, and each calls only the delegate for the held side. Bind maps the value
 * and keeps it on the same side. The constructors accept null.
 */
using System;

namespace FLib
{
	/// <summary>
	/// Represents an immutable tuple that contains has one of two types. Abstract base type.
	/// </summary>  
	public abstract class Either<T,U>
	{
        #region Model
        public abstract bool IsFirst { get; }
        /// <summary>
        /// Derived from IsFirst, so a subclass only has to override IsFirst.
        /// </summary>
        public bool IsSecond { get { return !IsFirst; } }

        public abstract V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond );
        public abstract V Select<V>( V first, V second );
        

        /// <summary>
        /// Maps the held value with the delegate for its side and rewraps it on that side; e.g. a
        /// first holding 2 with bindFirst x =&gt; x * 10 gives a first holding 20.
        /// </summary>
        public abstract Either<V,W> Bind<V,W>( Func<T,V> bindFirst, Func<U,W> bindSecond );
        
        public abstract T FirstOrError { get; }
        public abstract U SecondOrError { get; }

        public abstract void Do( Action<T> doFirst, Action<U> doSecond );
        #endregion
	}
		
	/// <summary>
	/// Create <see cref="Either{T,U}"/> instances.
	/// </summary>
	public static class Either 
	{
		/// <summary>
		/// Extension on any value; U can't be inferred from the argument, so both type arguments
		/// must be given.
		/// </summary>
		public static Either<T,U> ToFirst<T,U>( this T value ) { return new First<T,U>( value ); }
		/// <summary>
		/// Same-type form: both sides are T, so the type argument is inferred.
		/// </summary>
		public static Either<T,T> ToFirst<T>( this T value ) { return new First<T,T>( value ); }
			
		public static Either<T,U> ToSecond<T,U>( this U value ) { return new Second<T,U>( value ); }		
		public static Either<T,T> ToSecond<T>( this T value ) { return new Second<T,T>( value ); }		
		
		#region Nested Types
		class First<T,U> : Either<T,U>
		{
			public First( T value ) { this.mValue = value; }
			readonly T mValue;

	    #region Overrides
			public override bool IsFirst { get { return true; } }
	
	        public override V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond ) { return selectFirst( mValue ); }
	        public override V Select<V>( V first, V second ) { return first; }
	
	        public override Either<V,W> Bind<V,W>( Func<T,V> bindFirst, Func<U,W> bindSecond ) { return bindFirst( mValue ).ToFirst<V,W>(); }
	        
	        public override T FirstOrError { get { return mValue; } }
	        
	        public override U SecondOrError { get { throw new InvalidOperationException( "This is not the second" ); } }
	
	        public override void Do( Action<T> doFirst, Action<U> doSecond ) { doFirst( mValue ); }
	
	        /// <summary>
	        /// A held null makes this throw NullReferenceException, as do GetHashCode and Equals,
	        /// because the constructor doesn't reject null.
	        /// </summary>
	        public override string ToString() { return this.mValue.ToString(); }
	        
	        public override int GetHashCode() { return this.mValue.GetHashCode(); }
	        
	        public override bool Equals( object obj ) {
	          var other = obj as First<T,U>;
	          // Against another First the held values are compared; anything else is compared with
	          // the held value directly, so a First holding "a" equals the string "a".
	          return ( other != null ) ? this.mValue.Equals( other.mValue ) : this.mValue.Equals( obj );
	        }
      #endregion

		}
		
		class Second<T,U> : Either<T,U>
		{
			public Second( U value ) { this.mValue = value; }
			readonly U mValue;
	    #region Overrides
			public override bool IsFirst { get { return false; } }
	
	        public override V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond ) { return selectSecond( mValue ); }
	        public override V Select<V>( V first, V second ) { return second; }

	        /// <summary>
	        /// bindFirst is never called here; the mapped value stays on the second side.
	        /// </summary>
	        public override Either<V,W> Bind<V,W>( Func<T,V> bindFirst, Func<U,W> bindSecond ) { return bindSecond( mValue ).ToSecond<V,W>(); }
		
	        public override T FirstOrError { get { throw new InvalidOperationException( "This is not the first" ); } }

	        public override U SecondOrError { get { return mValue; } }
	
	        public override void Do( Action<T> doFirst, Action<U> doSecond ) { doSecond( mValue ); }
	
	        public override string ToString() { return this.mValue.ToString(); }
	
	        public override int GetHashCode() { return this.mValue.GetHashCode(); }
	
	        public override bool Equals( object obj ) {
	          var other = obj as Second<T,U>;
	          return ( other != null ) ? this.mValue.Equals( other.mValue ) : this.mValue.Equals( obj );
	        }
      #endregion
		}
		#endregion
	}
}
