// Stand-in for Microsoft's WPF Ribbon library (see README).
namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's Ribbon: the ribbon itself, as the framework draws it.
    /// </summary>
    public class Ribbon : System.Windows.Controls.Ribbon.Ribbon
    {
    }
}
