namespace alveTra.Settings
{
    /// <summary>
    /// The values of the General setting TableOfContentsOption: whether the page selector's
    /// spread steps skip the pages that open a section.
    /// </summary>
    public enum TableOfContentsOption
    {
        ShowSectionPage = 0,
        EnableSkipSectionPage = 1
    }
}
