using System;
using System.Collections;
using System.Collections.Generic;
using Dependency;

namespace DependencyCollections
{
    /// <summary>
    /// The class serves as interface for dependent list which exposes list structure but doesn't require positions
    /// for saving changes automatically when list or item changed.
    /// The getter version add itself as a dependent into a dependency map. The getter and setter version resets all
    /// status bits in dependency map for all dependents.
    /// Caution please ... for dependency map ... General version don't distinguish getter and setter ... All methods
    /// provides by IList<T> interface are setters in the insaintiation of IList<T>
    /// If you don't want to change status IN OnSet, use OnGet as a trick.
    /// </summary>
    public class IndependentList<T>:
        IList<T>, System.Collections.IList
    {
        /// <summary>
        /// The tag is passed straight to Independent.
        /// </summary>
        public IndependentList(object tag = null)
        {
            mSentry = new Independent(tag);
        }

        public IndependentList(IEnumerable<T> items, object tag = null)
        {
            mSentry = new Independent(tag);
            mList = new List<T>(items);
        }

        #region Thread access

        /// <summary>
        /// Lets callers record a read or a change by hand, without going through a list operation.
        /// </summary>
        public void OnGet() { mSentry.OnGet(); }
        public void OnSet() { mSentry.OnSet(); }

        #endregion // Thread access

        #region IEnumerable<T>
        public IEnumerator<T> GetEnumerator() { mSentry.OnGet(); return mList.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion // IEnumerable<T>

        #region IList<T>
        public T this[int index]
        {
            // We use internal getter through onGet because if the value will be a struct .. so we need to get value
            // inside Get functions otherwoke the functions registers its dependency after gets on the risk
            // of database - thread collisions and the functions don't work ok
            get { mSentry.OnGet(); return mList[index]; }
            set { mSentry.OnSet(); mList[index] = value; }
        }
        /// <summary>
        /// Runs the list lookup only after OnGet has been called, so the read is registered before
        /// the value is taken.
        /// </summary>
        V onGet<U,V>(Func<U,V> get, U arg) { mSentry.OnGet(); return get(arg); }

        public int Count
        {
            get { mSentry.OnGet(); return mList.Count; }
        }

        public T Find(Predicate<T> match) { return onGet(mList.Find, match); }
        public IEnumerable<T> FindAll(Predicate<T> match) { return onGet(mList.FindAll, match); }
        
        public int IndexOf(T item) { return onGet(mList.IndexOf, item); }

        public bool Contains(T item) { mSentry.OnGet(); return mList.Contains(item); }
        public bool IsReadOnly { get { return ((IList<T>)mList).IsReadOnly; } }
        public void CopyTo(T[] dest, int index) { mSentry.OnGet(); mList.CopyTo(dest, index); }

        /// <summary>
        /// Bounds are checked before OnSet, so an invalid index throws without marking the list
        /// changed.
        /// </summary>
        public void Swap(int i, int j)
        {
            if(i < 0 || i >= mList.Count)
                throw new ArgumentException("i");
            if(j < 0 || j >= mList.Count)
                throw new ArgumentException("j");
            // Swapping an index with itself returns early and does not mark the list changed.
            if(i == j)
                return;
            mSentry.OnSet();
            var swap = mList[i]; mList[i] = mList[j]; mList[j] = swap;
        }

        void onSet(Action set) { mSentry.OnSet(); set(); }
        public void Add(T item) { mSentry.OnSet(); mList.Add(item); }
        /// <summary>
        /// Does a read and then a write, so the caller is recorded both as a reader and as a
        /// writer.
        /// </summary>
        public void AddIfNotContains(T item) { if (!Contains(item)) Add(item); }
        public void AddRange(IEnumerable<T> items) { mSentry.OnSet(); mList.AddRange(items); }
        public void Insert(int pos, T item) { mSentry.OnSet(); mList.Insert(pos, item); }

        /// <summary>
        /// Clear and Add each call OnSet, so one replace reports two changes.
        /// </summary>
        public void Replace(T newItem) { Clear(); Add(newItem); }
        public void Replace(IEnumerable<T> newItems) { Clear(); AddRange(newItems); }

        public bool Remove(T item) { mSentry.OnSet(); return mList.Remove(item); }
        public void RemoveAt(int pos) { mSentry.OnSet(); mList.RemoveAt(pos); }
        public void RemoveRange(int index, int count) { mSentry.OnSet(); mList.RemoveRange(index, count); }
        public void RemoveAll(Predicate<T> match) { mSentry.OnSet(); mList.RemoveAll(match); }
        
        public void Clear() { onSet(mList.Clear); }

        public void Sort() { onSet(mList.Sort); }
        public void Sort(Comparison<T> compare) { mSentry.OnSet(); mList.Sort(compare); }
        #endregion // IList<T>

        #region IList

        int System.Collections.IList.Add(object value)
        {
            Add((T)value);
            // Returns Count - 1 as the new index. Reading Count also calls OnGet.
            return Count - 1;
        }

        void System.Collections.IList.Clear()
        {
            Clear();
        }

        bool System.Collections.IList.Contains(object value)
        {
            return Contains((T)value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        bool System.Collections.IList.IsFixedSize { get { return ((System.Collections.IList)mList).IsFixedSize; } }
        bool System.Collections.IList.IsReadOnly { get { return IsReadOnly; } }

        void System.Collections.IList.Remove(object value)
        {
            Remove((T)value);
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// The non-generic indexer goes through the generic indexer, so it calls OnGet and OnSet.
        /// </summary>
        object System.Collections.IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }

        #endregion

        #region ICollection
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            mSentry.OnGet();
            ((System.Collections.ICollection)mList).CopyTo(array, index);
        }

        /// <summary>
        /// CopyTo and Count call OnGet; the other ICollection members go straight to mList.
        /// </summary>
        int System.Collections.ICollection.Count { get { return Count; } }
        bool System.Collections.ICollection.IsSynchronized { get { return ((System.Collections.ICollection)mList).IsSynchronized; } }

        object System.Collections.ICollection.SyncRoot { get { return ((System.Collections.ICollection)mList).SyncRoot; } }

        #endregion // ICollection

        Independent mSentry;
        /// <summary>
        /// The constructor that takes items replaces this empty list with a copy of them.
        /// </summary>
        List<T> mList = new List<T>();
    }
}
