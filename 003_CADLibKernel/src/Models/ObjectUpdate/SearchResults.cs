/*
 * Collects objects from a search run over several catalogs and shows its progress in the caption.
 * Each catalog reports through AddObjects or AddError, which bump an Independent counter, and the
 * Dependent caption is built from those counters.
 */
using System.Collections.Generic;
using DependencyCollections;
using FLib;
using NExtensions;

namespace CADLibKernel.Models.ObjectUpdate
{
    public class SearchResults : ICADLibItem
    {
        private readonly string mName;
        private readonly int mTotalCatalogs;
        private readonly Dependency.Independent<int> mAddedCatalogs = new Dependency.Independent<int>();
        private readonly Dependency.Independent<int> mAddedErrors = new Dependency.Independent<int>();

        private readonly Dependency.Dependent<string> mCaption;

        private readonly IndependentList<LibObject> mObjects = new IndependentList<LibObject>();

        public SearchResults(string strName, int nCatalogs)
        {
            mName = strName;
            mTotalCatalogs = nCatalogs;
            mCaption = new Dependency.Dependent<string>( makeCaption );
        }

        public string Name { get { return mCaption; } }
        public string SystemName { get { return Name; } }
        public string QName { get { return Name; } }
        public int DbId { get { return 0; } }
        public IEnumerable<ICADLibItem> Subitems { get { return Empty<ICADLibItem>.Seq; } }
        public IEnumerable<ICADLibItem> Objects { get { return mObjects; } }

        public void AddObjects( IEnumerable<LibObject> objects )
        {
            // Counts one catalog per call, even when that catalog found nothing, and appends its
            // objects.
            ++mAddedCatalogs.Value;
            mObjects.AddRange(objects);
        }

        public void AddError( string strError )
        {
            ++mAddedErrors.Value;
        }

       private string makeCaption()
        {
            // Name fills {0}, catalogs with results {1}, the total {2}, errors {3} and the status
            // {4}; the error-free template leaves out {3}. With 3 catalogs, 2 result sets and 1
            // error, 2+1 equals 3, so the finished status is chosen; until then the in-progress
            // one is used.
            string msgErrors = (mAddedErrors.Value == 0) ? Common.Lang.Get("0","{0} ({1} из {2}, {4})") : Common.Lang.Get("0_1","{0} ({1} из {2}, ошибок: {3}, {4})");
            string msgStatus = ((mAddedCatalogs.Value + mAddedErrors.Value) == mTotalCatalogs) ? Common.Lang.Get("POISK_ZAVERSHYON","поиск завершён") : Common.Lang.Get("IDYOT","идёт поиск...");
            return msgErrors.With(mName, mAddedCatalogs.Value, mTotalCatalogs, mAddedErrors.Value, msgStatus);
        }
    }
}
