using System.Globalization;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// The culture the program works in, and the one it was started with.
    /// </summary>
    public class CultureManagement
    {
        private static readonly CultureInfo _defaultCultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// The culture dates and numbers are compared and formatted in, whatever the user's
        /// settings.
        /// </summary>
        public static CultureInfo DefaultCultureInfo
        {
            get { return _defaultCultureInfo; }
        }

        /// <summary>
        /// The thread's culture when the program started, restored when it ends.
        /// </summary>
        public CultureInfo EntryCultureInfo { get; set; }
    }
}
