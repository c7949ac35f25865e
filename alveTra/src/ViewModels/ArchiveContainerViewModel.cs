/*
 * Holds the archive view's state: its visibility, the chosen mailing, its items and the open
 * pricebook, and each setter announces a change only when the value differs.
 * OnArchiveMailingSelected records the mailing, reads its items from ActiveContent on a pool
 * thread and returns a new sorted collection. It does not store that collection in MailingItems,
 * so the caller decides where the items go. Setting eLanguage announces every public property
 * whose name contains Title, Label or Caption, then eLanguage itself.
 */
using obdaLor.Model.DataContract;
using System.ComponentModel;
using System.Threading.Tasks;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    public class ArchiveContainerViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region eLanguage
        private Language _eLanguage;
        public Language eLanguage
        {
            get { return _eLanguage; }
            set
            {
                if(_eLanguage != value)
                {
                    _eLanguage = value;                    
                    // GetType gives the runtime type, so matching properties of a subclass are
                    // announced too. No public property name of this class matches, so here only
                    // eLanguage is raised.
                    System.Type aType = this.GetType();
                    var properties = aType.GetMembers();
                    foreach (var property in properties)
                    {
                        if (property.MemberType == System.Reflection.MemberTypes.Property)
                        {
                            if (property.Name.Contains("Title") || property.Name.Contains("Label") || property.Name.Contains("Caption"))
                            {
                                RaisePropertyChanged(property.Name);
                            }
                        }
                    }
                    RaisePropertyChanged("eLanguage");
                }
            }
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
        public bool IsVisible {
            // In the designer this reads true whatever was set, so the view shows there; the
            // setter still stores and announces the value.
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

        private Mailing _SelectedMailing;
        public Mailing SelectedMailing
        {
            get { return _SelectedMailing; }
            set
            {
                if (_SelectedMailing != value)
                {
                    _SelectedMailing = value;
                    this.RaisePropertyChanged("SelectedMailing");
                }
            }
        }

        private ExObservableCollection<MailingItem> _MailingItems;
        public ExObservableCollection<MailingItem> MailingItems
        {
            get { return _MailingItems; }
            set
            {
                if (_MailingItems != value)
                {
                    _MailingItems = value;
                    this.RaisePropertyChanged("MailingItems");
                }
            }
        }

        private NetworkContentDataSource _ActiveContent;
        /// <summary>
        /// The open pricebook, whose archived mailings the container shows.
        /// </summary>
        public NetworkContentDataSource ActiveContent
        {
            get { return _ActiveContent; }
            set
            {
                if (_ActiveContent != value)
                {
                    _ActiveContent = value;
                    this.RaisePropertyChanged("ActiveContent");
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes the mailing the selected one and gives its items, read on a pool thread from the
        /// open pricebook, in page order; none while no pricebook is open.
        /// </summary>
        public async Task<ExObservableCollection<MailingItem>> OnArchiveMailingSelected(Mailing mailing)
        {
            SelectedMailing = mailing;
            // ActiveContent is read once into a local, so the lambda uses the pricebook that was
            // open at the call, even if ActiveContent changes during the await.
            NetworkContentDataSource content = ActiveContent;
            ExObservableCollection<MailingItem> items = new ExObservableCollection<MailingItem>();
            if (content != null)
            {
                // mailing.Number is read inside the pool-thread lambda, so a null mailing fails
                // there and the exception comes back at this await. With no pricebook open, a null
                // mailing passes without error.
                items.Insert(await TaskEx.Run(() => content.MailingItems(mailing.Number)));
            }
            // Pages arriving as 3, 1, 2 come back as 1, 2, 3.
            items.Sort(item => item.PageNumber, ListSortDirection.Ascending);
            return items;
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
