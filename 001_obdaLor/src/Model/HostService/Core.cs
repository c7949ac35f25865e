namespace obdaLor.Model.HostService
{
    /// <summary>
    /// What the host's calls to the internet share: the proxy the setup window sets, which the
    /// data tools download through; empty for the system's default proxy.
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
    }
}
