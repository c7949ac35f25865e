/*
 * Holds what the two document viewers bind to: whether each one shows, its grid column, the left
 * viewer's column span and the page document each displays, plus a loading flag, a loaded flag and
 * a language value. Every property is a stored field set through SetValue. Nothing here lays out
 * or loads pages, so each value keeps its start value until other code sets it.
 */
using System.Windows.Documents;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the two document viewers: which show, in which grid columns, and the page
    /// documents they hold.
    /// </summary>
    public class DocumentViewersContainerViewModel : ViewModelBase
    {
        /// <summary>
        /// A stored copy, unlike InterfaceLanguageViewModel's eLanguage, which reads
        /// ResourceStrings. It changes only when it is set.
        /// </summary>
        private Language _eLanguage;
        public Language eLanguage
        {
            get { return _eLanguage; }
            set { SetValue(ref _eLanguage, value, "eLanguage"); }
        }

        private bool _IsLoadingDocumentViewers;
        public bool IsLoadingDocumentViewers
        {
            get { return _IsLoadingDocumentViewers; }
            set { SetValue(ref _IsLoadingDocumentViewers, value, "IsLoadingDocumentViewers"); }
        }

        private bool _IsDocumentViewersLoaded;
        public bool IsDocumentViewersLoaded
        {
            get { return _IsDocumentViewersLoaded; }
            set { SetValue(ref _IsDocumentViewersLoaded, value, "IsDocumentViewersLoaded"); }
        }

        /// <summary>
        /// Both visibility flags start false, so neither viewer shows until one of them is set.
        /// </summary>
        private bool _IsLeftDocumentViewerVisible;
        public bool IsLeftDocumentViewerVisible
        {
            get { return _IsLeftDocumentViewerVisible; }
            set { SetValue(ref _IsLeftDocumentViewerVisible, value, "IsLeftDocumentViewerVisible"); }
        }

        private bool _IsRightDocumentViewerVisible;
        public bool IsRightDocumentViewerVisible
        {
            get { return _IsRightDocumentViewerVisible; }
            set { SetValue(ref _IsRightDocumentViewerVisible, value, "IsRightDocumentViewerVisible"); }
        }

        /// <summary>
        /// Both column fields start at 0, the grid's first column.
        /// </summary>
        private int _LeftDocumentViewerColumn;
        public int LeftDocumentViewerColumn
        {
            get { return _LeftDocumentViewerColumn; }
            set { SetValue(ref _LeftDocumentViewerColumn, value, "LeftDocumentViewerColumn"); }
        }

        /// <summary>
        /// The only span field. It starts at 1, so the left viewer fills one column, and the right
        /// viewer has no span of its own here.
        /// </summary>
        private int _LeftDocumentViewerColumnSpan = 1;
        public int LeftDocumentViewerColumnSpan
        {
            get { return _LeftDocumentViewerColumnSpan; }
            set { SetValue(ref _LeftDocumentViewerColumnSpan, value, "LeftDocumentViewerColumnSpan"); }
        }

        private int _RightDocumentViewerColumn;
        public int RightDocumentViewerColumn
        {
            get { return _RightDocumentViewerColumn; }
            set { SetValue(ref _RightDocumentViewerColumn, value, "RightDocumentViewerColumn"); }
        }

        /// <summary>
        /// Both sources start null, so the viewers hold no document until one is set.
        /// </summary>
        private IDocumentPaginatorSource _LeftDocumentViewerSource;
        public IDocumentPaginatorSource LeftDocumentViewerSource
        {
            get { return _LeftDocumentViewerSource; }
            set { SetValue(ref _LeftDocumentViewerSource, value, "LeftDocumentViewerSource"); }
        }

        private IDocumentPaginatorSource _RightDocumentViewerSource;
        public IDocumentPaginatorSource RightDocumentViewerSource
        {
            get { return _RightDocumentViewerSource; }
            set { SetValue(ref _RightDocumentViewerSource, value, "RightDocumentViewerSource"); }
        }
    }
}
