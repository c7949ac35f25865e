namespace alveTra.ViewModels
{
    /// <summary>
    /// How the document viewers show a page of the "US" section's indexes: whether the left
    /// viewer shows (its pages side by side) and its column. The right viewer stays hidden.
    /// </summary>
    public class PageDisplaySetting
    {
        /// <summary>
        /// A usual page: the left viewer, centred in column 3 as a single page is.
        /// </summary>
        public PageDisplaySetting()
            : this(true, 3)
        {
        }

        private PageDisplaySetting(bool viewMultiplePages, int leftDocumentViewerColumn)
        {
            ViewMultiplePages = viewMultiplePages;
            LeftDocumentViewerColumn = leftDocumentViewerColumn;
        }

        public bool ViewMultiplePages { get; private set; }

        public int LeftDocumentViewerColumn { get; private set; }

        /// <summary>
        /// The table of contents: centred, as a usual page.
        /// </summary>
        public static PageDisplaySetting GetTableOfContentsPageDisplay()
        {
            return new PageDisplaySetting();
        }

        /// <summary>
        /// The indexes are lists that run over several pages: the left viewer from column 1, where
        /// the left page of a spread stands.
        /// </summary>
        public static PageDisplaySetting GetPriceIndexPageDisplay()
        {
            return new PageDisplaySetting(true, 1);
        }

        public static PageDisplaySetting GetCustomPriceIndexPageDisplay()
        {
            return GetPriceIndexPageDisplay();
        }

        public static PageDisplaySetting GetCrossReferencePageDisplay()
        {
            return GetPriceIndexPageDisplay();
        }

        public static PageDisplaySetting GetServicePartModificationPageDisplay()
        {
            return GetPriceIndexPageDisplay();
        }

        public static PageDisplaySetting GetAddModelReplacePageDisplay()
        {
            return GetPriceIndexPageDisplay();
        }

        public static PageDisplaySetting GetFinishesPageDisplay()
        {
            return GetPriceIndexPageDisplay();
        }

        public static PageDisplaySetting GetUsualPageDisplay()
        {
            return new PageDisplaySetting();
        }
    }
}
