// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonTextBox: a text box on the ribbon, as the framework draws it.
    /// </summary>
    public class RibbonTextBox : System.Windows.Controls.Ribbon.RibbonTextBox
    {
    }
}
