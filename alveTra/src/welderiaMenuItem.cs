using Microsoft.Windows.Controls.Ribbon;

namespace alveTra
{
    /// <summary>
    /// An item of the Reader's ribbon menus, built for one entry (a section, an index entry),
    /// which is its DataContext.
    /// </summary>
    public class welderiaMenuItem : RibbonMenuItem
    {
    }
}
