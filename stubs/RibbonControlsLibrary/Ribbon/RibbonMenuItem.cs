// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonMenuItem: an item of a ribbon menu, as the framework draws it.
    /// </summary>
    public class RibbonMenuItem : System.Windows.Controls.Ribbon.RibbonMenuItem
    {
    }
}
