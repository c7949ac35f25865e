using System.Globalization;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// The language of Windows' user interface, as the program's languages name it.
    /// </summary>
    public static class WindowsCultureInfo
    {
        /// <summary>
        /// The Language of the current UI culture's two-letter name (en, fr, nl, zh, ru); any other
        /// culture gives NotFound. Read anew each time, so it follows a change of the thread's UI
        /// culture.
        /// </summary>
        public static Language Language
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en":
                        return Language.English;
                    case "fr":
                        return Language.French;
                    case "nl":
                        return Language.Dutch;
                    case "zh":
                        return Language.Chinese;
                    case "ru":
                        return Language.eRussian;
                    default:
                        return Language.NotFound;
                }
            }
        }
    }
}
