using System;
using System.ServiceModel;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A window's subscription to the notifications of a content machine: the notices come to
    /// the callback instance of its InstanceContext, which implements
    /// IDocumentServicesNotificationsSubscriberContract.
    /// </summary>
    public class TcpNotificationClient
    {
        private readonly DuplexChannelFactory<IDocumentServicesNotificationsContract> _channelFactory;
        private IDocumentServicesNotificationsContract _channel;

        public TcpNotificationClient(InstanceContext callbackInstance, string machineName)
        {
            _channelFactory = new DuplexChannelFactory<IDocumentServicesNotificationsContract>(callbackInstance,
                HostServiceCallbackFactory.NetTcpServiceBinding, HostServiceCallbackFactory.NetTcpServiceAddress(machineName));
        }

        public void Open()
        {
            _channel = _channelFactory.CreateChannel();
            ((ICommunicationObject)_channel).Open();
        }

        /// <summary>
        /// Subscribes under this machine's name.
        /// </summary>
        public void Subscribe()
        {
            _channel.Subscribe(NetworkBrowser.FullComputerName());
        }

        /// <summary>
        /// Ends the subscription and lets the channel go. Nothing is pending on the channel once
        /// Unsubscribe has answered, so it is aborted rather than closed (Mono's duplex channels
        /// wait out their close timeout); a host that has gone ends the subscription too.
        /// </summary>
        public void Unsubscribe()
        {
            if (_channel == null)
                return;
            try
            {
                _channel.Unsubscribe();
            }
            catch (Exception ex) when (HostServiceCallbackFactory.IsChannelGone(ex))
            {
            }
            finally
            {
                ((ICommunicationObject)_channel).Abort();
            }
        }
    }
}
