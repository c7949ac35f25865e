using System.Globalization;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// The language the program shows its texts in, shared by every window and view model.
    /// </summary>
    public static class ResourceStrings
    {
        private static Language _eLanguage = Language.English;
        private static CultureInfo _cultureInfo = new CultureInfo("en-US");

        public static Language eLanguage
        {
            get { return _eLanguage; }
            set { _eLanguage = value; }
        }

        /// <summary>
        /// The culture Utils.GetResourceString reads the string table in.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set { _cultureInfo = value; }
        }

        /// <summary>
        /// The header of the ribbon tab that shows the content source and its search results.
        /// </summary>
        public static string Tabs_ContentSource
        {
            get { return Utils.GetResourceString("Tabs_ContentSource"); }
        }
    }
}
