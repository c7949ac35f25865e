// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonSplitButton: a button with a drop-down part, as the framework draws it.
    /// </summary>
    public class RibbonSplitButton : System.Windows.Controls.Ribbon.RibbonSplitButton
    {
    }
}
