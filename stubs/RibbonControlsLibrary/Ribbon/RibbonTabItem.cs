// Stand-in for Microsoft's WPF Ribbon library (see README).
using System.Windows.Controls;

namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonTabItem, which the framework lacks: a tab item inside ribbon content.
    /// </summary>
    public class RibbonTabItem : TabItem
    {
    }
}
