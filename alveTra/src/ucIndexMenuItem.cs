namespace alveTra
{
    /// <summary>
    /// An entry of an index item's contents menu: Header and Tag hold the entry's text, the
    /// index item is the DataContext.
    /// </summary>
    public class ucIndexMenuItem : welderiaMenuItem
    {
        /// <summary>
        /// The ID of the section the entry leads to; null when the entry is found through the
        /// index item's bookmarks instead.
        /// </summary>
        public string SectionID { get; set; }
    }
}
