/*
 * Tests the Synchronize price update against a ContentServer: pages are stored in the order-7 data
 * core as an earlier update would have left them and listed in the published checklist, then the
 * checklist is loaded or a whole update is run. The queued SyncLogItems, their flags and results,
 * and the keywords, pages and archive in the database are checked afterwards. xUnit builds the
 * class once per test, so each test has its own ContentServer in a new temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using alveTra.Tests.Support;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataAccess.SqlCeData.Database.SyncLog;
using obdaLor.Model.Documents;
using obdaLor.Model.Sync;
using Xunit;

namespace alveTra.Tests.Sync
{
    public class SynchronizeTests
    {
        private readonly ContentServer _server = new ContentServer();

        /// <summary>
        /// Loads the checklist as the price update does and returns the queued pages.
        /// </summary>
        private Synchronize LoadPendingUpdate()
        {
            var sync = new Synchronize(_server.Core);
            var loaded = new ManualResetEventSlim();
            // The handler is attached before the load starts, so the signal is not missed if
            // loading ends quickly; a null LastError shows the checklist was read.
            sync.OnPendingUpdateLoaded += () => loaded.Set();
            sync.LoadPendingUpdatePages();
            Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));
            Assert.Null(sync.LastError);
            return sync;
        }

        private Synchronize RunUpdate()
        {
            Synchronize sync = LoadPendingUpdate();
            var ended = new ManualResetEventSlim();
            sync.OnEndRunUpdate += e => ended.Set();
            // The update runs on the synchronizer's background worker, and the test reads the
            // results only after OnEndRunUpdate, waiting up to 60 seconds.
            sync.UpdateBackgroundWorker.RunWorkerAsync();
            Assert.True(ended.Wait(TimeSpan.FromSeconds(60)));
            return sync;
        }

        [Fact]
        public void PendingUpdateQueuesNewNewerDeletedAndEmptyPages()
        {
            _server.Store(ContentServer.Page("1", 1), "one");
            _server.Store(ContentServer.Page("2", 1), "two");
            _server.Store(ContentServer.Page("3", 1));
            _server.Store(ContentServer.Page("4", 1), "four");
            // Page 6 is stored with a later file date (the 5th) than the one published (the 3rd),
            // but the published page comes from a later mailing, M2 on the 2nd.
            _server.Store(ContentServer.Page("6", 5, "M1", 1), "six");
            _server.Store(ContentServer.Page("7", 1), "seven");
            _server.Publish(ContentServer.Page("1", 2));
            _server.Publish(ContentServer.Page("3", 1));
            _server.Publish(ContentServer.Page("4", 1));
            _server.Publish(ContentServer.Page("5", 1));
            _server.Publish(ContentServer.Page("6", 3, "M2", 2));
            _server.Publish(ContentServer.Page("7", 1, version: 2));

            List<SyncLogItem> items = LoadPendingUpdate().SyncLogItems;

            // Page 4 matches in every field and is not queued; 2 is stored but not published; 3
            // has an empty stored package; 5 is only published; 7 differs only in version.
            Assert.Equal(new[] { "1", "2", "3", "5", "6", "7" }, items.Select(i => i.PageNumber));
            Assert.Equal("RemotePageNewer Delete LocalPageEmpty Add RemotePageNewerMailing RemotePageVersionChanged", string.Join(" ", items.Select(i => i.Flag)));
        }

        [Fact]
        public void RunStoresPagesArchivesOncePerMailingDeletesAndFailsMissingPages()
        {
            _server.Store(ContentServer.Page("1", 1), "old price");
            _server.Store(ContentServer.Page("2", 1), "gone");
            _server.Publish(ContentServer.Page("1", 2), "new brake pads");
            _server.Publish(ContentServer.Page("5", 1), "caliper");
            // Page 9 is listed but published with no lines, so no .xps file is written for it and
            // its fetch fails.
            _server.Publish(ContentServer.Page("9", 1));

            List<SyncLogItem> items = RunUpdate().SyncLogItems;

            var database = _server.Core.Database;
            Assert.Equal("1 Completed, 2 Completed, 5 Completed, 9 Failed", string.Join(", ", items.Select(i => i.PageNumber + " " + i.UpdateResult)));
            Assert.Equal(new[] { "1" }, database.KeywordPages("new brake pads"));
            Assert.Equal(new[] { "5" }, database.KeywordPages("caliper"));
            Assert.Null(database.GetPageItem("2"));
            Assert.Empty(database.KeywordPages("gone"));
            // The archive holds the packages as they were before the update: deleted page 2 and
            // replaced page 1 keep their old text.
            Assert.Equal("gone", Extensions.FixedPagePhrases(Package.Open(new MemoryStream(database.GetArchivePageItem("2").DocData)), "2")[0].Content);
            Assert.Equal("old price", Extensions.FixedPagePhrases(Package.Open(new MemoryStream(database.GetArchivePageItem("1").DocData)), "1")[0].Content);

            _server.Unpublish();
            // Both updates of page 1 belong to mailing M1, so after the second run the archive
            // still holds a single page 1, while the keywords follow the newest text.
            _server.Publish(ContentServer.Page("1", 3), "newer brake pads");
            _server.Publish(ContentServer.Page("5", 1), "caliper");
            RunUpdate();

            Assert.Single(database.ArchivePages(), p => p.Number == "1");
            Assert.Equal(new[] { "1" }, database.KeywordPages("newer brake pads"));
            Assert.Empty(database.KeywordPages("new brake pads"));
            // A third run over the same checklist finds every local page up to date and queues
            // nothing.
            Assert.Empty(RunUpdate().SyncLogItems);
        }
    }
}
