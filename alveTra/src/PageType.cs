namespace alveTra
{
    /// <summary>
    /// Where a page is chosen from: the section menu or the index.
    /// </summary>
    public enum PageType
    {
        Section,
        Index
    }
}
