using System;
using System.Runtime.Serialization;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.DataContract
{
    /// <summary>
    /// A page of a mailing: the page as the pricebook holds it now, or a version of it kept in
    /// the archive.
    /// </summary>
    [DataContract]
    public class MailingItem
    {
        /// <summary>
        /// Where the page's package is read from: Archive is the page the pricebook holds now,
        /// OldArchive a version kept in the archive; mcsDisk and mcsFtp tell the medium a mailing
        /// came on.
        /// </summary>
        [DataContract]
        public enum eContentSource
        {
            [EnumMember]
            Archive,
            [EnumMember]
            OldArchive,
            [EnumMember]
            mcsDisk,
            [EnumMember]
            mcsFtp
        }

        [DataMember]
        public string PageNumber { get; set; }

        [DataMember]
        public string MailingNumber { get; set; }

        [DataMember]
        public DateTime MailingDate { get; set; }

        [DataMember]
        public eContentSource ContentSource { get; set; }

        /// <summary>
        /// The language the Reader shows the item in.
        /// </summary>
        [DataMember]
        public Language eLanguage { get; set; }
    }
}
