/*
 * Builds client-side WCF access to the settings contract by formatting net.tcp or https addresses
 * from a machine name and an optional port, supplying matching bindings that share one timeout and
 * message-size limit, and wrapping them in channel factories that produce contract proxies. The
 * port, transport and timeout values are static and process-wide. The client helpers take the port
 * from their caller rather than reading TcpServiceHostPort or ServiceHostTransport. A port of 0
 * means no port is written, so the scheme's default port applies.
 */
using System;
using System.ServiceModel;

namespace telroLor
{
    public class ServiceSettingsHostCore
    {
        public const string serviceEndpointName = "telrolorsettings";
        /// <summary>
        /// Static default that a setter changes for every later reader in the process; the address
        /// and client methods here take their port as an argument instead.
        /// </summary>
        static int _tcpServiceHostPort = 9501;
        public static int TcpServiceHostPort
        {
            get { return ServiceSettingsHostCore._tcpServiceHostPort; }
            set { ServiceSettingsHostCore._tcpServiceHostPort = value; }
        }
        static int _httpServiceHostPort = 80;
        public static int HttpServiceHostPort
        {
            get { return ServiceSettingsHostCore._httpServiceHostPort; }
            set { ServiceSettingsHostCore._httpServiceHostPort = value; }
        }
        /// <summary>
        /// Read each time a binding is built, so a change affects only bindings created afterwards,
        /// and it applies to open, close, send and receive alike.
        /// </summary>
        public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

        static HostTransport _serviceHostTransport = HostTransport.Tcp;
        public static HostTransport ServiceHostTransport
        {
            get { return ServiceSettingsHostCore._serviceHostTransport; }
            set { ServiceSettingsHostCore._serviceHostTransport = value; }
        }

        /// <summary>
        /// Empty sits beside Tcp and Http, but nothing in this class branches on the transport
        /// value.
        /// </summary>
        public enum HostTransport { Empty, Tcp, Http }

        public static string NetTcpServiceAddress(string machineName)
        {
            string serviceAddress = String.Format
              ("net.tcp://{0}/{1}", machineName, serviceEndpointName);
            return serviceAddress;
        }

        public static string NetHttpServiceAddress(string machineName)
        {
            // Builds an https address, which matches the Transport security mode set on the HTTP
            // binding.
            string serviceAddress = String.Format
              ("https://{0}/{1}", machineName, serviceEndpointName);
            return serviceAddress;
        }

        public static string NetTcpServiceAddress(string machineName, int port)
        {
            if (port == 0)
                return NetTcpServiceAddress(machineName);

            string serviceAddress = String.Format
              ("net.tcp://{0}:{1}/{2}", machineName, port, serviceEndpointName);
            return serviceAddress;
        }

        public static string NetHttpServiceAddress(string machineName, int port)
        {
            if (port == 0)
                return NetHttpServiceAddress(machineName);

            string serviceAddress = String.Format
              ("https://{0}:{1}/{2}", machineName, port, serviceEndpointName);
            return serviceAddress;
        }

        public static NetTcpBinding NetTcpServiceBinding
        {
            get
            {
                // A new binding is built on every get, so a caller can adjust the one it receives
                // without changing later ones.
                NetTcpBinding netTcpBinding = new NetTcpBinding();
                netTcpBinding.PortSharingEnabled = false;
                // Transport security protects each message at the connection level, so the host
                // has to use the same mode or the channel will not open.
                netTcpBinding.Security.Mode = SecurityMode.Transport;
                netTcpBinding.TransferMode = TransferMode.Buffered;
                netTcpBinding.CloseTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netTcpBinding.OpenTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netTcpBinding.ReceiveTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netTcpBinding.SendTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netTcpBinding.MaxReceivedMessageSize = 512000;
                // Sets the array quota to the same 512000-byte cap as the whole message, so one
                // array may fill an entire message; the value fits in an int, so the cast loses
                // nothing.
                netTcpBinding.ReaderQuotas.MaxArrayLength = (int)(netTcpBinding.MaxReceivedMessageSize);

                return netTcpBinding;
            }
        }

        public static BasicHttpBinding NetHttpServiceBinding
        {
            get
            {
                BasicHttpBinding netHttpBinding = new BasicHttpBinding();
                netHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                // Clients authenticate with Windows credentials over the https transport.
                netHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                netHttpBinding.TransferMode = TransferMode.Buffered;
                netHttpBinding.CloseTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netHttpBinding.OpenTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netHttpBinding.ReceiveTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netHttpBinding.SendTimeout = ServiceSettingsHostCore.DefaultTimeout;
                netHttpBinding.MaxReceivedMessageSize = 512000;
                netHttpBinding.ReaderQuotas.MaxArrayLength = (int)(netHttpBinding.MaxReceivedMessageSize);

                return netHttpBinding;
            }
        }

        public static ChannelFactory<IServicesSettingsContract> NetTcpServiceChannelFactory(string hostMachineName)
        {
            // No host-name check is made, so the name goes straight into the address text.
            ChannelFactory<IServicesSettingsContract> channelFactory = new ChannelFactory<IServicesSettingsContract>
              (NetTcpServiceBinding, NetTcpServiceAddress(hostMachineName));
            return channelFactory;
        }

        public static ChannelFactory<IServicesSettingsContract> NetTcpServiceChannelFactory(string hostMachineName, int port)
        {
            // Returns null for a null or empty host name, so callers must test the result before
            // creating a channel.
            if (String.IsNullOrEmpty(hostMachineName))
                return null;

            ChannelFactory<IServicesSettingsContract> channelFactory = new ChannelFactory<IServicesSettingsContract>
              (NetTcpServiceBinding, NetTcpServiceAddress(hostMachineName, port));
            return channelFactory;
        }

        public static ChannelFactory<IServicesSettingsContract> NetHttpServiceChannelFactory(string hostMachineName)
        {
            ChannelFactory<IServicesSettingsContract> channelFactory = new ChannelFactory<IServicesSettingsContract>
              (NetHttpServiceBinding, NetHttpServiceAddress(hostMachineName));
            return channelFactory;
        }

        public static ChannelFactory<IServicesSettingsContract> NetHttpServiceChannelFactory(string hostMachineName, int port)
        {
            if (String.IsNullOrEmpty(hostMachineName))
                return null;

            ChannelFactory<IServicesSettingsContract> channelFactory = new ChannelFactory<IServicesSettingsContract>
              (NetHttpServiceBinding, NetHttpServiceAddress(hostMachineName, port));
            return channelFactory;
        }

        public static IServicesSettingsContract TcpClient(string hostMachineName)
        {
            // The factory is not kept; each call builds a fresh binding, a fresh factory and one
            // channel.
            return NetTcpServiceChannelFactory(hostMachineName).CreateChannel();
        }

        public static IServicesSettingsContract TcpClient(string hostMachineName, int port)
        {
            // Only an exact empty string is stopped here, and it returns null instead of a proxy.
            if (hostMachineName == String.Empty)
                return null;

            // Port 0 uses the address without a port, which is the same address the port overload
            // would build for 0.
            if (port == 0)
            {
                return NetTcpServiceChannelFactory(hostMachineName).CreateChannel();
            }

            return NetTcpServiceChannelFactory(hostMachineName, port).CreateChannel();
        }

        public static IServicesSettingsContract HttpClient(string hostMachineName)
        {
            return NetHttpServiceChannelFactory(hostMachineName).CreateChannel();
        }

        public static IServicesSettingsContract HttpClient(string hostMachineName, int port)
        {
            // Uses the same empty-name and port-0 rules as TcpClient, but with the https address
            // and the Windows-authenticated binding.
            if (hostMachineName == String.Empty)
                return null;

            if (port == 0)
            {
                return NetHttpServiceChannelFactory(hostMachineName).CreateChannel();
            }

            return NetHttpServiceChannelFactory(hostMachineName, port).CreateChannel();
        }
    }
}
