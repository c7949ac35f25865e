using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using obdaLor.Model.welderiaWCFService.Client;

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
        /// True when the vendor's web service answers a ping.
        /// </summary>
        public static bool CanConnectToRalbevikDotNet
        {
            get { return string.IsNullOrEmpty(welderiaWCFServiceClient.PingWithExceptionMessage()); }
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
        /// Names of this machine on the network, and the machines of a workgroup or domain
        /// (through the Windows network API).
        /// </summary>
        public static class NetworkBrowser
        {
            private const uint SV_TYPE_WORKSTATION = 0x1;
            private const uint SV_TYPE_SERVER = 0x2;
            private const int NetSetupWorkgroupName = 2;
            private const int NetSetupDomainName = 3;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct ServerInfo100
            {
                public int PlatformId;
                public string Name;
            }

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int NetServerEnum(string serverName, int level, out IntPtr buffer, int preferredMaximumLength,
                out int entriesRead, out int totalEntries, uint serverType, string domain, IntPtr resumeHandle);

            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int NetGetJoinInformation(string server, out IntPtr nameBuffer, out int joinStatus);

            [DllImport("netapi32.dll")]
            private static extern int NetApiBufferFree(IntPtr buffer);

            /// <summary>
            /// True when the machine is joined to a domain.
            /// </summary>
            public static bool IsDomainMember()
            {
                string name;
                return JoinInformation(out name) == NetSetupDomainName;
            }

            /// <summary>
            /// The domain the machine is joined to; empty when it is in a workgroup instead.
            /// </summary>
            public static string DomainName()
            {
                string name;
                return (JoinInformation(out name) == NetSetupDomainName) ? name : string.Empty;
            }

            /// <summary>
            /// The workgroup the machine is in; empty when it is in a domain instead.
            /// </summary>
            public static string WorkgroupName()
            {
                string name;
                return (JoinInformation(out name) == NetSetupWorkgroupName) ? name : string.Empty;
            }

            public static Task<List<string>> WorkgroupMachinesAsync(string workgroup)
            {
                return Task.Run(() => MachineNames(workgroup));
            }

            public static Task<List<string>> DomainMachinesAsync(string domain)
            {
                return Task.Run(() => MachineNames(domain));
            }

            /// <summary>
            /// The names of the workstations and servers the network lists in the workgroup or
            /// domain.
            /// </summary>
            private static List<string> MachineNames(string workgroupOrDomain)
            {
                IntPtr buffer;
                int entriesRead, totalEntries;
                int result = NetServerEnum(null, 100, out buffer, -1, out entriesRead, out totalEntries, SV_TYPE_WORKSTATION | SV_TYPE_SERVER, workgroupOrDomain, IntPtr.Zero);
                if (result != 0)
                    throw new Win32Exception(result);
                try
                {
                    List<string> names = new List<string>();
                    int size = Marshal.SizeOf(typeof(ServerInfo100));
                    for (int i = 0; i < entriesRead; i++)
                    {
                        names.Add(((ServerInfo100)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(ServerInfo100))).Name);
                    }
                    return names;
                }
                finally
                {
                    NetApiBufferFree(buffer);
                }
            }

            /// <summary>
            /// The machine's workgroup or domain name, and which of the two it is.
            /// </summary>
            private static int JoinInformation(out string name)
            {
                IntPtr buffer;
                int joinStatus;
                int result = NetGetJoinInformation(null, out buffer, out joinStatus);
                if (result != 0)
                    throw new Win32Exception(result);
                try
                {
                    name = Marshal.PtrToStringUni(buffer);
                    return joinStatus;
                }
                finally
                {
                    NetApiBufferFree(buffer);
                }
            }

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

        /// <summary>
        /// The data cores installed in ApplicationPaths.DataCoreFolder against those shipped with
        /// the program in ApplicationPaths.DataDirectory.
        /// </summary>
        public static class DataAccessFileManager
        {
            /// <summary>
            /// Whether a data core is installed (looked for on a pool thread).
            /// </summary>
            public static Task<bool> ConfigDatabaseExists()
            {
                return Task.Run(() => HostService.DocumentDataCores.DataCoreFolders(ApplicationPaths.DataCoreFolder).Count > 0);
            }

            /// <summary>
            /// Installs each shipped data core whose order has none installed, and opens it.
            /// Returns how many were installed.
            /// </summary>
            public static int InstallLocalDatabaseFromDataDirectory()
            {
                return CopyShippedDataCores(false);
            }

            /// <summary>
            /// Installs the shipped data cores as InstallLocalDatabaseFromDataDirectory does, and
            /// also replaces each installed one that the shipped one of its order is newer than
            /// (a later last update), unless its price update runs; the open data cores are then
            /// read again. Returns how many were installed or replaced.
            /// </summary>
            public static int UpgradeLocalDatabaseFromDataDirectory()
            {
                int count = CopyShippedDataCores(true);
                if (count > 0)
                {
                    HostService.DocumentDataCores.RefreshAsync().Wait();
                }
                return count;
            }

            private static int CopyShippedDataCores(bool replaceOlder)
            {
                int count = 0;
                foreach (string folder in HostService.DocumentDataCores.DataCoreFolders(ApplicationPaths.DataDirectory))
                {
                    DataAccess.DataCore shipped = new DataAccess.DataCore(folder);
                    string target = Path.Combine(ApplicationPaths.DataCoreFolder, shipped.OrderNum.ToString());
                    string database = Path.Combine(target, DataAccess.DataCore.DataBaseFileName);
                    if (File.Exists(database) && (!replaceOlder || HostService.DocumentServices.IsPriceUpdateRunning(shipped.OrderNum)
                        || new DataAccess.DataCore(target).LastUpdate >= shipped.LastUpdate))
                    {
                        continue;
                    }
                    Directory.CreateDirectory(target);
                    File.Copy(Path.Combine(folder, DataAccess.DataCore.DataBaseFileName), database, true);
                    count++;
                }
                if (count > 0)
                {
                    HostService.DocumentDataCores.OpenDataCores();
                }
                return count;
            }
        }
    }
}
