/*
 * Declares the net.tcp operations of a machine's document services. HostServiceFactory hosts these
 * over DocumentServices, and TcpDocumentServiceClient makes clients for them with the same
 * binding. A caller such as HostClientProxy opens a channel to a named machine, calls
 * InstallEndpoint and then Subscriptions to learn which orders it serves. Each content, price
 * update and user operation takes an order number that picks the pricebook. Every argument and
 * reply travels as one buffered message within the binding's 64 MB limits.
 */
using System.Collections.Generic;
using System.ServiceModel;
using obdaLor.Model.Common;
using obdaLor.Model.DataContract;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The document services a content machine offers: the pricebooks of the subscription orders
    /// it hosts, each reached by its order number, and the seats of their users.
    /// </summary>
    [ServiceContract]
    public interface IDocumentServicesContract
    {
        [OperationContract]
        bool PingHost();

        /// <summary>
        /// HostClientProxy calls this right after InstallEndpoint and publishes a loaded notice for
        /// each returned subscription's RootPath and OrderNumber.
        /// </summary>
        [OperationContract]
        List<SubscriptionContract> Subscriptions();

        [OperationContract]
        void InstallEndpoint(bool refreshDataCores);

        [OperationContract]
        void RequestCheckRemoteConnections(string machineName);

        [OperationContract]
        List<DriveInfoContract> LocalDrives();

        [OperationContract]
        void InstallOrder(string rootPath, int orderNum, string fromMachine, string machineID, string license);

        #region Content

        [OperationContract]
        ExObservableCollection<KeywordSearchResult> Find(int orderNum, string keyword);

        [OperationContract]
        List<string> Index(int orderNum);

        [OperationContract]
        List<string> IndexSubjectList(int orderNum, string indexLetter);

        /// <summary>
        /// A page package comes back whole as raw bytes in one reply, so a package larger than the
        /// binding's 64 MB MaxReceivedMessageSize cannot be returned.
        /// </summary>
        [OperationContract]
        byte[] PackageRawBytes(int orderNum, string page);

        [OperationContract]
        byte[] ArchivePackageRawBytes(int orderNum, string page, string mailingNumber);

        /// <summary>
        /// This sends a package the other way, so the same 64 MB message limit bounds packageBytes.
        /// </summary>
        [OperationContract]
        void ImportArchivePage(int orderNum, string page, byte[] packageBytes);

        [OperationContract]
        List<string> Sections(int orderNum);

        [OperationContract]
        Dictionary<string, string> SectionIDs(int orderNum);

        [OperationContract]
        Dictionary<string, string> SectionPages(int orderNum, string section);

        [OperationContract]
        List<string> SectionPageList(int orderNum, string section);

        [OperationContract]
        string PageSection(int orderNum, string page);

        [OperationContract]
        List<string> SectionSubjectList(int orderNum, string section);

        [OperationContract]
        List<string> SectionSubjectPageList(int orderNum, string section, string title);

        [OperationContract]
        List<string> SubjectPageList(int orderNum, string subject);

        [OperationContract]
        List<string> SubjectSectionList(int orderNum, string subject);

        [OperationContract]
        List<Mailing> MailingList(int orderNum);

        [OperationContract]
        List<MailingItem> PageMailingItems(int orderNum, string pageNumber);

        [OperationContract]
        List<MailingItem> MailingItems(int orderNum, string mailingNumber);

        #endregion

        #region Price updates

        /// <summary>
        /// The price update operations return nothing about their outcome; the subscriber
        /// contract's CheckedPriceUpdateAvailable, PriceUpdateProgress, PriceUpdateAborted and
        /// PriceUpdateCompleted notices carry a machine name and the order number as a string.
        /// </summary>
        [OperationContract]
        void CheckPriceUpdateAvailable(int orderNum, string machineName);

        [OperationContract]
        void RunPriceUpdate(int orderNum, string machineName);

        [OperationContract]
        void CancelPriceUpdate(int orderNum);

        [OperationContract]
        List<ChecklistPage> PriceUpdatePendingPages(int orderNum);

        [OperationContract]
        byte[] UpdatePagePackageBytes(int orderNum, string section, string page);

        #endregion

        #region Users

        /// <summary>
        /// Argument order differs across these operations: PingUser puts machineName and userName
        /// before orderNum, while LoginUser and LogoutUser put orderNum first, so positional calls
        /// must follow each signature.
        /// </summary>
        [OperationContract]
        string LoginUser(int orderNum, string userName, string machineName);

        [OperationContract]
        bool LogoutUser(int orderNum, string userId, string userName, string machineName);

        [OperationContract]
        bool PingUser(string machineName, string userName, int orderNum, string userId);

        [OperationContract]
        bool IsAtMaxUsers(int orderNum);

        [OperationContract]
        int UserCount(int orderNum);

        [OperationContract]
        int MaxUsers(int orderNum);

        #endregion
    }
}
