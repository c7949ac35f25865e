/*
 * Holds one subscription order installed on a content machine, copied from a SubscriptionContract
 * the machine's document services report, plus the price-update state and row-control flags that
 * views bind to. Every settable property raises RaisePropertyChanged only when its value actually
 * changes, so bound views refresh without redundant notifications. Equality rests on the order
 * number alone, which lets welderiaSubscriptions swap an old entry for a newer report of the same
 * order. The nested PendingChecklistPage wraps each ChecklistPage of a pending update as a row
 * with its own print button and message state.
 */
using System;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A subscription order installed on a content machine, as the Reader lists it. Two
    /// subscriptions are the same when their order numbers are.
    /// </summary>
    public class welderiaSubscription : NotificationEntity, IEquatable<welderiaSubscription>
    {
        #region Enums

        /// <summary>
        /// Where the subscription stands with its price updates.
        /// </summary>
        public enum ePriceUpdateState
        {
            /// <summary>
            /// The default state, since a new object's _priceUpdateState starts at zero.
            /// </summary>
            eUpdateIsReady = 0,
            Checking,
            eUpdateIsAvailable,
            /// <summary>
            /// Available and UpdateAvailable are aliases that share eUpdateIsAvailable's value (2),
            /// so comparisons treat all three as one state. Numbering resumes after the alias:
            /// eUpdateIsNotAvailable is 3 and Remote is 7.
            /// </summary>
            Available = eUpdateIsAvailable,
            UpdateAvailable = eUpdateIsAvailable,
            eUpdateIsNotAvailable,
            WasSynchronized,
            eUpdateIsRunning,
            Cancelled,
            Remote
        }

        #endregion

        #region Constructors

        /// <summary>
        /// An empty subscription, e.g. a probe that holds only the order number to find.
        /// </summary>
        public welderiaSubscription()
        {
        }

        /// <summary>
        /// Takes the order, its service, region and service order from what the machine's
        /// document services report.
        /// </summary>
        public welderiaSubscription(SubscriptionContract subscription)
        {
            // A null contract throws here. Fields are assigned directly, so construction raises no
            // change notifications.
            _orderNumber = subscription.OrderNumber;
            _eService = subscription.eService;
            _eRegion = subscription.eRegion;
            _serviceOrder = subscription.ServiceOrder;
            // True only when the report carried a service order. RefreshSubscriptionServiceOrder
            // copies this flag from a fresh read onto the installed entry.
            _isServiceOrderRefreshed = subscription.ServiceOrder != null;
            // The contract's RootPath becomes DatabasePath. welderiaEndpoint.RootPath then takes
            // the parent folder of the first non-empty one.
            _databasePath = subscription.RootPath;
            _pageCount = subscription.PageCount;
            _lastUpdate = subscription.LastUpdate;
            _lastUpdateCheck = subscription.LastUpdateCheck;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Equals compares only this number, so changing it on an entry already in a
        /// welderiaSubscriptions list means lookups by the old number no longer find that entry.
        /// </summary>
        private int _orderNumber;
        public int OrderNumber
        {
            get { return _orderNumber; }
            set
            {
                if (_orderNumber != value)
                {
                    _orderNumber = value;
                    RaisePropertyChanged("OrderNumber");
                }
            }
        }

        private Service _eService;
        public Service eService
        {
            get { return _eService; }
            set
            {
                if (_eService != value)
                {
                    _eService = value;
                    RaisePropertyChanged("eService");
                }
            }
        }

        private PriceRegion _eRegion;
        public PriceRegion eRegion
        {
            get { return _eRegion; }
            set
            {
                if (_eRegion != value)
                {
                    _eRegion = value;
                    RaisePropertyChanged("eRegion");
                }
            }
        }

        /// <summary>
        /// The setter's != compares references, so assigning a different ServiceOrder object
        /// holding the same values still raises a change.
        /// </summary>
        private ServiceOrder _serviceOrder;
        /// <summary>
        /// The order as the vendor's web service describes it (term, status, machine).
        /// </summary>
        public ServiceOrder ServiceOrder
        {
            get { return _serviceOrder; }
            set
            {
                if (_serviceOrder != value)
                {
                    _serviceOrder = value;
                    RaisePropertyChanged("ServiceOrder");
                }
            }
        }

        private bool _isServiceOrderRefreshed;
        /// <summary>
        /// True when the service order came fresh with the machine's report.
        /// </summary>
        public bool IsServiceOrderRefreshed
        {
            get { return _isServiceOrderRefreshed; }
            // From here on, properties go through SetValue, which compares with Equals and not !=.
            set { SetValue(ref _isServiceOrderRefreshed, value, "IsServiceOrderRefreshed"); }
        }

        private string _databasePath;
        /// <summary>
        /// The folder of the order's data core on its machine.
        /// </summary>
        public string DatabasePath
        {
            get { return _databasePath; }
            set { SetValue(ref _databasePath, value, "DatabasePath"); }
        }

        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set { SetValue(ref _pageCount, value, "PageCount"); }
        }

        private DateTime _lastUpdate;
        public DateTime LastUpdate
        {
            get { return _lastUpdate; }
            set { SetValue(ref _lastUpdate, value, "LastUpdate"); }
        }

        private DateTime _lastUpdateCheck;
        public DateTime LastUpdateCheck
        {
            get { return _lastUpdateCheck; }
            set { SetValue(ref _lastUpdateCheck, value, "LastUpdateCheck"); }
        }

        #endregion

        #region Price update state

        /// <summary>
        /// Views read this together with IsUpdateAvailable and IsUpdateRunning. Nothing in this
        /// class keeps those three in step, so whoever sets one must set the others.
        /// </summary>
        private ePriceUpdateState _priceUpdateState;
        public ePriceUpdateState PriceUpdateState
        {
            get { return _priceUpdateState; }
            set { SetValue(ref _priceUpdateState, value, "PriceUpdateState"); }
        }

        private string _mailDate;
        /// <summary>
        /// The date of the mailing the pending update brings.
        /// </summary>
        public string MailDate
        {
            get { return _mailDate; }
            set { SetValue(ref _mailDate, value, "MailDate"); }
        }

        /// <summary>
        /// The collection is readonly and never replaced. Callers fill and clear it in place, so a
        /// view bound to it keeps the same instance throughout.
        /// </summary>
        private readonly ExObservableCollection<PendingChecklistPage> _pendingPriceUpdatePages = new ExObservableCollection<PendingChecklistPage>();
        /// <summary>
        /// The pages the pending update brings.
        /// </summary>
        public ExObservableCollection<PendingChecklistPage> PendingPriceUpdatePages
        {
            get { return _pendingPriceUpdatePages; }
        }

        private int _updateErrorCount;
        public int UpdateErrorCount
        {
            get { return _updateErrorCount; }
            set { SetValue(ref _updateErrorCount, value, "UpdateErrorCount"); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetValue(ref _message, value, "Message"); }
        }

        private string _updateMessage;
        public string UpdateMessage
        {
            get { return _updateMessage; }
            set { SetValue(ref _updateMessage, value, "UpdateMessage"); }
        }

        private string _progressBarMessage;
        public string ProgressBarMessage
        {
            get { return _progressBarMessage; }
            set { SetValue(ref _progressBarMessage, value, "ProgressBarMessage"); }
        }

        private double _progressBarMaxValue;
        public double ProgressBarMaxValue
        {
            get { return _progressBarMaxValue; }
            set { SetValue(ref _progressBarMaxValue, value, "ProgressBarMaxValue"); }
        }

        private double _progressBarValue;
        public double ProgressBarValue
        {
            get { return _progressBarValue; }
            set { SetValue(ref _progressBarValue, value, "ProgressBarValue"); }
        }

        private bool _isUpdateAvailable;
        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set { SetValue(ref _isUpdateAvailable, value, "IsUpdateAvailable"); }
        }

        private bool _isUpdateRunning;
        public bool IsUpdateRunning
        {
            get { return _isUpdateRunning; }
            set { SetValue(ref _isUpdateRunning, value, "IsUpdateRunning"); }
        }

        #endregion

        #region Row controls

        /// <summary>
        /// The check-update and open buttons start visible. Every other row control starts hidden,
        /// at the bool default of false.
        /// </summary>
        private bool _isCheckUpdateButtonVisible = true;
        public bool IsCheckUpdateButtonVisible
        {
            get { return _isCheckUpdateButtonVisible; }
            set { SetValue(ref _isCheckUpdateButtonVisible, value, "IsCheckUpdateButtonVisible"); }
        }

        private bool _isOpenButtonVisible = true;
        public bool IsOpenButtonVisible
        {
            get { return _isOpenButtonVisible; }
            set { SetValue(ref _isOpenButtonVisible, value, "IsOpenButtonVisible"); }
        }

        private bool _isPreviewUpdateButtonVisible;
        public bool IsPreviewUpdateButtonVisible
        {
            get { return _isPreviewUpdateButtonVisible; }
            set { SetValue(ref _isPreviewUpdateButtonVisible, value, "IsPreviewUpdateButtonVisible"); }
        }

        private bool _isRunUpdateButtonVisible;
        public bool IsRunUpdateButtonVisible
        {
            get { return _isRunUpdateButtonVisible; }
            set { SetValue(ref _isRunUpdateButtonVisible, value, "IsRunUpdateButtonVisible"); }
        }

        private bool _isAbortButtonVisible;
        public bool IsAbortButtonVisible
        {
            get { return _isAbortButtonVisible; }
            set { SetValue(ref _isAbortButtonVisible, value, "IsAbortButtonVisible"); }
        }

        private bool _isUpdatePanelVisible;
        public bool IsUpdatePanelVisible
        {
            get { return _isUpdatePanelVisible; }
            set { SetValue(ref _isUpdatePanelVisible, value, "IsUpdatePanelVisible"); }
        }

        private bool _isUpdateMessageVisible;
        public bool IsUpdateMessageVisible
        {
            get { return _isUpdateMessageVisible; }
            set { SetValue(ref _isUpdateMessageVisible, value, "IsUpdateMessageVisible"); }
        }

        #endregion

        /// <summary>
        /// Stores the value and tells the change, when it differs from the one held.
        /// </summary>
        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            // The static object.Equals treats two nulls as equal, so setting null over null raises
            // nothing. Strings compare by value, and value types such as DateTime or double are
            // boxed and compared by value. For example, setting ProgressBarValue to 3.0 while it
            // holds 3.0 is silent.
            if (!Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        #region IEquatable<welderiaSubscription> Members

        /// <summary>
        /// Compares the order numbers only; null is unequal.
        /// </summary>
        public bool Equals(welderiaSubscription other)
        {
            // welderiaSubscription defines no == operator, so this is a plain reference test
            // against null.
            if (other == null)
                return false;

            // Two distinct objects with the same order number count as equal. AddSubscription
            // relies on this to replace the entry for a re-reported order instead of adding a
            // duplicate.
            return OrderNumber == other.OrderNumber;
        }

        #endregion

        /// <summary>
        /// A page of the pending update, as its row in the update's page list shows it.
        /// </summary>
        public class PendingChecklistPage : NotificationEntity
        {
            /// <summary>
            /// Copies the page's identity once. A null page throws here.
            /// </summary>
            public PendingChecklistPage(ChecklistPage page)
            {
                OrderNum = page.OrderNum;
                Number = page.Number;
                Section = page.Section;
            }

            /// <summary>
            /// The private setters keep these three fixed after construction, so a row always
            /// refers to the page it was built from.
            /// </summary>
            public int OrderNum { get; private set; }
            public string Number { get; private set; }
            public string Section { get; private set; }

            /// <summary>
            /// The print button starts visible. The message starts hidden with no text.
            /// </summary>
            private bool _isPrintButtonVisible = true;
            public bool IsPrintButtonVisible
            {
                get { return _isPrintButtonVisible; }
                set
                {
                    if (_isPrintButtonVisible != value)
                    {
                        _isPrintButtonVisible = value;
                        RaisePropertyChanged("IsPrintButtonVisible");
                    }
                }
            }

            private string _message;
            public string Message
            {
                get { return _message; }
                set
                {
                    // String != compares by value, so assigning equal text raises no change.
                    if (_message != value)
                    {
                        _message = value;
                        RaisePropertyChanged("Message");
                    }
                }
            }

            private bool _isMessageVisible;
            public bool IsMessageVisible
            {
                get { return _isMessageVisible; }
                set
                {
                    if (_isMessageVisible != value)
                    {
                        _isMessageVisible = value;
                        RaisePropertyChanged("IsMessageVisible");
                    }
                }
            }
        }
    }
}
