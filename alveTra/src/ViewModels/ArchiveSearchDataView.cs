using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using alveTra.ViewModels.Collections;

namespace alveTra.ViewModels
{
    /// <summary>
    /// The documents of the archive search hits the user chose, read from the open pricebook for
    /// the document viewers.
    /// </summary>
    public class ArchiveSearchDataView : ViewModelBase
    {
        private readonly SearchRibbonGroupViewModel _search;

        public ArchiveSearchDataView(SearchRibbonGroupViewModel search)
        {
            _search = search;
        }

        private NetworkContentDataSource _ContentDataSource;
        /// <summary>
        /// The open pricebook, the hits' pages are read from.
        /// </summary>
        public NetworkContentDataSource ContentDataSource
        {
            get { return _ContentDataSource; }
            set { SetValue(ref _ContentDataSource, value, "ContentDataSource"); }
        }

        private List<IDocumentPaginatorSource> _Documents = new List<IDocumentPaginatorSource>();
        /// <summary>
        /// One document for each chosen hit whose page could be read, in the hits' order.
        /// </summary>
        public List<IDocumentPaginatorSource> Documents
        {
            get { return _Documents; }
            private set { SetValue(ref _Documents, value, "Documents"); }
        }

        /// <summary>
        /// Reads the chosen hits' documents again, e.g. when the viewers were laid out anew,
        /// yielding after each so the window redraws meanwhile. None while no pricebook is set.
        /// </summary>
        public async Task LoadDocumentViewers()
        {
            List<IDocumentPaginatorSource> documents = new List<IDocumentPaginatorSource>();
            NetworkContentDataSource source = ContentDataSource;
            if (source != null)
            {
                foreach (KeywordSearchCollectionItem hit in _search.ArchiveSearchResults.Where(h => h.IsSelected).ToList())
                {
                    IDocumentPaginatorSource document = source.xpsDocumentPaginatorSource(hit.Page);
                    if (document != null)
                    {
                        documents.Add(document);
                    }
                    await TaskEx.Yield();
                }
            }
            Documents = documents;
        }
    }
}
