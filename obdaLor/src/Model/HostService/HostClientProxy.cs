using obdaLor.Models;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A client of a machine's document services for setting the machine up as a content
    /// machine; the channel it opens stays open until CloseProxyConnection.
    /// </summary>
    public class HostClientProxy
    {
        private IDocumentServicesContract _channel;

        /// <summary>
        /// The publisher through which InstallEndpoint tells the Readers of each data core the
        /// machine then serves.
        /// </summary>
        public DocumentServicesNotificationsService Notifier { get; set; }

        private HostClientProxy()
        {
        }

        /// <summary>
        /// A proxy for the named machine's document services; null when no machine is named.
        /// </summary>
        public static HostClientProxy GetConfiguredClientProxy(string machineName)
        {
            if (string.IsNullOrEmpty(machineName))
                return null;

            return new HostClientProxy();
        }

        /// <summary>
        /// Makes the machine serve the data cores installed under its data core folder (made
        /// when missing); with refreshDataCores it reads those already open again, then tells the
        /// Readers of each through Notifier. Throws when the machine cannot be reached.
        /// </summary>
        public void InstallEndpoint(string machineName, bool refreshDataCores)
        {
            CloseProxyConnection();
            _channel = HostServiceFactory.TcpDocumentServiceClient(machineName, welderiaEndpoint.WindowsServiceDocumentServicesPort);
            _channel.InstallEndpoint(refreshDataCores);
            foreach (SubscriptionContract subscription in _channel.Subscriptions())
            {
                Notifier.PublishDataCoreLoaded(subscription.RootPath, subscription.OrderNumber.ToString(), true, null);
            }
        }

        public void CloseProxyConnection()
        {
            welderiaEndpoint.CloseChannel(_channel);
            _channel = null;
        }
    }
}
