/*
 * Drives DocumentServices in-process, with no host, over data cores reopened from a folder under a
 * ContentServer root, and checks how a price update ends and what it leaves behind. In two tests a
 * run is stopped, once by a throwing progress handler and once by a proxy setting that is not an
 * address; a second run then shows the order was released. One test installs an order on the drive
 * that holds the server root and reopens the cores to see that its status and machine ID were
 * kept. The last sends every download through a loopback listener acting as an HTTP proxy and
 * records the URLs requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using Xunit;

namespace alveTra.Tests.HostService
{
    /// <summary>
    /// The host's own runs over order 7's data core: how a price update ends, what an installed
    /// order keeps, and the proxy its downloads take.
    /// </summary>
    public class HostMendsTests : IDisposable
    {
        private readonly ContentServer _server = new ContentServer();

        public HostMendsTests()
        {
            // Cores are reopened from this root, so order 7 here holds only what each test
            // publishes.
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            DocumentDataCores.CloseDataCores();
        }

        [Fact]
        public void ARunStoppedByAListenerEndsWithItsErrorAndFreesItsOrderWhoseNextRunTellsItsMessage()
        {
            _server.Publish(ContentServer.Page("4", 1), "part 4");
            _server.Publish(ContentServer.Page("5", 1), "part 5");
            Action run = () => new DocumentServices().RunPriceUpdate(7, "pc1");
            // The handler throws on the first progress; Ends then yields one end whose Error is
            // that exception, and nothing escapes the run.
            DocumentServices.PriceUpdateProgressEventArgs stopped = Assert.Single(PriceUpdateRun.Ends(run, e => { throw new InvalidOperationException("listener failed"); })).Value;

            Assert.Equal("listener failed", stopped.Error.Message);
            // A second run, with no handler, completes, so the failed run did not leave order 7
            // held.
            DocumentServices.PriceUpdateProgressEventArgs completed = Assert.Single(PriceUpdateRun.Ends(run)).Value;
            Assert.Null(completed.Error);
            Assert.StartsWith("Price update completed.", completed.Message);
            // Only 4 and 5, since this class stores no pages 1 and 2.
            Assert.Equal(new[] { "4", "5" }, new DocumentServices().SectionPageList(7, "Brakes"));
        }

        [Fact]
        public void ARunWhoseProxySettingIsNoAddressEndsWithThatErrorAndFreesItsOrder()
        {
            _server.Publish(ContentServer.Page("4", 1), "part 4");
            Action run = () => new DocumentServices().RunPriceUpdate(7, "pc1");
            // Not parseable as a URI, so the run ends with a UriFormatException. The setting is
            // shared by every test, so it is reset to empty in finally.
            obdaLor.Properties.Settings.Default.GlobalProxyAddress = "no address";
            try
            {
                Assert.IsType<UriFormatException>(Assert.Single(PriceUpdateRun.Ends(run)).Value.Error);
            }
            finally
            {
                obdaLor.Properties.Settings.Default.GlobalProxyAddress = string.Empty;
            }
            // With the setting cleared, the next run ends without error, so the stopped run
            // released the order.
            Assert.Null(Assert.Single(PriceUpdateRun.Ends(run)).Value.Error);
        }

        [Fact]
        public void AnOrderInstalledOnAChosenDriveIsOpenedThereAtTheNextStartWithTheOrderAndMachineIDItKeeps()
        {
            const int orderNum = 90817;
            // Takes the drive whose name is the root of the server folder and appends "welderia":
            // for a drive named C:\ this gives C:\welderia, and the order goes into its subfolder
            // 90817.
            string root = new DocumentServices().LocalDrives().First(d => d.Name == Path.GetPathRoot(_server.Root)).Name + "welderia";
            string folder = Path.Combine(root, orderNum.ToString());
            string built = Path.Combine(_server.Root, "built");
            // A core holding page 40 is built, then zipped into data.gdb.zip under
            // content/eRSR/ECA/90817, beside the order's other content.
            new DataCore(built).Database.InsertPageItem(ContentServer.Page("40", 1), XpsPages.Page("tyre"));
            string archive = Path.Combine(_server.Root, "content", "eRSR", "ECA", orderNum.ToString(), "data.gdb.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            ZipFile.CreateFromDirectory(built, archive);
            // Status 3, the expiry and the machine ID are the values checked after reopening.
            var returned = new ServiceOrder() { iNumber = orderNum, iService = (int)Service.eRSR, iPriceRegion = (int)PriceRegion.ECA, iStatus = 3, dExpiryDate = new DateTime(2026, 1, 31), sMachineID = "1A2B-3C4D" };
            var loaded = new List<DocumentServices.DataCoreLoadedEventArgs>();
            DocumentServices.DataCoreLoadedEventHandler onLoaded = e => loaded.Add(e);
            // Records whether root already existed, so cleanup deletes it only when this test made
            // it.
            bool rootMade = !Directory.Exists(root);
            try
            {
                DocumentDataCores.InstallDataCore(root, returned);
                Assert.True(File.Exists(Path.Combine(folder, DataCore.DataBaseFileName)));

                // Closing and reopening stands in for the next start; the handler is attached in
                // between, so it sees only the reopen's loads.
                DocumentDataCores.CloseDataCores();
                DocumentServices.OnDataCoreLoaded += onLoaded;
                DocumentDataCores.OpenDataCores();

                DocumentServices.DataCoreLoadedEventArgs reopened = Assert.Single(loaded, e => e.OrderNum == orderNum);
                Assert.Equal("1A2B-3C4D 3", reopened.MachineID + " " + reopened.ServiceOrder.iStatus);
                Assert.Contains(DocumentDataCores.LoadLocalDataCoreSources(), s => s.OrderNum == orderNum && s.DeviceID == "1A2B-3C4D");
                List<SubscriptionContract> subscriptions = new DocumentServices().Subscriptions();
                SubscriptionContract installed = subscriptions.Single(s => s.OrderNumber == orderNum);
                Assert.Equal(folder, installed.RootPath);
                Assert.Equal("3 2026-01-31 1A2B-3C4D", installed.ServiceOrder.iStatus + " " + installed.ServiceOrder.dExpiryDate.ToString("yyyy-MM-dd") + " " + installed.ServiceOrder.sMachineID);
                // Order 7 from the default folder still loads beside the order on the chosen
                // drive.
                Assert.Equal(7, subscriptions.Single(s => s.OrderNumber == 7).ServiceOrder.iNumber);
            }
            finally
            {
                DocumentServices.OnDataCoreLoaded -= onLoaded;
                // Cores are closed before the folder is deleted, so no core is open on it.
                DocumentDataCores.CloseDataCores();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                if (rootMade && Directory.Exists(root))
                    Directory.Delete(root);
            }
        }

        [Fact]
        public void TheHostsDownloadsGoThroughTheProxyTheUserSet()
        {
            // A loopback listener plays the proxy. It records the request target of each
            // connection and answers 404, so every download fails fast after being seen.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var requests = new List<string>();
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = proxy.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            lock (requests)
                                requests.Add(new StreamReader(stream).ReadLine().Split(' ')[1]);
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            obdaLor.Properties.Settings.Default.GlobalProxyAddress = "http://localhost:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/";
            // The .invalid domain is reserved and never resolves, so a request can only be
            // answered through the proxy.
            obdaLor.Properties.Settings.Default.ContentServerAddress = "http://content.invalid/";
            var checkedUpdate = new ManualResetEventSlim();
            DocumentServices.CheckedPriceUpdateAvailableEventHandler onChecked = e => checkedUpdate.Set();
            DocumentServices.OnCheckedPriceUpdateAvailable += onChecked;
            try
            {
                var services = new DocumentServices();
                // The proxy's 404 surfaces as a WebException.
                Assert.Throws<WebException>(() => services.UpdatePagePackageBytes(7, "Brakes", "1"));
                services.RequestCheckRemoteConnections("pc1");
                DocumentDataCores.InstallDataCore(ApplicationPaths.DataCoreFolder, new ServiceOrder() { iNumber = 8, iService = (int)Service.eRSR, iPriceRegion = (int)PriceRegion.ECA });
                services.CheckPriceUpdateAvailable(7, "pc1");
                // The update check reports through the event; waiting for it ensures its request
                // was made before the proxy stops.
                Assert.True(checkedUpdate.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                DocumentServices.OnCheckedPriceUpdateAvailable -= onChecked;
                obdaLor.Properties.Settings.Default.GlobalProxyAddress = string.Empty;
                proxy.Stop();
            }

            string service = "http://content.invalid/eRSR/ECA/";
            // Four targets for the four calls above, in order: the page package, a checklist,
            // order 8's archive from the install, and the update check's checklist.
            Assert.Equal(new[] { service + "Brakes/1.xps", service + "checklist.xml", service + "8/data.gdb.zip", service + "checklist.xml" }, requests);
        }
    }
}
