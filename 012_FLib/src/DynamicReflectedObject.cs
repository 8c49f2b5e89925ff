/*
 * Wraps an object and dispatches dynamic member calls to it by reflection. It matches constructors
 * and methods by the runtime types of the arguments.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Reflection;

namespace FLib
{
	public class DynamicReflectedObject : DynamicObject
	{
		readonly object instance;
		/// <summary>
		/// Looks up a constructor whose parameter types are exactly the runtime types of ctor_args
		/// on the Type held in type.Value, then invokes it.
		/// </summary>
		public static DynamicReflectedObject Create( tref<Type> type, params object[] ctor_args ) 
		{ 
			return new DynamicReflectedObject( 
					type.Value.GetConstructor( ctor_args.Select( a => a.GetType() ) .ToArray() ).Invoke( ctor_args ) );
		}
		
		DynamicReflectedObject( object instance ) {
			this.instance = instance;
		}
		
        public override bool TryInvokeMember( InvokeMemberBinder binder, object[] args, out object result)
        {
			// The method is found by name plus the exact runtime argument types. Reporting success
			// with true means the dynamic binder never falls back.
			MethodInfo method = instance.GetType().GetMethod( binder.Name, args.Select(  a => a.GetType() ).ToArray() );
			result = method.Invoke( instance, args.ToArray() );
			return true;
        }

	}
}
