using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// The checklist the content server publishes for a service and region: the list of every
    /// current page of its pricebook. It is an XML document:
    /// &lt;CheckList Version="3" Date="2026-12-01"&gt;&lt;Page Number="12" Section="Brakes" Title="..."
    /// Date=".." FileDate=".." Mailing=".." MailingDate=".." EffectiveDate=".." ReplacementDate=".."
    /// Version="1" Comment=".." ID=".."/&gt;...&lt;/CheckList&gt;
    /// </summary>
    public class CheckList
    {
        #region Events

        public delegate void LoadedEventHandler();
        public event LoadedEventHandler OnLoaded;
        private void RaiseOnLoaded()
        {
            LoadedEventHandler handler = OnLoaded;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion

        public CheckList(Service service, PriceRegion priceRegion)
        {
            Uri = new RemoteFileManager(service, priceRegion).CheckListUri;
            Pages = new List<PageItem>();
        }

        public WebProxy Proxy { get; set; }
        public Uri Uri { get; private set; }
        public List<PageItem> Pages { get; private set; }
        public string Version { get; private set; }
        public DateTime Date { get; private set; }

        /// <summary>
        /// How many pages the checklist lists.
        /// </summary>
        public int Documents
        {
            get { return Pages.Count; }
        }

        /// <summary>
        /// Why the last load failed; null when it succeeded.
        /// </summary>
        public Exception LastError { get; private set; }

        /// <summary>
        /// Downloads and reads the checklist on a pool thread, then raises OnLoaded, whether it
        /// succeeded or not.
        /// </summary>
        public void Load()
        {
            Task.Run(() =>
            {
                try
                {
                    LastError = null;
                    using (WebClient webClient = new WebClient())
                    {
                        if (Proxy != null)
                            webClient.Proxy = Proxy;
                        Read(XDocument.Parse(webClient.DownloadString(Uri)).Root);
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex;
                }
                RaiseOnLoaded();
            });
        }

        private void Read(XElement checkList)
        {
            Version = (string)checkList.Attribute("Version") ?? string.Empty;
            Date = ReadDate(checkList, "Date");
            List<PageItem> pages = new List<PageItem>();
            foreach (XElement page in checkList.Elements("Page"))
            {
                string id = (string)page.Attribute("ID");
                pages.Add(new PageItem()
                {
                    ID = string.IsNullOrEmpty(id) ? Guid.NewGuid() : new Guid(id),
                    Page = (string)page.Attribute("Number"),
                    Section = (string)page.Attribute("Section") ?? string.Empty,
                    Title = (string)page.Attribute("Title") ?? string.Empty,
                    Date = ReadDate(page, "Date"),
                    FileDate = ReadDate(page, "FileDate"),
                    Mailing = (string)page.Attribute("Mailing") ?? string.Empty,
                    MailingDate = ReadDate(page, "MailingDate"),
                    EffectiveDate = ReadDate(page, "EffectiveDate"),
                    ReplacementDate = ReadDate(page, "ReplacementDate"),
                    Version = (int?)page.Attribute("Version") ?? 0,
                    Comment = (string)page.Attribute("Comment") ?? string.Empty
                });
            }
            Pages = pages;
        }

        private static DateTime ReadDate(XElement element, string name)
        {
            string value = (string)element.Attribute(name);
            return string.IsNullOrEmpty(value) ? DateTime.MinValue : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Unspecified);
        }
    }
}
