using System.Windows;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the main window. Its eLanguage change notice is what the window passes on to
    /// every ribbon view model.
    /// </summary>
    public class AppViewModel : ViewModelBase
    {
        /// <summary>
        /// The language the Reader shows, as ResourceStrings holds it.
        /// </summary>
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        /// <summary>
        /// The main window this view model belongs to.
        /// </summary>
        public Window MainWindow { get; set; }
    }
}
