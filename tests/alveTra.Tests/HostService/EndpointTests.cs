using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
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

        public EndpointTests()
        {
            HostServiceFactory.TcpServiceHostPort = welderiaEndpoint.WindowsServiceDocumentServicesPort = FreePort();
            Assert.True(HostServiceFactory.StartHost());
            _server.Store(ContentServer.Page("1", 1), "brake pad set");
            _server.Store(ContentServer.Page("2", 1), "caliper rebuild kit");
            _server.Publish(ContentServer.Page("1", 1));
            _server.Publish(ContentServer.Page("2", 1));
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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the order's price update through the endpoint and waits for the machine to tell
        /// its end.
        /// </summary>
        private async Task RunUpdate(DocumentServices.PriceUpdateProgressEventHandler onProgress = null)
        {
            var ended = new ManualResetEventSlim();
            DocumentServices.PriceUpdateProgressEventHandler onEnd = e => ended.Set();
            DocumentServices.OnPriceUpdateProgress += onProgress;
            DocumentServices.OnPriceUpdateCompleted += onEnd;
            DocumentServices.OnPriceUpdateAborted += onEnd;
            try
            {
                await _endpoint.RunPriceUpdate(7);
                Assert.True(ended.Wait(TimeSpan.FromSeconds(60)));
            }
            finally
            {
                DocumentServices.OnPriceUpdateProgress -= onProgress;
                DocumentServices.OnPriceUpdateCompleted -= onEnd;
                DocumentServices.OnPriceUpdateAborted -= onEnd;
            }
        }

        [Fact]
        public async Task ConnectingListsTheInstalledSubscriptionWithItsPageCount()
        {
            await _endpoint.LoadPriceGuidesAsync();

            Assert.True(_endpoint.IsConnected);
            welderiaSubscription subscription = Assert.Single(_endpoint.InstalledSubscriptions);
            Assert.Equal(7, subscription.OrderNumber);
            Assert.Equal(2, subscription.PageCount);
            Assert.Equal(welderiaEndpoint.HostType.Local, _endpoint.eHostType);
        }

        [Fact]
        public async Task CheckedUpdateListsItsPagesAndItsRunStoresThem()
        {
            _server.Publish(ContentServer.Page("5", 1), "hub");
            var checkedUpdate = new ManualResetEventSlim();
            DocumentServices.CheckedPriceUpdateAvailableEventHandler onChecked = e => checkedUpdate.Set();
            DocumentServices.OnCheckedPriceUpdateAvailable += onChecked;
            try
            {
                await _endpoint.CheckPriceUpdateAvailable(7);
                Assert.True(checkedUpdate.Wait(TimeSpan.FromSeconds(20)));
            }
            finally
            {
                DocumentServices.OnCheckedPriceUpdateAvailable -= onChecked;
            }
            Assert.Equal(new[] { "5" }, _endpoint.PriceUpdatePendingPages(7).Select(p => p.Number));

            await RunUpdate();

            welderiaSubscription subscription = _endpoint.GetSubscription(7);
            Assert.Equal(3, subscription.PageCount);
            Assert.NotEqual(DateTime.MinValue, subscription.LastUpdateCheck);
        }

        [Fact]
        public async Task CancelStopsARunningUpdateAfterThePageItIsOn()
        {
            foreach (string page in new[] { "5", "6", "7" })
                _server.Publish(ContentServer.Page(page, 1), "page " + page);

            await RunUpdate(e => _endpoint.CancelPriceUpdate(7).Wait());

            Assert.Equal(3, _endpoint.GetSubscription(7).PageCount);
        }

        [Fact]
        public void UpdatePageAndSearchHitBytesComeBack()
        {
            _server.Publish(ContentServer.Page("5", 1), "hub");
            _endpoint.CurrentSubscription = new welderiaSubscription() { OrderNumber = 7 };

            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.Root, "content", "eRSR", "ECA", "Brakes", "5.xps")), _endpoint.GetUpdatePageStreamBytes(7, "Brakes", "5"));
            Assert.Equal(_server.Core.DocumentBytes("2"), _endpoint.GetSearchPageStreamBytes(0, 7, "caliper", "2"));
            Assert.Equal(_server.Core.DocumentBytes("1"), _endpoint.GetPageStreamBytes("Brakes", "1"));
        }

        [Fact]
        public async Task MachineThatDoesNotAnswerIsNotConnected()
        {
            welderiaEndpoint.WindowsServiceDocumentServicesPort = welderiaEndpoint.WindowsServiceSettingsServicesPort = FreePort();

            await _endpoint.LoadPriceGuidesAsync();

            Assert.False(_endpoint.IsConnected);
            Assert.NotNull(_endpoint.LastException);
            Assert.Empty(_endpoint.InstalledSubscriptions);
            Assert.Null(_endpoint.GetSubscription(7));
            Assert.False(await _endpoint.LoadSettingsAsync());
        }

        [Fact]
        public async Task RemoteClientSettingsWrittenToTheServiceAreReadBack()
        {
            ServiceSettingsHostCore.TcpServiceHostPort = welderiaEndpoint.WindowsServiceSettingsServicesPort = FreePort();
            ServiceHost host = ServicesSettings.Open(Path.Combine(_server.Root, "telroLorService.settings"));
            try
            {
                IServicesSettingsContract client = ServiceSettingsHostCore.TcpClient("localhost", ServiceSettingsHostCore.TcpServiceHostPort);
                client.SetRemoteClientsCanRunUpdates(true);
                client.SetRemoteClientsNotifiedOfUpdates(true);
                welderiaEndpoint.DisconnectClient(client);

                Assert.True(await _endpoint.LoadSettingsAsync());
                Assert.True(_endpoint.RemoteClientsCanRunUpdate);
                Assert.True(_endpoint.RemoteClientsNotifiedOfUpdates);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
