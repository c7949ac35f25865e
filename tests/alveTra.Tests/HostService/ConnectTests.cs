using System;
using System.IO;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using obdaLor.Models;
using Xunit;

namespace alveTra.Tests.HostService
{
    /// <summary>
    /// Connecting the main window to this machine while the Reader hosts the document services
    /// itself, with no telroLor service: the model calls of MainWindow.LoadEndpoint__.
    /// </summary>
    public class ConnectTests : IDisposable
    {
        private readonly ContentServer _server = new ContentServer();

        public ConnectTests()
        {
            HostServiceFactory.TcpServiceHostPort = EndpointTests.FreePort();
            Assert.True(HostServiceFactory.StartHost());
            _server.Store(ContentServer.Page("1", 1), "brake pad set");
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            HostServiceFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        [Fact]
        public async Task FailedSettingsReadKeepsTheEndpointAndItsSavedSubscription()
        {
            welderiaEndpoint.WindowsServiceSettingsServicesPort = EndpointTests.FreePort();

            welderiaEndpoint endpoint = Endpoints.GetEndpoint("localhost", null, HostServiceFactory.TcpServiceHostPort);
            Assert.False(await endpoint.LoadSettingsAsync());
            await endpoint.LoadPriceGuidesAsync();

            Assert.True(endpoint.IsConnected);
            Assert.Null(endpoint.LastException);
            Assert.Equal(welderiaEndpoint.HostType.Local, endpoint.eHostType);
            Assert.Equal(7, endpoint.InstalledSubscriptions.FindSubscription(Service.eRSR, PriceRegion.ECA).OrderNumber);
        }
    }
}
