/*
 * Holds the program ribbon group's visibility, whether the alerts button shows, and the collection
 * of alert notifications. Both visibility flags read true in the designer whatever was set, and
 * each setter announces a change only when the value differs. The alerts collection is created in
 * the constructor, so Alerts is not null until something assigns null to it.
 */
using System.ComponentModel;

using alveTra.ViewModels.Collections;

using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    public class ProgramRibbonGroupViewModel : INotifyPropertyChanged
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

        private bool _IsAlertsButtonVisible;
        public bool IsAlertsButtonVisible
        {
            // Reads App.IsInDesignMode directly, which gives the same result as the private
            // IsInDesignMode that IsVisible uses.
            get { return App.IsInDesignMode || _IsAlertsButtonVisible; }
            set
            {
                if (_IsAlertsButtonVisible != value)
                {
                    this._IsAlertsButtonVisible = value;
                    this.RaisePropertyChanged("IsAlertsButtonVisible");
                }
            }
        }

        private AlertNotificationItems _Alerts;
        public AlertNotificationItems Alerts
        {
            get { return this._Alerts; }
            set
            {
                // Compares references, so assigning the same collection again raises nothing.
                if (this._Alerts != value)
                {
                    this._Alerts = value;
                    this.RaisePropertyChanged("Alerts");
                }
            }
        }
        #endregion

        public ProgramRibbonGroupViewModel() {
            // Set through the field, so no notice is raised; nothing can have subscribed yet.
            _Alerts = new AlertNotificationItems();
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
