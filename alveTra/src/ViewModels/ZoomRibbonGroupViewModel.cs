namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the home tab's zoom ribbon group: whether it shows, and the interface
    /// language.
    /// </summary>
    public class ZoomRibbonGroupViewModel : InterfaceLanguageViewModel
    {
    }
}
