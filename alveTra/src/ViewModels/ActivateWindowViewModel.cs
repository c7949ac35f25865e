using System.Windows;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the activation window: its question and whether the drive choice shows.
    /// </summary>
    public class ActivateWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The window this view model belongs to.
        /// </summary>
        public Window Owner { get; set; }

        private string _ActivateMessage;
        public string ActivateMessage
        {
            get { return _ActivateMessage; }
            set { SetValue(ref _ActivateMessage, value, "ActivateMessage"); }
        }

        private bool _IsDriveSelectionGridVisible;
        public bool IsDriveSelectionGridVisible
        {
            get { return _IsDriveSelectionGridVisible; }
            set { SetValue(ref _IsDriveSelectionGridVisible, value, "IsDriveSelectionGridVisible"); }
        }
    }
}
