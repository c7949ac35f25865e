/*
 * Declares the one-way notices a machine's notifications service sends back on each subscriber's
 * duplex channel. IDocumentServicesNotificationsContract names this interface as its callback
 * contract, and the object in TcpNotificationClient's InstanceContext receives the notices.
 * IDocumentServicesNotificationsPublisherContract inherits every operation, so a publisher sends
 * the service the same notice it passes on. Most notices carry the sending machine's name, and
 * where an order is concerned, its order number as a string.
 */
using System;
using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The notices a content machine's notifications service hands to each subscribed window.
    /// Every notice is one-way: the service never waits for a window to handle it.
    /// </summary>
    [ServiceContract]
    public interface IDocumentServicesNotificationsSubscriberContract
    {
        #region Price update

        [OperationContract(IsOneWay = true)]
        void CheckedPriceUpdateAvailable(string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error);

        [OperationContract(IsOneWay = true)]
        void PriceUpdateProgress(string machineName, string orderNumber, int counter, int count, string page, string message, Exception error);

        [OperationContract(IsOneWay = true)]
        void PriceUpdateAborted(string machineName, string orderNumber, int counter, int count, string message);

        [OperationContract(IsOneWay = true)]
        void PriceUpdateCompleted(string machineName, string orderNumber, int counter, int count, string message);

        #endregion

        #region Data cores

        /// <summary>
        /// The error argument lets a failure reach the window as data, because a one-way call can
        /// send no fault back to its caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DataCoreInstalled(string machineName, string rootPath, string orderNumber, bool result, Exception error);

        [OperationContract(IsOneWay = true)]
        void MachineIDRegistered(string machineName, string orderNumber, string machineID, bool result, Exception error);

        [OperationContract(IsOneWay = true)]
        void OnServiceOrderRefreshed(string machineName, string orderNumber);

        #endregion

        #region Machine

        [OperationContract(IsOneWay = true)]
        void ConnectionPing(string machineName, DateTime time);

        [OperationContract(IsOneWay = true)]
        void AttachedDevicesChanged();

        [OperationContract(IsOneWay = true)]
        void EndpointShutdown(string endpointName, Uri endpointUri);

        [OperationContract(IsOneWay = true)]
        void RemoteConnectionsTestCompleted(string machineName, bool passed, string message);

        [OperationContract(IsOneWay = true)]
        void WindowsServiceUpgradeAvailable(string machineName, string version, string path);

        #endregion

        #region Users

        /// <summary>
        /// Unlike the other notices, these take the order number as an int, alongside iService and
        /// iPriceRegion, so a subscriber that compares them with the string order numbers of other
        /// notices must convert.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UserLogin(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time);

        [OperationContract(IsOneWay = true)]
        void UserLogout(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time);

        #endregion
    }
}
