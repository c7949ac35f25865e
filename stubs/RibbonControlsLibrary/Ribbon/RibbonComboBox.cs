// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonComboBox: a combo box on the ribbon, as the framework draws it.
    /// </summary>
    public class RibbonComboBox : System.Windows.Controls.Ribbon.RibbonComboBox
    {
    }
}
