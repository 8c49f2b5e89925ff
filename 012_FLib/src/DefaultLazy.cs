/*
 * A Lazy whose value comes from T's parameterless constructor on first access.
 */
using System;

namespace FLib
{
  public class DefaultLazy<T> : Lazy<T> where T : new() 
  {
    public DefaultLazy() :
      base( () => Activator.CreateInstance<T>() )
    {
    }
  }
}
