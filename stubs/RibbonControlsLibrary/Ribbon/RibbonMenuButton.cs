// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonMenuButton: a button that drops down a menu, as the framework draws it.
    /// </summary>
    public class RibbonMenuButton : System.Windows.Controls.Ribbon.RibbonMenuButton
    {
    }
}
