using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;

namespace alveTra.Tests.Support
{
    /// <summary>
    /// A content server in a temporary folder, served through a file:// base address, and a data
    /// core for order 7 (RSR, ECA) beside it.
    /// </summary>
    internal class ContentServer
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "alveTra-" + Guid.NewGuid().ToString("N"));
        private readonly List<XElement> _pages = new List<XElement>();

        public ContentServer()
        {
            obdaLor.Properties.Settings.Default.ContentServerAddress = new Uri(Path.Combine(Root, "content") + "/").AbsoluteUri;
            Core = new DataCore(Path.Combine(Root, "cores", "7")) { OrderNum = 7, eService = Service.eRSR, ePriceRegion = PriceRegion.ECA, MaxUsers = 2 };
        }

        public DataCore Core { get; private set; }

        private string ServiceFolder
        {
            get { return Path.Combine(Root, "content", "eRSR", "ECA"); }
        }

        public static PageItem Page(string number, int day, string mailing = "M1", int mailingDay = 1, int version = 1)
        {
            return new PageItem()
            {
                ID = Guid.NewGuid(), Page = number, Section = "Brakes", Title = "Title " + number,
                FileDate = new DateTime(2026, 1, day), Mailing = mailing, MailingDate = new DateTime(2026, 1, mailingDay), Version = version
            };
        }

        /// <summary>
        /// Stores the page in the data core with its keywords, as an update would, and returns
        /// the package stored.
        /// </summary>
        public byte[] Store(PageItem page, params string[] lines)
        {
            byte[] package = lines.Length == 0 ? new byte[0] : XpsPages.Page(lines);
            Core.Database.InsertPageItem(page, package);
            foreach (string line in lines)
                Core.Database.InsertKeyword(page.Page, line);
            return package;
        }

        /// <summary>
        /// Lists the page in the checklist and, unless no lines are given, publishes its package.
        /// </summary>
        public void Publish(PageItem page, params string[] lines)
        {
            if (lines.Length > 0)
                XpsPages.WriteFile(Path.Combine(ServiceFolder, page.Section), page.Page + ".xps", XpsPages.Page(lines));
            _pages.Add(new XElement("Page", new XAttribute("Number", page.Page), new XAttribute("Section", page.Section),
                new XAttribute("Title", page.Title), new XAttribute("FileDate", XmlConvert.ToString(page.FileDate, XmlDateTimeSerializationMode.Unspecified)),
                new XAttribute("Mailing", page.Mailing), new XAttribute("MailingDate", XmlConvert.ToString(page.MailingDate, XmlDateTimeSerializationMode.Unspecified)),
                new XAttribute("Version", page.Version)));
            Directory.CreateDirectory(ServiceFolder);
            new XElement("CheckList", new XAttribute("Version", "1"), new XAttribute("Date", "2026-02-01"), _pages).Save(Path.Combine(ServiceFolder, "checklist.xml"));
        }

        public void Unpublish()
        {
            _pages.Clear();
        }
    }
}
