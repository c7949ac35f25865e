using alveTra.ViewModels.Collections;

namespace alveTra
{
    /// <summary>
    /// A section's item in the section menu; the section is its DataContext.
    /// </summary>
    public class ucSectionMenuItem : welderiaMenuItem
    {
        public SectionItem SectionItem
        {
            get { return DataContext as SectionItem; }
        }
    }
}
