/*
 * Pairs items with integer numbers, mainly by numbering a sequence through Select so each element
 * gets its index plus an offset. The factory takes the number first, while the constructor takes
 * the item first.
 */
using System.Linq;
using System.Collections.Generic;

namespace FLib
{
  /// <summary>
  /// Represents an immutable tuple that contains a number and an item, by which the number should be considered, mainly in IEnumerables.
  /// </summary> 
  public static class NumberedItem 
  {
    public static NumberedItem<T> Create<T>( int nNumber, T item ) { return new NumberedItem<T>( item, nNumber ); }

    public static IEnumerable<NumberedItem<T>> Number<T>( this IEnumerable<T> items ) { return items.Number( 0 ); }
    /// <summary>
    /// Deferred: numbers are assigned as the result is enumerated; e.g. {"a","b"}.Number(1) yields
    /// #1 a and #2 b.
    /// </summary>
    public static IEnumerable<NumberedItem<T>> Number<T>( this IEnumerable<T> items, int offset ) { return items.Select( ( item, index ) => NumberedItem.Create( index + offset, item ) ); }

    public static NumberedItem<T> AsNumberOf<T>( this int nNumber, T item ) { return NumberedItem.Create<T>( nNumber, item ); }
  }
  
  public class NumberedItem<T> 
  {
    public NumberedItem( T item, int nNumber ) {
      this.mItem = item;
      this.mNumber = nNumber;
    }
      
    private readonly T mItem;
    public T Item { get { return mItem; } }
    
    private readonly int mNumber;
    public int Number { get { return mNumber; } }

    /// <summary>
    /// Keeps this number and attaches a different item, possibly of another type.
    /// </summary>
    public NumberedItem<U> AsNumberOf<U>( U item ) { return NumberedItem.AsNumberOf<U>( this.Number, item ); }

    public override string ToString() { return string.Format( "#{0} {1}", this.Number, this.Item ); }
  }
  
}
