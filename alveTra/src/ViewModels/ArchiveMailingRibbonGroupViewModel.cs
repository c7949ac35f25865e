/*
 * Holds the state of the ribbon group for browsing archived mailings: its visibility, the list of
 * mailings and the mailing chosen for viewing. The language is read straight from ResourceStrings
 * rather than stored, so this class raises no notice when it changes. Choosing a mailing from the
 * drop-down goes through ViewArchivedMailingButtonDropDownOpened, which sets MailingItem and
 * announces it.
 */
using alveTra.ViewModels.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;

namespace alveTra.ViewModels
{
    public class ArchiveMailingRibbonGroupViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region eLanguage
        /// <summary>
        /// A read-only pass-through; bindings see a new language only when something raises
        /// eLanguage on this object.
        /// </summary>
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
            // True in the designer regardless of the stored flag.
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
        
        /// <summary>
        /// Collection of mailings viewed in this tab
        /// </summary>
        private MailingsCollection _mailings;
        public MailingsCollection Mailings
        {
            get { return this._mailings; }
            set
            {
                if (this._mailings != value)
                {
                    this._mailings = value;
                    this.RaisePropertyChanged("Mailings");
                }
            }
        }

        private obdaLor.Model.DataContract.Mailing _MailingItem;
        /// <summary>
        /// The mailing whose archived pages are viewed; null until one is chosen.
        /// </summary>
        public obdaLor.Model.DataContract.Mailing MailingItem
        {
            get { return _MailingItem; }
            set
            {
                if (_MailingItem != value)
                {
                    _MailingItem = value;
                    RaisePropertyChanged("MailingItem");
                }
            }
        }

        /// <summary>
        /// The mailing chosen from the archived mailings becomes the one viewed.
        /// </summary>
        public Task ViewArchivedMailingButtonDropDownOpened(obdaLor.Model.DataContract.Mailing mailing)
        {
            MailingItem = mailing;
            // The work is synchronous, and the already completed task lets callers await this like
            // any asynchronous handler.
            return Task.FromResult(0);
        }
        #endregion

        public ArchiveMailingRibbonGroupViewModel()
        {
            // Created here so that Mailings is not null before anything assigns it; the notice
            // raised at this point has no listeners yet.
            this.Mailings = new MailingsCollection();
        }

        #region IPropertyNotify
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
