using System.Configuration;
using obdaLor.Model.Common.Enums;

namespace alveTra.Settings
{
    /// <summary>
    /// The Reader's general settings, kept per user.
    /// </summary>
    public sealed class General : ApplicationSettingsBase
    {
        private static readonly General _default = (General)Synchronized(new General());

        public static General Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The ClickOnce manifest the Reader's own updates are checked against.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost/welderia/alveTra.application")]
        public string UpdateManifestAddress
        {
            get { return (string)this["UpdateManifestAddress"]; }
            set { this["UpdateManifestAddress"] = value; }
        }

        /// <summary>
        /// Whether the Reader checks for price updates by itself.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoUpdate
        {
            get { return (bool)this["AutoUpdate"]; }
            set { this["AutoUpdate"] = value; }
        }

        /// <summary>
        /// How many pages the document viewers show side by side: one or two.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int DocumentViewerCount
        {
            get { return (int)this["DocumentViewerCount"]; }
            set { this["DocumentViewerCount"] = value; }
        }

        /// <summary>
        /// The zoom of the document viewers when the Reader last closed, in percent.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double DocumentViewerZoomLevel
        {
            get { return (double)this["DocumentViewerZoomLevel"]; }
            set { this["DocumentViewerZoomLevel"] = value; }
        }

        /// <summary>
        /// The main window's height when the Reader last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("768")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        /// <summary>
        /// The main window's left edge when the Reader last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        /// <summary>
        /// The main window's top edge when the Reader last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        /// <summary>
        /// The main window's width when the Reader last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        /// <summary>
        /// The main window's state when the Reader last closed, as the number of its WindowState.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int WindowStateValue
        {
            get { return (int)this["WindowStateValue"]; }
            set { this["WindowStateValue"] = value; }
        }

        /// <summary>
        /// The main window's state when the Reader last closed. It is kept under WindowStateValue,
        /// so that the settings load where no WPF assembly is at hand.
        /// </summary>
        public System.Windows.WindowState WindowState
        {
            get { return (System.Windows.WindowState)WindowStateValue; }
            set { WindowStateValue = (int)value; }
        }

        /// <summary>
        /// The ribbon tab shown when the Reader last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LastRibbonTabIndex
        {
            get { return (int)this["LastRibbonTabIndex"]; }
            set { this["LastRibbonTabIndex"] = value; }
        }

        /// <summary>
        /// The Reader's version that last saved these settings; a new version upgrades them.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ApplicationVersion
        {
            get { return (string)this["ApplicationVersion"]; }
            set { this["ApplicationVersion"] = value; }
        }

        /// <summary>
        /// The licence number the user entered; empty until one is entered.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string License
        {
            get { return (string)this["License"]; }
            set { this["License"] = value; }
        }

        /// <summary>
        /// Whether the tools ribbon offers the data tools.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowDataTools
        {
            get { return (bool)this["ShowDataTools"]; }
            set { this["ShowDataTools"] = value; }
        }

        /// <summary>
        /// How the page selector treats section title pages: skipped when EnableSkipSectionPage.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TableOfContentsOption
        {
            get { return (int)this["TableOfContentsOption"]; }
            set { this["TableOfContentsOption"] = value; }
        }

        /// <summary>
        /// The language the user chose for the program and the pricebook content; NotSet until a
        /// choice is made.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("NotSet")]
        public Language Language
        {
            get { return (Language)this["Language"]; }
            set { this["Language"] = value; }
        }
    }
}
