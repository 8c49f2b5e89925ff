using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dependency;
using NAlgorithms;

namespace DependencyCollections
{
    /// <summary>
    /// Dependent list where there is a source of object and corresponding output is a hierachical list of items with objects and indentation though.
    /// It updates the output collection if needed. Ordering of output items is determined by a source object hierarchy and GetSubObjects.
    /// </summary>
    public class DependentHierList<T, U>
    {
        /// <summary>
        /// Supplies the root objects again on every recalculation.
        /// </summary>
        private readonly Func<IEnumerable<T>> mGetObjects;
        private readonly Func<T, IEnumerable<T>> mGetSubobjects;
        /// <summary>
        /// The list is built with obj =&gt; obj as the object identity, so this function's result
        /// is the item's key and has to equal the source object.
        /// </summary>
        private readonly Func<U, T> mGetObject;
        private readonly Func<U, int> mGetLevel;
        private readonly Func<T, int, U> mCreateItem;
        /// <summary>
        /// The backing list is changed only inside updateList, and callers see it only through the
        /// read-only wrapper.
        /// </summary>
        private readonly List<U> mList = new List<U>();
        private readonly ReadOnlyCollection<U> mROList;
        private readonly Dependent mSentry;

        /// <summary>
        /// Constructs objects.
        /// </summary>
        /// <param name="getObjects">Given to construct function getting current objects. Usually given as a lambda.</param>
        /// <param name="getSubobjects">Getting subobjects of an object for recursive updating</param>
        /// <param name="getObject">Given to construct function how to get original object from a compared item. Usually given as a lambda.</param>
        /// <param name="getLevel">Getting indentation level from an item</param>
        /// <param name="createItem">Given to construct function how to create an item from the source object. Usually given as a lambda.</param>
        public DependentHierList(Func<IEnumerable<T>> getObjects, Func<T, IEnumerable<T>> getSubobjects, Func<U, T> getObject, Func<U, int> getLevel, Func<T, int, U> createItem)
        {
            mGetObjects = getObjects;
            mGetSubobjects = getSubobjects;
            mGetObject = getObject;
            mGetLevel = getLevel;
            mCreateItem = createItem;
            // The Dependent runs updateList when it is out of date and records what the source
            // functions read.
            mSentry = new Dependent(updateList, null);
            mROList = new ReadOnlyCollection<U>(mList);
        }

        /// <summary>
        /// Return a list of items corresponding to source list computed uppon the updateList
        /// </summary>
        public ReadOnlyCollection<U> Value
        {
            get
            {
                // OnGet registers this read and brings the list up to date before the wrapper is
                // returned.
                mSentry.OnGet();
                return mROList;
            }
        }

        /// <summary>
        /// Dependent updating of items in a destination list based on objects of a source list
        /// corresponding item to an actually converted object.
        /// </summary>
        void updateList()
        {
            // Updating of destination list produced in each get operation of destination list,
            DependencyHelper.UpdateHierList(mGetObjects(),
                                                mGetSubobjects,
                                                obj => obj,

                                                mList,
                                                mGetObject,

                                                mGetLevel,
                                                mCreateItem,

                                                mList.Add,
                                                rows =>
                                                    {
                                                        // Removes every current item by reference.
                                                        // UpdateHierList calls this before adding, so the
                                                        // list is rebuilt from empty in depth-first order.
                                                        foreach (var row in rows)
                                                        {
                                                            // List.Remove uses equality and removes only the
                                                            // first match.
                                                            mList.Remove(row);
                                                        }
                                                    }
                );
        }
    }
}
