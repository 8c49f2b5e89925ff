using System;
using Dependency.Internal;

namespace Dependency {
	/// <summary>
	/// Independent Dependency Node
	/// </summary>
	public class Independent<T> : IDisposable
	{
		readonly Precedent core;	// of this Dependency Node
		T mValue;

		public Independent() : this( default( T ) ) { }

		public Independent( T rhs, object tag = null ) {
			core = new Precedent( tag );
			mValue = rhs;
		}

		/// <summary>
		/// Reads through Value, so formatting the node records the caller as a dependent.
		/// </summary>
		public override string ToString() { return Value.ToString(); }

		/// <summary>
		/// Nick name of this Independent Node for easier identification
		/// </summary>
		public object Tag {
			get { return core.Tag; }
		}

		#region Accessors
		/// <summary>
		/// Get or Set Independent Value
		/// The new value will propagate to Dependents is their return value is affected by the new value of this.
		/// </summary>
		/// <param name="value">New value to be used for setting</param>
		/// <returns>true if the value has changed</returns>
		public bool SetValue( T value ) {
			// object.Equals treats two nulls as equal and does not call Equals on a null current
			// value. An equal value leaves dependents untouched and returns false.
			if( !object.Equals( value, mValue ) ) {
				core.InvalidateDependents();
				mValue = value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// This property provides easier C# syntax for using Independent nodes.
		/// </summary>
		public T Value {
			get {
				core.RecordDependent();
				return mValue;
			}
			set { SetValue( value ); }
		}

		/// <summary>
		/// Call this method at the very beginning in an overridden getter.
		/// </summary>
		public void OnGet() {
			core.RecordDependent();
		}

		/// <summary>
		/// Call this method at the very beginning in an overridden setter.
		/// </summary>
		public void OnSet() {
			core.InvalidateDependents();
		}
		#endregion

		/// <summary>
		/// Force the value even if old = new
		/// </summary>
		public void ForceValueChange( T newValue ) {
			// Skips the equality check, so dependents are invalidated even when the value is
			// unchanged.
			core.InvalidateDependents();
			mValue = newValue;
		}

		/// <summary>
		/// Node is going to be disposed need to notify others that no longer depends on it.
		/// </summary>
		public void Dispose() {
			// Only invalidates dependents; the stored value is kept.
			core.InvalidateDependents();
		}

		/// <summary>
		/// The conversion goes through Value, so it records the caller as a dependent.
		/// </summary>
		public static implicit operator T( Independent<T> value ) { return value.Value; }
	}
}
