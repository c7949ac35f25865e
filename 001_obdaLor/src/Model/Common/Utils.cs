using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading.Tasks;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Texts of the string table, exception texts and small helpers shared by the program.
    /// </summary>
    public static class Utils
    {
        private static readonly ResourceManager _strings = new ResourceManager("obdaLor.Model.Common.Strings", typeof(Utils).Assembly);

        #region Resource strings

        /// <summary>
        /// The text stored under the key, in the language of ResourceStrings.CultureInfo; null
        /// when the table has no such key.
        /// </summary>
        public static string GetResourceString(string key)
        {
            return _strings.GetString(key, ResourceStrings.CultureInfo);
        }

        /// <summary>
        /// The text stored under the number, e.g. 267 reads the key "267".
        /// </summary>
        public static string GetResourceString(int id)
        {
            return GetResourceString(id.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetResourceString(StringResources.Index index)
        {
            return GetResourceString(index.ToString());
        }

        public static string GetResourceString(ResourceStringEnum resourceString)
        {
            return GetResourceString(resourceString.ToString());
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Adds the message of the exception and of each inner exception, outermost first, one
        /// entry each.
        /// </summary>
        public static void ExpandExceptionMsg(ref List<string> messages, Exception ex)
        {
            if (messages == null)
                messages = new List<string>();

            for (Exception e = ex; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
        }

        /// <summary>
        /// The messages of the exception and its inner exceptions, one line each.
        /// </summary>
        public static string ExpandExceptionToParagraphString(this Exception ex)
        {
            List<string> messages = new List<string>();
            ExpandExceptionMsg(ref messages, ex);
            return string.Join(Environment.NewLine, messages);
        }

        #endregion

        /// <summary>
        /// How much of count the counter stands for, from 0 to 100: 3 of 12 gives 25. A count of
        /// zero gives 0.
        /// </summary>
        public static double Percent(int counter, int count)
        {
            if (count == 0)
                return 0;
            return (double)counter * 100 / count;
        }

        public static Task WaitForSecondsAsync(int seconds)
        {
            return Task.Delay(TimeSpan.FromSeconds(seconds));
        }
    }
}
