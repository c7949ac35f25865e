// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonCheckBox: a check box on the ribbon, as the framework draws it.
    /// </summary>
    public class RibbonCheckBox : System.Windows.Controls.Ribbon.RibbonCheckBox
    {
    }
}
