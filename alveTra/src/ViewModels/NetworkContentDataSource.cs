/*
 * Serves an order's document content from a remote server over a TCP WCF contract, as a bindable
 * view-model. The service, price region and order number identify the content, and the local
 * machine and user name identify the reader. Each instance call opens a fresh channel through
 * Connect, makes one server call, and closes that channel through Disconnect in a finally block,
 * so no channel stays open between calls. Failures are logged and turned into empty lists, empty
 * strings, null, false or -1 rather than thrown. Most content queries answer empty until LoginUser
 * has stored a non-empty user id, so login must come first; LogoutUser, also reached through
 * Close, clears that id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO.Packaging;
using System.ServiceModel;
using System.Windows.Media.Imaging;

using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using static obdaLor.Model.Common.Helpers;
using obdaLor.Model.HostService;

namespace alveTra.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged from its setters only when a value really changes. Equality looks
    /// only at the service and the price region.
    /// </summary>
    public class NetworkContentDataSource : INotifyPropertyChanged, IEquatable<NetworkContentDataSource>
    {
        #region Public Members

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null test and the call cannot make the call throw.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        public delegate void NetworkContentConnectionEventHandler();
        /// <summary>
        /// Raised by Connect whenever creating or pinging the channel fails. Every query connects
        /// anew, so subscribers can hear this once for each failed query.
        /// </summary>
        public event NetworkContentConnectionEventHandler OnNetworkContentConnectionLost;
        void RaiseOnNetworkContentConnectionLost()
        {
            NetworkContentConnectionEventHandler handler = OnNetworkContentConnectionLost;
            if (handler != null)
                handler();
        }
        /// <summary>
        /// Raised after each successful Connect. That includes the one inside every query, so it
        /// fires on every call that reaches the server, not just the first.
        /// </summary>
        public event NetworkContentConnectionEventHandler OnNetworkContentConnectionSucceeded;
        void RaiseOnNetworkContentConnectionSucceeded()
        {
            NetworkContentConnectionEventHandler handler = OnNetworkContentConnectionSucceeded;
            if (handler != null)
                handler();
        }
        #endregion

        #endregion

        #region Class Data

        #region Network Connection
        /// <summary>
        /// Holds the channel of the call in progress. It is null until the first Connect, and
        /// Disconnect closes the channel without clearing this field, so between calls it refers to
        /// a closed channel.
        /// </summary>
        IDocumentServicesContract _contentService = null;
        string _contentServiceMachineName;

        /// <summary>
        /// Static, so it is shared by every instance and by the static PingHost and HostedServices.
        /// A change affects every later connection.
        /// </summary>
        public static int ServiceMachinePort = 9500;

        #endregion

        #region User Credentials
        /// <summary>
        /// An empty string means not logged in. Most content methods compare against string.Empty
        /// and return an empty result without a server call. It is written through the UserId
        /// setter, which also keeps IsUserLoggedIn in step.
        /// </summary>
        string _userId;
        string _userMachineName;
        string _userUserName;

        #endregion

        #region Order Members
        /// <summary>
        /// Passed to every server call to select the order's content. Changing it redirects later
        /// calls but leaves the user id obtained for the earlier order in place.
        /// </summary>
        private int _OrderNum;
        public int OrderNum 
        {
            get { return _OrderNum; }
            set
            {
                if (_OrderNum != value)
                {
                    _OrderNum = value;
                    RaisePropertyChanged("OrderNum");
                }
            }        
        }

        private obdaLor.Model.welderiaWCFService.ServiceOrder _Order;
        public obdaLor.Model.welderiaWCFService.ServiceOrder Order
        {
            get {return _Order;}
            set
            {
                if (_Order != value)
                {
                    _Order = value;
                    RaisePropertyChanged("Order");
                }    
            }
        }

        private Service _service;
        /// <summary>
        /// The setter also sets iService through Convert.ToInt32, so iService follows the enum's
        /// numeric value; an enum member whose value is 3 gives iService 3. Setting iService
        /// directly does not change eService.
        /// </summary>
        public Service eService
        {
            get { return _service; }
            set
            {
                if (_service != value)
                {
                    _service = value;
                    RaisePropertyChanged("eService");
                    iService = Convert.ToInt32(value);
                }
            }
        }

        private int _iService;
        public int iService
        {
            get { return _iService; }
            set
            {
                if (_iService != value)
                {
                    _iService = value;
                    RaisePropertyChanged("iService");
                }
            }
        }

        private PriceRegion _priceRegion;
        public PriceRegion ePriceRegion 
        {
            get { return _priceRegion; }
            set
            {
                if (_priceRegion != value)
                {
                    _priceRegion = value;
                    RaisePropertyChanged("ePriceRegion");
                }
            }
        }

        private obdaLor.Models.welderiaEndpoint _Endpoint;
        public obdaLor.Models.welderiaEndpoint Endpoint
        {
            get { return _Endpoint; }
            set
            {
                if (_Endpoint != value)
                {
                    _Endpoint = value;
                    RaisePropertyChanged("Endpoint");
                }
            }
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Does no network work. The user id starts empty, so no content query reaches the server
        /// before LoginUser. The full computer name and the Windows user name become the identity
        /// sent at login, logout and ping.
        /// </summary>
        public NetworkContentDataSource(Service service, PriceRegion priceRegion, int orderNum, string hostMachineName)
        {
            eService = service;
            ePriceRegion = priceRegion;
            OrderNum = orderNum;
            _contentServiceMachineName = hostMachineName;
            _userId = string.Empty;
            _userMachineName = NetworkBrowser.FullComputerName();
            _userUserName = Environment.UserName;
        }
        #endregion

        #region myConnections 
        /// <summary>
        /// Calls Disconnect first so a channel left from an earlier call is closed before the field
        /// is replaced. The ping makes an unreachable host fail here rather than at the caller's
        /// request. A failure is logged and reported through OnNetworkContentConnectionLost but not
        /// rethrown, so the caller still makes its own call and relies on its own catch block when
        /// that call fails.
        /// </summary>
        void Connect()
        {
            try
            {
                Disconnect();
                _contentService = HostServiceFactory.TcpDocumentServiceClient(_contentServiceMachineName, ServiceMachinePort);
                _contentService.PingHost();
                RaiseOnNetworkContentConnectionSucceeded();
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Could not connect to welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                RaiseOnNetworkContentConnectionLost();
            }
        }
        /// <summary>
        /// Can run when nothing was ever connected, or twice in a row. The null test and the state
        /// tests make it do nothing in those cases.
        /// </summary>
        void Disconnect()
        {
            try
            {
                if (_contentService != null)
                {
                    // The cast is needed because the contract interface has no Close or Abort. A
                    // WCF client channel implements ICommunicationObject, which carries them.
                    ICommunicationObject contractObject = _contentService as ICommunicationObject;
                    if (contractObject != null)
                    {
                        // An open channel is closed and a faulted one aborted; an already closed
                        // one is left alone, and any error while closing is ignored so that
                        // cleanup never hides the result of the request.
                        if (contractObject.State == System.ServiceModel.CommunicationState.Opened)
                            contractObject.Close();
                        else if (contractObject.State == System.ServiceModel.CommunicationState.Faulted)
                            contractObject.Abort();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Only logs the user out. No channel needs closing because none is kept open between
        /// calls.
        /// </summary>
        public void Close()
        {
            LogoutUser();
        }
        /// <summary>
        /// Does nothing; each call makes its own connection.
        /// </summary>
        public void Open()
        {
        }
        private string _rootPath = string.Empty;
        public string RootPath { get { return _rootPath; } }

        /// <summary>
        /// Works without an instance and uses its own client, closed or aborted in the finally
        /// block. Unlike Connect, it raises no connection events and only returns whether the ping
        /// went through.
        /// </summary>
        public static bool PingHost(string hostMachineName)
        {
            IDocumentServicesContract contentService = HostServiceFactory.TcpDocumentServiceClient(hostMachineName, ServiceMachinePort);
            try
            {
                contentService.PingHost();
                return true;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Could not ping welderia Server at {0}, port {1}. {2}", hostMachineName, ServiceMachinePort, e.Message), e);
                return false;
            }
            finally
            {
                ICommunicationObject contractObject = contentService as ICommunicationObject;
                if (contractObject != null)
                {
                    if (contractObject.State == System.ServiceModel.CommunicationState.Opened)
                        contractObject.Close();
                    else if (contractObject.State == System.ServiceModel.CommunicationState.Faulted)
                        contractObject.Abort();
                }
            }
        }

        /// <summary>
        /// Wraps each subscription the host reports in a welderiaSubscriptions built for that
        /// host's endpoint. If the call fails, or the list it returns is null and the foreach
        /// throws, the result is an empty welderiaSubscriptions built without the endpoint.
        /// </summary>
        public static obdaLor.Model.HostService.welderiaSubscriptions HostedServices(string hostMachineName)
        {
            IDocumentServicesContract contentService = HostServiceFactory.TcpDocumentServiceClient(hostMachineName, ServiceMachinePort);
            try
            {
                obdaLor.Models.welderiaEndpoint endpoint = new obdaLor.Models.welderiaEndpoint(hostMachineName);
                obdaLor.Model.HostService.welderiaSubscriptions hosted = new obdaLor.Model.HostService.welderiaSubscriptions(endpoint);
                
                List<obdaLor.Model.HostService.SubscriptionContract> hostServices = contentService.Subscriptions();
                foreach (var host in hostServices)
                    hosted.AddSubscription(host);

                return hosted;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Could not retrieve a list of hosted orders from welderia Server at {0}, port {1}. {2}", hostMachineName, ServiceMachinePort, e.Message), e);
                return new obdaLor.Model.HostService.welderiaSubscriptions();
            }
            finally
            {
                ICommunicationObject contractObject = contentService as ICommunicationObject;
                if (contractObject != null)
                {
                    if (contractObject.State == System.ServiceModel.CommunicationState.Opened)
                        contractObject.Close();
                    else if (contractObject.State == System.ServiceModel.CommunicationState.Faulted)
                        contractObject.Abort();
                }
            }
        }


        #endregion

        #region IContentViewService Members

        // IEquatable
        public bool Equals(NetworkContentDataSource other)
        {
            // Order number, host and user are ignored, so two sources for different orders with
            // the same service and region compare equal. other must not be null, since the first
            // comparison dereferences it.
            if (eService != other.eService)
                return false;

            if (ePriceRegion != other.ePriceRegion)
                return false;

            return true;
        }
        /// <summary>
        /// Connects and then disconnects right away. Connect tells a failure through its
        /// connection events and does not throw, so the host is pinged once more for the result.
        /// </summary>
        public bool PingHost()
        {
            try
            {
                Connect();
                // This second ping decides the result. Connect does not throw, and has already
                // logged its own error if it failed.
                _contentService.PingHost();
                return true;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Could not ping welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return false;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Returns the server's collection as it comes. Before login the result is a new, empty
        /// collection.
        /// </summary>
        public ExObservableCollection<obdaLor.Model.DataContract.KeywordSearchResult> FindKeyword(string keyword)
        {
            if (_userId == string.Empty)
                return new ExObservableCollection<obdaLor.Model.DataContract.KeywordSearchResult>();

            try
            {
                Connect();
                return _contentService.Find(OrderNum, keyword);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving results for a keyword search using  \"{0}\" from welderia Server at {1}, port {2}. {3}",
                    keyword, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new ExObservableCollection<obdaLor.Model.DataContract.KeywordSearchResult>();
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// The token is never checked, so the search runs to its end exactly like the overload
        /// above.
        /// </summary>
        public ExObservableCollection<obdaLor.Model.DataContract.KeywordSearchResult> FindKeyword(string keyword, System.Threading.CancellationToken cancellationToken)
        {
            return FindKeyword(keyword);
        }
        /// <summary>
        /// Each read of this property is a full server round trip, so a binding or a second read
        /// makes another call.
        /// </summary>
        public List<string> Index
        {
            get
            {
                if (_userId == string.Empty)
                    return new List<string>();

                try
                {
                    Connect();
                    return _contentService.Index(OrderNum);
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving content index from welderia Server at {0}, port {1}. {2}",
                        _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                    return new List<string>();
                }
                finally
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// indexLetter is passed through unchanged; the server decides what it matches.
        /// </summary>
        public List<string> IndexSubjectList(string indexLetter)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.IndexSubjectList(OrderNum, indexLetter);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving content titles for index \"{0}\" from welderia Server at {1}, port {2}. {3}",
                    indexLetter, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new List<string>();
            }
            finally
            {
                Disconnect();
            } 
        }
        /// <summary>
        /// Returns an empty array, not null, before login or on error.
        /// </summary>
        public byte[] PackageRawBytes(string page)
        {
            if (_userId == string.Empty)
                return new byte[] {};

            try
            {
                Connect();
                return _contentService.PackageRawBytes(OrderNum, page);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving package raw bytes for page {0} from welderia Server at {1}, port {2}. {3}",
                    page, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new byte[] { };
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Page is set, and DataSourceLoaded raised, only after the bytes became an xpsPage, so
        /// Page names the last page that actually loaded. No login, an empty package or any error
        /// returns null and leaves Page unchanged. Handlers of both notifications run before the
        /// finally block closes the channel.
        /// </summary>
        public System.Windows.Documents.IDocumentPaginatorSource xpsDocumentPaginatorSource(string page)
        {
            if (_userId == string.Empty)
                return null;

            try
            {
                Connect();

                byte[] bytes = _contentService.PackageRawBytes(OrderNum, page);
                // An empty package returns null without building an xpsPage. A null array throws
                // here and ends in the catch, which also returns null.
                if (bytes.Length <= 0)
                    return null;

                obdaLor.Model.Documents.xpsPage xpsPage = new obdaLor.Model.Documents.xpsPage(page, bytes);
                Page = page;
                RaiseDataSourceLoaded();
                return xpsPage.XpsDocumentPaginatorSource;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving xps document paginator source for page {0} from welderia Server at {1}, port {2}. {3}",
                    page, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return null;
            }
            finally
            {
                Disconnect();
            }
        } 
        /// <summary>
        /// Unlike xpsDocumentPaginatorSource, it neither sets Page nor raises DataSourceLoaded, so
        /// showing an archived page leaves Page on the current page.
        /// </summary>
        public System.Windows.Documents.IDocumentPaginatorSource xpsArchiveDocumentPaginatorSource(string page, string mailingNumber)
        {
            if (_userId == string.Empty)
                return null;

            try
            {
                Connect();

                byte[] bytes = _contentService.ArchivePackageRawBytes(OrderNum, page, mailingNumber);
                if (bytes.Length <= 0)
                    return null;

                obdaLor.Model.Documents.xpsPage xpsPage = new obdaLor.Model.Documents.xpsPage(page, bytes);
                return xpsPage.XpsDocumentPaginatorSource;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving Archive xps document paginator source for page {0}, mailing {1} from welderia Server at {2}, port {3}. {4}",
                    page, mailingNumber, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return null;
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// A server round trip on every read, like Index.
        /// </summary>
        public List<string> Sections
        {
            get
            {
                if (_userId == string.Empty)
                    return new List<string>();

                try
                {
                    Connect();
                    return _contentService.Sections(OrderNum);
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered retrieving sections list from welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                    return new List<string>();
                }
                finally
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// A server round trip on every read. The dictionary is the server's own, returned without
        /// change.
        /// </summary>
        public Dictionary<string, string> SectionIDs
        {
            get
            {
                if (_userId == string.Empty)
                    return new Dictionary<string, string>();

                try
                {
                    Connect();
                    return _contentService.SectionIDs(OrderNum);
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving section IDs from welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                    return new Dictionary<string, string>();
                }
                finally
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// Returns the server's dictionary for the section, or an empty one before login or on
        /// error.
        /// </summary>
        public Dictionary<string, string> SectionPages(string section)
        {
            if (_userId == string.Empty)
                return new Dictionary<string, string>();

            try
            {
                Connect();
                return _contentService.SectionPages(OrderNum, section);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving page list for section {0} from welderia Server at {1}, port {2}. {3}", 
                    section, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                
                return new Dictionary<string, string>();
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// PageExists relies on this list.
        /// </summary>
        public List<string> SectionPageList(string section)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.SectionPageList(OrderNum, section);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving a list page numbers for section {0} from welderia Server at {1}, port {2}. {3}",
                    section, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return new List<string>();
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// An empty string may mean not logged in, a failed call, or an empty answer from the
        /// server; callers cannot tell these apart.
        /// </summary>
        public string PageSection(string page)
        {
            if (_userId == string.Empty)
                return string.Empty;

            try
            {
                Connect();
                return _contentService.PageSection(OrderNum, page);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving section name for page {0} from welderia Server at {1}, port {2}. {3}",
                    page, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return string.Empty;
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// HasSectionAnnouncements calls this with the announcements section's name.
        /// </summary>
        public List<string> SectionSubjectList(string section)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.SectionSubjectList(OrderNum, section);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving section {0} page titles from welderia Server at {1}, port {2}. {3}",
                    section, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return new List<string>();
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Whether the announcements section holds an announcement for the section: a page
        /// titled with the section's name, whatever its case. False before login or on error.
        /// </summary>
        public bool HasSectionAnnouncements(string section)
        {
            return SectionSubjectList(obdaLor.Model.Documents.PageIndex.AnnouncementsSectionName).Contains(section, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Narrows to pages in the section whose title equals title, as the server judges it.
        /// </summary>
        public List<string> SectionSubjectPageList(string section, string title)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.SectionSubjectPageList(OrderNum, section, title);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving section {0} page numbers for {1} from welderia Server at {2}, port {3}. {4}",
                    section, title, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return new List<string>();
            }
            finally
            {
                Disconnect();
            } 
        }
        /// <summary>
        /// Unlike SectionSubjectPageList, this searches across all sections.
        /// </summary>
        public List<string> SubjectPageList(string subject)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.SubjectPageList(OrderNum, subject);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving page numbers for {0} page titles from welderia Server at {1}, port {2}. {3}",
                    subject, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return new List<string>();
            }
            finally
            {
                Disconnect();
            } 
        }
        /// <summary>
        /// Returns the sections in which the subject appears, or an empty list before login or on
        /// error.
        /// </summary>
        public List<string> SubjectSectionList(string subject)
        {
            if (_userId == string.Empty)
                return new List<string>();

            try
            {
                Connect();
                return _contentService.SubjectSectionList(OrderNum, subject);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving sections for {0} page titles from welderia Server at {1}, port {2}. {3}",
                    subject, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return new List<string>();
            }
            finally
            {
                Disconnect();
            } 
        }
        /// <summary>
        /// Returns the mailings of the current order, or an empty list before login or on error.
        /// </summary>
        public List<obdaLor.Model.DataContract.Mailing> MailingList()
        {
            if (_userId == string.Empty)
                return new List<obdaLor.Model.DataContract.Mailing>();

            try
            {
                Connect();
                return _contentService.MailingList(OrderNum);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving a list of mailings from welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new List<obdaLor.Model.DataContract.Mailing>();
            }
            finally
            {
                Disconnect();
            }
        }
        public List<obdaLor.Model.DataContract.MailingItem> PageMailingItems(string pageNumber)
        {
            if (_userId == string.Empty)
                return new List<obdaLor.Model.DataContract.MailingItem>();

            try
            {
                Connect();

                List<obdaLor.Model.DataContract.MailingItem> retVal = _contentService.PageMailingItems(OrderNum, pageNumber);
                // The language setting is read once, so every item of this answer gets the same
                // value. A null list from the server throws in the foreach and ends in the catch,
                // which returns an empty list.
                var lang = alveTra.Settings.General.Default.Language;
                foreach (var mailingItem in retVal)
                    mailingItem.eLanguage = lang;

                return retVal;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving mailing items for page {0} from welderia Server at {1}, port {2}. {3}",
                    pageNumber, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new List<obdaLor.Model.DataContract.MailingItem>();
            }
            finally
            {
                Disconnect();
            }
        }
        public List<obdaLor.Model.DataContract.MailingItem> MailingItems(string mailingNumber) 
        {
            if (_userId == string.Empty)
                return new List<obdaLor.Model.DataContract.MailingItem>();

            try
            {
                Connect();
                
                List<obdaLor.Model.DataContract.MailingItem> retVal = _contentService.MailingItems(OrderNum, mailingNumber);
                // Stamps each item with the current language setting, as PageMailingItems does.
                var lang = alveTra.Settings.General.Default.Language;
                foreach (var mailingItem in retVal)
                    mailingItem.eLanguage = lang;

                return retVal;
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when retrieving mailing items for mailing number {0} from welderia Server at {1}, port {2}. {3}", 
                    mailingNumber, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                return new List<obdaLor.Model.DataContract.MailingItem>();
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Stores the page's package in the data core's archive on the server. Nothing is sent
        /// before login; a failure is logged, not thrown.
        /// </summary>
        public void ImportArchivePage(string pageNumber, obdaLor.Model.Documents.xpsPage page)
        {
            if (_userId == string.Empty)
                return;

            try
            {
                Connect();
                // page.PackageBytes is read inside the try, so a null page is logged like a server
                // error rather than thrown.
                _contentService.ImportArchivePage(OrderNum, pageNumber, page.PackageBytes);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Errors encountered when importing archive page {0} to welderia Server at {1}, port {2}. {3}",
                    pageNumber, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
            }
            finally
            {
                Disconnect();
            }
        }
        #endregion

        #region IUserLoginService Members

        /// <summary>
        /// The UserId setter keeps this in step with the id. LoginUser and LogoutUser also set it
        /// directly.
        /// </summary>
        private bool _isUserLoggedIn;
        public bool IsUserLoggedIn
        {
            get { return _isUserLoggedIn; }
            set
            {
                if (_isUserLoggedIn != value)
                {
                    _isUserLoggedIn = value;
                    RaisePropertyChanged("IsUserLoggedIn");
                }
            }   
        }
        /// <summary>
        /// Sends the order number, user name and machine name; the server answers with the user id.
        /// Returns that id, or string.Empty on any failure.
        /// </summary>
        public string LoginUser()
        {
            try
            {
                Connect();
                UserId = _contentService.LoginUser(OrderNum, _userUserName, _userMachineName);
                // An empty id is sent into the catch below, so a refused login and a failed call
                // take the same path: logged, marked logged out, and answered with string.Empty.
                if (UserId == string.Empty)
                    throw new System.UnauthorizedAccessException("User ID returned from content server is empty.");

                IsUserLoggedIn = true;
                // UserCount has no setter. Raising its name makes bound views read it again, which
                // costs one more server call after this method's channel is closed.
                RaisePropertyChanged("UserCount");

                return UserId;
            }
            catch (Exception e)
            {
                IsUserLoggedIn = false;
                ReaderEventLog.Current.WriteReaderError(string.Format("Login error for {0} at {1} from welderia Server at {2}, port {3}. {4}",
                    _userUserName, _userMachineName, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return string.Empty;
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Without an id the user counts as already out, and the method returns true without a
        /// server call. Otherwise the server is first asked whether the id is still active; if it
        /// is not, the logout counts as done and true is returned.
        /// </summary>
        public bool LogoutUser()
        {
            if (_userId == string.Empty)
            {
                IsUserLoggedIn = false;
                return true;
            }
            try
            {
                Connect();
                if (PingUser()) // check for the user logged in one more time
                {
                    // PingUser's own finally block closed the channel, so a new one is opened for
                    // the logout call.
                    Connect();
                    // When the server refuses, false is returned and the local state is left
                    // unchanged, so a later LogoutUser tries again.
                    if (_contentService.LogoutUser(OrderNum, _userId, _userUserName, _userMachineName))
                    {
                        UserId = string.Empty;
                        IsUserLoggedIn = false;
                        RaisePropertyChanged("UserCount");
                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // On an exception the local login state is cleared anyway, but false tells the
                // caller the server was not told.
                UserId = string.Empty;
                IsUserLoggedIn = false;
                ReaderEventLog.Current.WriteReaderError(string.Format("Logout error for {0} at {1} from welderia Server at {2}, port {3}. {4}",
                    _userUserName, _userMachineName, _contentServiceMachineName, ServiceMachinePort, e.Message), e);

                return false;
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Returns false before login and on any error. The contract takes the machine name before
        /// the user name here, the reverse of LoginUser and LogoutUser.
        /// </summary>
        public bool PingUser()
        {
            if (_userId == string.Empty)
                return false;

            try
            {
                Connect();
                return _contentService.PingUser(_userMachineName, _userUserName, OrderNum, _userId);
            }
            catch (Exception e)
            {
                ReaderEventLog.Current.WriteReaderError(string.Format("Ping error for {0} at {1} to welderia Server at {2}, port {3}. {4}", 
                    _userUserName, _userMachineName, _contentServiceMachineName, ServiceMachinePort, e.Message), e);
            }
            finally
            {
                Disconnect();
            }
            // Reached only after the catch has logged an error.
            return false;
        }

        /// <summary>
        /// Needs no login. When the server cannot be asked, the answer is true, so an unknown count
        /// is treated as full. A full server is logged as a warning.
        /// </summary>
        public bool IsAtMaxUsers 
        { 
            get 
            {
                try
                {
                    Connect();
                    if (_contentService.IsAtMaxUsers(OrderNum))
                    {
                        ReaderEventLog.Current.WriteReaderWarning(string.Format("At max users for {0} at {1} on welderia Server at {2}, port {3}.", 
                            _userUserName, _userMachineName, _contentServiceMachineName, ServiceMachinePort));
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Could not determine if max number of connections was surpassed on welderia Server at {0}, port {1}.", _contentServiceMachineName, ServiceMachinePort), e);
                    return true;
                }
                finally
                {
                    Disconnect();
                }
            } 
        }
        /// <summary>
        /// Needs no login. -1 marks a failed call, so it is not confused with zero users.
        /// </summary>
        public int UserCount
        {
            get
            {
                try
                {
                    Connect();
                    return _contentService.UserCount(OrderNum);
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Error retrieving user count for welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                    return -1;
                }
                finally
                {
                    Disconnect();
                } 
            }
        }
        /// <summary>
        /// -1 marks a failed call, as in UserCount.
        /// </summary>
        public int MaxUsers
        {
            get
            {
                try
                {
                    Connect();
                    return _contentService.MaxUsers(OrderNum);
                }
                catch (Exception e)
                {
                    ReaderEventLog.Current.WriteReaderError(string.Format("Error retrieving max users for welderia Server at {0}, port {1}. {2}", _contentServiceMachineName, ServiceMachinePort, e.Message), e);
                    return -1;
                }
                finally
                {
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// Sent at login, logout and ping. Changing it after login makes logout send a different
        /// machine name than login did.
        /// </summary>
        public string UserMachine
        {
            get { return _userMachineName; }
            set
            {
                if (_userMachineName != value)
                {
                    _userMachineName = value;
                    RaisePropertyChanged("UserMachine");
                }
            }
        }
        public string UserName 
        {
            get { return _userUserName; }
            set
            {
                if (_userUserName != value)
                {
                    _userUserName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }
        /// <summary>
        /// Setting a non-empty id sets IsUserLoggedIn to true, and setting string.Empty sets it to
        /// false. Both property changes are raised.
        /// </summary>
        public string UserId
        {
            get { return _userId; }
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    RaisePropertyChanged("UserId");

                    if (_userId != string.Empty)
                        IsUserLoggedIn = true;
                    else
                        IsUserLoggedIn = false;
                }
            }
        }
        #endregion

        #region IDocumentSourceInfo Members
        
        #region For Binding

        /// <summary>
        /// Builds a new BitmapImage on every read, from "/Images/" followed by the enum's image
        /// name; an image name of "x.png" gives "/Images/x.png". Service.Unknown gives null.
        /// </summary>
        public BitmapImage ServiceImage
        {
            get
            {
                if (eService == Service.Unknown)
                    return null;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("/Images/" + eService.ImageName(), UriKind.RelativeOrAbsolute);
                image.EndInit();

                return image;
            }
        }
        public string ServiceDescription
        {
            get
            {
                return eService.Description();
            }
        }
        public string RegionDescription
        {
            get
            {
                return ePriceRegion.Description();
            }
        }
        /// <summary>
        /// The host machine name given to the constructor.
        /// </summary>
        public string OriginDescription
        {
            get
            {
                return _contentServiceMachineName;
            }
        }
        /// <summary>
        /// Always true for this source.
        /// </summary>
        public bool IsNetworkSource
        {
            get { return true; }
        }

        #endregion

        #endregion

        #region Page and Status

        /// <summary>
        /// Raised when the source has loaded the document of a page.
        /// </summary>
        public event EventHandler DataSourceLoaded;
        /// <summary>
        /// Raised only by xpsDocumentPaginatorSource, after Page has been set.
        /// </summary>
        void RaiseDataSourceLoaded()
        {
            EventHandler handler = DataSourceLoaded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private string _Page = string.Empty;
        /// <summary>
        /// The page the source shows: the last one whose document it loaded.
        /// </summary>
        public string Page
        {
            get { return _Page; }
            set
            {
                if (_Page != value)
                {
                    _Page = value;
                    RaisePropertyChanged("Page");
                }
            }
        }

        /// <summary>
        /// Whether the section lists the page.
        /// </summary>
        public bool PageExists(string section, string page)
        {
            // One server round trip. The match is exact and case-sensitive through List.Contains.
            // The answer is false before login or on error, because the list is then empty.
            return SectionPageList(section).Contains(page);
        }

        private bool _IsUpdaterVisible;
        /// <summary>
        /// Whether the source shows that it fetches a price update page.
        /// </summary>
        public bool IsUpdaterVisible
        {
            get { return _IsUpdaterVisible; }
            set
            {
                if (_IsUpdaterVisible != value)
                {
                    _IsUpdaterVisible = value;
                    RaisePropertyChanged("IsUpdaterVisible");
                }
            }
        }

        /// <summary>
        /// The text printed ahead of the source's pages: its service and price region.
        /// </summary>
        public string PrintPreFixText
        {
            // The two descriptions joined by one space; descriptions "A" and "B" give "A B".
            get { return string.Format("{0} {1}", ServiceDescription, RegionDescription); }
        }

        /// <summary>
        /// Readonly, so bindings to StatusBar always see the same object. Saving and restoring copy
        /// values in and out of it rather than replacing it.
        /// </summary>
        private readonly PricebookStatusBar _StatusBar = new PricebookStatusBar();
        public PricebookStatusBar StatusBar
        {
            get { return _StatusBar; }
        }

        /// <summary>
        /// Null until SaveStatus runs.
        /// </summary>
        private PricebookStatusBar _savedStatus;
        /// <summary>
        /// Keeps the status shown, for RestoreStatus to bring back after a load shows its own.
        /// </summary>
        public void SaveStatus()
        {
            // The snapshot is a separate object, so later assignments to _StatusBar's members do
            // not reach it.
            _savedStatus = new PricebookStatusBar() { Status = _StatusBar.Status, Message = _StatusBar.Message, StatusBarElement = _StatusBar.StatusBarElement };
        }

        public void RestoreStatus()
        {
            // Without an earlier SaveStatus, nothing is restored. The snapshot is kept afterwards,
            // so calling again restores the same values again.
            if (_savedStatus == null)
                return;

            // Status and message go through SetStatus together; the element is then assigned on
            // its own.
            _StatusBar.SetStatus(_savedStatus.Status, _savedStatus.Message);
            _StatusBar.StatusBarElement = _savedStatus.StatusBarElement;
        }

        #endregion
    }
}
