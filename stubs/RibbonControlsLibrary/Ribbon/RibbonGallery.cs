// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonGallery: a gallery of items in a ribbon menu, as the framework draws it.
    /// </summary>
    public class RibbonGallery : System.Windows.Controls.Ribbon.RibbonGallery
    {
    }
}
