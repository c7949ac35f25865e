/*
 * Holds the archive pricebook ribbon group's visibility, whether the price update button shows,
 * and the open pricebook. In the designer the group reports itself visible and ActiveContent hands
 * out a NetworkContentDataSource built on the spot, so the view has something to bind. At run time
 * ActiveContent returns whatever was last set. Each setter announces a change only when the value
 * differs.
 */
using System.ComponentModel;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;
using static obdaLor.Model.Common.Helpers;

namespace alveTra.ViewModels
{
    public class ArchivePricebookRibbonGroupViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties & Fields
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        public bool IsInDesignMode
        {
            get
            {
                return App.IsInDesignMode;
            }
        }

        private bool _IsVisible;
        public bool IsVisible
        {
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

        private bool _IsUpdateButtonVisible;
        /// <summary>
        /// Whether the group offers the price update: not for a connected host.
        /// </summary>
        public bool IsUpdateButtonVisible
        {
            // Unlike IsVisible, this does not turn true in the designer.
            get { return _IsUpdateButtonVisible; }
            set
            {
                if (_IsUpdateButtonVisible != value)
                {
                    _IsUpdateButtonVisible = value;
                    RaisePropertyChanged("IsUpdateButtonVisible");
                }
            }
        }

        private NetworkContentDataSource _ActiveContent;
        public NetworkContentDataSource ActiveContent
        {
            get
            {
                if (IsInDesignMode)
                {
                    // Each design-mode read builds a new instance, so two reads never return the
                    // same object, and the stored field is ignored while design mode is on.
                    return new NetworkContentDataSource(Service.Contents, PriceRegion.LondonCommon, 0, NetworkBrowser.FullComputerName());
                }
                return _ActiveContent;
                   
                
            }
            set
            {
                // Assignments are stored even in design mode, though the getter does not return
                // them there.
                if( _ActiveContent != value)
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
