using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;
using telroLor;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Models
{
    /// <summary>
    /// A content machine the Reader connects to: the machine whose document services host the
    /// data cores of its subscriptions. Every call goes to those services; a call that fails
    /// leaves its reason in LastException.
    /// </summary>
    public class welderiaEndpoint : NotificationEntity
    {
        #region Class Data

        /// <summary>
        /// The port the telroLor Windows service (or a Reader hosting them itself) serves the
        /// document services on.
        /// </summary>
        public static int WindowsServiceDocumentServicesPort = 9500;

        /// <summary>
        /// The port the telroLor Windows service serves its settings on.
        /// </summary>
        public static int WindowsServiceSettingsServicesPort = ServiceSettingsHostCore.TcpServiceHostPort;

        /// <summary>
        /// Who hosts the machine's document services, as seen from this Reader.
        /// </summary>
        public enum HostType
        {
            /// <summary>
            /// This machine, with the Reader hosting the document services itself.
            /// </summary>
            Local = 0,
            eLocal = Local,
            ContentMachineHost = Local,
            Host = Local,
            /// <summary>
            /// This machine, with the telroLor service hosting them.
            /// </summary>
            eServiceHost,
            /// <summary>
            /// Another machine.
            /// </summary>
            eRemoteHost,
            Remote = eRemoteHost,
            Connected = eRemoteHost,
            /// <summary>
            /// The vendor's online web service.
            /// </summary>
            weldeRiaWcf
        }

        #endregion

        #region Constructors

        public welderiaEndpoint(string machineName)
        {
            _machineName = machineName;
            _installedSubscriptions = new welderiaSubscriptions(this);
        }

        #endregion

        #region Properties

        private string _machineName;
        /// <summary>
        /// The name (or address) of the content machine.
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                if (_machineName != value)
                {
                    _machineName = value;
                    RaisePropertyChanged("MachineName");
                }
            }
        }

        private Exception _lastException;
        /// <summary>
        /// Why the last call to the machine failed; null after one that succeeded.
        /// </summary>
        public Exception LastException
        {
            get { return _lastException; }
            set
            {
                if (_lastException != value)
                {
                    _lastException = value;
                    RaisePropertyChanged("LastException");
                }
            }
        }

        private bool _isConnected;
        /// <summary>
        /// True once the machine listed its subscriptions; false again when a call could not
        /// reach it.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    RaisePropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// Local or eServiceHost when the machine is this one (the latter while the telroLor
        /// service runs), eRemoteHost for any other.
        /// </summary>
        public HostType eHostType
        {
            get
            {
                if (!IsThisMachine(MachineName))
                    return HostType.eRemoteHost;
                return IstelroLorRunning ? HostType.eServiceHost : HostType.Local;
            }
        }

        private int? _servicePort;
        /// <summary>
        /// The port of the machine's document services: WindowsServiceDocumentServicesPort unless
        /// another is set.
        /// </summary>
        public int ServicePort
        {
            get { return _servicePort ?? WindowsServiceDocumentServicesPort; }
            set { _servicePort = value; }
        }

        /// <summary>
        /// The address of the machine's document services.
        /// </summary>
        public string EndpointUrl
        {
            get { return HostServiceFactory.NetTcpServiceAddress(MachineName, ServicePort); }
        }

        /// <summary>
        /// The folder the machine keeps its data cores in, as its first installed subscription
        /// reports it; empty while none is listed.
        /// </summary>
        public string RootPath
        {
            get
            {
                welderiaSubscription first = InstalledSubscriptions.FirstOrDefault(s => !string.IsNullOrEmpty(s.DatabasePath));
                return (first == null) ? string.Empty : Path.GetDirectoryName(first.DatabasePath);
            }
        }

        /// <summary>
        /// The name of the program this Reader runs as.
        /// </summary>
        public string ApplicationName
        {
            get { return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName); }
        }

        /// <summary>
        /// The user this Reader reads the machine's pricebooks as.
        /// </summary>
        public string UserID
        {
            get { return Environment.UserName; }
        }

        /// <summary>
        /// The user's secret towards the vendor: the licence the orders were bought under.
        /// </summary>
        public string Password
        {
            get { return License; }
        }

        /// <summary>
        /// The program name and version the Reader gives the vendor's services.
        /// </summary>
        public string UserAgent
        {
            get { return welderiaWCFServiceClient.Version; }
        }

        private string _license = string.Empty;
        public string License
        {
            get { return _license; }
            set
            {
                if (_license != value)
                {
                    _license = value;
                    RaisePropertyChanged("License");
                }
            }
        }

        private readonly welderiaSubscriptions _installedSubscriptions;
        /// <summary>
        /// The subscriptions installed on the machine, as LoadPriceGuidesAsync last listed them.
        /// </summary>
        public welderiaSubscriptions InstalledSubscriptions
        {
            get { return _installedSubscriptions; }
        }

        private readonly ExObservableCollection<PurchasedOrdersCollectionItem> _purchasedServiceOrders = new ExObservableCollection<PurchasedOrdersCollectionItem>();
        /// <summary>
        /// The orders bought for the machine and not installed there yet.
        /// </summary>
        public ExObservableCollection<PurchasedOrdersCollectionItem> PurchasedServiceOrders
        {
            get { return _purchasedServiceOrders; }
        }

        private readonly SortableObservableCollection<DriveInfoContract> _serviceHostedLocalDrives = new SortableObservableCollection<DriveInfoContract>();
        /// <summary>
        /// The machine's drives a data core can be installed on, as GetLocalDrives last listed
        /// them.
        /// </summary>
        public SortableObservableCollection<DriveInfoContract> ServiceHostedLocalDrives
        {
            get { return _serviceHostedLocalDrives; }
        }

        private welderiaSubscription _currentSubscription;
        /// <summary>
        /// The subscription open on this endpoint; null while none is.
        /// </summary>
        public welderiaSubscription CurrentSubscription
        {
            get { return _currentSubscription; }
            set
            {
                if (_currentSubscription != value)
                {
                    _currentSubscription = value;
                    RaisePropertyChanged("CurrentSubscription");
                }
            }
        }

        public Service eService
        {
            get { return (CurrentSubscription == null) ? Service.Unknown : CurrentSubscription.eService; }
        }

        public PriceRegion ePriceRegion
        {
            get { return (CurrentSubscription == null) ? PriceRegion.Undefined : CurrentSubscription.eRegion; }
        }

        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        private bool _remoteClientsCanRunUpdate;
        /// <summary>
        /// The telroLor service's setting: Readers on other machines may run price updates.
        /// </summary>
        public bool RemoteClientsCanRunUpdate
        {
            get { return _remoteClientsCanRunUpdate; }
            set
            {
                if (_remoteClientsCanRunUpdate != value)
                {
                    _remoteClientsCanRunUpdate = value;
                    RaisePropertyChanged("RemoteClientsCanRunUpdate");
                }
            }
        }

        private bool _remoteClientsNotifiedOfUpdates;
        /// <summary>
        /// The telroLor service's setting: Readers on other machines are told of updates.
        /// </summary>
        public bool RemoteClientsNotifiedOfUpdates
        {
            get { return _remoteClientsNotifiedOfUpdates; }
            set
            {
                if (_remoteClientsNotifiedOfUpdates != value)
                {
                    _remoteClientsNotifiedOfUpdates = value;
                    RaisePropertyChanged("RemoteClientsNotifiedOfUpdates");
                }
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Pings the machine's document services on a pool thread. True when they answer; false,
        /// with LastException telling why, when they cannot be reached.
        /// </summary>
        public Task<bool> PingMachine()
        {
            return TaskEx.Run(() =>
            {
                try
                {
                    return Call(s => s.PingHost());
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Lists the subscriptions installed on the machine into InstalledSubscriptions. The list
        /// is read on a pool thread and filled where the caller awaits; a machine that does not
        /// answer leaves it empty, IsConnected false and LastException set.
        /// </summary>
        public async Task LoadPriceGuidesAsync()
        {
            List<SubscriptionContract> subscriptions;
            try
            {
                subscriptions = await TaskEx.Run(() => Call(s => s.Subscriptions()));
            }
            catch
            {
                subscriptions = new List<SubscriptionContract>();
            }
            InstalledSubscriptions.Clear();
            foreach (SubscriptionContract subscription in subscriptions)
            {
                InstalledSubscriptions.AddSubscription(subscription);
            }
            if (LastException == null)
                IsConnected = true;
        }

        /// <summary>
        /// Lists the orders bought under License that the machine has not installed into
        /// PurchasedServiceOrders. The orders are read from the vendor's web service on a pool
        /// thread; when it refuses them or cannot be reached, the list is left empty and
        /// LastException tells why.
        /// </summary>
        public async Task LoadPurchasedPriceGuidesAsync()
        {
            string license = License;
            List<ServiceOrder> orders;
            try
            {
                orders = await TaskEx.Run(() => welderiaWCFServiceClient.AllOrders(license));
            }
            catch (Exception e)
            {
                LastException = e;
                orders = new List<ServiceOrder>();
            }
            PurchasedServiceOrders.Clear();
            foreach (ServiceOrder order in orders.Where(o => InstalledSubscriptions.FindSubscription(o.iNumber) == null))
            {
                PurchasedServiceOrders.Add(new PurchasedOrdersCollectionItem() { Order = order });
            }
        }

        /// <summary>
        /// Lists the machine's drives a data core can be installed on into
        /// ServiceHostedLocalDrives, read on a pool thread; false, with LastException telling
        /// why, when the machine cannot be reached.
        /// </summary>
        public async Task<bool> GetLocalDrives()
        {
            List<DriveInfoContract> drives;
            try
            {
                drives = await TaskEx.Run(() => Call(s => s.LocalDrives()));
            }
            catch
            {
                return false;
            }
            ServiceHostedLocalDrives.Clear();
            foreach (DriveInfoContract drive in drives)
            {
                ServiceHostedLocalDrives.Add(drive);
            }
            return true;
        }

        /// <summary>
        /// Reads the telroLor service's remote-client settings on a pool thread. Any exception
        /// gives false and is kept in LastException.
        /// </summary>
        public Task<bool> LoadSettingsAsync()
        {
            return TaskEx.Run(() =>
            {
                IServicesSettingsContract tcpClient = null;

                try
                {
                    // Made inside the try: a channel factory may already connect (Mono does).
                    tcpClient = telroLor.ServiceSettingsHostCore.TcpClient(MachineName, WindowsServiceSettingsServicesPort);

                    RemoteClientsCanRunUpdate = tcpClient.GetRemoteClientsCanRunUpdates();

                    RemoteClientsNotifiedOfUpdates = tcpClient.GetRemoteClientsNotifiedOfUpdates();

                    return true;
                }
                catch (Exception e)
                {
                    LastException = e;
                    return false;
                }
                finally
                {
                    // Runs on success and failure alike, so the settings client is always
                    // disconnected.
                    welderiaEndpoint.DisconnectClient(tcpClient);
                }
            });
        }

        /// <summary>
        /// Asks the machine to test its connection to the content server of each data core it
        /// hosts; it tells each result through DocumentServices.OnRemoteConnectionsTestCompleted.
        /// </summary>
        public Task CheckServiceConnections()
        {
            string machineName = MachineName;
            return Send(s => s.RequestCheckRemoteConnections(machineName));
        }

        /// <summary>
        /// Closes a channel to the telroLor service's settings.
        /// </summary>
        public static void DisconnectClient(IServicesSettingsContract client)
        {
            CloseChannel(client);
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// The order's subscription as the machine reports it now; null when the machine does not
        /// host it or cannot be reached.
        /// </summary>
        public welderiaSubscription GetSubscription(int orderNum)
        {
            return GetSubscription(s => s.OrderNumber == orderNum);
        }

        public welderiaSubscription GetSubscription(Service service, PriceRegion priceRegion)
        {
            return GetSubscription(s => s.eService == service && s.eRegion == priceRegion);
        }

        private welderiaSubscription GetSubscription(Func<SubscriptionContract, bool> match)
        {
            try
            {
                SubscriptionContract subscription = Call(s => s.Subscriptions()).FirstOrDefault(match);
                return (subscription == null) ? null : new welderiaSubscription(subscription);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the data core just installed on this machine for the order.
        /// </summary>
        public void AddSubscriptionDataCore(DataCore dataCore, ServiceOrder order)
        {
            InstalledSubscriptions.AddSubscription(new SubscriptionContract()
            {
                OrderNumber = dataCore.OrderNum,
                eService = dataCore.eService,
                eRegion = dataCore.ePriceRegion,
                DriveLetter = DocumentDataCores.DriveLetterOf(dataCore.DataCoreFolder),
                ServiceOrder = order,
                RootPath = dataCore.DataCoreFolder,
                PageCount = dataCore.PagesCache.Count,
                LastUpdate = dataCore.LastUpdate
            });
        }

        /// <summary>
        /// Reads the order's subscription from the machine again (read on a pool thread) into
        /// its installed entry: service order, page count and dates; then refreshes its views.
        /// </summary>
        public async Task RefreshSubscriptionServiceOrder(int orderNumber)
        {
            welderiaSubscription fresh = await TaskEx.Run(() => GetSubscription(orderNumber));
            welderiaSubscription installed = InstalledSubscriptions.FindSubscription(orderNumber);
            if (fresh == null || installed == null)
                return;

            installed.ServiceOrder = fresh.ServiceOrder;
            installed.IsServiceOrderRefreshed = fresh.IsServiceOrderRefreshed;
            installed.PageCount = fresh.PageCount;
            installed.LastUpdate = fresh.LastUpdate;
            installed.LastUpdateCheck = fresh.LastUpdateCheck;
            InstalledSubscriptions.RefreshSubscriptionViewModel(installed);
        }

        /// <summary>
        /// Brings the open subscription up to date with the machine, as
        /// RefreshSubscriptionServiceOrder does.
        /// </summary>
        public Task RefreshActiveSubscriptionAnnouncements()
        {
            if (CurrentSubscription == null)
                return TaskEx.Run(() => { });
            return RefreshSubscriptionServiceOrder(CurrentSubscription.OrderNumber);
        }

        /// <summary>
        /// Has the machine register the machine ID for the order with the vendor's web service
        /// and, once registered, install the order's data core under rootPath. The machine tells
        /// each step through DocumentServices.OnMachineIDRegistered and OnDataCoreInstalled; a
        /// machine that cannot be reached leaves the reason in LastException.
        /// </summary>
        public void InstallOrder(string rootPath, int orderNum, string fromMachine, string machineID, string license)
        {
            Send(s => s.InstallOrder(rootPath, orderNum, fromMachine, machineID, license)).Wait();
        }

        #endregion

        #region Price updates

        /// <summary>
        /// Asks the machine to check the content server for an update of the order; it tells the
        /// result through DocumentServices.OnCheckedPriceUpdateAvailable.
        /// </summary>
        public Task CheckPriceUpdateAvailable(int orderNum)
        {
            string machineName = MachineName;
            return Send(s => s.CheckPriceUpdateAvailable(orderNum, machineName));
        }

        /// <summary>
        /// Asks the machine to run the order's price update; it tells the progress and the end
        /// through DocumentServices.OnPriceUpdateProgress, OnPriceUpdateCompleted and
        /// OnPriceUpdateAborted.
        /// </summary>
        public Task RunPriceUpdate(int orderNum)
        {
            string machineName = MachineName;
            return Send(s => s.RunPriceUpdate(orderNum, machineName));
        }

        /// <summary>
        /// Runs the order's price update on the named machine.
        /// </summary>
        public static Task RunPriceUpdate(int orderNum, string machineName)
        {
            return new welderiaEndpoint(machineName).RunPriceUpdate(orderNum);
        }

        /// <summary>
        /// Stops the order's running price update after the page it is on.
        /// </summary>
        public Task CancelPriceUpdate(int orderNum)
        {
            return Send(s => s.CancelPriceUpdate(orderNum));
        }

        /// <summary>
        /// The pages the machine's last check of the order found to update; none when it cannot
        /// be reached.
        /// </summary>
        public List<ChecklistPage> PriceUpdatePendingPages(int orderNum)
        {
            try
            {
                return Call(s => s.PriceUpdatePendingPages(orderNum));
            }
            catch
            {
                return new List<ChecklistPage>();
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// The package of a page of the open subscription.
        /// </summary>
        public byte[] GetPageStreamBytes(string section, string page)
        {
            if (CurrentSubscription == null)
                throw new InvalidOperationException("No subscription is open on " + MachineName + ".");
            int orderNum = CurrentSubscription.OrderNumber;
            return Call(s => s.PackageRawBytes(orderNum, page));
        }

        /// <summary>
        /// The package of a page a keyword search found: of the order the hit came from when
        /// one is given, else of orderNum.
        /// </summary>
        public byte[] GetSearchPageStreamBytes(int hitOrderNum, int orderNum, string keyword, string page)
        {
            int order = (hitOrderNum != 0) ? hitOrderNum : orderNum;
            return Call(s => s.PackageRawBytes(order, page));
        }

        /// <summary>
        /// The package of a page as the content server publishes it for the order, e.g. a page
        /// of its pending update, fetched by the machine.
        /// </summary>
        public byte[] GetUpdatePagePackageBytes(int orderNum, string section, string page)
        {
            return Call(s => s.UpdatePagePackageBytes(orderNum, section, page));
        }

        public byte[] GetUpdatePageStreamBytes(int orderNum, string section, string page)
        {
            return GetUpdatePagePackageBytes(orderNum, section, page);
        }

        public Task<byte[]> GetUpdatePagePackageBytesAsync(int orderNum, string section, string page)
        {
            return TaskEx.Run(() => GetUpdatePagePackageBytes(orderNum, section, page));
        }

        #endregion

        #region Channels

        /// <summary>
        /// Makes one call to the machine's document services. A failure is kept in LastException
        /// (and one that did not reach the services clears IsConnected) before it is thrown on.
        /// </summary>
        private T Call<T>(Func<IDocumentServicesContract, T> call)
        {
            IDocumentServicesContract contentService = null;
            try
            {
                contentService = HostServiceFactory.TcpDocumentServiceClient(MachineName, ServicePort);
                T result = call(contentService);
                LastException = null;
                return result;
            }
            catch (Exception e)
            {
                LastException = e;
                if (!(e is FaultException))
                    IsConnected = false;
                throw;
            }
            finally
            {
                CloseChannel(contentService);
            }
        }

        /// <summary>
        /// Makes the call on a pool thread; its failure is left in LastException.
        /// </summary>
        private Task Send(Action<IDocumentServicesContract> call)
        {
            return TaskEx.Run(() =>
            {
                try
                {
                    Call(s => { call(s); return true; });
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Closes an open channel, and aborts one that faulted; errors while closing are ignored
        /// so that they never hide the result of the call.
        /// </summary>
        internal static void CloseChannel(object channel)
        {
            ICommunicationObject contractObject = channel as ICommunicationObject;
            if (contractObject == null)
                return;

            try
            {
                if (contractObject.State == CommunicationState.Opened)
                    contractObject.Close();
                else if (contractObject.State == CommunicationState.Faulted)
                    contractObject.Abort();
            }
            catch
            {
                contractObject.Abort();
            }
        }

        /// <summary>
        /// True when the name is this machine's: localhost, its host name or its full name.
        /// </summary>
        private static bool IsThisMachine(string machineName)
        {
            return new[] { "localhost", "127.0.0.1", Environment.MachineName, Dns.GetHostName(), NetworkBrowser.FullComputerName() }
                .Contains(machineName, StringComparer.OrdinalIgnoreCase);
        }

        #endregion
    }
}
