using obdaLor.Model.Common;
using alveTra.ViewModels.Collections;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the home tab's search ribbon group: the open subscription's sections and
    /// index, and the keyword search with its results.
    /// </summary>
    public class SearchRibbonGroupViewModel : InterfaceLanguageViewModel
    {
        private SectionCollection _Sections = new SectionCollection();
        public SectionCollection Sections
        {
            get { return _Sections; }
            set { SetValue(ref _Sections, value, "Sections"); }
        }

        private IndexCollection _Index = new IndexCollection();
        public IndexCollection Index
        {
            get { return _Index; }
            set { SetValue(ref _Index, value, "Index"); }
        }

        /// <summary>
        /// The second index of the pricebook, which the index menus pass on beside Index.
        /// </summary>
        private IndexCollection _Index2 = new IndexCollection();
        public IndexCollection Index2
        {
            get { return _Index2; }
            set { SetValue(ref _Index2, value, "Index2"); }
        }

        private KeywordSearchCollection _SearchResults = new KeywordSearchCollection();
        public KeywordSearchCollection SearchResults
        {
            get { return _SearchResults; }
            set { SetValue(ref _SearchResults, value, "SearchResults"); }
        }

        private ExObservableCollection<KeywordSearchCollectionItem> _ArchiveSearchResults = new ExObservableCollection<KeywordSearchCollectionItem>();
        /// <summary>
        /// Hits of a search in the archive; the selected ones print when no page is shown.
        /// </summary>
        public ExObservableCollection<KeywordSearchCollectionItem> ArchiveSearchResults
        {
            get { return _ArchiveSearchResults; }
            set { SetValue(ref _ArchiveSearchResults, value, "ArchiveSearchResults"); }
        }

        private ArchiveSearchDataView _ArchiveSearchDataView;
        /// <summary>
        /// The pages of the archive search hits chosen, for the document viewers.
        /// </summary>
        public ArchiveSearchDataView ArchiveSearchDataView
        {
            get
            {
                if (_ArchiveSearchDataView == null)
                    _ArchiveSearchDataView = new ArchiveSearchDataView(this);
                return _ArchiveSearchDataView;
            }
        }

        private bool _IsSearchResultsVisible;
        public bool IsSearchResultsVisible
        {
            get { return _IsSearchResultsVisible; }
            set { SetValue(ref _IsSearchResultsVisible, value, "IsSearchResultsVisible"); }
        }

        private string _Keyword;
        /// <summary>
        /// The keyword typed in the search box.
        /// </summary>
        public string Keyword
        {
            get { return _Keyword; }
            set { SetValue(ref _Keyword, value, "Keyword"); }
        }

        private string _LastSearchKeyword;
        /// <summary>
        /// The keyword of the last search run; the same keyword is not searched again.
        /// </summary>
        public string LastSearchKeyword
        {
            get { return _LastSearchKeyword; }
            set { SetValue(ref _LastSearchKeyword, value, "LastSearchKeyword"); }
        }

        private bool _IsTooManyKeywordResults;
        public bool IsTooManyKeywordResults
        {
            get { return _IsTooManyKeywordResults; }
            set { SetValue(ref _IsTooManyKeywordResults, value, "IsTooManyKeywordResults"); }
        }

        private bool _IsRunningKeywordSearch;
        public bool IsRunningKeywordSearch
        {
            get { return _IsRunningKeywordSearch; }
            set { SetValue(ref _IsRunningKeywordSearch, value, "IsRunningKeywordSearch"); }
        }

        private readonly SearchBreadcrumb _Search = new SearchBreadcrumb();
        /// <summary>
        /// The breadcrumb of the search icon: the keyword searched and its hit count.
        /// </summary>
        public SearchBreadcrumb Search
        {
            get { return _Search; }
        }

        /// <summary>
        /// The keyword and how many titles it was found under, as the search results' tooltip.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Keyword, SearchResults == null ? 0 : SearchResults.Count);
        }

        /// <summary>
        /// The text shown beside the search icon.
        /// </summary>
        public class SearchBreadcrumb : ViewModelBase
        {
            private string _Label;
            public string Label
            {
                get { return _Label; }
                set { SetValue(ref _Label, value, "Label"); }
            }
        }
    }
}
