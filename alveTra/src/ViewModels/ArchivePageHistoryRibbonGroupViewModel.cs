using System.ComponentModel;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model for the archive page history ribbon group. It tracks visibility, reports the
    /// interface language and holds the history of the page shown in the archive.
    /// </summary>
    public class ArchivePageHistoryRibbonGroupViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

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
            // Design mode forces true. Setting false in design mode still raises a change, but the
            // getter keeps returning true.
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

        private ExObservableCollection<obdaLor.Model.DataContract.MailingItem> _PageMailingItems;
        /// <summary>
        /// The history of the page shown in the archive: its version of each mailing that brought it.
        /// </summary>
        public ExObservableCollection<obdaLor.Model.DataContract.MailingItem> PageMailingItems
        {
            get { return _PageMailingItems; }
            set
            {
                if (_PageMailingItems != value)
                {
                    this._PageMailingItems = value;
                    this.RaisePropertyChanged("PageMailingItems");
                }
            }
        }

        #endregion

        public ArchivePageHistoryRibbonGroupViewModel()
        {
        }

        #region IPropertyNotify
        public void RaisePropertyChanged(string propertyName)
        {
            // Raising an event that has no subscribers would throw a NullReferenceException, so
            // the handler is checked first.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
