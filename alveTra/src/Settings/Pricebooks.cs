using System.Collections.Specialized;
using System.Configuration;
using obdaLor.Model.Common.Enums;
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
        /// The machine whose pricebooks were open last; empty for none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Machine
        {
            get { return (string)this["Machine"]; }
            set { this["Machine"] = value; }
        }

        /// <summary>
        /// The service of the subscription open last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("none")]
        public Service Service
        {
            get { return (Service)this["Service"]; }
            set { this["Service"] = value; }
        }

        /// <summary>
        /// The price region of the subscription open last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("none")]
        public PriceRegion Region
        {
            get { return (PriceRegion)this["Region"]; }
            set { this["Region"] = value; }
        }

        /// <summary>
        /// The order number of the subscription open last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OrderNum
        {
            get { return (int)this["OrderNum"]; }
            set { this["OrderNum"] = value; }
        }

        /// <summary>
        /// The root path of the subscription open last; empty when it came from a machine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RootPath
        {
            get { return (string)this["RootPath"]; }
            set { this["RootPath"] = value; }
        }

        /// <summary>
        /// Where the subscription open last came from.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Repository")]
        public ContentOrigin Origin
        {
            get { return (ContentOrigin)this["Origin"]; }
            set { this["Origin"] = value; }
        }

        /// <summary>
        /// The page shown last; empty until one is shown.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastPage
        {
            get { return (string)this["LastPage"]; }
            set { this["LastPage"] = value; }
        }

        /// <summary>
        /// The keyword searched last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Keyword
        {
            get { return (string)this["Keyword"]; }
            set { this["Keyword"] = value; }
        }

        /// <summary>
        /// The announcement section opened last.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AnnouncementSectionAccess
        {
            get { return (string)this["AnnouncementSectionAccess"]; }
            set { this["AnnouncementSectionAccess"] = value; }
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
