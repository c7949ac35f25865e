using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Process, machine-name and network helpers.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The process name of the telroLor Windows service.
        /// </summary>
        public const string telroLorProcessName = "telroLorService";

        /// <summary>
        /// True when the telroLor service runs on this machine; it then hosts the document
        /// services and runs the price updates.
        /// </summary>
        public static bool IstelroLorRunning
        {
            get { return IsProcessRunning(telroLorProcessName); }
        }

        /// <summary>
        /// True when a process of that name, other than this one, is running.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            int self = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id != self)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ends every process of that name but this one: it is asked to close its main window,
        /// and killed when it has not ended within five seconds.
        /// </summary>
        public static void CloseProcess(string processName)
        {
            int self = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id == self)
                    continue;
                if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Names of this machine on the network.
        /// </summary>
        public static class NetworkBrowser
        {
            /// <summary>
            /// The machine's host name with its domain, e.g. "PC1.example.local"; the host name
            /// alone when it has no domain.
            /// </summary>
            public static string FullComputerName()
            {
                string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string host = Dns.GetHostName();
                if (string.IsNullOrEmpty(domain) || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase))
                    return host;
                return host + "." + domain;
            }
        }

        /// <summary>
        /// The machine's connection to the internet.
        /// </summary>
        public static class InternetCS
        {
            /// <summary>
            /// True when a network interface other than the loopback is up.
            /// </summary>
            public static bool IsConnectedToInternet()
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        return true;
                }
                return false;
            }
        }
    }
}
