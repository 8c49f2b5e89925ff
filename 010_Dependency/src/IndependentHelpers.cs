using System;
using Dependency.Internal;

namespace Dependency {
	/// <summary>
	/// Sentry for state kept elsewhere: call OnGet in its getters and OnSet in its setters.
	/// </summary>
	public class Independent {
		readonly Precedent core;

		public Independent( object tag = null ) { core = new Precedent( tag ); }

		public void OnGet() { core.RecordDependent(); }

		public void OnSet() { core.InvalidateDependents(); }
	}

	public class I<T> : Independent<T> {
		public I() { }

		public I( T rhs, object tag = null ) : base( rhs, tag ) { }
	}

	public static class IndependentHelpers {
		public static Independent<T> ToIndependent<T>( this T value, object tag = null ) { return new Independent<T>( value, tag ); }

		public static I<T> ToI<T>( this T value, object tag = null ) { return new I<T>( value, tag ); }
	}
}
