/*
 * Wraps a HashSet so that each change is reported through an Independent sentry and each
 * enumeration is recorded as a read, letting dependents that enumerated the set be notified when
 * it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dependency;

namespace DependencyCollections
{
    public class IndependentHashSet<T>:IEnumerable<T>
    {
        private readonly HashSet<T> hashSet = new HashSet<T>();
        private readonly Independent sentry = new Independent(null);

        /// <summary>
        /// OnSet is called before the set is touched, so it fires even when nothing changes, such
        /// as adding an existing item.
        /// </summary>
        public bool Add(T obj) { sentry.OnSet(); return hashSet.Add(obj); }
        public bool Remove(T obj) { sentry.OnSet(); return hashSet.Remove(obj); }
        public int RemoveWhere(Predicate<T> match) { sentry.OnSet(); return hashSet.RemoveWhere(match); }

        public IEnumerator<T> GetEnumerator() { sentry.OnGet(); return hashSet.GetEnumerator(); }
        /// <summary>
        /// Goes through the generic enumerator, so OnGet is still called.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
