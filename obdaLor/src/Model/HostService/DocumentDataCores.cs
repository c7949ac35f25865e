using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The data cores installed on this machine, which its document services answer from, and
    /// the seats of the users reading them.
    /// </summary>
    public static class DocumentDataCores
    {
        #region Events

        public delegate void InternetExceptionEventHandler(Exception e);
        public static event InternetExceptionEventHandler OnInternetException;

        /// <summary>
        /// Raised when the data cores are open and refreshed.
        /// </summary>
        public static event EventHandler OnContentSourcesInitialized;

        public class DataExceptionEventArgs
        {
            public Service Service { get; set; }
            public PriceRegion PriceRegion { get; set; }
            public string MessageExpanded { get; set; }
        }
        public delegate void DataExceptionEventHandler(DataExceptionEventArgs e);
        public static event DataExceptionEventHandler OnDataException;

        public class LoginUserEventArgs
        {
            public Service Service { get; set; }
            public PriceRegion PriceRegion { get; set; }
            public int OrderNumber { get; set; }
            public string UserName { get; set; }
            public string MachineName { get; set; }
            public DateTime LoginDate { get; set; }
        }
        public delegate void LoginUserEventHandler(LoginUserEventArgs e);
        public static event LoginUserEventHandler OnUserLoggedIn;
        public static event LoginUserEventHandler OnUserLoggedOut;
        public static event LoginUserEventHandler OnUserPinged;

        public class ServiceOrderRefreshedEventArgs
        {
            public ServiceOrder ServiceOrder { get; set; }
        }
        public delegate void ServiceOrderRefreshedEventHandler(ServiceOrderRefreshedEventArgs e);
        public static event ServiceOrderRefreshedEventHandler OnServiceOrderRefreshed;

        internal static void RaiseOnDataException(DataCore dataCore, Exception error)
        {
            DataExceptionEventHandler handler = OnDataException;
            if (handler != null)
            {
                handler(new DataExceptionEventArgs()
                {
                    Service = (dataCore == null) ? Service.Unknown : dataCore.eService,
                    PriceRegion = (dataCore == null) ? PriceRegion.Undefined : dataCore.ePriceRegion,
                    MessageExpanded = error.ExpandExceptionToParagraphString()
                });
            }
        }

        private static void RaiseOnInternetException(Exception error)
        {
            InternetExceptionEventHandler handler = OnInternetException;
            if (handler != null)
            {
                handler(error);
            }
        }

        private static void RaiseLoginUserEvent(LoginUserEventHandler handler, DataCore dataCore, Seat seat)
        {
            if (handler != null)
            {
                handler(new LoginUserEventArgs()
                {
                    Service = dataCore.eService,
                    PriceRegion = dataCore.ePriceRegion,
                    OrderNumber = dataCore.OrderNum,
                    UserName = seat.UserName,
                    MachineName = seat.MachineName,
                    LoginDate = seat.LoginDate
                });
            }
        }

        #endregion

        /// <summary>
        /// A user reading a data core.
        /// </summary>
        private class Seat
        {
            public int OrderNumber;
            public string UserId;
            public string UserName;
            public string MachineName;
            public DateTime LoginDate;
            public DateTime LastPing;
        }

        /// <summary>
        /// How long a seat is held without a ping; the Reader pings every 10 seconds.
        /// </summary>
        public static TimeSpan SeatTimeout = TimeSpan.FromSeconds(60);

        private static readonly object _lock = new object();
        private static readonly List<DataCore> _dataCores = new List<DataCore>();
        private static readonly List<Seat> _seats = new List<Seat>();

        /// <summary>
        /// The open data cores.
        /// </summary>
        public static List<DataCore> DataCores
        {
            get { lock (_lock) { return new List<DataCore>(_dataCores); } }
        }

        /// <summary>
        /// The licence the orders of this machine were installed under.
        /// </summary>
        public static string License { get; set; }

        #region Data cores

        /// <summary>
        /// The folders of ApplicationPaths.DataCoreFolder, and of the welderia folder of each
        /// drive a data core can be installed on (see InstallWindow), that hold a data core
        /// database.
        /// </summary>
        private static List<string> LocalDataCoreFolders()
        {
            List<string> folders = DataCoreFolders(ApplicationPaths.DataCoreFolder);
            foreach (DriveInfoContract drive in new DocumentServices().LocalDrives())
            {
                folders.AddRange(DataCoreFolders(drive.Name + "welderia").FindAll(f => !folders.Contains(f, StringComparer.OrdinalIgnoreCase)));
            }
            return folders;
        }

        /// <summary>
        /// The folders of the root folder that hold a data core database; none when the root
        /// does not exist.
        /// </summary>
        internal static List<string> DataCoreFolders(string root)
        {
            List<string> folders = new List<string>();
            if (Directory.Exists(root))
            {
                foreach (string folder in Directory.GetDirectories(root))
                {
                    if (File.Exists(Path.Combine(folder, DataCore.DataBaseFileName)))
                        folders.Add(folder);
                }
            }
            return folders;
        }

        private static DataCoreSource SourceOf(DataCore dataCore)
        {
            return new DataCoreSource()
            {
                MachineName = NetworkBrowser.FullComputerName(),
                OrderNum = dataCore.OrderNum,
                eService = dataCore.eService,
                ePriceRegion = dataCore.ePriceRegion,
                eLanguage = dataCore.eLanguage,
                RootPath = dataCore.DataCoreFolder,
                DriveLetter = DriveLetterOf(dataCore.DataCoreFolder),
                DeviceID = dataCore.MachineID
            };
        }

        internal static string DriveLetterOf(string folder)
        {
            return Path.GetPathRoot(Path.GetFullPath(folder)).TrimEnd('\\', '/', ':');
        }

        /// <summary>
        /// The sources of the data cores installed on this machine.
        /// </summary>
        public static DataCoreSources LoadLocalDataCoreSources()
        {
            DataCoreSources sources = new DataCoreSources();
            foreach (string folder in LocalDataCoreFolders())
            {
                try
                {
                    sources.Add(SourceOf(new DataCore(folder)));
                }
                catch (Exception ex)
                {
                    RaiseOnDataException(null, ex);
                }
            }
            return sources;
        }

        /// <summary>
        /// The discovered sources brought up to date: those of other machines stay, and this
        /// machine's are the data cores installed here now.
        /// </summary>
        public static DataCoreSources InitDataCores(StringCollection discoveredSources)
        {
            string machineName = NetworkBrowser.FullComputerName();
            DataCoreSources sources = new DataCoreSources();
            foreach (DataCoreSource source in new DataCoreSources(discoveredSources))
            {
                if (!string.Equals(source.MachineName, machineName, StringComparison.OrdinalIgnoreCase))
                    sources.Add(source);
            }
            foreach (DataCoreSource source in LoadLocalDataCoreSources())
            {
                sources.Add(source);
            }
            return sources;
        }

        /// <summary>
        /// Opens every data core installed on this machine that is not open yet, and tells
        /// DocumentServices.OnDataCoreLoaded of each.
        /// </summary>
        public static void OpenDataCores()
        {
            foreach (string folder in LocalDataCoreFolders())
            {
                if (GetDataCoreInFolder(folder) != null)
                    continue;
                try
                {
                    DataCore dataCore = new DataCore(folder);
                    lock (_lock)
                    {
                        _dataCores.Add(dataCore);
                    }
                    DocumentServices.RaiseOnDataCoreLoaded(SourceOf(dataCore), dataCore.ServiceOrder, null);
                }
                catch (Exception ex)
                {
                    RaiseOnDataException(null, ex);
                    DocumentServices.RaiseOnDataCoreLoaded(new DataCoreSource() { RootPath = folder }, null, ex);
                }
            }
        }

        /// <summary>
        /// Reads each open data core again from its database, telling
        /// DocumentServices.OnDataCoreRefreshed of each, then raises OnContentSourcesInitialized.
        /// </summary>
        public static Task RefreshAsync()
        {
            return Task.Run(() =>
            {
                foreach (DataCore dataCore in DataCores)
                {
                    // The object of an order whose price update runs is kept: the update writes
                    // through it.
                    if (DocumentServices.IsPriceUpdateRunning(dataCore.OrderNum))
                        continue;
                    try
                    {
                        DataCore refreshed = new DataCore(dataCore.DataCoreFolder);
                        lock (_lock)
                        {
                            int index = _dataCores.IndexOf(dataCore);
                            if (index > -1)
                                _dataCores[index] = refreshed;
                        }
                        DocumentServices.RaiseOnDataCoreRefreshed(refreshed);
                    }
                    catch (Exception ex)
                    {
                        RaiseOnDataException(dataCore, ex);
                    }
                }
                EventHandler handler = OnContentSourcesInitialized;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Closes the data cores; the seats of users still logged in remain to be counted.
        /// </summary>
        public static void CloseDataCores()
        {
            lock (_lock)
            {
                _dataCores.Clear();
            }
        }

        public static DataCore GetDataCore(int orderNum)
        {
            lock (_lock)
            {
                return _dataCores.Find(d => d.OrderNum == orderNum);
            }
        }

        public static DataCore GetDataCore(Service service, PriceRegion priceRegion)
        {
            lock (_lock)
            {
                return _dataCores.Find(d => d.eService == service && d.ePriceRegion == priceRegion);
            }
        }

        private static DataCore GetDataCoreInFolder(string folder)
        {
            lock (_lock)
            {
                return _dataCores.Find(d => string.Equals(Path.GetFullPath(d.DataCoreFolder), Path.GetFullPath(folder)));
            }
        }

        /// <summary>
        /// Downloads the order's data-core archive from the content server, unpacks its database
        /// into rootPath\{order} and opens it, keeping the order and its machine ID. The outcome
        /// is told through DocumentServices.OnDataCoreInstalled.
        /// </summary>
        public static void InstallDataCore(string rootPath, ServiceOrder serviceOrder)
        {
            int orderNum = serviceOrder.iNumber;
            Service service = (Service)serviceOrder.iService;
            PriceRegion priceRegion = (PriceRegion)serviceOrder.iPriceRegion;
            try
            {
                string folder = Path.Combine(rootPath, orderNum.ToString());
                string archive = Path.Combine(folder, DataCore.DataBaseFileName + ".zip");
                Directory.CreateDirectory(folder);
                try
                {
                    using (WebClient webClient = new WebClient() { Proxy = Core.Proxy })
                    {
                        webClient.DownloadFile(new RemoteFileManager(service, priceRegion).DataCoreUri(orderNum), archive);
                    }
                }
                catch (WebException ex)
                {
                    RaiseOnInternetException(ex);
                    throw;
                }

                using (ZipArchive zip = ZipFile.OpenRead(archive))
                {
                    zip.GetEntry(DataCore.DataBaseFileName).ExtractToFile(Path.Combine(folder, DataCore.DataBaseFileName), true);
                }
                File.Delete(archive);

                DataCore dataCore = new DataCore(folder) { OrderNum = orderNum, eService = service, ePriceRegion = priceRegion, MachineID = serviceOrder.sMachineID, ServiceOrder = serviceOrder };
                lock (_lock)
                {
                    _dataCores.RemoveAll(d => d.OrderNum == orderNum);
                    _dataCores.Add(dataCore);
                }
                DocumentServices.RaiseOnDataCoreInstalled(rootPath, serviceOrder, null);
            }
            catch (Exception ex)
            {
                DocumentServices.RaiseOnDataCoreInstalled(rootPath, serviceOrder, ex);
            }
        }

        /// <summary>
        /// Reads the order of the data core of that service and region anew from the vendor's
        /// web service, as registered to machineID, keeps it in the data core and tells it
        /// through OnServiceOrderRefreshed.
        /// A refusal, or a service out of reach, is told through OnInternetException.
        /// </summary>
        public static void RefreshServiceOrderUsingWebService(string license, Service service, PriceRegion priceRegion, string machineID)
        {
            DataCore dataCore = GetDataCore(service, priceRegion);
            if (dataCore != null)
                RefreshServiceOrder(license, dataCore, machineID);
        }

        /// <summary>
        /// Refreshes the order of every open data core, as registered to the machine ID it keeps.
        /// </summary>
        public static void RefreshServiceOrderUsingWebService(string license)
        {
            foreach (DataCore dataCore in DataCores)
            {
                RefreshServiceOrder(license, dataCore, dataCore.MachineID);
            }
        }

        private static void RefreshServiceOrder(string license, DataCore dataCore, string machineID)
        {
            ServiceOrder serviceOrder;
            try
            {
                serviceOrder = welderiaWCFServiceClient.RefreshOrder(license, dataCore.OrderNum, machineID);
            }
            catch (Exception ex)
            {
                RaiseOnInternetException(ex);
                return;
            }
            dataCore.ServiceOrder = serviceOrder;
            ServiceOrderRefreshedEventHandler handler = OnServiceOrderRefreshed;
            if (handler != null)
            {
                handler(new ServiceOrderRefreshedEventArgs() { ServiceOrder = serviceOrder });
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// The users reading the open data cores, as "user on machine".
        /// </summary>
        public static List<string> DataCoresUsers()
        {
            List<string> users = new List<string>();
            lock (_lock)
            {
                FreeUnpingedSeats();
                foreach (Seat seat in _seats)
                {
                    users.Add(string.Format("{0} on {1}", seat.UserName, seat.MachineName));
                }
            }
            return users;
        }

        /// <summary>
        /// Gives the user a seat on the order's data core and returns its ID; an empty ID when the
        /// order is not hosted here or all its seats are taken.
        /// </summary>
        internal static string LoginUser(int orderNum, string userName, string machineName)
        {
            DataCore dataCore = GetDataCore(orderNum);
            if (dataCore == null)
                return string.Empty;
            Seat seat;
            lock (_lock)
            {
                if (UserCount(orderNum) >= dataCore.MaxUsers)
                    return string.Empty;
                seat = new Seat() { OrderNumber = orderNum, UserId = Guid.NewGuid().ToString(), UserName = userName, MachineName = machineName, LoginDate = DateTime.Now, LastPing = DateTime.Now };
                _seats.Add(seat);
            }
            RaiseLoginUserEvent(OnUserLoggedIn, dataCore, seat);
            return seat.UserId;
        }

        /// <summary>
        /// Frees the user's seat; false when the order has no seat of that ID.
        /// </summary>
        internal static bool LogoutUser(int orderNum, string userId)
        {
            Seat seat = FindSeat(orderNum, userId);
            if (seat == null)
                return false;
            lock (_lock)
            {
                _seats.Remove(seat);
            }
            DataCore dataCore = GetDataCore(orderNum);
            if (dataCore != null)
                RaiseLoginUserEvent(OnUserLoggedOut, dataCore, seat);
            return true;
        }

        /// <summary>
        /// Keeps the user's seat of that ID; true when the user still holds it.
        /// </summary>
        internal static bool PingUser(int orderNum, string userId)
        {
            Seat seat = FindSeat(orderNum, userId);
            if (seat != null)
                seat.LastPing = DateTime.Now;
            DataCore dataCore = GetDataCore(orderNum);
            if (seat != null && dataCore != null)
                RaiseLoginUserEvent(OnUserPinged, dataCore, seat);
            return seat != null;
        }

        internal static int UserCount(int orderNum)
        {
            lock (_lock)
            {
                FreeUnpingedSeats();
                return _seats.FindAll(s => s.OrderNumber == orderNum).Count;
            }
        }

        private static Seat FindSeat(int orderNum, string userId)
        {
            lock (_lock)
            {
                FreeUnpingedSeats();
                return _seats.Find(s => s.OrderNumber == orderNum && s.UserId == userId);
            }
        }

        /// <summary>
        /// Frees the seats of users who have not pinged within SeatTimeout. Called under _lock.
        /// </summary>
        private static void FreeUnpingedSeats()
        {
            _seats.RemoveAll(s => DateTime.Now - s.LastPing > SeatTimeout);
        }

        #endregion
    }
}
