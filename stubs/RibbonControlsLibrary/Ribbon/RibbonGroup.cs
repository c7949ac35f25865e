// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonGroup: a group of controls on a ribbon tab, as the framework draws it.
    /// </summary>
    public class RibbonGroup : System.Windows.Controls.Ribbon.RibbonGroup
    {
    }
}
