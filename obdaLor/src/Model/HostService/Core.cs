using System.Net;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// What the host's calls to the internet share: the proxy the setup window sets, which the
    /// data tools and the host's downloads go through; empty for the system's default proxy.
    /// </summary>
    public static class Core
    {
        public static string GlobalProxyAddress
        {
            get { return Properties.Settings.Default.GlobalProxyAddress; }
            set
            {
                Properties.Settings.Default.GlobalProxyAddress = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// The proxy the host's downloads go through: one of GlobalProxyAddress when it is set,
        /// as the data tools build it, else the system's default proxy.
        /// </summary>
        public static IWebProxy Proxy
        {
            get { return string.IsNullOrEmpty(GlobalProxyAddress) ? WebRequest.DefaultWebProxy : new WebProxy(GlobalProxyAddress); }
        }
    }
}
