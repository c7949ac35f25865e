// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonGalleryCategory: a category of a ribbon gallery, as the framework draws it.
    /// </summary>
    public class RibbonGalleryCategory : System.Windows.Controls.Ribbon.RibbonGalleryCategory
    {
        /// <summary>
        /// Bound items are held in the library's RibbonGalleryItem, so that the code's type tests hold.
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new RibbonGalleryItem();
        }
    }
}
