// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonGalleryItem: an item of a ribbon gallery, as the framework draws it.
    /// </summary>
    public class RibbonGalleryItem : System.Windows.Controls.Ribbon.RibbonGalleryItem
    {
    }
}
