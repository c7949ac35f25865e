using System;

namespace obdaLor.Model.DataAccess.SqlCeData.Database.Documents
{
    /// <summary>
    /// The description of a page stored in a data core, without its package.
    /// </summary>
    public class DocumentItem : IEquatable<DocumentItem>
    {
        public Guid ID { get; set; }
        public string Number { get; set; }
        public string Section { get; set; }
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public DateTime FileDate { get; set; }
        public string MailingNumber { get; set; }
        public DateTime MailingDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ReplacementDate { get; set; }
        public int Version { get; set; }
        public string Comment { get; set; }

        #region IEquatable<DocumentItem> Members

        /// <summary>
        /// A page is known by its number.
        /// </summary>
        public bool Equals(DocumentItem other)
        {
            return other != null && string.Equals(Number, other.Number);
        }

        #endregion
    }
}
