using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataAccess.SqlCeData.Database.Documents;
using obdaLor.Model.DataContract;
using obdaLor.Model.DataAccess.SqlCeData.Database.SyncLog;
using obdaLor.Model.Sync;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The document services of this machine: each call is answered from the open data core of
    /// its order (see DocumentDataCores); an order not hosted here gets an empty answer.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DocumentServices : IDocumentServicesContract
    {
        #region Events

        public class MachineIDRegisteredEventArgs
        {
            public string Machine { get; set; }
            public ServiceOrder ServiceOrder { get; set; }
            public bool Result { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void MachineIDRegisteredEventHandler(MachineIDRegisteredEventArgs e);
        public static event MachineIDRegisteredEventHandler OnMachineIDRegistered;

        public class DataCoreInstalledEventArgs
        {
            public string Machine { get; set; }
            public string RootPath { get; set; }
            public ServiceOrder ServiceOrder { get; set; }
            public int OrderNum { get; set; }
            public bool Result { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void DataCoreInstalledEventHandler(DataCoreInstalledEventArgs e);
        public static event DataCoreInstalledEventHandler OnDataCoreInstalled;

        public class DataCoreLoadedEventArgs
        {
            public string MachineName { get; set; }
            public string MachineID { get; set; }
            public string RootPath { get; set; }
            public string EndpointRootPath { get; set; }
            public string DriveLetter { get; set; }
            public int OrderNum { get; set; }
            public Service eService { get; set; }
            public PriceRegion ePriceRegion { get; set; }
            public Language eLanguage { get; set; }
            public ServiceOrder ServiceOrder { get; set; }
            public bool Result { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void DataCoreLoadedEventHandler(DataCoreLoadedEventArgs e);
        public static event DataCoreLoadedEventHandler OnDataCoreLoaded;

        public class DataCoreRefreshedEventArgs
        {
            public Service eService { get; set; }
            public PriceRegion ePriceRegion { get; set; }
        }
        public delegate void DataCoreRefreshedEventHandler(DataCoreRefreshedEventArgs e);
        public static event DataCoreRefreshedEventHandler OnDataCoreRefreshed;

        public class CheckedPriceUpdateAvailableEventArgs
        {
            public string MachineName { get; set; }
            public string OrderNumber { get; set; }
            public string MailingNumber { get; set; }
            public string MailingDate { get; set; }
            public int DocumentCount { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void CheckedPriceUpdateAvailableEventHandler(CheckedPriceUpdateAvailableEventArgs e);
        public static event CheckedPriceUpdateAvailableEventHandler OnCheckedPriceUpdateAvailable;

        public class PriceUpdateProgressEventArgs
        {
            public string MachineName { get; set; }
            public string OrderNumber { get; set; }
            public int Counter { get; set; }
            public int Count { get; set; }
            public string PageNumber { get; set; }
            public string Message { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void PriceUpdateProgressEventHandler(PriceUpdateProgressEventArgs e);
        public static event PriceUpdateProgressEventHandler OnPriceUpdateProgress;
        public static event PriceUpdateProgressEventHandler OnPriceUpdateCompleted;
        public static event PriceUpdateProgressEventHandler OnPriceUpdateAborted;

        public class RemoteConnectionsTestCompletedEventArgs
        {
            public string Test { get; set; }
            public bool Passed { get; set; }
            public Exception Error { get; set; }
        }
        public delegate void RemoteConnectionsTestCompletedEventHandler(RemoteConnectionsTestCompletedEventArgs e);
        public static event RemoteConnectionsTestCompletedEventHandler OnRemoteConnectionsTestCompleted;

        internal static void RaiseOnDataCoreLoaded(DataCoreSource source, ServiceOrder serviceOrder, Exception error)
        {
            DataCoreLoadedEventHandler handler = OnDataCoreLoaded;
            if (handler != null)
            {
                handler(new DataCoreLoadedEventArgs()
                {
                    MachineName = source.MachineName,
                    MachineID = source.DeviceID,
                    RootPath = source.RootPath,
                    EndpointRootPath = source.RootPath,
                    DriveLetter = source.DriveLetter,
                    OrderNum = source.OrderNum,
                    eService = source.eService,
                    ePriceRegion = source.ePriceRegion,
                    eLanguage = source.eLanguage,
                    ServiceOrder = serviceOrder,
                    Result = (error == null),
                    Error = error
                });
            }
        }

        internal static void RaiseOnDataCoreInstalled(string rootPath, ServiceOrder serviceOrder, Exception error)
        {
            DataCoreInstalledEventHandler handler = OnDataCoreInstalled;
            if (handler != null)
            {
                handler(new DataCoreInstalledEventArgs()
                {
                    Machine = NetworkBrowser.FullComputerName(),
                    RootPath = rootPath,
                    ServiceOrder = serviceOrder,
                    OrderNum = serviceOrder.iNumber,
                    Result = (error == null),
                    Error = error
                });
            }
        }

        internal static void RaiseOnDataCoreRefreshed(DataCore dataCore)
        {
            DataCoreRefreshedEventHandler handler = OnDataCoreRefreshed;
            if (handler != null)
            {
                handler(new DataCoreRefreshedEventArgs() { eService = dataCore.eService, ePriceRegion = dataCore.ePriceRegion });
            }
        }

        #endregion

        /// <summary>
        /// The ID this machine is registered under with the vendor, as its data cores keep it
        /// (DataCore.MachineID); null until one is registered.
        /// </summary>
        public static string MachineID
        {
            get { return DocumentDataCores.DataCores.Select(d => d.MachineID).FirstOrDefault(id => !string.IsNullOrEmpty(id)); }
        }

        /// <summary>
        /// Answers from the order's data core, or gives none when the order is not hosted here. A
        /// failing query is told through DocumentDataCores.OnDataException and reaches the caller.
        /// </summary>
        private static T Answer<T>(int orderNum, Func<DataCore, T> query, T none)
        {
            DataCore dataCore = DocumentDataCores.GetDataCore(orderNum);
            if (dataCore == null)
                return none;
            try
            {
                return query(dataCore);
            }
            catch (Exception ex)
            {
                DocumentDataCores.RaiseOnDataException(dataCore, ex);
                throw;
            }
        }

        private static List<string> Distinct(IEnumerable<string> values)
        {
            return values.Where(v => !string.IsNullOrEmpty(v)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #region IDocumentServicesContract Members

        public bool PingHost()
        {
            return true;
        }

        public List<SubscriptionContract> Subscriptions()
        {
            return DocumentDataCores.DataCores.Select(d => new SubscriptionContract()
            {
                OrderNumber = d.OrderNum,
                eService = d.eService,
                eRegion = d.ePriceRegion,
                DriveLetter = DocumentDataCores.DriveLetterOf(d.DataCoreFolder),
                ServiceOrder = d.ServiceOrder,
                RootPath = d.DataCoreFolder,
                PageCount = d.PagesCache.Count,
                LastUpdate = d.LastUpdate,
                LastUpdateCheck = PendingCheckOf(d.OrderNum).Item1
            }).ToList();
        }

        /// <summary>
        /// The pages with a keyword that holds the text, whatever its case. The text may also come
        /// as the LIKE pattern the typed search builds: '%O''Neil%' finds O'Neil.
        /// </summary>
        public ExObservableCollection<KeywordSearchResult> Find(int orderNum, string keyword)
        {
            if (keyword.Length > 1 && keyword.StartsWith("'") && keyword.EndsWith("'"))
                keyword = keyword.Substring(1, keyword.Length - 2).Replace("''", "'").Trim('%');
            return Answer(orderNum, d =>
            {
                List<string> pages = d.Database.KeywordPages(keyword);
                return new ExObservableCollection<KeywordSearchResult>(d.Database.Pages()
                    .Where(p => pages.Contains(p.Number, StringComparer.OrdinalIgnoreCase))
                    .Select(p => new KeywordSearchResult() { Page = p.Number, Section = p.Section, Title = p.Title }));
            }, new ExObservableCollection<KeywordSearchResult>());
        }

        /// <summary>
        /// The first letters of the page titles, in alphabetical order.
        /// </summary>
        public List<string> Index(int orderNum)
        {
            return Answer(orderNum, d => Distinct(d.Database.Pages().Where(p => p.Title.Length > 0).Select(p => p.Title.Substring(0, 1).ToUpper()))
                .OrderBy(l => l).ToList(), new List<string>());
        }

        /// <summary>
        /// The page titles that start with the letter, in alphabetical order.
        /// </summary>
        public List<string> IndexSubjectList(int orderNum, string indexLetter)
        {
            return Answer(orderNum, d => Distinct(d.Database.Pages().Where(p => p.Title.StartsWith(indexLetter, StringComparison.OrdinalIgnoreCase)).Select(p => p.Title))
                .OrderBy(t => t).ToList(), new List<string>());
        }

        public byte[] PackageRawBytes(int orderNum, string page)
        {
            return Answer(orderNum, d => d.DocumentBytes(page), new byte[0]);
        }

        public byte[] ArchivePackageRawBytes(int orderNum, string page, string mailingNumber)
        {
            return Answer(orderNum, d => d.Database.ArchivePageDocumentDataBytes(page, mailingNumber), new byte[0]);
        }

        /// <summary>
        /// Keeps the package in the archive as a version of the page, under a mailing "Imported"
        /// named by its time, so each import is a version of its own; section and title are those
        /// of the page the pricebook holds.
        /// </summary>
        public void ImportArchivePage(int orderNum, string page, byte[] packageBytes)
        {
            Answer(orderNum, d =>
            {
                PageItem current = d.Database.GetPageItem(page);
                DateTime now = DateTime.Now;
                return d.Database.InsertArchivePageItem(new PageItem()
                {
                    Page = page,
                    Section = (current == null) ? string.Empty : current.Section,
                    Title = (current == null) ? string.Empty : current.Title,
                    Mailing = "Imported " + now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    Date = now,
                    FileDate = now,
                    MailingDate = now,
                    DocData = packageBytes
                });
            }, false);
        }

        public List<string> Sections(int orderNum)
        {
            return Answer(orderNum, d => Distinct(d.Database.Pages().Select(p => p.Section)), new List<string>());
        }

        /// <summary>
        /// The ID of each section; a section without one is its own ID.
        /// </summary>
        public Dictionary<string, string> SectionIDs(int orderNum)
        {
            return Answer(orderNum, d =>
            {
                Dictionary<string, string> ids = d.Database.SectionIDs();
                return Distinct(d.Database.Pages().Select(p => p.Section)).ToDictionary(s => s, s => ids.ContainsKey(s) ? ids[s] : s);
            }, new Dictionary<string, string>());
        }

        /// <summary>
        /// The section's page numbers, each with its title, in page order.
        /// </summary>
        public Dictionary<string, string> SectionPages(int orderNum, string section)
        {
            return Answer(orderNum, d => SectionPageItems(d, section).ToDictionary(p => p.Number, p => p.Title), new Dictionary<string, string>());
        }

        public List<string> SectionPageList(int orderNum, string section)
        {
            return Answer(orderNum, d => SectionPageItems(d, section).Select(p => p.Number).ToList(), new List<string>());
        }

        private static IEnumerable<DocumentItem> SectionPageItems(DataCore dataCore, string section)
        {
            return dataCore.Database.Pages().Where(p => Same(p.Section, section));
        }

        public string PageSection(int orderNum, string page)
        {
            return Answer(orderNum, d => d.Database.Pages().Where(p => Same(p.Number, page)).Select(p => p.Section).FirstOrDefault() ?? string.Empty, string.Empty);
        }

        public List<string> SectionSubjectList(int orderNum, string section)
        {
            return Answer(orderNum, d => Distinct(SectionPageItems(d, section).Select(p => p.Title)), new List<string>());
        }

        public List<string> SectionSubjectPageList(int orderNum, string section, string title)
        {
            return Answer(orderNum, d => SectionPageItems(d, section).Where(p => Same(p.Title, title)).Select(p => p.Number).ToList(), new List<string>());
        }

        public List<string> SubjectPageList(int orderNum, string subject)
        {
            return Answer(orderNum, d => d.Database.Pages().Where(p => Same(p.Title, subject)).Select(p => p.Number).ToList(), new List<string>());
        }

        public List<string> SubjectSectionList(int orderNum, string subject)
        {
            return Answer(orderNum, d => Distinct(d.Database.Pages().Where(p => Same(p.Title, subject)).Select(p => p.Section)), new List<string>());
        }

        /// <summary>
        /// The mailings of the pages the pricebook holds and of the archived versions, latest
        /// first.
        /// </summary>
        public List<Mailing> MailingList(int orderNum)
        {
            return Answer(orderNum, d => d.Database.Pages().Concat(d.Database.ArchivePages())
                .Where(p => !string.IsNullOrEmpty(p.MailingNumber))
                .GroupBy(p => p.MailingNumber, StringComparer.OrdinalIgnoreCase)
                .Select(g => new Mailing() { Number = g.Key, Description = g.Key, Date = g.Max(p => p.MailingDate) })
                .OrderByDescending(m => m.Date).ToList(), new List<Mailing>());
        }

        /// <summary>
        /// The page as the pricebook holds it, then its archived versions.
        /// </summary>
        public List<MailingItem> PageMailingItems(int orderNum, string pageNumber)
        {
            return Answer(orderNum, d => MailingItemsWhere(d, p => Same(p.Number, pageNumber)), new List<MailingItem>());
        }

        /// <summary>
        /// The pages the pricebook holds from the mailing, then the archived versions from it.
        /// </summary>
        public List<MailingItem> MailingItems(int orderNum, string mailingNumber)
        {
            return Answer(orderNum, d => MailingItemsWhere(d, p => Same(p.MailingNumber, mailingNumber)), new List<MailingItem>());
        }

        private static List<MailingItem> MailingItemsWhere(DataCore dataCore, Func<DocumentItem, bool> predicate)
        {
            Func<DocumentItem, MailingItem.eContentSource, MailingItem> item = (p, source) => new MailingItem()
            {
                PageNumber = p.Number,
                MailingNumber = p.MailingNumber,
                MailingDate = p.MailingDate,
                ContentSource = source,
                eLanguage = dataCore.eLanguage
            };
            return dataCore.Database.Pages().Where(predicate).Select(p => item(p, MailingItem.eContentSource.Archive))
                .Concat(dataCore.Database.ArchivePages().Where(predicate).Select(p => item(p, MailingItem.eContentSource.OldArchive))).ToList();
        }

        /// <summary>
        /// Loads the content server's checklist for the order's data core and tells, through
        /// OnCheckedPriceUpdateAvailable, how many pages an update would bring.
        /// </summary>
        public void CheckPriceUpdateAvailable(int orderNum, string machineName)
        {
            LoadPendingUpdate(orderNum, machineName, true, sync => { });
        }

        /// <summary>
        /// Loads the checklist for the order's data core and downloads the pages it brings,
        /// telling each page through OnPriceUpdateProgress and the end through
        /// OnPriceUpdateCompleted, or OnPriceUpdateAborted when it was cancelled. An order whose
        /// update is running gets no second run.
        /// </summary>
        public void RunPriceUpdate(int orderNum, string machineName)
        {
            lock (_runningUpdates)
            {
                if (_runningUpdates.ContainsKey(orderNum))
                    return;
                _runningUpdates[orderNum] = null;
            }
            Action<Synchronize> run = sync =>
            {
                Exception error = sync.LastError ?? sync.UpdateChecklist.LastError;
                PriceUpdateProgressEventArgs end = new PriceUpdateProgressEventArgs() { MachineName = machineName, OrderNumber = orderNum.ToString(), Error = error, Message = (error == null) ? null : error.Message };
                sync.OnProgressRunUpdate += e =>
                {
                    end.Counter = e.Counter;
                    end.Count = e.Count;
                    if (e.Item == null)
                        return;
                    if (e.Item.UpdateException != null)
                    {
                        end.Error = e.Item.UpdateException;
                        end.Message = end.Error.Message;
                    }
                    RaisePriceUpdateEvent(OnPriceUpdateProgress, new PriceUpdateProgressEventArgs()
                    {
                        MachineName = machineName, OrderNumber = end.OrderNumber, Counter = e.Counter, Count = e.Count,
                        PageNumber = e.Item.PageNumber, Message = e.Item.UpdateResult.ToString(), Error = e.Item.UpdateException
                    });
                };
                sync.OnEndRunUpdate += e =>
                {
                    EndPriceUpdate(orderNum);
                    bool aborted = sync.UpdateBackgroundWorker.CancellationPending;
                    if (end.Error == null)
                        end.Message = e.Result as string;
                    RaisePriceUpdateEvent(aborted ? OnPriceUpdateAborted : OnPriceUpdateCompleted, end);
                };
                // A run stopped by an exception, e.g. a listener's, ends with it as its error.
                sync.UpdateBackgroundWorker.RunWorkerCompleted += (s, e) =>
                {
                    if (e.Error == null || !EndPriceUpdate(orderNum, sync))
                        return;
                    end.Error = e.Error;
                    end.Message = e.Error.Message;
                    RaisePriceUpdateEvent(OnPriceUpdateCompleted, end);
                };
                if (sync.SyncLogItems.Count == 0)
                {
                    EndPriceUpdate(orderNum);
                    RaisePriceUpdateEvent(OnPriceUpdateCompleted, end);
                    return;
                }
                lock (_runningUpdates)
                {
                    _runningUpdates[orderNum] = sync;
                }
                sync.UpdateBackgroundWorker.RunWorkerAsync();
            };
            try
            {
                if (!LoadPendingUpdate(orderNum, machineName, false, run))
                    EndPriceUpdate(orderNum);
            }
            catch (Exception ex)
            {
                // E.g. a proxy setting that is no address: the run ends before it reaches the
                // content server, and is told so as a run that could not reach it.
                EndPriceUpdate(orderNum);
                RaisePriceUpdateEvent(OnPriceUpdateCompleted, new PriceUpdateProgressEventArgs() { MachineName = machineName, OrderNumber = orderNum.ToString(), Error = ex, Message = ex.Message });
            }
        }

        private static void EndPriceUpdate(int orderNum)
        {
            lock (_runningUpdates)
            {
                _runningUpdates.Remove(orderNum);
            }
        }

        /// <summary>
        /// Frees the order from that run; false when the run holds it no longer.
        /// </summary>
        private static bool EndPriceUpdate(int orderNum, Synchronize sync)
        {
            lock (_runningUpdates)
            {
                Synchronize running;
                return _runningUpdates.TryGetValue(orderNum, out running) && running == sync && _runningUpdates.Remove(orderNum);
            }
        }

        /// <summary>
        /// True while a price update of the order runs on this machine.
        /// </summary>
        internal static bool IsPriceUpdateRunning(int orderNum)
        {
            lock (_runningUpdates)
            {
                return _runningUpdates.ContainsKey(orderNum);
            }
        }

        /// <summary>
        /// Stops the order's running price update after the page it is on.
        /// </summary>
        public void CancelPriceUpdate(int orderNum)
        {
            lock (_runningUpdates)
            {
                Synchronize sync;
                if (_runningUpdates.TryGetValue(orderNum, out sync) && sync != null)
                    sync.UpdateBackgroundWorker.CancelAsync();
            }
        }

        private static readonly Dictionary<int, Synchronize> _runningUpdates = new Dictionary<int, Synchronize>();

        /// <summary>
        /// Queues the pages the checklist brings for the order's data core, tells the result
        /// through OnCheckedPriceUpdateAvailable when it is a check, then hands the queue on.
        /// False when the order is not hosted here.
        /// </summary>
        private static bool LoadPendingUpdate(int orderNum, string machineName, bool tellCheck, Action<Synchronize> loaded)
        {
            DataCore dataCore = DocumentDataCores.GetDataCore(orderNum);
            if (dataCore == null)
                return false;
            Synchronize sync = new Synchronize(dataCore, Core.Proxy as WebProxy);
            sync.OnPendingUpdateLoaded += () =>
            {
                lock (_pendingChecks)
                {
                    _pendingChecks[orderNum] = Tuple.Create(DateTime.Now, sync.SyncLogItems.Select(i => new ChecklistPage() { OrderNum = orderNum, Number = i.PageNumber, Section = i.Section }).ToList());
                }
                SyncLogItem latest = sync.SyncLogItems.OrderByDescending(i => i.MailingDate).FirstOrDefault();
                CheckedPriceUpdateAvailableEventHandler handler = OnCheckedPriceUpdateAvailable;
                if (tellCheck && handler != null)
                {
                    handler(new CheckedPriceUpdateAvailableEventArgs()
                    {
                        MachineName = machineName,
                        OrderNumber = orderNum.ToString(),
                        MailingNumber = (latest == null) ? string.Empty : latest.MailingNumber,
                        MailingDate = (latest == null) ? string.Empty : latest.MailingDate.ToShortDateString(),
                        DocumentCount = sync.SyncLogItems.Count,
                        Error = sync.LastError ?? sync.UpdateChecklist.LastError
                    });
                }
                loaded(sync);
            };
            sync.LoadPendingUpdatePages();
            return true;
        }

        private static readonly Dictionary<int, Tuple<DateTime, List<ChecklistPage>>> _pendingChecks = new Dictionary<int, Tuple<DateTime, List<ChecklistPage>>>();

        /// <summary>
        /// When the order was last checked and the pages that check found; MinValue and none
        /// when it has not been checked since the services started.
        /// </summary>
        private static Tuple<DateTime, List<ChecklistPage>> PendingCheckOf(int orderNum)
        {
            lock (_pendingChecks)
            {
                Tuple<DateTime, List<ChecklistPage>> check;
                return _pendingChecks.TryGetValue(orderNum, out check) ? check : Tuple.Create(DateTime.MinValue, new List<ChecklistPage>());
            }
        }

        /// <summary>
        /// The pages the last check of the order found an update to bring.
        /// </summary>
        public List<ChecklistPage> PriceUpdatePendingPages(int orderNum)
        {
            return PendingCheckOf(orderNum).Item2;
        }

        /// <summary>
        /// The package of a page as the content server publishes it for the order's service and
        /// region, e.g. a page of a pending update; empty when the order is not hosted here.
        /// </summary>
        public byte[] UpdatePagePackageBytes(int orderNum, string section, string page)
        {
            DataCore dataCore = DocumentDataCores.GetDataCore(orderNum);
            if (dataCore == null)
                return new byte[0];
            using (WebClient webClient = new WebClient() { Proxy = Core.Proxy })
            {
                return webClient.DownloadData(new RemoteFileManager(dataCore.eService, dataCore.ePriceRegion).PageUri(page, section));
            }
        }

        /// <summary>
        /// Makes this machine serve the data cores installed under ApplicationPaths.DataCoreFolder
        /// (made when missing) or a drive's welderia folder: each one not open yet is opened, and
        /// with refreshDataCores those open already are read again.
        /// </summary>
        public void InstallEndpoint(bool refreshDataCores)
        {
            System.IO.Directory.CreateDirectory(ApplicationPaths.DataCoreFolder);
            DocumentDataCores.OpenDataCores();
            if (refreshDataCores)
                DocumentDataCores.RefreshAsync().Wait();
        }

        /// <summary>
        /// The drives of this machine a data core can be installed on: its fixed drives that are
        /// ready, each with its serial number (see DriveMetrics).
        /// </summary>
        public List<DriveInfoContract> LocalDrives()
        {
            return System.IO.DriveInfo.GetDrives().Where(d => d.DriveType == System.IO.DriveType.Fixed && d.IsReady)
                .Select(d => new DriveInfoContract() { Name = d.Name, SerialNumber = DriveMetrics.GetDriveDescription(d.Name).SerialNumber }).ToList();
        }

        /// <summary>
        /// Registers the machine ID for the order with the vendor's web service and tells the
        /// outcome through OnMachineIDRegistered; once it is registered, installs the order's data
        /// core from the content server (told through OnDataCoreInstalled).
        /// </summary>
        public void InstallOrder(string rootPath, int orderNum, string fromMachine, string machineID, string license)
        {
            ServiceOrder order = new ServiceOrder() { iNumber = orderNum, sMachineID = machineID };
            Exception error = null;
            try
            {
                order = welderiaWCFServiceClient.RegisterMachineID(license, orderNum, machineID);
                order.sMachineID = machineID;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            MachineIDRegisteredEventHandler handler = OnMachineIDRegistered;
            if (handler != null)
            {
                handler(new MachineIDRegisteredEventArgs() { Machine = fromMachine, ServiceOrder = order, Result = (error == null), Error = error });
            }
            if (error == null)
                DocumentDataCores.InstallDataCore(rootPath, order);
        }

        private static void RaisePriceUpdateEvent(PriceUpdateProgressEventHandler handler, PriceUpdateProgressEventArgs args)
        {
            if (handler != null)
            {
                handler(args);
            }
        }

        public string LoginUser(int orderNum, string userName, string machineName)
        {
            return DocumentDataCores.LoginUser(orderNum, userName, machineName);
        }

        public bool LogoutUser(int orderNum, string userId, string userName, string machineName)
        {
            return DocumentDataCores.LogoutUser(orderNum, userId);
        }

        public bool PingUser(string machineName, string userName, int orderNum, string userId)
        {
            return DocumentDataCores.PingUser(orderNum, userId);
        }

        public bool IsAtMaxUsers(int orderNum)
        {
            return UserCount(orderNum) >= MaxUsers(orderNum);
        }

        public int UserCount(int orderNum)
        {
            return DocumentDataCores.UserCount(orderNum);
        }

        public int MaxUsers(int orderNum)
        {
            return Answer(orderNum, d => d.MaxUsers, 0);
        }

        #endregion

        /// <summary>
        /// Tests, from this machine, the connection to the content server of each hosted data
        /// core by reading its checklist, and tells each outcome through
        /// OnRemoteConnectionsTestCompleted.
        /// </summary>
        public void RequestCheckRemoteConnections(string machineName)
        {
            foreach (DataCore dataCore in DocumentDataCores.DataCores)
            {
                Uri checkListUri = new RemoteFileManager(dataCore.eService, dataCore.ePriceRegion).CheckListUri;
                RemoteConnectionsTestCompletedEventArgs args = new RemoteConnectionsTestCompletedEventArgs() { Test = machineName + ": " + checkListUri };
                try
                {
                    using (WebClient webClient = new WebClient() { Proxy = Core.Proxy })
                    {
                        webClient.DownloadData(checkListUri);
                    }
                    args.Passed = true;
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
                RemoteConnectionsTestCompletedEventHandler handler = OnRemoteConnectionsTestCompleted;
                if (handler != null)
                {
                    handler(args);
                }
            }
        }
    }
}
