using System.Windows;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the main window. Its eLanguage change notice is what the window passes on to
    /// every ribbon view model.
    /// </summary>
    public class AppViewModel : InterfaceLanguageViewModel
    {
        /// <summary>
        /// The main window this view model belongs to.
        /// </summary>
        public Window MainWindow { get; set; }
    }
}
