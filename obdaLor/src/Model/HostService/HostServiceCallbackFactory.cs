using System;
using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// Hosts the notifications service of this machine on net.tcp beside its document services,
    /// and gives the address and binding its subscribers and publishers use: both reach it at
    /// one address (Mono opens one listener an address) with one binding.
    /// </summary>
    public static class HostServiceCallbackFactory
    {
        public const string serviceEndpointName = "documentservicesnotifications";

        private static int _tcpServiceHostPort = 9502;

        /// <summary>
        /// The port the notifications service listens on.
        /// </summary>
        public static int TcpServiceHostPort
        {
            get { return _tcpServiceHostPort; }
            set { _tcpServiceHostPort = value; }
        }

        /// <summary>
        /// The host of this machine's notifications service; null until StartHost.
        /// </summary>
        public static ServiceHost Host { get; private set; }

        /// <summary>
        /// The document services' binding, except that a channel stays open however long no
        /// notice travels on it.
        /// </summary>
        public static NetTcpBinding NetTcpServiceBinding
        {
            get
            {
                NetTcpBinding netTcpBinding = HostServiceFactory.NetTcpServiceBinding;
                netTcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                return netTcpBinding;
            }
        }

        public static string NetTcpServiceAddress(string machineName)
        {
            return String.Format("net.tcp://{0}:{1}/{2}", machineName, TcpServiceHostPort, serviceEndpointName);
        }

        /// <summary>
        /// True for the errors of a channel whose other end has gone (Mono tells a socket shut down
        /// or refused under a channel as the socket's own error).
        /// </summary>
        internal static bool IsChannelGone(Exception ex)
        {
            return ex is CommunicationException || ex is TimeoutException || ex is ObjectDisposedException || ex is System.IO.IOException || ex is System.Net.Sockets.SocketException;
        }

        /// <summary>
        /// Opens the notifications service on TcpServiceHostPort, unless it is open already; a
        /// port in use throws.
        /// </summary>
        public static void StartHost()
        {
            if (Host != null && Host.State == CommunicationState.Opened)
                return;

            ServiceHost host = new ServiceHost(new DocumentServicesNotifications());
            NetTcpBinding binding = NetTcpServiceBinding;
            host.AddServiceEndpoint(typeof(IDocumentServicesNotificationsContract), binding, NetTcpServiceAddress("localhost"));
            host.AddServiceEndpoint(typeof(IDocumentServicesNotificationsPublisherContract), binding, NetTcpServiceAddress("localhost"));
            host.Open();
            Host = host;
        }
    }
}
