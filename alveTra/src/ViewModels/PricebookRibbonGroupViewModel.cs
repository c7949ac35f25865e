/*
 * Holds the pricebook ribbon group's visibility and open pricebook on top of
 * ProductRibbonGroupViewModel, with its own PropertyChanged event and RaisePropertyChanged
 * declared in this class. In the designer the group reports itself visible and ActiveContent hands
 * out a freshly built NetworkContentDataSource so the view has data to bind. At run time
 * ActiveContent returns the last value set.
 */
using System.ComponentModel;

using alveTra.ViewModels.Collections;

using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using static obdaLor.Model.Common.Helpers;

namespace alveTra.ViewModels
{
    public class PricebookRibbonGroupViewModel : ProductRibbonGroupViewModel, INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties & Fields
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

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

        private NetworkContentDataSource _ActiveContent;
        public NetworkContentDataSource ActiveContent
        {
            get
            {
                if (App.IsInDesignMode)
                {
                    // A new instance is built on each design-mode read, so successive reads return
                    // different objects.
                    return new NetworkContentDataSource(Service.Contents, PriceRegion.LondonCommon, 0, NetworkBrowser.FullComputerName());
                }
                return _ActiveContent;


            }
            set
            {
                // Stored even in design mode, where the getter does not return it.
                if (_ActiveContent != value)
                {
                    _ActiveContent = value;
                    this.RaisePropertyChanged("ActiveContent");
                }
            }
        }
        #endregion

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
