using System;
using System.Diagnostics;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Entries of the Reader and of the price update in the system event log.
    /// </summary>
    public static class EventLogExtensions
    {
        public static void WriteReaderError(this EventLog log, string message, Exception error)
        {
            Write(log, message + Environment.NewLine + ExpandedText(error), EventLogEntryType.Error);
        }

        public static void WriteReaderWarning(this EventLog log, string message)
        {
            Write(log, message, EventLogEntryType.Warning);
        }

        public static void WriteUpdateInfo(this EventLog log, Service service, PriceRegion priceRegion, string message)
        {
            Write(log, string.Format("{0} {1}: {2}", service.Description(), priceRegion.Description(), message), EventLogEntryType.Information);
        }

        public static void WriteUpdateError(this EventLog log, Service service, PriceRegion priceRegion, string message, Exception error)
        {
            Write(log, string.Format("{0} {1}: {2}", service.Description(), priceRegion.Description(), message) + Environment.NewLine + ExpandedText(error), EventLogEntryType.Error);
        }

        /// <summary>
        /// A trace of the Reader's steps for a debugger; it does not reach the event log.
        /// </summary>
        public static void DebugLogMessage(this EventLog log, string message)
        {
            Debug.WriteLine(message, log.Source);
        }

        private static string ExpandedText(Exception error)
        {
            return (error == null) ? string.Empty : error.ExpandExceptionToParagraphString();
        }

        /// <summary>
        /// Writing to the log never fails its caller: a log that is missing, or a source this
        /// user may not register, loses the entry.
        /// </summary>
        private static void Write(EventLog log, string message, EventLogEntryType type)
        {
            try
            {
                log.WriteEntry(message, type);
            }
            catch (Exception)
            {
            }
        }
    }
}
