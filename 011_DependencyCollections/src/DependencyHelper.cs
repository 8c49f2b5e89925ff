using System;
using System.Collections.Generic;
using System.Linq;
using NAlgorithms;
using NExtensions;
using Dependency;

namespace DependencyCollections
{
    /// <summary>
    /// Static entry points that bring a destination list in line with source objects, reusing items
    /// whose identity still matches, creating the rest and removing the leftovers.
    /// </summary>
    public static class DependencyHelper
    {
        /// <summary>
        /// Updating of a simple list based on source objects using such an order for iterating source objects
        /// which is required by an used container
        /// </summary>
        /// <param name="objects">Objects with other type than items, but mutually convertible with bills</param>
        /// <param name="getObjectId">Finding an object identity for a key in a dictionary for faster search</param>
        /// <param name="currentItems">Current items in a destination list</param>
        /// <param name="getItemId">Finding an item identity for a key in a dictionary for faster search</param>
        /// <param name="createItem">Creating item from an object</param>
        /// <param name="addItem">Adding item into the destination list</param>
        /// <param name="removeItems">Removing items from the destination list</param>
        public static void UpdateList<TObject, TIdentity, TItem>
            (IEnumerable<TObject> objects,
            Func<TObject, TIdentity> getObjectId,
            IEnumerable<TItem> currentItems,
            Func<TItem, TIdentity> getItemId,
            Func<TObject, TItem> createItem,
            Action<TItem> addItem,
            Action<IEnumerable<TItem>> removeItems)
        {
            // Forwards to DependentList.Update, which passes the same arguments in a different
            // order.
            DependentList.Update(currentItems, getItemId, objects, getObjectId, createItem, addItem, removeItems);
        }

        /// <summary>
        /// Updating of a hierarchical list based on source objects and such an order for iterating source objects
        /// which is required by an used container (i.e. DepthFirst).
        /// If a lot of items needs to be updated for a hierarchical list, the update works better in the ordering DependentHierList.
        /// </summary>
        /// <param name="rootObjects">Objects with other type than items, but mutually convertible with bills</param>
        /// <param name="getSubobjects">Getting sub objects for an object</param>
        /// <param name="getObjectId">Finding an object identity for a key in a dictionary for faster search</param>
        /// <param name="currentItems">Current items in a destination list</param>
        /// <param name="getItemId">Finding an item identity for a key in a dictionary for faster search</param>
        /// <param name="getItemLevel">Getting an indentation level for an item</param>
        /// <param name="createItem">Creating item from an object and an indentation level</param>
        /// <param name="addItem">Adding item into the destination list</param>
        /// <param name="removeItems">Removing items from the destination list</param>
        public static void UpdateHierList<TObject, TIdentity, TItem>
            (
            IEnumerable<TObject> rootObjects,
            Func<TObject, IEnumerable<TObject>> getSubobjects,
            Func<TObject, TIdentity> getObjectId,

            IEnumerable<TItem> currentItems,
            Func<TItem, TIdentity> getItemId,

            Func<TItem, int> getItemLevel,
            Func<TObject, int, TItem> createItem,

            Action<TItem> addItem,
            Action<IEnumerable<TItem>> removeItems
            )
        {
            // ToDictionary throws on two current items with the same identity, so every item must
            // map to a distinct id.
            var itemDict = currentItems.ToDictionary(item => getItemId(item));
            
            // This runs before the loop, so every current item is handed to removeItems here,
            // including the ones that get reused and added back below.
            removeItems(itemDict.Values);
            // Depth-first flattening puts each parent just before its subtree, and that is the
            // order addItem receives items in.
            foreach (var objectAndLevel in rootObjects.SelectMany(obj => TreeGraph.DepthFirst(obj, getSubobjects, (item, level) => new { Item = item, Level = level })))
            {
                TIdentity id = getObjectId(objectAndLevel.Item);
                TItem itemFound;
                // An item is reused only when its identity matches and it sits at the same level.
                // An object that moved to another depth gets a new item, because the level was
                // fixed when the item was created.
                if (itemDict.TryGetValue(id, out itemFound) && (getItemLevel(itemFound) == objectAndLevel.Level))
                {
                    // Removing the matched entry means a duplicate source id later in the walk
                    // finds nothing and creates a fresh item instead of adding the same item
                    // twice.
                    itemDict.Remove(id);
                }
                else
                {
                    // Creates the item with its depth-first level, counted from each root.
                    itemFound = createItem(objectAndLevel.Item, objectAndLevel.Level);
                }
                // Both reused and new items are appended in traversal order.
                addItem(itemFound);
            }
        }

        /// <summary>
        /// Updating of a simple list based on source objects.
        /// </summary>
        /// <param name="startInsertPos">All updated items are inserted after start insert position (lower then or equal to zero)</param>
        /// <param name="objects">Objects with other type than items, but mutually convertible with bills</param>
        /// <param name="getObjectId">Finding an object identity for a key in a dictionary for faster search</param>
        /// <param name="currentItems">Current items in a destination list</param>
        /// <param name="getItemId">Finding an item identity for a key in a dictionary for faster search</param>
        /// <param name="createItem">Creating item from an object</param>
        /// <param name="getItemAt">Gettin an item at to dest index</param>
        /// <param name="insertItem">Inserting item into a destination</param>
        /// <param name="removeItems">Removing items from a destination list</param>
        /// <param name="reinsert">Reinserting item into a destination, if it is implemented, otherwise nothing</param>
        public static void UpdateVisualList<TObject, TIdentity, TItem>
            (
            int startInsertPos,
            IEnumerable<TObject> objects,
            Func<TObject, TIdentity> getObjectId,

            IEnumerable<TItem> currentItems,
            Func<TItem, TIdentity> getItemId,

            Func<TObject, TItem> createItem,
            Func<int, TItem> getItemAt,
            Action<int, TItem> insertItem,

            Action<IEnumerable<TItem>> removeItems,
            Action<TItem, int> reinsert = null
            )
        {
            DependentList.StableUpdate(startInsertPos, objects, getObjectId, currentItems, getItemId, createItem, getItemAt, insertItem, removeItems, reinsert);
        }

        /// <summary>
        /// Updating of a visual hierarchical list based on source objects and such an order for iterating source objects
        /// which is required by an used container (i.e. DepthFirst), works more efficiently if a few object is modified.
        /// The ordering of item depends on getObjectParentFromItem, for sorting items relatively to other items.
        /// This work also for deeper nesting, it considers not a direct parent but any parent in a hierarchy,
        /// becuase a direct parent is not known.
        /// </summary>
        /// <param name="rootObjects">Objects with other type than items, but mutually convertible with bills</param>
        /// <param name="getSubobjects">Getting sub objects for an object</param>
        /// <param name="getObjectId">Finding an object identity for a key in a dictionary for faster search</param>
        /// <param name="currentItems">Current items in a destination list</param>
        /// <param name="getItemId">Finding an item identity for a key in a dictionary for faster search</param>
        /// <param name="getObjectParentFromItem">Getting for an item a parent object to know whether is stickable</param>
        /// <param name="createItem">Creating item from an object</param>
        /// <param name="getItemAt">Gettin an item at to dest index</param>
        /// <param name="removeItems">Removing items from a destination list</param>
        ///<param name="insertItem">Inserting item into a destination</param>
        public static void UpdateVisualTree<TObject, TIdentity, TItem>(IEnumerable<TObject> rootObjects,
                                                               Func<TObject, IEnumerable<TObject>> getSubobjects,
                                                               Func<TObject, TIdentity> getObjectId,
                                                               IEnumerable<TItem> currentItems,
                                                               Func<TItem, TIdentity> getItemId,
                                                               Func<TItem, TObject> getObjectParentFromItem,
                                                               Func<TObject, TItem> createItem,
                                                               Func<TItem, int, TItem> getItemAt,
                                                               Action<TItem, int, TItem> insertItem,
                                                               Action<IEnumerable<TItem>> removeItems)
            where TObject : class
            where TItem : class
        {
            // ToDictionary throws on duplicate item identities.
            var itemDict = currentItems.ToDictionary(item => getItemId(item));

            // This is a list that always remaining sticked with item in correct position
            var stableItems = new Dictionary<TIdentity, TItem>();

            // Pairs each object with its parent. The root selector uses the object itself as its
            // own parent, so roots are marked by Parent == Obj.
            foreach (var objectAndParent in rootObjects.SelectMany(obj => TreeGraph.DepthFirst(obj, getSubobjects, (Parent, Obj, Level) => new { Parent = Parent.Obj, Obj }, (Obj, Level) => new { Parent = Obj, Obj })))
            {
                TItem itemFound;
                TIdentity id = getObjectId(objectAndParent.Obj);
                // An item is kept only when it is not a root and its recorded parent still equals
                // the object's current parent. Roots and moved children are removed and created
                // again.
                if (itemDict.TryGetValue(id, out itemFound) && (objectAndParent.Parent != objectAndParent.Obj && objectAndParent.Parent.Equals(getObjectParentFromItem(itemFound))))
                {
                    itemDict.Remove(id);
                    // Add throws if the same id shows up twice under a matching parent.
                    stableItems.Add(id, itemFound);
                }                    
            }
            
            // Only items that were not kept are removed. Kept items stay where they are, and
            // inserts below are placed relative to them.
            removeItems(itemDict.Values);

            // The recursive lambda has to be declared as null first so that it can call itself.
            Action<TItem, TObject, IEnumerable<TObject>> update = null;
            update = (parent, obj, items) =>
                {
                    // Finds the last position already occupied by the parent's own items, so new
                    // children are inserted after them. For roots the parent is null.
                    int lastPos = StableCursor.LastOwnedPosition(items, getItemAt, parent.ToEnumerable(), getItemId);

                    foreach (var item in items)
                    {
                        TIdentity id = getObjectId(item);

                        TItem currentItem;
                        // Kept items are passed to insertItem again with a position, and the
                        // handler is expected to cope with an item that is already in the list.
                        var itemOrNull = stableItems.TryGetValue(id, out currentItem) ? currentItem : createItem(item);
                        // Pre-increment places the first child at lastPos + 1 and each following
                        // sibling one step further down.
                        insertItem(itemOrNull, ++lastPos, parent);

                        // Recurses with the current item as parent, so each subtree is placed
                        // right after its own node.
                        update(itemOrNull, item, getSubobjects(item));
                    }
                };

            // Starts at the top with a null parent item and the roots as children.
            update(null, null, rootObjects);
        }
    }
}
