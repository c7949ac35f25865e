// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonTab: a tab of the ribbon, as the framework draws it.
    /// </summary>
    public class RibbonTab : System.Windows.Controls.Ribbon.RibbonTab
    {
    }
}
