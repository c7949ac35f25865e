namespace obdaLor.Model.Documents
{
    /// <summary>
    /// The page numbers of the index pages in a pricebook's "US" section, and the name of the
    /// section that holds the announcements.
    /// </summary>
    public static class PageIndex
    {
        public const string TableOfContents = "TOC";
        public const string PriceIndex = "PI";
        public const string CustomPriceIndex = "CPI";
        public const string CrossReferenceIndex = "XREF";
        public const string ServicePartModificationIndex = "SPM";
        public const string AddModelReplaceIndex = "AMR";
        public const string FinishesIndex = "FIN";

        /// <summary>
        /// The section whose page titles name the sections that have announcements.
        /// </summary>
        public const string AnnouncementsSectionName = "Announcements";
    }
}
