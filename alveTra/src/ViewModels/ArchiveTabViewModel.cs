/*
 * Holds the archive tab's visibility and three independent flags: whether the page history details
 * are checked, whether the mailing view is checked, and whether the details can be checked at all.
 * No rule ties these flags together here: clearing IsDetailsEnabled leaves IsDetailsCheck as it
 * was, and both check flags can be true at once. Each setter announces a change only when the
 * value differs. The language is read from ResourceStrings and not stored.
 */
using System.ComponentModel;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;

namespace alveTra.ViewModels
{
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
            // In the designer the tab reads visible whatever was set.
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

        private bool _IsDetailsCheck;
        /// <summary>
        /// Whether the page history details are checked.
        /// </summary>
        public bool IsDetailsCheck
        {
            // Design mode does not affect this flag or the other two, so in the designer they keep
            // the default false until set.
            get { return _IsDetailsCheck; }
            set
            {
                if (_IsDetailsCheck != value)
                {
                    _IsDetailsCheck = value;
                    RaisePropertyChanged("IsDetailsCheck");
                }
            }
        }

        private bool _IsMailingCheck;
        /// <summary>
        /// Whether the mailing view is checked.
        /// </summary>
        public bool IsMailingCheck
        {
            get { return _IsMailingCheck; }
            set
            {
                if (_IsMailingCheck != value)
                {
                    _IsMailingCheck = value;
                    RaisePropertyChanged("IsMailingCheck");
                }
            }
        }

        private bool _IsDetailsEnabled;
        /// <summary>
        /// Whether the page history details can be checked: the subscription has mailings.
        /// </summary>
        public bool IsDetailsEnabled
        {
            get { return _IsDetailsEnabled; }
            set
            {
                if (_IsDetailsEnabled != value)
                {
                    _IsDetailsEnabled = value;
                    RaisePropertyChanged("IsDetailsEnabled");
                }
            }
        }

       
        #endregion

        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
