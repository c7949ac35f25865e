/*
 * Hosts the document services on a free loopback port over data cores opened from the
 * ContentServer's temporary folder, then drives them as the main window does, through
 * NetworkContentDataSource and through raw service clients. The constructor picks the port, starts
 * the host, stores three pages and reopens the data cores from the new folder. Dispose undoes
 * these steps in reverse: it closes the sources (logging them out), aborts the clients, closes the
 * host and closes the data cores. HostServiceFactory's port and host and DocumentDataCores are
 * static, so each test depends on this setup and teardown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using alveTra.Tests.Support;
using alveTra.ViewModels;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataContract;
using obdaLor.Model.Documents;
using obdaLor.Model.HostService;
using obdaLor.Models;
using Xunit;

namespace alveTra.Tests.HostService
{
    /// <summary>
    /// The document services hosted on a loopback port, over the data cores of a temporary folder.
    /// </summary>
    public class DocumentServicesTests : IDisposable
    {
        private readonly ContentServer _server = new ContentServer();
        private readonly List<IDocumentServicesContract> _clients = new List<IDocumentServicesContract>();
        private readonly List<NetworkContentDataSource> _sources = new List<NetworkContentDataSource>();
        /// <summary>
        /// The stored package bytes of the wheels page, which PackageRawBytes("3") must give back
        /// unchanged.
        /// </summary>
        private readonly byte[] _wheels;

        public DocumentServicesTests()
        {
            // Binding to port 0 lets the system choose a free port. The listener stops straight
            // away so that the host can bind that port, and the data source is pointed at the same
            // port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HostServiceFactory.TcpServiceHostPort = NetworkContentDataSource.ServiceMachinePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // StartHost must report success, or none of the tests can reach the services.
            Assert.True(HostServiceFactory.StartHost());

            PageItem brakes = ContentServer.Page("1", 1);
            brakes.Title = "Brake pads";
            // The calipers page is stored under mailing "M2", which the mailing test later expects
            // in MailingList, with MailingItems("M2") giving page "2" alone.
            PageItem calipers = ContentServer.Page("2", 1, "M2", 2);
            calipers.Title = "Calipers";
            PageItem wheels = ContentServer.Page("3", 1);
            wheels.Section = "Wheels";
            wheels.Title = "Alloy wheels";
            _server.Store(brakes, "brake pad set");
            _server.Store(calipers, "caliper rebuild kit");
            // Store returns the bytes it stored for the page.
            _wheels = _server.Store(wheels, "alloy rim");
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            // Closing first drops any cores opened from an earlier folder, so the cores reopen
            // from this test's folder.
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            // Closing a data core leaves its seats, so each source logs out as the window closes it.
            foreach (var source in _sources)
                source.Close();
            // Abort is used rather than Close because WCF's Close throws on a faulted channel,
            // while Abort does not.
            foreach (var client in _clients)
                ((ICommunicationObject)client).Abort();
            HostServiceFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        private IDocumentServicesContract Client()
        {
            // Each client is recorded so that Dispose can abort it.
            var client = HostServiceFactory.TcpDocumentServiceClient("localhost", HostServiceFactory.TcpServiceHostPort);
            _clients.Add(client);
            return client;
        }

        /// <summary>
        /// The data source the main window makes for an order it opens on this machine, logged in
        /// as the window logs in.
        /// </summary>
        private NetworkContentDataSource Open(int orderNum = 7, bool login = true)
        {
            // Order 7 is the order whose core the content server built. Other numbers, such as the
            // 8 in the seats test, have no core, so logging in to them fails.
            var source = new NetworkContentDataSource(Service.eRSR, PriceRegion.ECA, orderNum, "localhost");
            _sources.Add(source);
            if (login)
                source.LoginUser();
            return source;
        }

        [Fact]
        public void SeatsAreTakenUpToTheMaximumAndFreedByLogout()
        {
            // The core of order 7 is expected to have two seats. Ann and Bob take both, and Carl
            // is created without logging in so that his login can be tried while the core is full.
            NetworkContentDataSource ann = Open(), bob = Open();
            NetworkContentDataSource carl = Open(login: false);

            Assert.True(ann.IsUserLoggedIn);
            Assert.True(bob.IsUserLoggedIn);
            Assert.True(ann.IsAtMaxUsers);
            // A refused login gives an empty string, while a granted one gives a non-empty string,
            // as Carl's second login shows.
            Assert.Equal(string.Empty, carl.LoginUser());
            Assert.False(carl.IsUserLoggedIn);
            Assert.Equal(2, ann.UserCount);
            Assert.Equal(2, ann.MaxUsers);

            Assert.True(ann.LogoutUser());
            Assert.False(ann.IsUserLoggedIn);
            // Bob's seat survives Ann's logout. Ann's freed seat then lets Carl in.
            Assert.True(bob.PingUser());
            Assert.NotEqual(string.Empty, carl.LoginUser());
            // Order 8 has no data core, so its login fails.
            Assert.False(Open(8).IsUserLoggedIn);
        }

        [Fact]
        public void ASeatNoLongerPingedIsFreedWhileAPingedOneStays()
        {
            // SeatTimeout is static and shared with other tests, so it is saved here and restored
            // in finally.
            TimeSpan before = DocumentDataCores.SeatTimeout;
            DocumentDataCores.SeatTimeout = TimeSpan.FromMinutes(1);
            try
            {
                NetworkContentDataSource ann = Open();
                var sinceAnnsLogin = Stopwatch.StartNew();
                NetworkContentDataSource bob = Open();
                // The pause makes Ann's time without a ping measurably longer than Bob's time
                // since his ping a moment later.
                Thread.Sleep(1500);
                TimeSpan annUnpinged = sinceAnnsLogin.Elapsed;
                Assert.True(bob.PingUser());
                // Ann's seat has gone unpinged longer than that, Bob's only since his ping.
                DocumentDataCores.SeatTimeout = annUnpinged;

                // Counting users drops Ann's timed-out seat, so only Bob remains. Ann's own ping
                // then fails, because her seat is gone.
                Assert.Equal(1, bob.UserCount);
                Assert.False(ann.PingUser());
            }
            finally
            {
                DocumentDataCores.SeatTimeout = before;
            }
        }

        [Fact]
        public void SectionsPagesPackagesAndIndexComeBackAsTheMenusAskForThem()
        {
            NetworkContentDataSource source = Open();

            // Two sections result: "Brakes" from the two pages stored without a section, and
            // "Wheels", which was set on page 3.
            Assert.Equal(new[] { "Brakes", "Wheels" }, source.Sections);
            Assert.Equal(new Dictionary<string, string> { { "Brakes", "Brakes" }, { "Wheels", "Wheels" } }, source.SectionIDs);
            Assert.Equal(new Dictionary<string, string> { { "1", "Brake pads" }, { "2", "Calipers" } }, source.SectionPages("Brakes"));
            Assert.Equal(new[] { "Brake pads", "Calipers" }, source.SectionSubjectList("Brakes"));
            Assert.Equal(new[] { "2" }, source.SectionSubjectPageList("Brakes", "Calipers"));
            Assert.Equal("Wheels", source.PageSection("3"));
            Assert.Equal(_wheels, source.PackageRawBytes("3"));
            Assert.Equal(new[] { "A", "B", "C" }, source.Index);
            // A lower-case "b" finds "Brake pads", so the index lookup ignores case.
            Assert.Equal(new[] { "Brake pads" }, source.IndexSubjectList("b"));
            Assert.Equal(new[] { "Wheels" }, source.SubjectSectionList("Alloy wheels"));
            Assert.Equal(new[] { "3" }, source.SubjectPageList("Alloy wheels"));
        }

        [Fact]
        public void KeywordSearchFindsThePageThatHoldsTheWord()
        {
            NetworkContentDataSource source = Open();

            // The upper-case "CALIPER" finds page 2 with its title, so the keyword search ignores
            // case.
            var result = Assert.Single(source.FindKeyword("CALIPER"));
            Assert.Equal("2", result.Page);
            Assert.Equal("Calipers", result.Title);
            // A quoted pattern with % around two words also finds page 2, whose stored phrase is
            // "caliper rebuild kit".
            Assert.Equal("2", Assert.Single(source.FindKeyword("'%caliper REBUILD%'")).Page);
        }

        [Fact]
        public void PageMailingItemsListTheCurrentPageThenItsArchivedAndEachImportedVersion()
        {
            PageItem older = ContentServer.Page("1", 1, "M0", 1);
            older.DocData = XpsPages.Page("older brake pads");
            // An older version of page 1 is archived directly in the database under mailing M0,
            // without going through the data tools.
            DocumentDataCores.GetDataCore(7).Database.InsertArchivePageItem(older);
            NetworkContentDataSource source = Open();
            byte[] first = XpsPages.Page("imported brake pads");
            byte[] second = XpsPages.Page("reimported brake pads");

            // As the data tools import the .xps files chosen.
            source.ImportArchivePage("1", new xpsPage("1", new Uri(XpsPages.WriteFile(_server.Root, "1.xps", first))));
            // Page 1 is imported twice, from two different files, so two separate imported
            // versions exist.
            source.ImportArchivePage("1", new xpsPage("1", new Uri(XpsPages.WriteFile(_server.Root, "1_2.xps", second))));

            List<MailingItem> items = source.PageMailingItems("1");
            // The expected order is the current page (M1, Archive), then the database archive
            // (M0), then each import in the order it was made. Only the first word of a mailing
            // number is compared, because an imported version's number goes on after "Imported".
            Assert.Equal("M1 Archive, M0 OldArchive, Imported OldArchive, Imported OldArchive", string.Join(", ", items.Select(i => i.MailingNumber.Split(' ')[0] + " " + i.ContentSource)));
            // Each imported mailing number gives back exactly the bytes of its own file.
            Assert.Equal(first, new DocumentServices().ArchivePackageRawBytes(7, "1", items[2].MailingNumber));
            Assert.Equal(second, new DocumentServices().ArchivePackageRawBytes(7, "1", items[3].MailingNumber));
            // MailingList is expected to give the later import first, then the earlier one, then
            // M2, M1 and M0.
            Assert.Equal(new[] { items[3].MailingNumber, items[2].MailingNumber, "M2", "M1", "M0" }, source.MailingList().Select(m => m.Number));
            Assert.Equal(new[] { "2" }, source.MailingItems("M2").Select(i => i.PageNumber));
        }

        [Fact]
        public void MachineTestAnswersOnlyWhereDocumentServicesRun()
        {
            // The endpoint's port is static, so it is restored in finally.
            int before = welderiaEndpoint.WindowsServiceDocumentServicesPort;
            var endpoint = new welderiaEndpoint("localhost");
            try
            {
                welderiaEndpoint.WindowsServiceDocumentServicesPort = HostServiceFactory.TcpServiceHostPort;
                Assert.True(endpoint.PingMachine().Result);
                Assert.Null(endpoint.LastException);

                // A free port has no listener, so the ping fails and the endpoint records the
                // exception.
                welderiaEndpoint.WindowsServiceDocumentServicesPort = EndpointTests.FreePort();
                Assert.False(endpoint.PingMachine().Result);
                Assert.NotNull(endpoint.LastException);
            }
            finally
            {
                welderiaEndpoint.WindowsServiceDocumentServicesPort = before;
            }
        }

        [Fact]
        public void ConnectionTestPassesWhereTheContentServerAnswersAndFailsWhereItDoesNot()
        {
            // A published page gives the content server something to answer the connection test
            // with.
            _server.Publish(ContentServer.Page("1", 1));
            var results = new List<DocumentServices.RemoteConnectionsTestCompletedEventArgs>();
            DocumentServices.RemoteConnectionsTestCompletedEventHandler handler = e => results.Add(e);
            DocumentServices.OnRemoteConnectionsTestCompleted += handler;
            try
            {
                // The results are read after both calls return, so each call is expected to raise
                // OnRemoteConnectionsTestCompleted before it returns.
                new DocumentServices().RequestCheckRemoteConnections("PC1");
                // Pointing the content server address at a port with no listener makes the second
                // test fail, with a WebException as its error.
                obdaLor.Properties.Settings.Default.ContentServerAddress = "http://localhost:" + EndpointTests.FreePort() + "/";
                new DocumentServices().RequestCheckRemoteConnections("PC1");
            }
            finally
            {
                DocumentServices.OnRemoteConnectionsTestCompleted -= handler;
            }

            Assert.Equal(new[] { true, false }, results.Select(r => r.Passed));
            Assert.Null(results[0].Error);
            Assert.IsType<WebException>(results[1].Error);
        }

        [Fact]
        public void StartupKeepsOtherMachinesSourcesAndExitClosesTheDataCores()
        {
            var remote = new DataCoreSources { new DataCoreSource { MachineName = "OTHER-PC", OrderNum = 3 } };
            var refreshed = new List<Service>();
            var initialized = new ManualResetEventSlim();
            DocumentServices.DataCoreRefreshedEventHandler onRefreshed = e => refreshed.Add(e.eService);
            EventHandler onInitialized = (s, e) => initialized.Set();
            DocumentServices.OnDataCoreRefreshed += onRefreshed;
            DocumentDataCores.OnContentSourcesInitialized += onInitialized;
            try
            {
                // The serialized list of another machine's source is passed in, and the result
                // keeps that source ahead of this machine's order 7. Waiting on RefreshAsync
                // ensures the refresh and initialization events have fired before the asserts.
                DataCoreSources sources = DocumentDataCores.InitDataCores(remote.Serialize());
                DocumentDataCores.RefreshAsync().Wait();

                Assert.Equal("OTHER-PC 3, " + Helpers.NetworkBrowser.FullComputerName() + " 7", string.Join(", ", sources.Select(s => s.MachineName + " " + s.OrderNum)));
                Assert.True(initialized.IsSet);
                // Exactly one refresh is expected, for eRSR, the service of the only local core.
                Assert.Equal(Service.eRSR, Assert.Single(refreshed));
            }
            finally
            {
                DocumentServices.OnDataCoreRefreshed -= onRefreshed;
                DocumentDataCores.OnContentSourcesInitialized -= onInitialized;
            }

            // Closing the data cores leaves the seats of users still logged in, for the window to
            // count before it closes; they are freed by logout.
            string ann = Client().LoginUser(7, "ann", "pc1");
            DocumentDataCores.CloseDataCores();
            // DataCoresUsers gives each seat as "user on machine".
            Assert.Equal("ann on pc1", Assert.Single(DocumentDataCores.DataCoresUsers()));
            Assert.True(Client().LogoutUser(7, ann, "ann", "pc1"));
            Assert.Empty(DocumentDataCores.DataCoresUsers());
            // After logout no subscription remains.
            Assert.Empty(Client().Subscriptions());
        }

        [Fact]
        public void APriceUpdateThatCannotReachTheContentServerEndsWithItsError()
        {
            // The content server address points at a port with no listener, so the price update
            // cannot download anything.
            obdaLor.Properties.Settings.Default.ContentServerAddress = "http://localhost:" + EndpointTests.FreePort() + "/";

            // Ends collects the ends of the price update runs made during the call. Exactly one is
            // expected, carrying the error, with its message equal to that error's message.
            var end = Assert.Single(PriceUpdateRun.Ends(() => Client().RunPriceUpdate(7, "pc1"))).Value;

            Assert.NotNull(end.Error);
            Assert.Equal(end.Error.Message, end.Message);
        }
    }
}
