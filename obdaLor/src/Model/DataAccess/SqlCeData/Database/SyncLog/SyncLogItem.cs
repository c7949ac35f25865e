using System;
using obdaLor.Model.DataAccess;

namespace obdaLor.Model.DataAccess.SqlCeData.Database.SyncLog
{
    /// <summary>
    /// A page queued by a price update: what is to be done with it, and how it went.
    /// </summary>
    public class SyncLogItem : IEquatable<SyncLogItem>, IComparable<SyncLogItem>
    {
        #region Enums

        public enum SyncLogItemFlag
        {
            NoChange,
            Add,
            Delete,
            LocalPageEmpty,
            RemotePageNewer,
            RemotePageNewerMailing,
            RemotePageVersionChanged
        }

        public enum SyncLogItemSource
        {
            WebChecklist
        }

        public enum SyncLogItemUpdateResult
        {
            Empty,
            Completed,
            Ignored,
            Failed,
            Error,
            NotPerformed,
            PassNoDevice,
            PassDeviceChanged,
            FailNoDevice,
            FailDeviceChanged
        }

        #endregion

        public Guid ID { get; set; }
        public string PageNumber { get; set; }
        public string Section { get; set; }
        public string PageTitle { get; set; }
        public string PageComment { get; set; }
        public DateTime PageDate { get; set; }
        public DateTime FileDate { get; set; }
        public string MailingNumber { get; set; }
        public DateTime MailingDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ReplacementDate { get; set; }
        public DateTime SyncDate { get; set; }
        public SyncLogItemFlag Flag { get; set; }
        public SyncLogItemSource Source { get; set; }
        public SyncLogItemUpdateResult UpdateResult { get; set; }
        public Exception UpdateException { get; set; }

        /// <summary>
        /// The page to download and store.
        /// </summary>
        public PageItem PageItem { get; set; }

        #region IEquatable<SyncLogItem> Members

        /// <summary>
        /// A page is queued once: items for the same page number, whatever their case and
        /// surrounding spaces, are equal.
        /// </summary>
        public bool Equals(SyncLogItem other)
        {
            return other != null && string.Equals(Key, other.Key);
        }

        #endregion

        #region IComparable<SyncLogItem> Members

        /// <summary>
        /// Pages are updated in page-number order; shorter numbers come first, so "9" precedes
        /// "10".
        /// </summary>
        public int CompareTo(SyncLogItem other)
        {
            return ComparePageNumbers(PageNumber, other.PageNumber);
        }

        /// <summary>
        /// The page order of two page numbers, as the price update runs them and the pricebook
        /// lists them.
        /// </summary>
        public static int ComparePageNumbers(string a, string b)
        {
            return string.CompareOrdinal(PageKey(a).PadLeft(8, '0'), PageKey(b).PadLeft(8, '0'));
        }

        #endregion

        private string Key
        {
            get { return PageKey(PageNumber); }
        }

        private static string PageKey(string pageNumber)
        {
            return (pageNumber ?? string.Empty).Trim().ToUpperInvariant();
        }
    }
}
