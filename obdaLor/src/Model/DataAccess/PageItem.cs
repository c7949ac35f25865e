using System;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// A pricebook page as the checklist lists it and the data core stores it: its description,
    /// and its package and image when they are loaded.
    /// </summary>
    public class PageItem
    {
        public Guid ID { get; set; }
        public string Page { get; set; }
        public string Section { get; set; }
        public string Title { get; set; }
        public DateTime Date { get; set; }
        public DateTime FileDate { get; set; }
        public string Mailing { get; set; }
        public DateTime MailingDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ReplacementDate { get; set; }
        public int Version { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Where the page's package is downloaded from.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// The page's XPS package.
        /// </summary>
        public byte[] DocData { get; set; }

        /// <summary>
        /// The page rendered to a PNG image.
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
