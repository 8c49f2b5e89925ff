/*
 * Models a value that holds a first item, a second item, or both, through three private nested
 * subclasses that the static AtLeastOneOf factory creates. Callers branch on the held case with
 * Select or Do, passing one delegate or value per case, and only the one matching the case is
 * used. Every constructor rejects null, so HasFirst and HasSecond tell which of FirstOrError and
 * SecondOrError can be read without throwing. Equality and hashing are defined per case on the
 * held values.
 */
using System;

namespace FLib
{
  /// <summary>
  /// Represents an immutable tuple that contains at least one of the specified values: either first or second or first and second. Abstract base type.
  /// </summary> 	
  public abstract class AtLeastOneOf<T,U> 
  {
    #region Model
    public abstract bool HasFirst { get; }
    public abstract bool HasSecond { get; }

    /// <summary>
    /// Exactly one of the three delegates is invoked, chosen by the case; in each subclass the
    /// other two are never called.
    /// </summary>
    public abstract V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond, Func<T,U,V> selectFirstAndSecond );
    /// <summary>
    /// Eager form: the caller computes all three values up front, and the case only chooses which
    /// one to return.
    /// </summary>
    public abstract V Select<V>( V first, V second, V firstAndSecond );

    public abstract T FirstOrError { get; }
    public abstract U SecondOrError { get; }

    public abstract void Do( Action<T> doFirst, Action<U> doSecond, Action<T,U> doFirstAndSecond );
    #endregion

  }

  /// <summary>
  /// Create <see cref="AtLeastOneOf{T,U}"/> instances.
  /// </summary>
  public static class AtLeastOneOf
  {
    public static AtLeastOneOf<T,U> CreateFirst<T,U>( T value ) { return new First<T,U>( value ); }
    /// <summary>
    /// Single-type overload: both sides are T, so T is inferred from the one argument instead of
    /// being spelled out.
    /// </summary>
    public static AtLeastOneOf<T,T> CreateFirst<T>( T value ) { return new First<T,T>( value ); }

    public static AtLeastOneOf<T,U> CreateSecond<T,U>( U value ) { return new Second<T,U>( value ); }
    public static AtLeastOneOf<T,T> ToCreateSecond<T>( T value ) { return new Second<T,T>( value ); }

    public static AtLeastOneOf<T,U> CreateFirstAndSecond<T,U>( T tvalue, U uvalue ) { return new FirstAndSecond<T,U>( tvalue, uvalue ); }
    public static AtLeastOneOf<T,T> CreateFirstAndSecond<T>( T tvalue, T uvalue ) { return new FirstAndSecond<T,T>( tvalue, uvalue ); }

    #region Nested Types
    class First<T,U> : AtLeastOneOf<T,U>
    {
      public First( T value ) {
        // Null is rejected here, so ToString, GetHashCode and Equals can call mValue's members
        // without a null check.
        if( value == null ) throw new ArgumentNullException( "First.value" );
        this.mValue = value;
      }
      readonly T mValue;
      #region Overrides
      public override bool HasFirst { get { return true; } }
      public override bool HasSecond { get { return false; } }

      public override V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond, Func<T,U,V> selectFirstAndSecond ) { return selectFirst( mValue ); }

      public override V Select<V>( V first, V second, V firstAndSecond ) { return first; }

      public override T FirstOrError { get { return mValue; } }

      public override U SecondOrError { get { throw new InvalidOperationException( "This is not the second" ); } }

      public override void Do( Action<T> doFirst, Action<U> doSecond, Action<T,U> doFirstAndSecond ) { doFirst( mValue ); }

      public override string ToString() { return this.mValue.ToString(); }

      public override int GetHashCode() { return this.mValue.GetHashCode(); }

      /// <summary>
      /// Against another First the held values are compared; anything else is compared with the
      /// held value itself, so a First&lt;int,string&gt; holding 3 gives Equals(3) true.
      /// </summary>
      public override bool Equals( object obj ) {
        var other = obj as First<T,U>;
        return ( other != null ) ? this.mValue.Equals( other.mValue ) : this.mValue.Equals( obj );
      }

      #endregion
    }

    class Second<T,U> : AtLeastOneOf<T,U>
    {
      public Second( U value ) {
        if( value == null ) throw new ArgumentNullException( "Second.value" );
        this.mValue = value;
      }
      readonly U mValue;
      #region Overrides
      public override bool HasFirst { get { return false; } }
      public override bool HasSecond { get { return true; } }

      public override V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond, Func<T,U,V> selectFirstAndSecond ) { return selectSecond( mValue ); }

      public override V Select<V>( V first, V second, V firstAndSecond ) { return second; }

      public override T FirstOrError { get { throw new InvalidOperationException( "This is not the first" ); } }

      public override U SecondOrError { get { return mValue; } }

      public override void Do( Action<T> doFirst, Action<U> doSecond, Action<T,U> doFirstAndSecond ) { doSecond( mValue ); }

      public override string ToString() { return this.mValue.ToString(); }

      public override int GetHashCode() { return this.mValue.GetHashCode(); }

      /// <summary>
      /// As in First, a Second also equals its bare held value through the fallback to
      /// mValue.Equals(obj).
      /// </summary>
      public override bool Equals( object obj ) {
        var other = obj as Second<T,U>;
        return ( other != null ) ? this.mValue.Equals( other.mValue ) : this.mValue.Equals( obj );
      }
      #endregion
    }

    class FirstAndSecond<T,U> : AtLeastOneOf<T,U>
    {
      public FirstAndSecond( T tvalue, U uvalue ) {
        if( tvalue == null ) throw new ArgumentNullException( "First.value" );
        if( uvalue == null ) throw new ArgumentNullException( "Second.value" );

        this.mTValue = tvalue;
        this.mUValue = uvalue;
      }
      readonly T mTValue;
      readonly U mUValue;
      #region Overrides
      public override bool HasFirst { get { return true; } }
      public override bool HasSecond { get { return true; } }

      public override V Select<V>( Func<T,V> selectFirst, Func<U,V> selectSecond, Func<T,U,V> selectFirstAndSecond ) { return selectFirstAndSecond( mTValue, mUValue ); }

      public override V Select<V>( V first, V second, V firstAndSecond ) { return firstAndSecond; }

      public override T FirstOrError { get { return mTValue; } }

      public override U SecondOrError { get { return mUValue; } }

      public override void Do( Action<T> doFirst, Action<U> doSecond, Action<T,U> doFirstAndSecond ) { doFirstAndSecond( mTValue, mUValue ); }

      /// <summary>
      /// Only the second value appears in the text, so this prints the same as a Second holding
      /// that value.
      /// </summary>
      public override string ToString() {
        return this.mUValue.ToString();
      }

      public override int GetHashCode() {
        // XOR of both hashes; e.g. hashes 6 and 3 give 5.
        return this.mTValue.GetHashCode() ^ this.mUValue.GetHashCode();
      }

      /// <summary>
      /// Only another FirstAndSecond with the same type arguments can be equal, and both held
      /// values must match; a bare value never matches.
      /// </summary>
      public override bool Equals( object obj ) {
        var other = obj as FirstAndSecond<T,U>;
        return ( other != null ) ?
          (
              this.mTValue.Equals( other.mTValue )
              &&
              this.mUValue.Equals( other.mUValue )
          ) : false;
      }

      #endregion
    }

    #endregion

  }
}
