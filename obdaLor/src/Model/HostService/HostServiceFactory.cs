using System;
using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// Hosts the document services of this machine on net.tcp, and makes clients of any
    /// machine's document services.
    /// </summary>
    public static class HostServiceFactory
    {
        public const string serviceEndpointName = "documentservices";

        private static int _tcpServiceHostPort = 9500;

        /// <summary>
        /// The port the document services listen on.
        /// </summary>
        public static int TcpServiceHostPort
        {
            get { return _tcpServiceHostPort; }
            set { _tcpServiceHostPort = value; }
        }

        public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The host of this machine's document services; null until StartHost.
        /// </summary>
        public static ServiceHost Host { get; private set; }

        public static NetTcpBinding NetTcpServiceBinding
        {
            get
            {
                NetTcpBinding netTcpBinding = new NetTcpBinding();
                netTcpBinding.PortSharingEnabled = false;
                netTcpBinding.Security.Mode = SecurityMode.None;
                netTcpBinding.TransferMode = TransferMode.Buffered;
                netTcpBinding.CloseTimeout = DefaultTimeout;
                netTcpBinding.OpenTimeout = DefaultTimeout;
                netTcpBinding.ReceiveTimeout = DefaultTimeout;
                netTcpBinding.SendTimeout = DefaultTimeout;
                // Page packages and search results travel whole, so the limits leave room for
                // large pages.
                netTcpBinding.MaxReceivedMessageSize = 64 * 1024 * 1024;
                netTcpBinding.MaxBufferSize = (int)netTcpBinding.MaxReceivedMessageSize;
                netTcpBinding.ReaderQuotas.MaxArrayLength = (int)netTcpBinding.MaxReceivedMessageSize;
                netTcpBinding.ReaderQuotas.MaxStringContentLength = (int)netTcpBinding.MaxReceivedMessageSize;
                return netTcpBinding;
            }
        }

        public static string NetTcpServiceAddress(string machineName, int port)
        {
            return String.Format("net.tcp://{0}:{1}/{2}", machineName, port, serviceEndpointName);
        }

        /// <summary>
        /// Opens the document services on TcpServiceHostPort, unless they are open already.
        /// Returns true when they are open; a port in use throws.
        /// </summary>
        public static bool StartHost()
        {
            if (Host != null && Host.State == CommunicationState.Opened)
                return true;

            ServiceHost host = new ServiceHost(typeof(DocumentServices));
            host.AddServiceEndpoint(typeof(IDocumentServicesContract), NetTcpServiceBinding, NetTcpServiceAddress("localhost", TcpServiceHostPort));
            host.Open();
            Host = host;
            return true;
        }

        public static IDocumentServicesContract TcpDocumentServiceClient(string machineName, int port)
        {
            ChannelFactory<IDocumentServicesContract> channelFactory = new ChannelFactory<IDocumentServicesContract>
                (NetTcpServiceBinding, NetTcpServiceAddress(machineName, port));
            return channelFactory.CreateChannel();
        }
    }
}
