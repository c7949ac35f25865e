using System;
using System.ServiceModel;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// Publishes the notices of this machine to its notifications service (see
    /// HostServiceCallbackFactory), which hands them to every subscriber. A notice that cannot
    /// reach the service is lost, and the next one opens a new channel.
    /// </summary>
    public class DocumentServicesNotificationsService
    {
        private readonly object _sending = new object();
        private readonly string _address;
        private ChannelFactory<IDocumentServicesNotificationsPublisherContract> _channelFactory;
        private IDocumentServicesNotificationsPublisherContract _channel;

        public DocumentServicesNotificationsService()
        {
            _address = HostServiceCallbackFactory.NetTcpServiceAddress("localhost");
        }

        /// <summary>
        /// Sends the notice on the open channel, or on a new one when it has gone. Each channel
        /// has a factory of its own: Mono makes no channel again from a factory whose channel was
        /// aborted.
        /// </summary>
        private void Publish(Action<IDocumentServicesNotificationsPublisherContract> notice)
        {
            lock (_sending)
            {
                try
                {
                    // Made inside the try: Mono's factory already connects.
                    if (_channel == null)
                    {
                        _channelFactory = new ChannelFactory<IDocumentServicesNotificationsPublisherContract>(HostServiceCallbackFactory.NetTcpServiceBinding, _address);
                        _channel = _channelFactory.CreateChannel();
                    }
                    notice(_channel);
                }
                catch (Exception ex) when (HostServiceCallbackFactory.IsChannelGone(ex))
                {
                    _channelFactory.Abort();
                    _channel = null;
                }
            }
        }

        /// <summary>
        /// The error's messages alone: the service and its subscribers know no exception type
        /// but Exception itself.
        /// </summary>
        private static Exception Plain(Exception error)
        {
            return (error == null) ? null : new Exception(error.Message, Plain(error.InnerException));
        }

        /// <summary>
        /// Drops the subscribers of this machine, so that what it publishes next reaches only the
        /// other machines.
        /// </summary>
        public void Unsubscribe()
        {
            Publish(c => c.UnsubscribeMachine(NetworkBrowser.FullComputerName()));
        }

        #region Price update

        public void PublishCheckedPriceUpdateAvailable(string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error)
        {
            Publish(c => c.CheckedPriceUpdateAvailable(machineName, orderNumber, mailingNumber, mailingDate, documentCount, Plain(error)));
        }

        public void PublishPriceUpdateProgress(string machineName, string orderNumber, int counter, int count, string page, string message, Exception error)
        {
            Publish(c => c.PriceUpdateProgress(machineName, orderNumber, counter, count, page, message, Plain(error)));
        }

        public void PublishPriceUpdateAborted(string machineName, string orderNumber, int counter, int count, string message)
        {
            Publish(c => c.PriceUpdateAborted(machineName, orderNumber, counter, count, message));
        }

        public void PublishPriceUpdateCompleted(string machineName, string orderNumber, int counter, int count, string message)
        {
            Publish(c => c.PriceUpdateCompleted(machineName, orderNumber, counter, count, message));
        }

        #endregion

        #region Data cores

        public void PublishDataCoreInstalled(string machineName, string rootPath, string orderNumber, bool result, Exception error)
        {
            Publish(c => c.DataCoreInstalled(machineName, rootPath, orderNumber, result, Plain(error)));
        }

        /// <summary>
        /// A data core loaded on this machine refreshes its order at the subscribers; a failed
        /// load changes no order, and is not published.
        /// </summary>
        public void PublishDataCoreLoaded(string rootPath, string orderNumber, bool result, Exception error)
        {
            if (result)
                Publish(c => c.OnServiceOrderRefreshed(NetworkBrowser.FullComputerName(), orderNumber));
        }

        public void PublishMachineIDRegistered(string machineName, string orderNumber, string machineID, bool result, Exception error)
        {
            Publish(c => c.MachineIDRegistered(machineName, orderNumber, machineID, result, Plain(error)));
        }

        #endregion

        #region Machine

        public void PublishConnectionPing(string machineName, DateTime time)
        {
            Publish(c => c.ConnectionPing(machineName, time));
        }

        public void PublishAttachedDevicesChanged()
        {
            Publish(c => c.AttachedDevicesChanged());
        }

        public void PublishEndpointShutdown(string endpointName, Uri endpointUri)
        {
            Publish(c => c.EndpointShutdown(endpointName, endpointUri));
        }

        /// <summary>
        /// The outcome of one connection test the machine ran (see
        /// DocumentServices.RequestCheckRemoteConnections), with the message its subscribers show.
        /// </summary>
        public void PublishRemoteConnectionsTestCompleted(string machineName, bool passed, string message)
        {
            Publish(c => c.RemoteConnectionsTestCompleted(machineName, passed, message));
        }

        #endregion

        #region Users

        public void PublishUserLogin(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
        {
            Publish(c => c.UserLogin(iService, iPriceRegion, orderNumber, userName, machineName, time));
        }

        public void PublishUserLogout(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
        {
            Publish(c => c.UserLogout(iService, iPriceRegion, orderNumber, userName, machineName, time));
        }

        #endregion
    }
}
