using System.Configuration;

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
    }
}
