namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the home tab's view ribbon group: whether it shows, and the interface
    /// language.
    /// </summary>
    public class ViewRibbonGroupViewModel : InterfaceLanguageViewModel
    {
    }
}
