using System;
using System.Collections;
using System.Collections.Generic;
using Dependency;

namespace DependencyCollections
{
    /// <summary>
    /// Class extends dictionary with dependency features and adds helper functions.
    /// same functionality as IndependentHashSet<T> for set classes, which are not derived by ISet.
    /// </summary>
    public class IndependentDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
    { 
        /// <summary>
        /// The plain dictionary is wrapped so that every read calls OnGet and every write calls
        /// OnSet, which lets dependents refresh.
        /// </summary>
        private readonly Dictionary<K, V> mDict;
        /// <summary>
        /// A single sentry covers the whole dictionary, so any write marks every reader out of
        /// date, whichever key it touched.
        /// </summary>
        private readonly Independent mSentry = new Independent( null);

        /// <summary>
        /// Constructs objects
        /// </summary>
        public IndependentDictionary()
        { 
            mDict = new Dictionary<K, V>();
        }
        public IndependentDictionary(IEqualityComparer<K> cmp)
        {
            mDict = new Dictionary<K, V>(cmp);
        }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public int Count { get { mSentry.OnGet();  return mDict.Count; } }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public V this[K key] { get { mSentry.OnGet(); return mDict[key]; } }

        /// <summary>
        /// Gets existent value or creates new value if it doesn't exist.
        /// </summary>
        /// <param name="key">Key for getting a value</param>
        /// <param name="create">Create a value when there is no value for a key. It is usually a lambda.</param>
        public V this[K key, Func<V> create] { get { return GetOrAdd(key, create); } }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public bool TryGetValue(K key, out V val) { mSentry.OnGet(); return mDict.TryGetValue(key, out val); }

        /// <summary>
        /// Gets existent value or creates new value if it doesn't exist.
        /// </summary>
        /// <param name="key">Key for getting a value</param>
        /// <param name="create">Create a value when there is no value for a key. It is usually a lambda.</param>
        public V GetOrAdd(K key, Func<V> create) { mSentry.OnGet(); V val; if(!mDict.TryGetValue(key, out val)) { mSentry.OnSet(); mDict.Add(key, val = create()); } return val; }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public bool ContainsKey(K key) { mSentry.OnGet(); return mDict.ContainsKey(key); }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public void Add(K key, V value) { mSentry.OnSet(); mDict.Add(key, value); }
        
        /// <summary>
        /// Replace key with new value. It deletes existed value and creates new one. Write best for huge values and when such a behavior is required.
        /// </summary>
        public void Replace(K key, V value) { mSentry.OnSet(); if (mDict.ContainsKey(key)) mDict.Remove(key); mDict.Add(key, value); }
        
        /// <summary>
        /// Swaps values in the dictionary
        /// </summary>
        public void Swap(K key1, K key2) { mSentry.OnSet(); var val1 = mDict[key1]; var val2 = mDict[key2]; mDict[key1] = val2; mDict[key2] = val1; }
        /// <summary>
        /// Swap values in the dictionary. It is used in cases where it make sense to exchange internal properties, not whole contents.
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <param name="swap">Value in the first parameter is value in the first dictionary, val seconf parameter is value in the second dictionary. It is usually a lambda.</param>
        public void Swap(K key1, K key2, Action<V, V> swap) { mSentry.OnSet(); swap(mDict[key1], mDict[key2]); }
        
        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public void Remove(K key) { mSentry.OnSet(); mDict.Remove(key); }

        /// <summary>
        /// Like Remove, where value is not required
        /// </summary>
        public void RemoveIfContains(K key) { mSentry.OnSet(); if (mDict.ContainsKey(key)) mDict.Remove(key); }
        
        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public void Clear() { mSentry.OnSet(); mDict.Clear(); }
        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public IEnumerable<K> Keys { get { mSentry.OnGet(); return mDict.Keys; } }
        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public IEnumerable<V> Values { get { mSentry.OnGet(); return mDict.Values; } }
        /// <summary>
        /// Gets a whole dictionary. It is useful for enumeration.
        /// </summary>
        public Dictionary<K, V> ToDictionary() { mSentry.OnGet(); return new Dictionary<K, V>(mDict); }

        /// <summary>
        /// See Dictionary<T,U>
        /// </summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { mSentry.OnGet(); return mDict.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { mSentry.OnGet(); return mDict.GetEnumerator(); }
    }
}
