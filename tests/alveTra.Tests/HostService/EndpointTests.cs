/*
 * Runs a welderiaEndpoint against document services hosted in-process on a loopback port, over
 * data cores opened from a folder under a ContentServer root. The constructor gives one free port
 * to both the host and the endpoint, starts the host, stores and publishes pages 1 and 2, and then
 * reopens the data cores from the new folder. Dispose closes the host and the cores. Each test
 * drives the endpoint through settings, subscriptions, an update check and run, or page bytes, and
 * checks what it reports. Where a test needs a service that does not answer, it first points a
 * static port at an unused one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using alveTra.ViewModels;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using obdaLor.Models;
using telroLor;
using telroLorService;
using Xunit;

namespace alveTra.Tests.HostService
{
    /// <summary>
    /// A content machine on loopback: the document services over order 7's data core, reached
    /// through a welderiaEndpoint of "localhost".
    /// </summary>
    public class EndpointTests : IDisposable
    {
        private readonly ContentServer _server = new ContentServer();
        private readonly welderiaEndpoint _endpoint = new welderiaEndpoint("localhost");
        /// <summary>
        /// Bytes that Store returned for pages 1 and 2, compared later with what the endpoint
        /// serves for those pages.
        /// </summary>
        private readonly byte[] _brakes, _calipers;

        public EndpointTests()
        {
            // Both ports are static and get the same free port, so the endpoint's calls reach the
            // host started next; each test's constructor sets them again.
            HostServiceFactory.TcpServiceHostPort = welderiaEndpoint.WindowsServiceDocumentServicesPort = FreePort();
            Assert.True(HostServiceFactory.StartHost());
            _brakes = _server.Store(ContentServer.Page("1", 1), "brake pad set");
            _calipers = _server.Store(ContentServer.Page("2", 1), "caliper rebuild kit");
            _server.Publish(ContentServer.Page("1", 1));
            _server.Publish(ContentServer.Page("2", 1));
            // The folder is set before the cores are closed and reopened, so OpenDataCores reads
            // the cores under this root instead of whatever was open before.
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            HostServiceFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        internal static int FreePort()
        {
            // Port 0 makes the system choose a free loopback port; the listener stops at once so
            // the port can be bound by whoever is given it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Connecting the main window to this machine while the Reader hosts the services itself,
        /// with no telroLor service: the model calls of MainWindow.LoadEndpointAsync.
        /// </summary>
        [Fact]
        public async Task FailedSettingsReadKeepsTheEndpointAndItsSavedSubscription()
        {
            // A fresh free port with nothing listening, so the settings read fails while the
            // document services still answer on the host's port.
            welderiaEndpoint.WindowsServiceSettingsServicesPort = FreePort();

            welderiaEndpoint endpoint = Endpoints.GetEndpoint("localhost", null, HostServiceFactory.TcpServiceHostPort);
            Assert.False(await endpoint.LoadSettingsAsync());
            await endpoint.LoadPriceGuidesAsync();

            Assert.True(endpoint.IsConnected);
            Assert.Null(endpoint.LastException);
            Assert.Equal(welderiaEndpoint.HostType.Local, endpoint.eHostType);
            // One subscription, for order 7 in eRSR/ECA, holding the two pages published in the
            // constructor.
            Assert.Equal(2, Assert.Single(endpoint.InstalledSubscriptions).PageCount);
            Assert.Equal(7, endpoint.InstalledSubscriptions.FindSubscription(Service.eRSR, PriceRegion.ECA).OrderNumber);
        }

        [Fact]
        public async Task CheckedUpdateListsItsPagesAndItsOneRunAtATimeStoresAndTellsThemInPageOrder()
        {
            // Page 20 goes straight into order 7's core before it is published, so the check finds
            // only pages 5 and 10 missing, and the one checked event carries 2.
            DocumentDataCores.GetDataCore(7).Database.InsertPageItem(ContentServer.Page("20", 1), XpsPages.Page("part 20"));
            _server.Publish(ContentServer.Page("20", 1));
            _server.Publish(ContentServer.Page("10", 1), "part 10");
            _server.Publish(ContentServer.Page("5", 1), "part 5");
            var checkedCounts = new List<int>();
            var checkedUpdate = new ManualResetEventSlim();
            DocumentServices.CheckedPriceUpdateAvailableEventHandler onChecked = e => { checkedCounts.Add(e.DocumentCount); checkedUpdate.Set(); };
            DocumentServices.OnCheckedPriceUpdateAvailable += onChecked;
            try
            {
                // The check's result arrives through OnCheckedPriceUpdateAvailable, which the wait
                // below blocks on; the handler is removed in finally because the event is static.
                await _endpoint.CheckPriceUpdateAvailable(7);
                Assert.True(checkedUpdate.Wait(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                DocumentServices.OnCheckedPriceUpdateAvailable -= onChecked;
            }
            Assert.Equal(new[] { 2 }, checkedCounts);
            // 5 comes before 10, although 10 was published first and "10" sorts before "5" as a
            // string.
            Assert.Equal(new[] { "5", "10" }, _endpoint.PriceUpdatePendingPages(7).Select(p => p.Number));

            var told = new List<string>();
            // Ends runs the update and calls the handler on each progress. The handler calls
            // RunPriceUpdate again mid-run, yet the counters read 1/2 and 2/2 and one end arrives
            // with no error, so the second call started no second run.
            Assert.Null(Assert.Single(PriceUpdateRun.Ends(() => _endpoint.RunPriceUpdate(7).Wait(), e =>
            {
                told.Add(e.Counter + "/" + e.Count + " " + e.PageNumber);
                _endpoint.RunPriceUpdate(7).Wait();
            })).Value.Error);
            Assert.Equal(new[] { "1/2 5", "2/2 10" }, told);

            welderiaSubscription subscription = _endpoint.GetSubscription(7);
            // Five pages: 1 and 2 from the constructor, 20 inserted directly, and 5 and 10 from
            // the run.
            Assert.Equal(5, subscription.PageCount);
            Assert.NotEqual(DateTime.MinValue, subscription.LastUpdateCheck);
            Assert.Equal(new[] { "1", "2", "5", "10", "20" }, new DocumentServices().SectionPageList(7, "Brakes"));
            Assert.Equal(new[] { "5" }, new DocumentServices().Find(7, "part 5").Select(r => r.Page));
        }

        [Fact]
        public async Task CancelStopsARunningUpdateAfterThePageItIsOnAndItsEndIsToldOnce()
        {
            foreach (string page in new[] { "5", "6", "7" })
                _server.Publish(ContentServer.Page(page, 1), "page " + page);

            var told = new List<string>();
            // The handler cancels on the first progress, for page 5. Page 6 is still reported,
            // page 7 never is, and the single end is keyed "aborted".
            Assert.Equal("aborted", Assert.Single(PriceUpdateRun.Ends(() => _endpoint.RunPriceUpdate(7).Wait(), e => { told.Add(e.PageNumber); _endpoint.CancelPriceUpdate(7).Wait(); })).Key);
            Assert.Equal(new[] { "5", "6" }, told);

            // Three pages: 1 and 2 from the constructor, plus one kept from the cancelled run.
            Assert.Equal(3, _endpoint.GetSubscription(7).PageCount);
        }

        [Fact]
        public void UpdatePageAndSearchHitBytesComeBack()
        {
            _server.Publish(ContentServer.Page("5", 1), "hub");
            // GetPageStreamBytes takes no order number, so the current subscription is set to
            // order 7 first.
            _endpoint.CurrentSubscription = new welderiaSubscription() { OrderNumber = 7 };

            // The update page must equal the content server's own file for page 5, under
            // content/eRSR/ECA/Brakes.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.Root, "content", "eRSR", "ECA", "Brakes", "5.xps")), _endpoint.GetUpdatePageStreamBytes(7, "Brakes", "5"));
            Assert.Equal(_calipers, _endpoint.GetSearchPageStreamBytes(0, 7, "caliper", "2"));
            Assert.Equal(_brakes, _endpoint.GetPageStreamBytes("Brakes", "1"));
        }

        [Fact]
        public async Task MachineThatDoesNotAnswerIsNotConnected()
        {
            // Both endpoint ports point at one free port with nothing listening, so every call
            // below fails to connect.
            welderiaEndpoint.WindowsServiceDocumentServicesPort = welderiaEndpoint.WindowsServiceSettingsServicesPort = FreePort();

            await _endpoint.LoadPriceGuidesAsync();

            Assert.False(_endpoint.IsConnected);
            // The failed load is kept on the endpoint instead of being thrown, and it leaves no
            // subscriptions.
            Assert.NotNull(_endpoint.LastException);
            Assert.Empty(_endpoint.InstalledSubscriptions);
            Assert.Null(_endpoint.GetSubscription(7));
            Assert.False(await _endpoint.LoadSettingsAsync());
            // The data source is pointed at the same unanswered port before it pings.
            NetworkContentDataSource.ServiceMachinePort = welderiaEndpoint.WindowsServiceDocumentServicesPort;
            Assert.False(new NetworkContentDataSource(Service.eRSR, PriceRegion.ECA, 7, "localhost").PingHost());
        }

        [Fact]
        public async Task RemoteClientSettingsWrittenToTheServiceAreReadBack()
        {
            // The settings host and the endpoint's settings port share a free port of their own,
            // and the settings file sits under the server root.
            ServiceSettingsHostCore.TcpServiceHostPort = welderiaEndpoint.WindowsServiceSettingsServicesPort = FreePort();
            ServiceHost host = ServicesSettings.Open(Path.Combine(_server.Root, "telroLorService.settings"));
            try
            {
                // Both default to false; each is read back true once, beside the other false.
                foreach (bool canRun in new[] { true, false })
                {
                    IServicesSettingsContract client = ServiceSettingsHostCore.TcpClient("localhost", ServiceSettingsHostCore.TcpServiceHostPort);
                    client.SetRemoteClientsCanRunUpdates(canRun);
                    client.SetRemoteClientsNotifiedOfUpdates(!canRun);
                    // The writing client is disconnected before the endpoint reads both values
                    // back through its own call.
                    welderiaEndpoint.DisconnectClient(client);

                    Assert.True(await _endpoint.LoadSettingsAsync());
                    Assert.Equal(canRun, _endpoint.RemoteClientsCanRunUpdate);
                    Assert.Equal(!canRun, _endpoint.RemoteClientsNotifiedOfUpdates);
                }
            }
            finally
            {
                host.Close();
            }
        }
    }
}
