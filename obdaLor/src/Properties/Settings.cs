using System.Configuration;

namespace obdaLor.Properties
{
    /// <summary>
    /// Settings of the model library.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The base address of the vendor's content server, which publishes the checklists and
        /// page packages of each service and region. A file:// address serves them from a folder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost/welderia/")]
        public string ContentServerAddress
        {
            get { return (string)this["ContentServerAddress"]; }
            set { this["ContentServerAddress"] = value; }
        }

        /// <summary>
        /// The proxy the host reaches the internet through; empty for the system's default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GlobalProxyAddress
        {
            get { return (string)this["GlobalProxyAddress"]; }
            set { this["GlobalProxyAddress"] = value; }
        }

        /// <summary>
        /// The address of the vendor's web service (see welderiaWCFServiceClient).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost:9510/welderiaWebService")]
        public string WebServiceAddress
        {
            get { return (string)this["WebServiceAddress"]; }
            set { this["WebServiceAddress"] = value; }
        }
    }
}
