using System.ComponentModel;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model for the archive ribbon tab. It holds the tab's visibility and reports the shared
    /// interface language.
    /// </summary>
    public class ArchiveTabViewModel : INotifyPropertyChanged
    {
        #region eLanguage
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        #endregion

        #region Properties and Fields

        private bool IsInDesignMode
        {
            get
            {
                return App.IsInDesignMode;
            }
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            // Returns true in design mode whatever was set, so the tab appears in the designer.
            get { return IsInDesignMode || _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    this._IsVisible = value;
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }

       
        #endregion

        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Raising the event with no subscribers would throw, so the handler is checked for
            // null first.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
