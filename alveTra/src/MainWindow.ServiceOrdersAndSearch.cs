/*
 * Moves service-order refreshes, data-core installation and discovery, and keyword search onto
 * pool threads, so the main window stays responsive while they run. The refresh methods act only
 * when Helpers.CanConnectToRalbevikDotNet holds and a license is stored in the general settings,
 * and they pass that license to DocumentDataCores. The search handler reads the keyword from the
 * Keyword box and runs FindKeyword on the active pricebook content. It then groups the hits into a
 * title-sorted collection on the home search view model, and its finally block restores the box's
 * cursor and opacity.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataContract;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using alveTra.Settings;



namespace alveTra
{
    /// <summary>
    /// Represents the main window.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Refreshes one service order for the given service, price region and machine. When no
        /// connection is possible or no license is stored, the returned task completes without
        /// calling the web service.
        /// </summary>
        public async Task UpdateServiceOrderInformationAsync(Service service, PriceRegion priceRegion, string machineID)
        {
            if (Helpers.CanConnectToRalbevikDotNet)
            {
                await System.Threading.Tasks.TaskEx.Run(() =>
                {
                    // A null or empty license skips the refresh silently, and no error reaches the
                    // caller.
                    if (!string.IsNullOrEmpty(Settings.General.Default.License))
                    {
                        string licenseNumber = Settings.General.Default.License;
                        DocumentDataCores.RefreshServiceOrderUsingWebService(licenseNumber, service, priceRegion, machineID);
                    }
                });
            }
        }

        /// <summary>
        /// Uses the same guards as UpdateServiceOrderInformationAsync, but asks DocumentDataCores
        /// to refresh every service order for the license rather than one.
        /// </summary>
        public async Task RefreshAllServiceOrderInformationAsync()
        {
            if (Helpers.CanConnectToRalbevikDotNet)
            {
                await System.Threading.Tasks.TaskEx.Run(() =>
                {
                    if (!string.IsNullOrEmpty(Settings.General.Default.License))
                    {
                        string licenseNumber = Settings.General.Default.License;
                        DocumentDataCores.RefreshServiceOrderUsingWebService(licenseNumber);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Has no guards: the install runs on a pool thread, and any exception from InstallDataCore
        /// surfaces when the returned task is awaited.
        /// </summary>
        public async Task InstallDataCoreAsync(string rootPath, ServiceOrder serviceOrder)
        {
            await System.Threading.Tasks.TaskEx.Run(() => DocumentDataCores.InstallDataCore(rootPath, serviceOrder));
        }

        /// <summary>
        /// Shorthand for discovery with reset set to true.
        /// </summary>
        public async Task<DataCoreSources> ResetDataCoreSourcesAsync()
        {
            return await DiscoverDataCoreSourcesAsync(true);
        }

        public async Task<DataCoreSources> DiscoverDataCoreSourcesAsync(bool reset)
        {
            return await System.Threading.Tasks.TaskEx.Run(() => DiscoverDataCoreSources(reset));
        }

        private async void OnSearchButtonClick(object sender, RoutedEventArgs e)
        {
            // Opacity 0.75 dims the box while searching. Because the text is trimmed, "pipe " and
            // "pipe" count as the same keyword.
            this.Keyword.Opacity = 0.75;
            string keyword = this.Keyword.Text.Trim();
            try
            {
                // A repeated keyword returns at once, but the finally block still runs and resets
                // the box's look.
                if (this.HomeTabSearchViewModel.LastSearchKeyword == keyword)
                {
                    return;
                }

                this.Keyword.Cursor = Cursors.AppStarting;
                NetworkContentDataSource ds = this.HomeTabPricebookViewModel.ActiveContent;
                ExObservableCollection<KeywordSearchResult> results = await GetSearchResults(ds, keyword);

                // An empty result and one with more than 200 hits (for example 201) both replace
                // the results with an empty collection instead of showing them.
                if (results.Count > 200 || results.Count == 0)
                {
                    this.HomeTabSearchViewModel.IsTooManyKeywordResults = true;
                    this.HomeTabSearchViewModel.SearchResults = new KeywordSearchCollection();
                    await System.Threading.Tasks.TaskEx.Yield();
                    return;
                }

                this.HomeTabSearchViewModel.SearchResults = await GetSearchResultsCollection(ds, results);
            }
            finally
            {
                // The keyword is saved here even after an early return or an exception, so the
                // next click with the same text does nothing.
                this.HomeTabSearchViewModel.LastSearchKeyword = keyword;
                this.HomeTabSearchViewModel.IsRunningKeywordSearch = false;
                this.HomeTabSearchViewModel.IsTooManyKeywordResults = false;
                this.Keyword.Cursor = Cursors.Arrow;
                this.Keyword.Opacity = 1d;
            }
        }

        private async Task<ExObservableCollection<KeywordSearchResult>> GetSearchResults(NetworkContentDataSource ds, string keyword)
        {
            // FindKeyword runs on a pool thread, and the handler resumes with its results after
            // the await.
            return await System.Threading.Tasks.TaskEx.Run(() => ds.FindKeyword(keyword));
        }

        private async Task<KeywordSearchCollection> GetSearchResultsCollection(NetworkContentDataSource ds, ExObservableCollection<KeywordSearchResult> results)
        {
            // Turns the flat hits into collection items, each carrying its pages and tagged with
            // the searched data source's service and region.
            return await System.Threading.Tasks.TaskEx.Run(() =>
            {
                // Section IDs are loaded on the pool thread from the data source searched, as each
                // pricebook has its own sections.
                this.SectionsIDs = ds.SectionIDs;

                KeywordSearchCollection collection = new KeywordSearchCollection();
                foreach (KeywordSearchResult result in results)
                {
                    KeywordSearchCollectionItem item = new KeywordSearchCollectionItem
                    {
                        Title = result.Title,
                        Section = result.Section,
                        SectionID = this.SectionsIDs[result.Section],
                        eService = ds.eService,
                        eRegion = ds.ePriceRegion
                    };
                    // IndexOf relies on the item type's equality to find an existing entry. For
                    // example, if items match by title, hits A page 3, B page 5 and A page 9 give
                    // two items, with A holding pages 3 and 9.
                    int index = collection.IndexOf(item);
                    PricebookPageItem page = new PricebookPageItem
                    {
                        eService = item.eService,
                        eRegion = item.eRegion,
                        Section = item.Section,
                        SectionID = item.SectionID,
                        PageNumber = result.Page,
                        PageTitle = result.Title
                    };
                    if (index == -1)
                    {
                        item.AddPage(page);
                        collection.Add(item);
                    }
                    else
                    {
                        collection[index].AddPage(page);
                    }
                }

                // Sorting by Title happens after grouping, so the pages inside each item keep the
                // order FindKeyword returned them in.
                collection.Sort(p => p.Title, ListSortDirection.Ascending);
                return collection;
            });
        }
    }
}
