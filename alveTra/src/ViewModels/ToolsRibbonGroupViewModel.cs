using System.Collections;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the home tab's tools ribbon group: its buttons and the pages a pending price
    /// update brings.
    /// </summary>
    public class ToolsRibbonGroupViewModel : InterfaceLanguageViewModel
    {
        private bool _IsDataToolsButtonVisible;
        public bool IsDataToolsButtonVisible
        {
            get { return _IsDataToolsButtonVisible; }
            set { SetValue(ref _IsDataToolsButtonVisible, value, "IsDataToolsButtonVisible"); }
        }

        private bool _IsLogoutButtonVisible;
        public bool IsLogoutButtonVisible
        {
            get { return _IsLogoutButtonVisible; }
            set { SetValue(ref _IsLogoutButtonVisible, value, "IsLogoutButtonVisible"); }
        }

        private bool _IsUpdateAvailable;
        /// <summary>
        /// Whether the open subscription has a price update to run.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get { return _IsUpdateAvailable; }
            set { SetValue(ref _IsUpdateAvailable, value, "IsUpdateAvailable"); }
        }

        private IEnumerable _PendingPriceUpdatePages;
        /// <summary>
        /// The open subscription's pages that its pending price update brings.
        /// </summary>
        public IEnumerable PendingPriceUpdatePages
        {
            get { return _PendingPriceUpdatePages; }
            set { SetValue(ref _PendingPriceUpdatePages, value, "PendingPriceUpdatePages"); }
        }
    }
}
