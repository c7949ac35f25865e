/*
 * Tests PageNavigator over a NetworkContentDataSource that logs in to the document services host
 * on a loopback TCP port. The constructor starts the host, stores five pages in the order-7 data
 * core, points the application's data core folder at the ContentServer root and reopens the cores;
 * Dispose closes the sources, the host and the cores. Several checks call PageNavigator's static
 * members (LeftPageNo, SearchPageNumberAsync, the section and move checks) and then read the
 * instance through Shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using Xunit;

namespace alveTra.Tests.ViewModels
{
    /// <summary>
    /// The page navigator over an order served by the document services on a loopback port:
    /// section Brakes holds pages 1 to 3, section Wheels pages 4 and 5.
    /// </summary>
    public class PageNavigatorTests : IDisposable
    {
        private readonly ContentServer _server = new ContentServer();
        private readonly List<NetworkContentDataSource> _sources = new List<NetworkContentDataSource>();

        public PageNavigatorTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // host can bind it, and the host and the data source are both given that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HostServiceFactory.TcpServiceHostPort = NetworkContentDataSource.ServiceMachinePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.True(HostServiceFactory.StartHost());

            for (int page = 1; page <= 5; page++)
            {
                PageItem item = ContentServer.Page(page.ToString(), 1);
                item.Section = page <= 3 ? "Brakes" : "Wheels";
                // Pages are stored with no lines, so their packages are empty; navigation here
                // needs only the page items and sections.
                _server.Store(item);
            }
            ApplicationPaths.DataCoreFolder = Path.Combine(_server.Root, "cores");
            // Closes any cores already open so that OpenDataCores opens those under the folder
            // just set.
            DocumentDataCores.CloseDataCores();
            DocumentDataCores.OpenDataCores();
        }

        public void Dispose()
        {
            foreach (var source in _sources)
                source.Close();
            HostServiceFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        private async Task<PageNavigator> OpenAsync(int viewerCount)
        {
            var source = new NetworkContentDataSource(Service.eRSR, PriceRegion.ECA, 7, "localhost");
            _sources.Add(source);
            // The login has to give back a non-empty string before the source is handed to the
            // navigator.
            Assert.NotEqual(string.Empty, source.LoginUser());
            var navigator = new PageNavigator() { ViewerCount = viewerCount, ContentDataSource = source };
            // Every navigator starts in Brakes on page 1, so each test begins from the same
            // spread.
            await navigator.LoadAsync("Brakes");
            await navigator.GotoPageViewAsync("1");
            return navigator;
        }

        private static string Shown(PageNavigator navigator)
        {
            // Gives, for example, "Brakes 3," for page 3 alone in one-page view and "Brakes 2,3"
            // for a spread of pages 2 and 3.
            return navigator.Section + " " + navigator.PrimaryPageNumber + "," + navigator.SecondaryPageNumber;
        }

        [Fact]
        public async Task NextAndPreviousStopAtTheFirstAndLastPageInOneAndTwoPageView()
        {
            PageNavigator navigator = await OpenAsync(1);
            // Previous from the first page leaves it shown.
            await navigator.SkipPreviousPageViewAsync();
            Assert.Equal("Brakes 1,", Shown(navigator));
            for (int i = 0; i < 3; i++)
                await navigator.SkipNextPageViewAsync();
            Assert.Equal("Brakes 3,", Shown(navigator));

            // Switching to two-page view on page 3, the last page of Brakes, shows the spread that
            // ends on it, 2 and 3.
            navigator.ViewerCount = 2;
            await navigator.Update();
            Assert.Equal("Brakes 2,3", Shown(navigator));
            await navigator.SkipPreviousPageViewAsync();
            Assert.Equal("Brakes 1,2", Shown(navigator));
            await navigator.SkipPreviousPageViewAsync();
            Assert.Equal("Brakes 1,2", Shown(navigator));
            // Two steps forward from 1,2 end on 2,3, so the spread never runs past the last page
            // of the section.
            await navigator.SkipNextPageViewAsync();
            await navigator.SkipNextPageViewAsync();
            Assert.Equal("Brakes 2,3", Shown(navigator));
        }

        [Fact]
        public async Task PageNumbersCrossSectionsAndOneThatDoesNotExistIsRefused()
        {
            PageNavigator navigator = await OpenAsync(2);
            Assert.True(await PageNavigator.SearchPageNumberAsync(3));
            Assert.Equal("Brakes 2,3", Shown(navigator));
            // Previous from a spread that starts on the page after the first shows the first.
            Assert.False(PageNavigator.EnablePageMovePrevious());
            Assert.True(await PageNavigator.SearchPageNumberAsync(PageNavigator.FirstPageNumber));
            Assert.Equal("Brakes 1,2", Shown(navigator));
            Assert.True(await PageNavigator.SearchPageNumberAsync(3));

            Assert.True(PageNavigator.EnablePageMoveNext());
            // Stepping LeftPageNo forward by two and searching it crosses from Brakes into Wheels;
            // 4,5 is the last spread of the order, so moving next is then off.
            Assert.True(await PageNavigator.SearchPageNumberAsync(PageNavigator.LeftPageNo += 2));
            Assert.Equal("Wheels 4,5", Shown(navigator));
            Assert.False(PageNavigator.EnablePageMoveNext());
            // Page 9 does not exist: the search returns false and the spread shown stays as it
            // was.
            Assert.False(await PageNavigator.SearchPageNumberAsync(9));
            Assert.Equal("Wheels 4,5", Shown(navigator));

            Assert.True(PageNavigator.IsPageSection(PageNavigator.LeftPageNo));
            // Moving to the section before Wheels makes moving previous possible again, and
            // stepping LeftPageNo back by two then shows the start of Brakes.
            Assert.True(await PageNavigator.GetPreviousPageSection());
            Assert.True(PageNavigator.EnablePageMovePrevious());
            Assert.True(await PageNavigator.SearchPageNumberAsync(PageNavigator.LeftPageNo -= 2));
            Assert.Equal("Brakes 1,2", Shown(navigator));
            // Brakes is the first section, so there is no section before it and the call returns
            // false.
            Assert.False(await PageNavigator.GetPreviousPageSection());
            Assert.True(await PageNavigator.GetNextPageSection());
            Assert.True(await PageNavigator.SearchPageNumberAsync(PageNavigator.LeftPageNo += 2));
            Assert.Equal("Wheels 4,5", Shown(navigator));
        }

        [Fact]
        public async Task AOnePageSectionInTwoPageViewShowsItsPageAndTheNumbersShownAreTold()
        {
            // Page 6 goes straight into the open order-7 core in a section of its own, so Hood
            // holds exactly one page.
            PageItem hood = ContentServer.Page("6", 1);
            hood.Section = "Hood";
            DocumentDataCores.GetDataCore(7).Database.InsertPageItem(hood, new byte[0]);
            PageNavigator navigator = await OpenAsync(2);
            await navigator.LoadAsync("Hood");
            var told = new List<string>();
            // The handler is attached after Hood is loaded, so only changes made by the page move
            // are recorded; the lock guards the list in case events arrive on other threads.
            navigator.PropertyChanged += (sender, e) => { lock (told) told.Add(e.PropertyName); };

            await navigator.GotoPageViewAsync("6");
            // In two-page view a one-page section shows its page alone, with an empty secondary
            // number.
            Assert.Equal("Hood 6,", Shown(navigator));
            Assert.Contains("PrimaryPageNumber", told);
            Assert.Contains("SecondaryPageNumber", told);
        }

        [Fact]
        public async Task TheSpreadStepsFromThePageShownWhenAMenuOrTheIndexGalleryShowedIt()
        {
            PageNavigator navigator = await OpenAsync(2);
            Assert.Equal(1, PageNavigator.LeftPageNo);

            // As the index pages gallery opens a page of it: its section, then the page.
            await navigator.LoadAsync("Wheels");
            await navigator.LoadGalleryAsync();
            // Opens the first page of the first gallery category of Wheels, as a click in the
            // gallery would.
            await navigator.GotoPageViewAsync(navigator.PageGalleryItems[0].GalleryCategoryItemSource[0].PageNumber);
            Assert.Equal("Wheels 4,5", Shown(navigator));
            // Going back by two from the Wheels spread lands on 2,3 in Brakes, showing that
            // LeftPageNo followed the page opened from the gallery rather than staying on page 1
            // where the navigator opened.
            Assert.True(await PageNavigator.SearchPageNumberAsync(PageNavigator.LeftPageNo -= 2));
            Assert.Equal("Brakes 2,3", Shown(navigator));
        }
    }
}
