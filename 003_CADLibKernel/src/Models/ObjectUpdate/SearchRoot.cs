/*
 * The top node, holding one SearchResults entry per search as its subitems, under a fixed
 * localized name.
 */
using System.Collections.Generic;
using DependencyCollections;
using FLib;
namespace CADLibKernel.Models.ObjectUpdate
{
    public class SearchRoot : ICADLibItem
    {
        private readonly IndependentList<SearchResults> mSearchResults = new IndependentList<SearchResults>();

        public SearchRoot()
        {
        }
       
        public string SystemName { get { return Name; } }
        public string Name { get { return Common.Lang.Get("REZULTATY", "Результаты поиска"); } }
        public string QName { get { return Name; } }
        public int DbId { get { return 0; } }
        public IEnumerable<ICADLibItem> Subitems { get { return mSearchResults; } }
        public IEnumerable<ICADLibItem> Objects { get { return Empty<ICADLibItem>.Seq; } }

        /// <summary>
        /// Creates and appends a results node for a filter run over nCatalogs catalogs, and returns
        /// it so the caller can feed it objects and errors.
        /// </summary>
        public SearchResults Add(string strFilter, int nCatalogs)
        {
            var res = new SearchResults(strFilter, nCatalogs);
            mSearchResults.Add(res);

            return res;
        }

        public void Clear()
        {
            mSearchResults.Clear();
        }
    }
}
