using System;
using System.Collections.Generic;
using System.Linq;

namespace DependencyCollections
{
    public static partial class DependentList
    {
        /// <summary>
        /// Brings the destination items from startPos on in line with the source: deletes items whose key is gone,
        /// keeps matched items (moving them through updateItem when given and not already in place), and creates
        /// and inserts items for new keys at their source position.
        /// </summary>
        public static void StableUpdate<TObject, TIdentity, TItem>(int startPos, IEnumerable<TObject> srcCollection, Func<TObject, TIdentity> srcKeySelector, IEnumerable<TItem> dstCollection, Func<TItem, TIdentity> dstKeySelector, Func<TObject, TItem> insertItem, Func<int, TItem> getItem, Action<int, TItem> insert, Action<IEnumerable<TItem>> deleteItems, Action<TItem, int> updateItem = null)
        {
            var objects = srcCollection.ToList();
            var keys = new HashSet<TIdentity>(objects.Select(srcKeySelector));
            var itemDict = dstCollection.ToDictionary(dstKeySelector);
            deleteItems(itemDict.Where(kv => !keys.Contains(kv.Key)).Select(kv => kv.Value).ToList());
            for (int i = 0; i < objects.Count; i++)
            {
                TItem item;
                TIdentity id = srcKeySelector(objects[i]);
                if (!itemDict.TryGetValue(id, out item))
                    insert(startPos + i, insertItem(objects[i]));
                else
                {
                    itemDict.Remove(id);
                    if (updateItem != null && !EqualityComparer<TItem>.Default.Equals(getItem(startPos + i), item))
                        updateItem(item, startPos + i);
                }
            }
        }
    }

    public static class StableCursor
    {
        /// <summary>
        /// Last position under the parents taken by items that precede the children's own items (-1 if none);
        /// getItemAt returns null past the end, and a child's item is known by its id being the child.
        /// </summary>
        public static int LastOwnedPosition<TObject, TItem, TIdentity>(IEnumerable<TObject> children, Func<TItem, int, TItem> getItemAt, IEnumerable<TItem> parents, Func<TItem, TIdentity> getItemId) where TItem : class
        {
            int pos = -1;
            foreach (var parent in parents)
                for (TItem item; (item = getItemAt(parent, pos + 1)) != null && !children.Any(c => Equals(c, getItemId(item)));)
                    pos++;
            return pos;
        }
    }
}
