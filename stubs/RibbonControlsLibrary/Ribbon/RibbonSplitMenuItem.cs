// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonSplitMenuItem: a menu item with a sub-menu part, as the framework draws it.
    /// </summary>
    public class RibbonSplitMenuItem : System.Windows.Controls.Ribbon.RibbonSplitMenuItem
    {
    }
}
