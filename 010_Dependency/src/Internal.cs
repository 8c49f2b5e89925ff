using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dependency.Internal {
	/// <summary>
	/// Something dependents read: remembers who read it and tells them when it changes.
	/// </summary>
	public class Precedent {
		internal readonly HashSet<Dependent> dependents = new HashSet<Dependent>();

		public Precedent( object tag ) { Tag = tag; }

		public object Tag { get; private set; }

		public void RecordDependent() {
			var current = Dependent.current;
			if( current != null )
				lock( Dependent.sync ) { dependents.Add( current ); current.precedents.Add( this ); }
		}

		public void InvalidateDependents() {
			Dependent[] all;
			lock( Dependent.sync ) { all = dependents.ToArray(); }
			foreach( var d in all ) d.MakeOutOfDate();
		}
	}

	/// <summary>
	/// A node that runs an update, records what the update reads, and goes out of date when any of it changes.
	/// </summary>
	public abstract class Dependent : IDisposable {
		[ThreadStatic] internal static Dependent current;
		internal static readonly object sync = new object();
		internal readonly HashSet<Precedent> precedents = new HashSet<Precedent>();
		readonly Precedent core;
		protected Action update;
		bool upToDate, disposed;

		protected Dependent( Action update, object tag ) {
			this.update = update;
			core = new Precedent( tag );
		}

		public object Tag { get { return core.Tag; } }

		/// <summary>
		/// Records the caller as a dependent of this node and brings this node up to date.
		/// </summary>
		public void OnGet() {
			core.RecordDependent();
			Run();
		}

		internal void Run() {
			lock( sync ) {
				if( upToDate || disposed ) return;
				upToDate = true;
			}
			var outer = current;
			current = this;
			try { update(); }
			finally { current = outer; }
		}

		internal void MakeOutOfDate() {
			bool was;
			lock( sync ) {
				was = upToDate;
				upToDate = false;
				foreach( var p in precedents ) p.dependents.Remove( this );
				precedents.Clear();
			}
			if( was ) {
				core.InvalidateDependents();
				if( !disposed ) OnOutOfDate();
			}
		}

		protected virtual void OnOutOfDate() { }

		public void Dispose() {
			disposed = true;
			MakeOutOfDate();
		}
	}
}
