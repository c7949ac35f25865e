/*
 * Holds the bindable state of an installation window: the endpoint being installed, its license
 * and service order, the drives offered for installation and the chosen drive, a status message,
 * and the progress bar's visibility, value, maximum and text. State takes one of the
 * InstallationState values, which name the stages from registration and database creation to
 * content initialization ending completed or aborted. Each setter stores the value and raises
 * PropertyChanged only on a real change. Setting Order also rebuilds OrderTerm, so the term text
 * follows the order without a separate call.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using obdaLor.Models;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using obdaLor.Model.Common;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.ContentMachine;
using System.Windows.Threading;

namespace alveTra.ViewModels
{
    public class InstallWindowViewModel : System.Windows.DependencyObject, INotifyPropertyChanged
    {
        #region State

        /// <summary>
        /// Empty is the first member and so the default value of an enum field, which means State
        /// starts as Empty before anything is assigned.
        /// </summary>
        public enum InstallationState
        {
            Empty,
            Registering,
            DatabaseCreation,
            InitializingContent,
            ContentInitializationAborted,
            ContentInitializationCompleted
        }

        private InstallationState _State;
        public InstallationState State
        {
            get { return _State; }
            set
            {
                if (_State != value)
                {
                    _State = value;
                    RaisePropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Starts as an empty collection so the drive list binding has something to show before
        /// Drives is assigned.
        /// </summary>
        private SortableObservableCollection<DriveInfoContract> _Drives = 
            new SortableObservableCollection<DriveInfoContract>();

        public SortableObservableCollection<DriveInfoContract> Drives
        {
            get { return _Drives; }
            set
            {
                if (_Drives != value)
                {
                    _Drives = value;
                    RaisePropertyChanged("Drives");
                }
            }
        }
        #endregion
        #region Machine

        /// <summary>
        /// The endpoint the installation is for; the comparison is by reference unless
        /// welderiaEndpoint defines its own equality.
        /// </summary>
        private obdaLor.Models.welderiaEndpoint _Machine;
        public obdaLor.Models.welderiaEndpoint Machine
        {
            get { return _Machine; }
            set
            {
                if (_Machine != value)
                {
                    _Machine = value;
                    RaisePropertyChanged("Machine");
                }
            }
        }
        #endregion Machine

        #region License

        private string _License;
        public string License
        {
            get { return _License; }
            set
            {
                if (_License != value)
                {
                    _License = value;
                    RaisePropertyChanged("License");
                }
            }
        }
        #endregion License

        #region Order

        private ServiceOrder _Order;
        public ServiceOrder Order
        {
            get { return _Order; }
            set
            {
                if (_Order != value)
                {
                    _Order = value;
                    RaisePropertyChanged("Order");
                    // Builds the term after Order has been announced, from the new order's start
                    // and expiry dates, each as abbreviated month, two-digit day and four-digit
                    // year in the current culture, joined by " to ". Both dates are read from
                    // Order, so the value assigned must not be null. OrderTerm then raises its own
                    // notification only if the text differs from before.
                    OrderTerm = string.Format("{0} to {1}",
                        Order.dStartDate.ToString("MMM dd yyyy"),
                        Order.dExpiryDate.ToString("MMM dd yyyy"));
                }
            }
        }
        #endregion Order

        #region OrderTerm

        private string _OrderTerm;
        public string OrderTerm
        {
            get
            {
                // Design-time placeholder so the designer shows a term without an order; at run
                // time the text built by the Order setter is returned.
                if (App.IsInDesignMode)
                    return "01/01/01 - 01/01/01";
                return _OrderTerm;
            }
            set
            {
                if (_OrderTerm != value)
                {
                    _OrderTerm = value;
                    RaisePropertyChanged("OrderTerm");
                }
            }
        }
        #endregion OrderTerm

        /// <summary>
        /// Reads the language held statically by ResourceStrings; having no backing field, it
        /// raises no notification when that language changes.
        /// </summary>
        public obdaLor.Model.Common.Enums.Language eLanguage
        {
            get { return obdaLor.Model.Common.ResourceStrings.eLanguage; }
        }
        #region SelectedInstallationDrive

        private DriveInfoContract _SelectedInstallationDrive;
        public DriveInfoContract SelectedInstallationDrive
        {
            get { return _SelectedInstallationDrive; }
            set
            {
                if (_SelectedInstallationDrive != value)
                {
                    _SelectedInstallationDrive = value;
                    RaisePropertyChanged("SelectedInstallationDrive");
                }
            }
        }
        #endregion SelectedInstallationDrive

        #region Message

        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }
        #endregion Message

        #region ProgressBarVisibility

        /// <summary>
        /// Visible is the first member of Visibility, so the bar starts visible until this is set.
        /// </summary>
        private Visibility _ProgressBarVisibility;
        public Visibility ProgressBarVisibility
        {
            get { return _ProgressBarVisibility; }
            set
            {
                if (_ProgressBarVisibility != value)
                {
                    _ProgressBarVisibility = value;
                    RaisePropertyChanged("ProgressBarVisibility");
                }
            }
        }

        #endregion

        #region ProgressBarValue

        private int _ProgressBarValue;
        /// <summary>
        /// Current position of the bar; nothing here bounds it by zero or ProgressBarMaximum, so
        /// keeping it in that range is up to whoever sets it.
        /// </summary>
        public int ProgressBarValue
        {
            get { return _ProgressBarValue; }
            set
            {
                if (_ProgressBarValue != value)
                {
                    _ProgressBarValue = value;
                    RaisePropertyChanged("ProgressBarValue");
                }
            }
        }

        #endregion

        #region ProgressBarMaximum

        private int _ProgressBarMaximum;
        /// <summary>
        /// Upper end of the bar, starting at zero until set.
        /// </summary>
        public int ProgressBarMaximum
        {
            get { return _ProgressBarMaximum; }
            set
            {
                if (_ProgressBarMaximum != value)
                {
                    _ProgressBarMaximum = value;
                    RaisePropertyChanged("ProgressBarMaximum");
                }
            }
        }

        #endregion

        #region ProgressBarMessage

        private string _ProgressBarMessage;
        public string ProgressBarMessage
        {
            get { return _ProgressBarMessage; }
            set
            {
                if (_ProgressBarMessage != value)
                {
                    _ProgressBarMessage = value;
                    RaisePropertyChanged("ProgressBarMessage");
                }
            }
        }
        #endregion ProgressBarMessage

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached;
        /// the name must match the property exactly for bindings to refresh.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
