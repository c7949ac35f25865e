using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataContract;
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
        private readonly byte[] _wheels;

        public DocumentServicesTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HostServiceFactory.TcpServiceHostPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.True(HostServiceFactory.StartHost());

            PageItem brakes = ContentServer.Page("1", 1);
            brakes.Title = "Brake pads";
            PageItem calipers = ContentServer.Page("2", 1, "M2", 2);
            calipers.Title = "Calipers";
            PageItem wheels = ContentServer.Page("3", 1);
            wheels.Section = "Wheels";
            wheels.Title = "Alloy wheels";
            _server.Store(brakes, "brake pad set");
            _server.Store(calipers, "caliper rebuild kit");
            _wheels = _server.Store(wheels, "alloy rim");
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            foreach (var client in _clients)
                ((ICommunicationObject)client).Abort();
            HostServiceFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        private IDocumentServicesContract Client()
        {
            var client = HostServiceFactory.TcpDocumentServiceClient("localhost", HostServiceFactory.TcpServiceHostPort);
            _clients.Add(client);
            return client;
        }

        [Fact]
        public void SeatsAreTakenUpToTheMaximumAndFreedByLogout()
        {
            var client = Client();
            string ann = client.LoginUser(7, "ann", "pc1");
            string bob = client.LoginUser(7, "bob", "pc2");

            Assert.NotEqual(string.Empty, ann);
            Assert.NotEqual(string.Empty, bob);
            Assert.True(client.IsAtMaxUsers(7));
            Assert.Equal(string.Empty, client.LoginUser(7, "carl", "pc3"));
            Assert.Equal(2, client.UserCount(7));
            Assert.Equal(2, client.MaxUsers(7));

            Assert.True(client.LogoutUser(7, ann, "ann", "pc1"));
            Assert.False(client.PingUser("pc1", "ann", 7, ann));
            Assert.True(client.PingUser("pc2", "bob", 7, bob));
            Assert.NotEqual(string.Empty, client.LoginUser(7, "carl", "pc3"));
            Assert.Equal(string.Empty, client.LoginUser(8, "dan", "pc4"));
        }

        [Fact]
        public void ASeatNoLongerPingedIsFreedWhileAPingedOneStays()
        {
            TimeSpan before = DocumentDataCores.SeatTimeout;
            DocumentDataCores.SeatTimeout = TimeSpan.FromMinutes(1);
            try
            {
                var client = Client();
                string ann = client.LoginUser(7, "ann", "pc1");
                string bob = client.LoginUser(7, "bob", "pc2");
                Thread.Sleep(1500);
                Assert.True(client.PingUser("pc2", "bob", 7, bob));
                // Ann's seat is unpinged for 1.5 s at least, Bob's for no longer than the calls take.
                DocumentDataCores.SeatTimeout = TimeSpan.FromSeconds(1);

                Assert.Equal(1, client.UserCount(7));
                Assert.False(client.PingUser("pc1", "ann", 7, ann));
                Assert.True(client.PingUser("pc2", "bob", 7, bob));
            }
            finally
            {
                DocumentDataCores.SeatTimeout = before;
            }
        }

        [Fact]
        public void SectionsPagesPackagesAndIndexComeBack()
        {
            var client = Client();

            Assert.Equal(new[] { "Brakes", "Wheels" }, client.Sections(7));
            Assert.Equal(new Dictionary<string, string> { { "1", "Brake pads" }, { "2", "Calipers" } }, client.SectionPages(7, "Brakes"));
            Assert.Equal(_wheels, client.PackageRawBytes(7, "3"));
            Assert.Equal(new[] { "A", "B", "C" }, client.Index(7));
            Assert.Equal(new[] { "Brake pads" }, client.IndexSubjectList(7, "b"));
            Assert.Equal(new[] { "Wheels" }, client.SubjectSectionList(7, "Alloy wheels"));
            Assert.Empty(client.Sections(8));
        }

        [Fact]
        public void KeywordSearchFindsThePageThatHoldsTheWord()
        {
            var results = Client().Find(7, "CALIPER");

            var result = Assert.Single(results);
            Assert.Equal("2", result.Page);
            Assert.Equal("Calipers", result.Title);
            Assert.Equal("2", Assert.Single(Client().Find(7, "'%caliper REBUILD%'")).Page);
        }

        [Fact]
        public void PageMailingItemsListTheCurrentPageThenItsArchivedAndEachImportedVersion()
        {
            PageItem older = ContentServer.Page("1", 1, "M0", 1);
            older.DocData = XpsPages.Page("older brake pads");
            DocumentDataCores.GetDataCore(7).Database.InsertArchivePageItem(older);
            var client = Client();
            byte[] first = XpsPages.Page("imported brake pads");
            byte[] second = XpsPages.Page("reimported brake pads");

            client.ImportArchivePage(7, "1", first);
            client.ImportArchivePage(7, "1", second);

            List<MailingItem> items = client.PageMailingItems(7, "1");
            Assert.Equal("M1 Archive, M0 OldArchive, Imported OldArchive, Imported OldArchive", string.Join(", ", items.Select(i => i.MailingNumber.Split(' ')[0] + " " + i.ContentSource)));
            Assert.Equal(first, client.ArchivePackageRawBytes(7, "1", items[2].MailingNumber));
            Assert.Equal(second, client.ArchivePackageRawBytes(7, "1", items[3].MailingNumber));
            Assert.Equal(new[] { items[3].MailingNumber, items[2].MailingNumber, "M2", "M1", "M0" }, client.MailingList(7).Select(m => m.Number));
            Assert.Equal(new[] { "2" }, client.MailingItems(7, "M2").Select(i => i.PageNumber));
        }

        [Fact]
        public void MachineTestAnswersOnlyWhereDocumentServicesRun()
        {
            int before = welderiaEndpoint.WindowsServiceDocumentServicesPort;
            var endpoint = new welderiaEndpoint("localhost");
            try
            {
                welderiaEndpoint.WindowsServiceDocumentServicesPort = HostServiceFactory.TcpServiceHostPort;
                Assert.True(endpoint.PingMachine().Result);
                Assert.Null(endpoint.LastException);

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
            _server.Publish(ContentServer.Page("1", 1));
            var results = new List<DocumentServices.RemoteConnectionsTestCompletedEventArgs>();
            DocumentServices.RemoteConnectionsTestCompletedEventHandler handler = e => results.Add(e);
            DocumentServices.OnRemoteConnectionsTestCompleted += handler;
            try
            {
                new DocumentServices().RequestCheckRemoteConnections("PC1");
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
                DataCoreSources sources = DocumentDataCores.InitDataCores(remote.Serialize());
                DocumentDataCores.RefreshAsync().Wait();

                Assert.Equal("OTHER-PC 3, " + Helpers.NetworkBrowser.FullComputerName() + " 7", string.Join(", ", sources.Select(s => s.MachineName + " " + s.OrderNum)));
                Assert.True(initialized.IsSet);
                Assert.Equal(Service.eRSR, Assert.Single(refreshed));
            }
            finally
            {
                DocumentServices.OnDataCoreRefreshed -= onRefreshed;
                DocumentDataCores.OnContentSourcesInitialized -= onInitialized;
            }

            Client().LoginUser(7, "ann", "pc1");
            Assert.Single(DocumentDataCores.DataCoresUsers());
            DocumentDataCores.CloseDataCores();
            Assert.Empty(DocumentDataCores.DataCoresUsers());
            Assert.Empty(Client().Subscriptions());
        }

        private void PublishStoredPagesAnd(params string[] newPages)
        {
            PageItem wheels = ContentServer.Page("3", 1);
            wheels.Section = "Wheels";
            _server.Publish(ContentServer.Page("1", 1));
            _server.Publish(ContentServer.Page("2", 1, "M2", 2));
            _server.Publish(wheels);
            foreach (string page in newPages)
                _server.Publish(ContentServer.Page(page, 1), "part " + page);
        }

        [Fact]
        public void EachPageOfARunIsToldWithItsCounterCountAndNumber()
        {
            PublishStoredPagesAnd("10", "5");
            var told = new List<string>();

            PriceUpdateRun.Ends(() => Client().RunPriceUpdate(7, "pc1"), e => told.Add(e.Counter + "/" + e.Count + " " + e.PageNumber));

            Assert.Equal(new[] { "1/2 5", "2/2 10" }, told);
        }

        [Fact]
        public void APriceUpdateThatCannotReachTheContentServerEndsWithItsError()
        {
            obdaLor.Properties.Settings.Default.ContentServerAddress = "http://localhost:" + EndpointTests.FreePort() + "/";

            var end = Assert.Single(PriceUpdateRun.Ends(() => Client().RunPriceUpdate(7, "pc1")));

            Assert.NotNull(end.Error);
            Assert.Equal(end.Error.Message, end.Message);
        }
    }
}
