using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dependency;

namespace DependencyCollections
{
    /// <summary>
    /// Helper functions for dependent list
    /// </summary>
    public static partial class DependentList
    {
        /// <summary>
        /// Dependent updating of items in a destination collection based on objects of a source collection.
        /// The functions convert items to objects by itemGetObject for updating items enumeration order.
        /// This function enumerates items in the current order and bills in another certain order.
        /// It uses temporarilly a hash table for speed up.
        /// This is useful in cases where ordering of source and destination lists may be different.
        /// </summary>
        public static void Update<TObject, TIdentity, TItem>(IEnumerable<TItem> currentItems, Func<TItem, TIdentity> getItemId, IEnumerable<TObject> objects, Func<TObject, TIdentity> getObjectId, Func<TObject, TItem> createItem, Action<TItem> addItem, Action<IEnumerable<TItem>> removeItems)
        {
            // ToDictionary throws if two current items share an identity.
            var itemDict = currentItems.ToDictionary(item => getItemId(item));

            // Remove any left item
            removeItems(itemDict.Values);

            // A second object with an id that was already matched finds no entry and gets a newly
            // created item.
            foreach (TObject obj in objects)
            {
                // Finding the corresponding item in the destination (current) list for a bill
                TIdentity id = getObjectId(obj);
                TItem itemFound;
                if (itemDict.TryGetValue(id, out itemFound))
                {
                    // If there was found we can update the list contents and remove the bill out of list of left bills.
                    itemDict.Remove(id);
                }
                else
                {
                    // Otherwise we have to create a new item.
                    itemFound = createItem(obj);
                }
                // Adding every bill into the list
                addItem(itemFound);
            }
        }

        /// <summary>
        /// Convenience overload for a plain List, which is used as both the item source and the
        /// target of adds and removes.
        /// </summary>
        public static void Update<TObject, TIdentity, TItem>(List<TItem> currentItems, Func<TItem, TIdentity> getItemId, IEnumerable<TObject> objects, Func<TObject, TIdentity> getObjectId, Func<TObject, TItem> createItem)
        {
            // The first Update call enumerates currentItems into a dictionary before it changes
            // the list, so adding and removing here does not break that enumeration.
            Update(currentItems, getItemId, objects, getObjectId, createItem, currentItems.Add, items => // NOSONAR
                {
                    foreach (var item in items)
                    {
                        currentItems.Remove(item);
                    }
                });
        }

        /// <summary>
        /// Covers a case where current list is inherently ordered by properties of objects (as DependentByDateList) and no addIems functions is provided.
        /// This covers also usage of VisualTree and DependentHierList ...
        /// </summary>
        public static void StableUpdate<TObject, TIdentity, TItem>(IEnumerable<TObject> objects, Func<TObject, TIdentity> getObjectId, IEnumerable<TItem> currentItems, Func<TItem, TIdentity> getItemId, Func<TObject, TItem> createItem, Action<TItem> insertItem, Action<IEnumerable<TItem>> removeItems)
        {
            // This overload adds new items through insertItem with no position, so the container
            // decides where they go, for example by keeping itself sorted.
            var itemDict = currentItems.ToDictionary(item => getItemId(item));

            // This is a list that always remaining sticked with an item in correct position
            var stableItems = new Dictionary<TIdentity, TItem>();
                
            // First pass: split items into those to keep and those to remove before any change is
            // made.
            foreach (TObject obj in objects)
            {
                TItem itemFound;
                TIdentity id = getObjectId(obj);
                if (itemDict.TryGetValue(id, out itemFound))
                {
                    itemDict.Remove(id);
                    // Add throws if objects contain the same id twice when that id matches an
                    // existing item.
                    stableItems.Add(id, itemFound);
                }
            }
            
            // Removes only the items that no longer have a source object. Kept items stay where
            // they are.
            removeItems(itemDict.Values);

            // Enumerates objects a second time, so the source must produce the same sequence each
            // time it is read.
            foreach (TObject obj in objects)
            {
                TIdentity id = getObjectId(obj);
                if (!stableItems.ContainsKey(id))
                {
                    TItem item = createItem(obj);
                    insertItem(item);
                }
            }
        }
    }
    
    /// <summary>
    /// Class that converts list of objects into list of item (collection) and allows to update and always sync objectList with collection.
    /// Useful for converting service objects into model objects or viceversa. The service is called to get newest object and collection is updated.
    /// This list is readonly for users ... all updates of list comes from objects...
    /// </summary>
    /// <typeparam name="T">Type of source object</typeparam>
    /// <typeparam name="U">Type of converted object</typeparam>
    public class DependentList<T, U> : IEnumerable<U>
    {
        /// <summary>
        /// Called again on every recalculation to get the current source objects.
        /// </summary>
        private readonly Func<IEnumerable<T>> mGetObjects;
        private readonly Func<U, T> mGetObject;
        private readonly Func<T, U> mCreateItem;
        /// <summary>
        /// Called for every item taken out of the list. The shorter constructor passes a no-op.
        /// </summary>
        private readonly Action<U> mRemoveItem;
        private readonly List<U> mList = new List<U>();
        private readonly ReadOnlyCollection<U> mROList;
        /// <summary>
        /// Runs updateList again when something it read has changed.
        /// </summary>
        private readonly Dependent mSentry;

        /// <summary>
        /// Constructs dependent list.
        /// </summary>
        /// <param name="getObjects">Given to construct function getting current objects. Usually given as a lambda.</param>
        /// <param name="getObject">Given to construct function getting object from item</param>
        /// <param name="createItem">Given to construct function how to create an item from the source object. Usually given as a lambda.</param>
        public DependentList(Func<IEnumerable<T>> getObjects, Func<U, T> getObject, Func<T, U> createItem) : this(getObjects, getObject, createItem, _ => { })
        {
        }

        /// <summary>
        /// Constructs dependent list.
        /// </summary>
        /// <param name="getObjects">Given to construct function getting current objects. Usually given as a lambda.</param>
        /// <param name="getObject">Given to construct function getting object from item</param>
        /// <param name="createItem">Given to construct function how to create an item from the source object. Usually given as a lambda.</param>
        /// <param name="removeItem">Given to construct function when removing item it's usually for disconnect pending events of item.</param>
        public DependentList(Func<IEnumerable<T>> getObjects, Func<U, T> getObject, Func<T, U> createItem, Action<U> removeItem)
        {
            mGetObjects = getObjects;
            mGetObject = getObject;
            mCreateItem = createItem;
            mRemoveItem = removeItem;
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
                // Registers the read and brings mList up to date before it is exposed.
                mSentry.OnGet();
                return mROList;
            }
        }

        public IEnumerator<U> GetEnumerator()
        {
            // Goes through Value so that enumerating also records the dependency and refreshes the
            // list.
            return Value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Dependent updating of items in a destination list based on objects of a source list
        /// corresponding item to an actually converted object.
        /// </summary>
        void updateList()
        {
            // Updating of destination list produced in each get operation of destination list,
            DependentList.StableUpdate(0, mGetObjects(),
                                  obj => obj,
                                  mList,
                                  mGetObject,
                                  mCreateItem,
                                  index => mList[index],
                                  (pos, item) => mList.Insert(pos, item),
                                  removeFromList,
                                  null);
        }

        /// <summary>
        /// Removes each stale item from the list and then passes it to mRemoveItem.
        /// </summary>
        void removeFromList(IEnumerable<U> items)
        {
            foreach (var item in items)
            {
                mList.Remove(item);
                mRemoveItem(item);
            }
        }
    }
}
