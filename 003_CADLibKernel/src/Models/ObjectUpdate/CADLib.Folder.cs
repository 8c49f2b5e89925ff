/*
 * Models a catalog folder whose subfolder and object lists are filled on demand through dependency
 * sentries. Reading Subitems or Objects calls OnGet on a sentry whose update action clears the
 * list and starts a request. The request walks up the parent chain, putting each folder's
 * qualified name in front of the path, until the top folder hands the catalog the full path and
 * the original folder. Results come back through the Set methods, which replace the list or put a
 * single Error item in its place. Subclasses supply the two callbacks that start the catalog
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using DependencyCollections;
using FLib;

namespace CADLibKernel.Models.ObjectUpdate
{
    public abstract class Folder : ICADLibItem
    {
        private readonly Either<Catalog, Folder> mParent;
        private readonly string mQName;
        private readonly string mSystemName;
        private readonly string mName;

        private readonly Dependency.Dependent mSubfoldersSentry;
        private readonly IndependentList<ICADLibItem> mSubfolders = new IndependentList<ICADLibItem>();
        private readonly Action<Catalog, IEnumerable<string>, Folder> mStartGetSubfolders;

        private readonly Dependency.Dependent mObjectsSentry;
        private readonly IndependentList<ICADLibItem> mObjects = new IndependentList<ICADLibItem>();
        private readonly Action<Catalog, IEnumerable<string>, Folder> mStartGetFolderObjects;

        /// <summary>
        /// Drops everything up to and including the first colon: "lib:Pumps" gives "Pumps" and
        /// "a:b:c" gives "b:c". A name with no colon comes back whole, because IndexOf returns -1
        /// and Substring(0) keeps every character. Null, empty or whitespace input is returned as
        /// is.
        /// </summary>
        static private string makeName(string strQName)
        {
            if (!String.IsNullOrWhiteSpace(strQName))
            {
                var nPos = strQName.IndexOf(':');
                return strQName.Substring(nPos + 1);
            }
            return strQName;
        }

        public Folder(Either<Catalog, Folder> parent, string strQName, Action<Catalog, IEnumerable<string>, Folder> startGetSubfolders, Action<Catalog, IEnumerable<string>, Folder> startGetFolderObjects) : this(parent, strQName, makeName(strQName), startGetSubfolders, startGetFolderObjects) { }

        public Folder(Either<Catalog, Folder> parent, string strQName, string strName, Action<Catalog, IEnumerable<string>, Folder> startGetSubfolders, Action<Catalog, IEnumerable<string>, Folder> startGetFolderObjects)
        {
            mParent = parent;
            mStartGetSubfolders = startGetSubfolders;
            mStartGetFolderObjects = startGetFolderObjects;

            // Each sentry's update action empties its list before starting a fresh request with an
            // empty path, so old entries are not shown beside new results; the list stays empty
            // until a Set method fills it.
            mSubfoldersSentry = new Dependency.Dependent(() =>
            {
                mSubfolders.Clear();
                GetSubfolders(new List<string>(), this);
            });
            mObjectsSentry = new Dependency.Dependent(() =>
            {
                mObjects.Clear();
                GetObjects(new List<string>(), this);
            });

            mQName = strQName;
            mSystemName = strName;
            // Known system folder names, matched case-insensitively through ToUpper, get fixed
            // display names; any other name is shown unchanged, while SystemName keeps the raw
            // name in every case.
            switch (strName.ToUpper())
            {
                case "COORDGRIDS_SYS":
                    mName = "Координатные сетки";
                    break;
                case "COLLISIONS_SYS":
                    mName = "Коллизии";
                    break;
                case "PROJECTHIERARCHY_SYS":
                    mName = "Комплекс";
                    break;
                case "SURFACES_SYS":
                    mName = "Поверхности";
                    break;
                case "PUBLICATIONS_SYS":
                    mName = "Публикации";
                    break;
                case "LAYOUTS_SYS":
                    mName = "Листы";
                    break;
                case "STRUCTUREHIERARCHY_SYS":
                    mName = "Разделы проекта";
                    break;
                case "CUSTOMHIERARCHY_SYS":
                    mName = "Структуры";
                    break;
                case "PROJECTDOCS_SYS":
                    mName = "Документы проекта";
                    break;
                case "MODELREPRESENTATION_SYS":
                    mName = "Представление модели";
                    break;
                default:
                    mName = strName;
                    break;
            }
        }

        public override string ToString()
        {
            return mQName;
        }

        public string SystemName { get { return mSystemName; } }
        public string Name { get { return mName; } }
        public string QName { get { return mQName; } }
        /// <summary>
        /// Folders carry no database id, so DbId is always 0.
        /// </summary>
        public int DbId { get { return 0; } }
        public IEnumerable<ICADLibItem> Subitems
        {
            get
            {
                // OnGet lets the sentry run its update action, which may clear and refill the
                // list, before the list is handed out.
                mSubfoldersSentry.OnGet();
                return mSubfolders;
            }
        }
        public IEnumerable<ICADLibItem> Objects
        {
            get
            {
                mObjectsSentry.OnGet();
                return mObjects;
            }
        }
        public void SetObjects(IEnumerable<ICADLibItem> newObjects)
        {
            mObjects.Clear();
            mObjects.AddRange(newObjects);
        }
        /// <summary>
        /// Replaces the listing with one Error item wrapping the exception, so readers of Objects
        /// get the failure as the only item.
        /// </summary>
        public void SetObjectListingError(Exception e)
        {
            mObjects.Clear();
            mObjects.Add(new Error(e));
        }
        public void SetSubfolders(IEnumerable<ICADLibItem> newSubfolders)
        {
            mSubfolders.Clear();
            mSubfolders.AddRange(newSubfolders);
        }
        public void SetSubfolderListingError(Exception e)
        {
            mSubfolders.Clear();
            mSubfolders.Add(new Error(e));
        }
        /// <summary>
        /// Builds the path root first by inserting this folder's QName at the front and recursing
        /// into the parent folder; a folder with an empty QName adds nothing. For catalog &gt; A
        /// &gt; B, B inserts "B", then A inserts "A", and A, whose parent is the catalog, calls its
        /// own start callback with ["A","B"] and folder B. The callback used is the top folder's,
        /// and the original folder is passed along unchanged so the results can reach it.
        /// </summary>
        internal void GetSubfolders(List<string> path,  Folder folder)
        {
            if( QName != "" )
                path.Insert(0, QName);
           
            mParent.Do(c => mStartGetSubfolders(c, path, folder), f => f.GetSubfolders(path, folder));
        }
        /// <summary>
        /// Same walk as GetSubfolders, ending in the top folder's object-listing callback instead.
        /// </summary>
        internal void GetObjects(List<string> path, Folder folder)
        {
            if (QName != "")
                path.Insert(0, QName);

            mParent.Do(c => mStartGetFolderObjects(c, path, folder), f => f.GetObjects(path, folder));
        }

        /// <summary>
        /// Follows the parents up until one of them is the catalog itself, and returns that
        /// catalog.
        /// </summary>
        internal Catalog GetCatalog()
        {
            return mParent.Select(c => c, f => f.GetCatalog());
        }
    }
}
