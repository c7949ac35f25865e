// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonGallery: a gallery of items in a ribbon menu, as the framework draws it.
    /// </summary>
    public class RibbonGallery : System.Windows.Controls.Ribbon.RibbonGallery
    {
        /// <summary>
        /// Bound items are held in the library's RibbonGalleryCategory, so that the code's type tests hold.
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new RibbonGalleryCategory();
        }
    }
}
