/*
 * Holds objects picked by id from one catalog, keeping a LibObject list for display and a parallel
 * list of their ids.
 */
using System.Collections.Generic;
using DependencyCollections;
using FLib;

namespace CADLibKernel.Models.ObjectUpdate
{
    public class SelectedObjectsFolder : ICADLibItem
    {
        private readonly Catalog mCatalog;
        private readonly IndependentList<ICADLibItem> mItems = new IndependentList<ICADLibItem>();

        public SelectedObjectsFolder(Catalog catalog)
        {
            mCatalog = catalog;
        }

        /// <summary>
        /// Both lists are cleared together so that their positions keep matching.
        /// </summary>
        public void Clear()
        {
            mItems.Clear();
            mObjectsIDs.Clear();
        }

        public string SystemName { get { return Name; } }
        public string Name { get { return Common.Lang.Get("VYBRANNYE", "Выбранные объекты"); } }
        public string QName { get { return Name; } }
        public int DbId { get { return 0; } }
        public int Count { get { return mItems.Count; } }
        public IEnumerable<ICADLibItem> Subitems { get { return Empty<ICADLibItem>.Seq; } }
        public IEnumerable<ICADLibItem> Objects { get { return mItems; } }
        public int GetObjectID(int nPos) { return mObjectsIDs[nPos]; }
        public void AddObjectByID(int nObjectID)
        {
            // Builds the object from the catalog's descriptor string for that id as a non-file
            // item, then records the id at the same position. Duplicates are not checked.
            mItems.Add( new LibObject(Either.ToFirst<Catalog,Folder>(mCatalog), mCatalog.GetObjectStringById(nObjectID), false ) );
            mObjectsIDs.Add(nObjectID);
        }        

        private List<int> mObjectsIDs = new List<int>();
        /// <summary>
        /// Returns the live id list rather than a copy, so any change made through it alters the
        /// selection directly.
        /// </summary>
        public List<int> GetSelection() { return mObjectsIDs; }
    }
}
