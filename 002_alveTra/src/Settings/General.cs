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
