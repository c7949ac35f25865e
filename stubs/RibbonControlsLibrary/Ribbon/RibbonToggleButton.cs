// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonToggleButton: a button that stays pressed, as the framework draws it.
    /// </summary>
    public class RibbonToggleButton : System.Windows.Controls.Ribbon.RibbonToggleButton
    {
    }
}
