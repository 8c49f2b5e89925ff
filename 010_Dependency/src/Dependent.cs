using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Dependency {
	public delegate void Update();

	/// <summary>
	/// Lazy node: runs its action on the first read after something it read has changed.
	/// </summary>
	public class Dependent : Internal.Dependent {
		public Dependent( Action update, object tag = null ) : base( update, tag ) { }

		public static Dependent<T> Create<T>( Func<T> compute ) { return new Dependent<T>( compute ); }
	}

	/// <summary>
	/// Lazy value: computed again on the next read after something it read has changed.
	/// </summary>
	public class Dependent<T> : Internal.Dependent {
		T mValue;

		public Dependent( Func<T> compute, object tag = null ) : base( null, tag ) {
			update = () => mValue = compute();
		}

		public T Value {
			get {
				OnGet();
				return mValue;
			}
		}

		public static implicit operator T( Dependent<T> value ) { return value.Value; }
	}

	public class D<T> : Dependent<T> {
		public D( Func<T> compute, object tag = null ) : base( compute, tag ) { }
	}

	/// <summary>
	/// Eager node: its update runs by itself, first soon after construction and again after anything it read
	/// changes; on the synchronization context of the creating thread if it has one, else on a pool thread.
	/// </summary>
	public class Visible : Internal.Dependent {
		static readonly Queue<Visible> pending = new Queue<Visible>();
		static bool draining;
		readonly SynchronizationContext context = SynchronizationContext.Current;

		public Visible( Update update, object tag = null ) : base( () => update(), tag ) {
			OnOutOfDate();
		}

		protected override void OnOutOfDate() {
			if( context != null ) {
				context.Post( _ => Run(), null );
				return;
			}
			lock( pending ) {
				pending.Enqueue( this );
				if( draining ) return;
				draining = true;
			}
			// Writers invalidate before they store the new value: the short wait lets the write finish first.
			ThreadPool.QueueUserWorkItem( _ => { Thread.Sleep( 10 ); drain(); } );
		}

		static void drain() {
			for( ;; ) {
				Visible next;
				lock( pending ) {
					if( pending.Count == 0 ) { draining = false; return; }
					next = pending.Dequeue();
				}
				try { next.Run(); }
				catch( Exception e ) { Trace.TraceError( e.ToString() ); }
			}
		}
	}
}
