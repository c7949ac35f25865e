/*
 * Tests the client calls to the web service that WebService.Open hosts on a free loopback port,
 * with the data cores reopened from the ContentServer folder so this machine holds order 7. The
 * constructor stores the service address in settings, so the clients under test connect to that
 * host; Dispose closes the host and the cores. The hosted service refuses the licence calls with
 * FaultException<string>, and the tests check how each caller reports it: as LastException, as an
 * internet error event, or as a failed registration notice. The last test writes a login record
 * straight into a data core.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using alveTra.Tests.HostService;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;
using obdaLor.Models;
using welderiaWebService;
using Xunit;

namespace alveTra.Tests.welderiaWCFService
{
    /// <summary>
    /// The vendor's web service stand-in on a loopback port, and this machine's data core of
    /// order 7.
    /// </summary>
    public class WebServiceTests : IDisposable
    {
        /// <summary>
        /// Any licence text serves; the last test checks that it never reaches the database file.
        /// </summary>
        private const string License = "ANY-LICENCE";
        private readonly ContentServer _server = new ContentServer();
        private readonly ServiceHost _webService;

        public WebServiceTests()
        {
            // The same address is stored in settings and handed to WebService.Open, so the clients
            // and the host agree on it.
            _webService = WebService.Open(obdaLor.Properties.Settings.Default.WebServiceAddress = Address(EndpointTests.FreePort()));
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            _webService.Close();
            DocumentDataCores.CloseDataCores();
        }

        private static string Address(int port)
        {
            return "http://localhost:" + port + "/welderiaWebService";
        }

        [Fact]
        public void PingReportsNoError()
        {
            Assert.Equal(string.Empty, welderiaWCFServiceClient.PingWithExceptionMessage());
            Assert.True(Helpers.CanConnectToRalbevikDotNet);
        }

        [Fact]
        public void PingWhereNothingListensGivesItsErrorText()
        {
            // A new free port where nothing listens: the ping then fails and returns a non-empty
            // message.
            obdaLor.Properties.Settings.Default.WebServiceAddress = Address(EndpointTests.FreePort());

            Assert.NotEmpty(welderiaWCFServiceClient.PingWithExceptionMessage());
            Assert.False(Helpers.CanConnectToRalbevikDotNet);
        }

        [Fact]
        public async Task TheOrdersOfALicenceAreRefusedAndNoneIsListedAsPurchased()
        {
            var endpoint = new welderiaEndpoint("localhost") { License = License };
            await endpoint.LoadPurchasedPriceGuidesAsync();

            Assert.Empty(endpoint.PurchasedServiceOrders);
            // The fault's Detail names the call that was refused.
            Assert.Equal("AllOrders", Assert.IsType<FaultException<string>>(endpoint.LastException).Detail);
        }

        [Fact]
        public void TheRefreshOfAnOrderIsRefusedAndToldAsAnInternetError()
        {
            Exception told = null;
            bool refreshed = false;
            // The static handlers are removed in finally so they do not outlive this test.
            DocumentDataCores.InternetExceptionEventHandler onError = e => told = e;
            DocumentDataCores.ServiceOrderRefreshedEventHandler onRefreshed = e => refreshed = true;
            DocumentDataCores.OnInternetException += onError;
            DocumentDataCores.OnServiceOrderRefreshed += onRefreshed;
            try
            {
                DocumentDataCores.RefreshServiceOrderUsingWebService(License);
            }
            finally
            {
                DocumentDataCores.OnInternetException -= onError;
                DocumentDataCores.OnServiceOrderRefreshed -= onRefreshed;
            }

            Assert.IsType<FaultException<string>>(told);
            Assert.False(refreshed);
        }

        [Fact]
        public async Task AnOrderInstallOnAListedDriveIsRefusedAtRegistrationToldPublishedAndInstallsNothing()
        {
            // The document services host listens on a free port that the endpoint is also given,
            // and the callback host on another; PublishNotices and Subscribe connect a listener so
            // the notices sent can be read back with Next.
            HostServiceFactory.TcpServiceHostPort = welderiaEndpoint.WindowsServiceDocumentServicesPort = EndpointTests.FreePort();
            HostServiceFactory.StartHost();
            HostServiceCallbackFactory.TcpServiceHostPort = EndpointTests.FreePort();
            HostServiceCallbackFactory.StartHost();
            telroLorService.Program.PublishNotices(new DocumentServicesNotificationsService());
            var window = new NotificationsTests.Window();
            window.Subscribe();
            DocumentServices.MachineIDRegisteredEventArgs told = null;
            DocumentServices.MachineIDRegisteredEventHandler onRegistered = e => told = e;
            DocumentServices.OnMachineIDRegistered += onRegistered;
            try
            {
                var endpoint = new welderiaEndpoint("localhost");
                Assert.True(await endpoint.GetLocalDrives());
                // Picks the listed drive that holds the temporary folder, so the install targets a
                // drive the service reports.
                DriveInfoContract drive = endpoint.ServiceHostedLocalDrives.First(d => d.Name == Path.GetPathRoot(_server.Root));

                // Asks to install order 42 for machine PC1 into a welderia folder on that drive;
                // the web service refuses the registration.
                endpoint.InstallOrder(drive.Name + "welderia", 42, "PC1", drive.SerialNumber, License);

                Assert.False(told.Result);
                Assert.Equal(42, told.ServiceOrder.iNumber);
                Assert.IsType<FaultException<string>>(told.Error);
                // The notice joins its fields with a bar: registered, the machine, the order, the
                // drive serial, the result False and the error message.
                Assert.Equal("registered|PC1|42|" + drive.SerialNumber + "|False|" + told.Error.Message, window.Next());
                // No second notice arrives within 500 ms, and nothing of order 42 is installed,
                // neither a data core nor its folder.
                Assert.Null(window.Next(500));
                Assert.Null(DocumentDataCores.GetDataCore(42));
                Assert.False(Directory.Exists(Path.Combine(ApplicationPaths.DataCoreFolder, "42")));
            }
            finally
            {
                DocumentServices.OnMachineIDRegistered -= onRegistered;
                HostServiceFactory.Host.Close();
                HostServiceCallbackFactory.Host.Abort();
            }
        }

        [Fact]
        public async Task ALoginRecordWrittenToADataCoreIsReadBackFromIt()
        {
            DocumentServicesNotificationsService notifier = null;
            var writer = new DataCoreLoginDataWriter(ref notifier);
            var errorContext = new DataCoreErrorContext();
            DateTime before = DateTime.Now;

            await writer.WriteAsync(errorContext, new ServiceOrder() { iNumber = 7 }, "1A2B-3C4D", "ann", License, "alveTra - 1.0.0.0");

            Assert.Null(errorContext.Error);
            // The database file is XML, and the login fields are read from the Core element under
            // its root.
            string database = Path.Combine(_server.Root, "cores", "7", DataCore.DataBaseFileName);
            XElement core = XDocument.Load(database).Root.Element("Core");
            Assert.Equal(new[] { "1A2B-3C4D", "ann", "alveTra - 1.0.0.0" }, new[] { "MachineID", "UserID", "UserAgent" }.Select(c => (string)core.Element(c)));
            // LastAccessed has to lie between the moment before the write and now.
            Assert.InRange(XmlConvert.ToDateTime((string)core.Element("LastAccessed"), XmlDateTimeSerializationMode.Unspecified), before, DateTime.Now);
            Assert.DoesNotContain(License, File.ReadAllText(database));

            // Order 8 has no data core here, so the write reports an InvalidOperationException
            // through errorContext rather than throwing from the await.
            await writer.WriteAsync(errorContext, new ServiceOrder() { iNumber = 8 }, "1A2B-3C4D", "ann", License, "alveTra - 1.0.0.0");
            Assert.IsType<InvalidOperationException>(errorContext.Error);
        }
    }
}
