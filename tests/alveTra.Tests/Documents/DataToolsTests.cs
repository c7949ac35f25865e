/*
 * Runs two of the data tools' steps by hand against a ContentServer's data core. One test replaces
 * a page's keywords with the phrases read from its stored XPS package. The other replaces stored
 * bytes that do not open as a package with the page downloaded again from the content server.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Text;
using alveTra.Tests.Support;
using obdaLor.Model.DataAccess;
using obdaLor.Model.Documents;
using Xunit;

namespace alveTra.Tests.Documents
{
    /// <summary>
    /// The data tools window's tools, through the calls it makes on the data core for each page
    /// of its PagesCache.
    /// </summary>
    public class DataToolsTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so each test gets its own
        /// server and data core.
        /// </summary>
        private readonly ContentServer _server = new ContentServer();

        [Fact]
        public void RebuildKeywordsPutsThePagePhrasesInPlaceOfItsKeywords()
        {
            _server.Store(ContentServer.Page("1", 1), "brake pad", "disc");
            _server.Store(ContentServer.Page("2", 1), "caliper");
            DataCore core = _server.Core;
            // The "stale" keyword is stored on page 1 so that the test can show the rebuild
            // removes old keywords.
            core.Database.InsertKeyword("1", "stale");
            PageCacheItem item = core.PagesCache.First();

            // The page's keywords are deleted before the phrases are inserted, so the rebuild
            // replaces them rather than adds to them. Without this step "stale" would still find
            // page 1.
            core.Database.DeleteKeywords(item.Number);
            using (Package package = Package.Open(new MemoryStream(core.DocumentBytes(item.Number)), FileMode.Open, FileAccess.Read))
            {
                foreach (xpsPage.xpsPagePhrase phrase in Extensions.FixedPagePhrases(package, item.Number))
                    core.Database.InsertKeyword(item.Number, phrase.Content.Trim());
            }

            Assert.Empty(core.Database.KeywordPages("stale"));
            Assert.Equal(new[] { "1" }, core.Database.KeywordPages("disc"));
            // Page 2's keyword is kept, because only the keywords of page 1 were rebuilt.
            Assert.Equal(new[] { "2" }, core.Database.KeywordPages("caliper"));
        }

        [Fact]
        public void ValidateDownloadsAgainAPageWhosePackageDoesNotOpen()
        {
            PageItem page = ContentServer.Page("2", 1);
            // The stored document bytes are not a package, while Publish puts a valid copy of the
            // page, holding "caliper", on the content server.
            _server.Core.Database.InsertPageItem(page, Encoding.ASCII.GetBytes("not a page"));
            _server.Publish(page, "caliper");
            DataCore core = _server.Core;
            PageCacheItem item = Assert.Single(core.PagesCache);

            // The failure to build an xpsPage from the stored bytes is the sign that the page
            // needs downloading again.
            Assert.ThrowsAny<Exception>(() => new xpsPage(item.Number, core.DocumentBytes(item.Number)));
            using (WebClient client = new WebClient())
            {
                // The download URI is built from the core's service and price region and from the
                // page's number and section, and the downloaded bytes overwrite the bad ones.
                core.Database.SetPageDocumentDataBytes(client.DownloadData(new RemoteFileManager(core.eService, core.ePriceRegion).PageUri(item.Number, item.Section)), item.Number);
            }

            Assert.Equal("caliper", Assert.Single(new xpsPage(item.Number, core.DocumentBytes(item.Number)).Phrases).Content);
        }
    }
}
