using alveTra.ViewModels.Collections;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the home tab's page selector: the page navigator of the open subscription
    /// and the section it shows.
    /// </summary>
    public class PageSelectorRibbonGroupViewModel : InterfaceLanguageViewModel
    {
        private PageNavigator _PageNavigator = new PageNavigator();
        public PageNavigator PageNavigator
        {
            get { return _PageNavigator; }
            set { SetValue(ref _PageNavigator, value, "PageNavigator"); }
        }

        private string _Label;
        /// <summary>
        /// The section the selector shows.
        /// </summary>
        public string Label
        {
            get { return _Label; }
            set { SetValue(ref _Label, value, "Label"); }
        }
    }
}
