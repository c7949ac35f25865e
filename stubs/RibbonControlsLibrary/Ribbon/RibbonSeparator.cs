// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonSeparator: a separator in a ribbon menu or group, as the framework draws it.
    /// </summary>
    public class RibbonSeparator : System.Windows.Controls.Ribbon.RibbonSeparator
    {
    }
}
