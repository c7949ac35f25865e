using System.Collections.Specialized;
using System.Configuration;
using alveTra.ViewModels.Collections;

namespace alveTra.Settings
{
    /// <summary>
    /// The Reader's settings about the pricebooks it shows, kept per user.
    /// </summary>
    public sealed class Pricebooks : ApplicationSettingsBase
    {
        private static readonly Pricebooks _default = (Pricebooks)Synchronized(new Pricebooks());

        public static Pricebooks Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The section the page navigator showed last; empty until one is chosen.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSection
        {
            get { return (string)this["LastSection"]; }
            set { this["LastSection"] = value; }
        }

        /// <summary>
        /// The content machines in the locations list.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfConnectionMachineCollectionItem xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public ConnectionMachineCollection ConnectionMachines
        {
            get { return (ConnectionMachineCollection)this["ConnectionMachines"]; }
            set { this["ConnectionMachines"] = value; }
        }

        /// <summary>
        /// The data cores found on the content machines, one DataCoreSources text each.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection DiscoveredDataCoreSources
        {
            get { return (StringCollection)this["DiscoveredDataCoreSources"]; }
            set { this["DiscoveredDataCoreSources"] = value; }
        }
    }
}
