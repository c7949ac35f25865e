using System;
using System.Collections.Generic;
using System.Linq;
using obdaLor.Model.Documents;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Windows;
using alveTra.Settings;

namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// View model for one zendario section. It holds the loaded pages, the one or two pages on
    /// screen, a history of recent pages and the category gallery. Equals compares only Service and
    /// Region.
    /// </summary>
    public class PageNavigator : NotificationEntity, IEquatable<PageNavigator>
    {
        #region Fields (9)

        /// <summary>
        /// Upper bound for PageHistory. When the history is full, AddHistoryItem drops the last
        /// (oldest) entry before it inserts a new one at the front.
        /// </summary>
        private const int _maxPageHistorySize = 30;

        private NetworkContentDataSource _contentDataSource;
        private ExObservableCollection<PageNavigatorGalleryItem> _PageGalleryItems;
        private ExObservableCollection<PageNavigatorItem> _PageHistory;

        /// <summary>
        /// All three collections start empty, so bindings and IndexOf calls never see null before
        /// the first LoadAsync.
        /// </summary>
        public PageNavigator()
        {
            _PageNavigatorItems = new ExObservableCollection<PageNavigatorItem>();
            this._PageGalleryItems = new ExObservableCollection<PageNavigatorGalleryItem>();
            this._PageHistory = new ExObservableCollection<PageNavigatorItem>();
        }

        #endregion Fields

        #region Events (7)

        // Define the event handlers.

        /// <summary>
        /// Occurs when [on section loaded].
        /// </summary>
        public event SectionLoadedEventHandler OnSectionLoaded;
        /// <summary>
        /// Occurs when [on page view unloaded].
        /// </summary>
        public event PageViewUnloadedEventHandler OnPageViewUnloaded;
        /// <summary>
        /// Occurs when [on page view loaded].
        /// </summary>
        public event PageViewLoadedEventHandler OnPageViewLoaded;
        /// <summary>
        /// Occurs when [on page viewer count changed].
        /// </summary>
        public event PageViewerCountEventHandler OnPageViewerCountChanged;

        /// <summary>
        /// Occurs when [on page viewer closed].
        /// </summary>
        public event PageViewerClosedEventHandler OnPageViewerClosed;

        /// <summary>
        /// Raises the section loaded event.
        /// </summary>
        /// <param name="args">The args.</param>
        private void RaiseOnSectionLoaded(SectionLoadedEventArgs args)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = OnSectionLoaded;
            if (handler != null)
                handler(args);
        }

        /// <summary>
        /// Raises the on page view un loaded.
        /// </summary>
        /// <param name="args">The args.</param>
        private void RaiseOnPageViewUnLoaded(PageViewEventArgs args)
        {
            var handler = OnPageViewUnloaded;
            if (handler != null)
                handler(args);
        }

        /// <summary>
        /// Raises the on page view loaded.
        /// </summary>
        /// <param name="args">The args.</param>
        private void RaiseOnPageViewLoaded(PageViewEventArgs args)
        {
            var handler = OnPageViewLoaded;
            if (handler != null)
                handler(args);
        }

        /// <summary>
        /// Raises the on page viewer count changed.
        /// </summary>
        /// <param name="args">The args.</param>
        private void RaiseOnPageViewerCountChanged(EventArgs args)
        {
            var handler = OnPageViewerCountChanged;
            if (handler != null)
                handler(args);
        }

        /// <summary>
        /// Raises the on page viewer closed.
        /// </summary>
        /// <param name="args">The args.</param>
        private void RaiseOnPageViewerClosed(EventArgs args)
        {
            var handler = OnPageViewerClosed;
            if (handler != null)
                handler(args);
        }
        #endregion Events

        #region Properties (18)

        /// <summary>
        /// Gets or sets the content data source.
        /// </summary>
        /// <value>The content data source.</value>
        public NetworkContentDataSource ContentDataSource
        {
            get { return _contentDataSource; }
            set
            {
                if (_contentDataSource != value)
                {
                    _contentDataSource = value;
                    _numberedPages = null;

                    // Setting null leaves Origin, Service and Region unchanged. Close clears
                    // Service and Region itself before it gets here.
                    if (value != null)
                    {
                        _current = this;
                        this.Origin = ContentOrigin.PriceBook;
                        this.Service = _contentDataSource.eService;
                        this.Region = _contentDataSource.ePriceRegion;
                    }

                    RaisePropertyChanged("ContentDataSource");
                }
            }
        }
        /// <summary>
        /// Read from ResourceStrings on every access, with no change notification.
        /// BuildPageNavigatorItems stamps this value onto every item it builds.
        /// </summary>
        public Language eLanguage
        {
            get
            {
                return ResourceStrings.eLanguage;
            }
        }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public ContentOrigin Origin { get; set; }
        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>The service.</value>
        public Service Service { get; set; }
        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>The region.</value>
        public PriceRegion Region { get; set; }

        private ExObservableCollection<PageNavigatorItem> _PageNavigatorItems;
        /// <summary>
        /// Gets or sets the page navigator items.
        /// </summary>
        /// <value>The page navigator items.</value>
        public ExObservableCollection<PageNavigatorItem> PageNavigatorItems
        {
            get { return _PageNavigatorItems; }
            set
            {
                if (_PageNavigatorItems != value)
                {
                    _PageNavigatorItems = value;
                    RaisePropertyChanged("PageNavigatorItems");
                }
            }
        }

        #region GalleryItems Properties
        /// <summary>
        /// Gets or sets the page gallery items.
        /// </summary>
        /// <value>The page gallery items.</value>
        public ExObservableCollection<PageNavigatorGalleryItem> PageGalleryItems
        {
            get { return _PageGalleryItems; }
            set
            {
                if (_PageGalleryItems != value)
                {
                    _PageGalleryItems = value;
                    RaisePropertyChanged("PageGalleryItems");
                }
            }
        }
        /// <summary>
        /// Gets or sets the page history.
        /// </summary>
        /// <value>The page history.</value>
        public ExObservableCollection<PageNavigatorItem> PageHistory
        {
            get { return _PageHistory; }
            set
            {
                if (_PageHistory != value)
                {
                    _PageHistory = value;
                    RaisePropertyChanged("PageHistory");
                }
            }
        }

        #endregion

        private string _section;
        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>The section.</value>
        public string Section
        {
            get { return _section; }
            set
            {
                if (_section != value)
                {
                    // Each change writes LastSection to the settings and saves it right away.
                    // LoadAsync assigns _section directly, so loading a section does not go
                    // through here and does not persist it. No PropertyChanged is raised.
                    Pricebooks.Default.LastSection = value;
                    Pricebooks.Default.Save();
                    _section = value;
                }
            }
        }

        private string _sectionID;
        public string SectionID
        {
            get { return _sectionID; }
            set
            {
                if (_sectionID != value)
                {
                    _sectionID = value;
                    RaisePropertyChanged("SectionID");
                }
            }
        }

        private int _primaryPageVisibility;
        /// <summary>
        /// Gets or sets the primary page visibility.
        /// </summary>
        /// <value>The primary page visibility.</value>
        public Visibility PrimaryPageVisibility
        {
            get { return (Visibility)_primaryPageVisibility; }
            set
            {
                if (_primaryPageVisibility != (int)value)
                {
                    _primaryPageVisibility = (int)value;
                    RaisePropertyChanged("PrimaryPageVisibility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the primary page number.
        /// </summary>
        /// <value>The primary page number.</value>
        public string PrimaryPageNumber
        {
            get
            {
                // An empty string means no page is shown. ViewerCount relies on this to decide
                // whether to raise the count-changed event.
                if (PrimaryPageItem != null)
                    return PrimaryPageItem.Page;
                else
                    return string.Empty;
            }
            set
            {
                if (PrimaryPageNumber != value)
                {
                    // PageToIndex returns -1 when there is no data source or no item matches. In
                    // that case the primary page is cleared, not kept.
                    int index = PageToIndex(value);
                    if (index > -1)
                    {
                        // The notification is only raised when a different item is chosen. The
                        // secondary setter raises it on every match.
                        if (PrimaryPageItem != PageNavigatorItems[index])
                        {
                            PrimaryPageItem = PageNavigatorItems[index];
                            RaisePropertyChanged("PrimaryPageNumber");
                        }
                    }
                    else
                    {
                        PrimaryPageItem = null;
                        RaisePropertyChanged("PrimaryPageNumber");
                    }
                }
            }
        }

        private PageNavigatorItem _primaryPageItem;
        /// <summary>
        /// Gets or sets the primary page item.
        /// </summary>
        /// <value>The primary page item.</value>
        public PageNavigatorItem PrimaryPageItem
        {
            get { return _primaryPageItem; }
            set
            {
                if (_primaryPageItem != value)
                {
                    _primaryPageItem = value;
                    RaisePropertyChanged("PrimaryPageItem");
                    RaisePropertyChanged("PrimaryPageNumber");
                }
            }
        }

        private int _secondaryPageVisibility;
        /// <summary>
        /// Gets or sets the secondary page visibility.
        /// </summary>
        /// <value>The secondary page visibility.</value>
        public Visibility SecondaryPageVisibility
        {
            get { return (Visibility)_secondaryPageVisibility; }
            set
            {
                if (_secondaryPageVisibility != (int)value)
                {
                    _secondaryPageVisibility = (int)value;
                    RaisePropertyChanged("SecondaryPageVisibility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the secondary page number.
        /// </summary>
        /// <value>The secondary page number.</value>
        public string SecondaryPageNumber
        {
            get
            {
                if (SecondaryPageItem != null)
                    return SecondaryPageItem.Page;
                else
                    return string.Empty;

            }
            set
            {
                if (SecondaryPageNumber != value)
                {
                    // Same lookup as PrimaryPageNumber. An unknown page number clears the
                    // right-hand page.
                    int index = PageToIndex(value);
                    if (index > -1)
                    {
                        if (SecondaryPageItem != PageNavigatorItems[index])
                        {
                            SecondaryPageItem = PageNavigatorItems[index];
                        }

                        RaisePropertyChanged("SecondaryPageNumber");
                    }
                    else
                    {
                        SecondaryPageItem = null;
                        RaisePropertyChanged("SecondaryPageNumber");
                    }
                }
            }
        }

        private PageNavigatorItem _secondaryPageItem;
        /// <summary>
        /// Gets or sets the secondary page item.
        /// </summary>
        /// <value>The secondary page item.</value>
        public PageNavigatorItem SecondaryPageItem
        {
            get { return _secondaryPageItem; }
            set
            {
                if (_secondaryPageItem != value)
                {
                    _secondaryPageItem = value;
                    RaisePropertyChanged("SecondaryPageItem");
                    RaisePropertyChanged("SecondaryPageNumber");
                }
            }
        }
        private int _viewerCount;
        /// <summary>
        /// Gets or sets the number of viewers.
        /// </summary>
        /// <value>The viewer count.</value>
        public int ViewerCount
        {
            get { return _viewerCount; }
            set
            {
                if (_viewerCount != value)
                {
                    _viewerCount = value;
                    RaisePropertyChanged("ViewerCount");

                    // Handlers only hear about a count change while a primary page is shown.
                    // Changing the count with nothing loaded just updates the property.
                    if (PrimaryPageNumber != string.Empty)
                    {
                        RaiseOnPageViewerCountChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the item image.
        /// </summary>
        /// <value>The item image.</value>
        public BitmapImage ItemImage
        {
            get
            {
                // A new BitmapImage is built on every read. The relative URI is resolved against
                // the application, with the file name taken from Service.ImageName().
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("/Images/" + Service.ImageName(), UriKind.RelativeOrAbsolute);
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [can skip next page view].
        /// </summary>
        /// <value><c>true</c> if [can skip next page view]; otherwise, <c>false</c>.</value>
        public bool CanSkipNextPageView
        {
            get
            {
                if (PrimaryPageItem != null)
                {
                    // Index must equal the item's position in PageNavigatorItems.
                    // BuildPageNavigatorItems sets it that way. Example: with 10 pages and
                    // ViewerCount 2, index 7 gives 9 < 10, which is true. Index 8 gives 10, which
                    // is false.
                    if (PrimaryPageItem.Index + ViewerCount < PageNavigatorItems.Count)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether [can skip previous page view].
        /// </summary>
        /// <value><c>true</c> if [can skip previous page view]; otherwise, <c>false</c>.</value>
        public bool CanSkipPreviousPageView
        {
            get
            {
                if (PrimaryPageItem != null)
                {
                    // Any page after the first can go back: from index 1 with ViewerCount 2 the
                    // spread steps back to the first page.
                    if (PrimaryPageItem.Index > 0)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }

        private bool _IsIndexGalleryButtonVisible;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is index gallery button visible.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is index gallery button visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsIndexGalleryButtonVisible
        {
            get { return _IsIndexGalleryButtonVisible; }
            set
            {
                if (_IsIndexGalleryButtonVisible != value)
                {
                    _IsIndexGalleryButtonVisible = value;
                    RaisePropertyChanged("IsIndexGalleryButtonVisible");
                }
            }
        }
        #endregion Properties

        #region Methods (13)

        /// <summary>
        /// Closes this instance.
        /// </summary>

        public void Close()
        {
            // Service and Region are reset before ContentDataSource is nulled, because the null
            // branch of that setter does not touch them.
            this.Service = Service.Undefined;
            this.Region = PriceRegion.Undefined;
            this.ContentDataSource = null;
            this.PageNavigatorItems = new ExObservableCollection<PageNavigatorItem>();
            this.PageGalleryItems = new ExObservableCollection<PageNavigatorGalleryItem>();
            this.PageHistory = new ExObservableCollection<PageNavigatorItem>();
            this.PrimaryPageItem = null;
            // Raised last so handlers see the emptied collections and no primary page.
            RaiseOnPageViewerClosed(EventArgs.Empty);
        }

        /// <summary>
        /// Gotoes the first page.
        /// </summary>

        public async Task GotoFirstPageAsync()
        {
            // This read sits outside the try. With no pages loaded, the out-of-range exception
            // reaches the caller.
            string pageNumber = PageNavigatorItems[0].Page;
            try
            {
                await GotoPageViewAsync(pageNumber);
            }
            catch
            {
            }
            finally
            {
                // Raised even when navigation failed. The args keep their constructor defaults,
                // Viewer.Empty and an empty item, on top of the Left/Right events
                // GotoPageViewAsync already raised.
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNumber = pageNumber });
                // Clears any wait cursor a caller set before starting the navigation.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Gotoes the title async.
        /// </summary>
        /// <param name="pageTitle">The page title.</param>
        /// <returns></returns>

        public async Task GotoTitleAsync(string pageTitle)
        {
            string pageNumber = string.Empty;
            try
            {
                // TitleToIndex returns 0 for an unknown title, so an unmatched title opens the
                // first page. The -1 test never fails.
                int titleIndex = TitleToIndex(pageTitle);
                if (titleIndex > -1)
                {
                    pageNumber = PageNavigatorItems[titleIndex].Page;
                    await GotoPageViewAsync(pageNumber);
                }
            }
            catch
            {
            }
            finally
            {
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNumber = pageNumber });
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Skips the next page view async.
        /// </summary>
        /// <returns></returns>

        public async Task SkipNextPageViewAsync()
        {
            try
            {
                if (CanSkipNextPageView)
                {
                    // Moves by ViewerCount so a two-page spread advances a whole spread. Example:
                    // primary at index 4 with ViewerCount 2 opens index 6.
                    await GotoPageViewAsync(PageNavigatorItems[PrimaryPageItem.Index + ViewerCount].Page);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Skips the previous page view async.
        /// </summary>
        /// <returns></returns>

        public async Task SkipPreviousPageViewAsync()
        {
            if (CanSkipPreviousPageView)
            {
                // Example: primary at index 4 with ViewerCount 2 opens index 2; from index 1 the
                // first page opens.
                await GotoPageViewAsync(PageNavigatorItems[Math.Max(0, PrimaryPageItem.Index - ViewerCount)].Page);
            }
        }
        /// <summary>
        /// Gotoes the page view async.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <returns></returns>
        public async Task GotoPageViewAsync(string pageNumber)
        {
            // Both viewers are told to unload before the new selection is computed, so neither one
            // shows a stale page while the task runs.
            RaiseOnPageViewUnLoaded(new PageViewEventArgs() { Viewer = Viewer.Left });
            RaiseOnPageViewUnLoaded(new PageViewEventArgs() { Viewer = Viewer.Right });
            // The selection runs on a pool thread. Any exception inside it is swallowed, and the
            // loaded events below still fire with whatever items are set.
            await TaskEx.Run(() =>
            {
                try
                {
                    switch (ViewerCount)
                    {
                        // Zero viewers clears both pages. Any count other than 0, 1 or 2 leaves
                        // both items as they were.
                        case 0:
                            this.PrimaryPageItem = null;
                            this.SecondaryPageItem = null;
                            break;
                        case 1:
                            int index = PageToIndex(pageNumber);
                            // An unknown page number falls back to the first page.
                            if (index == -1) index = 0;
                            // IsVisible is only ever set to true here. Nothing in this class sets
                            // it back to false.
                            PageNavigatorItems[index].IsVisible = true;
                            this.PrimaryPageItem = PageNavigatorItems[index];
                            this.SecondaryPageItem = null;
                            break;
                        case 2:
                            int pageNumberIndex = PageToIndex(pageNumber);
                            if (pageNumberIndex == -1) pageNumberIndex = 0;
                            // A section of one page shows it alone. Otherwise the last page is
                            // shown as the right half, with its predecessor on the left, so a
                            // spread always holds two pages. Example: with 10 pages, a request for
                            // index 9 shows 8 and 9.
                            if (PageNavigatorItems.Count == 1)
                            {
                                PageNavigatorItems[0].IsVisible = true;
                                this.PrimaryPageItem = PageNavigatorItems[0];
                                this.SecondaryPageItem = null;
                            }
                            else if (pageNumberIndex == PageNavigatorItems.Count - 1)
                            {
                                PageNavigatorItems[pageNumberIndex - 1].IsVisible = true;
                                PageNavigatorItems[pageNumberIndex].IsVisible = true;

                                this.PrimaryPageItem = PageNavigatorItems[pageNumberIndex - 1];
                                this.SecondaryPageItem = PageNavigatorItems[pageNumberIndex];
                            }
                            else
                            {
                                PageNavigatorItems[pageNumberIndex + 1].IsVisible = true;
                                PageNavigatorItems[pageNumberIndex].IsVisible = true;

                                this.PrimaryPageItem = PageNavigatorItems[pageNumberIndex];
                                this.SecondaryPageItem = PageNavigatorItems[pageNumberIndex + 1];
                            }
                            break;
                    }
                }
                catch
                {
                }
            });

            // The page selector follows the pages shown, however they were reached.
            int number;
            if (this == _current && int.TryParse(PrimaryPageNumber, out number))
            {
                LeftPageNo = number;
                RightPageNo = int.TryParse(SecondaryPageNumber, out number) ? number : LeftPageNo;
            }

            // A missing page is sent as a null item and an empty number, replacing the non-null
            // default item the args constructor creates.
            if (PrimaryPageItem == null)
            {
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNavigatorItem = null, PageNumber = string.Empty, Viewer = Viewer.Left });
            }
            else
            {
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNavigatorItem = PrimaryPageItem, PageNumber = PrimaryPageItem.Page, Viewer = Viewer.Left });
            }

            if (SecondaryPageItem == null)
            {
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNavigatorItem = null, PageNumber = string.Empty, Viewer = Viewer.Right });
            }
            else
            {
                RaiseOnPageViewLoaded(new PageViewEventArgs() { PageNavigatorItem = SecondaryPageItem, PageNumber = SecondaryPageItem.Page, Viewer = Viewer.Right });
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="PageNavigator"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PageNavigator"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="PageNavigator"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>

        public bool Equals(PageNavigator other)
        {
            // Only Service and Region are compared. A null argument throws, so callers must pass
            // an instance.
            if (this.Service != other.Service) return false;
            if (this.Region != other.Region) return false;
            return true;
        }

        /// <summary>
        /// Loads the specified section async.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns></returns>

        public async Task LoadAsync(string section)
        {
            // The list is replaced with an empty one before the await, so bindings show no pages
            // while the section loads.
            this.IsIndexGalleryButtonVisible = false;
            this.PageNavigatorItems = new ExObservableCollection<PageNavigatorItem>();
            // Set before loading because BuildPageNavigatorItems reads Section. The field is
            // used instead of the property so LastSection is not saved.
            this._section = section;

            var pageNavigatorItems = await LoadPageNavigatorItemsAsync();

            var loadedItems = new ExObservableCollection<PageNavigatorItem>();
            loadedItems.Insert(pageNavigatorItems);

            // The filled collection is assigned in one step, giving one PropertyChanged.
            // SectionLoaded is raised after that, so handlers see the new pages.
            this.PageNavigatorItems = loadedItems;
            RaiseOnSectionLoaded(new SectionLoadedEventArgs() { Section = Section, PageNavigatorItem = loadedItems.Count > 0 ? loadedItems[0] : new PageNavigatorItem() { Section = Section } });
        }

        /// <summary>
        /// Loads the gallery.
        /// </summary>
        public async Task LoadGalleryAsync()
        {
            // A snapshot list is handed to the pool thread so the background work never enumerates
            // the observable collection itself.
            var items = new List<PageNavigatorItem>();
            foreach (PageNavigatorItem item in this.PageNavigatorItems)
                items.Add(item);

            var categories = await LoadGalleryItemsAsync(items);
            var categoryCopy = new ExObservableCollection<PageNavigatorGalleryItem>();
            foreach (var category in categories)
                categoryCopy.Add(category);

            // A fresh collection is assigned and then filled. Each Add raises its own collection
            // change on the new instance.
            this.PageGalleryItems = new ExObservableCollection<PageNavigatorGalleryItem>();
            foreach (var category in categoryCopy)
                this.PageGalleryItems.Add(category);
        }



        private async Task<List<PageNavigatorItem>> LoadPageNavigatorItemsAsync()
        {
            return await TaskEx.Run(() =>
            {
                return BuildPageNavigatorItems();
            });
        }
        private async Task<List<PageNavigatorGalleryItem>> LoadGalleryItemsAsync(List<PageNavigatorItem> pageNavigatorItems)
        {
            return await TaskEx.Run(() =>
            {
                var galleryItems = new List<PageNavigatorGalleryItem>();
                foreach (var item in pageNavigatorItems)
                {
                    // Used only as a lookup key. Gallery equality ignores PageTitle, and Language
                    // keeps its culture default here. All pages with the same service, region and
                    // section therefore fall into one category titled after the first such page.
                    var category = new PageNavigatorGalleryItem()
                    {
                        Service = item.Service,
                        Region = item.Region,
                        Section = item.Section,
                        PageTitle = item.Title
                    };

                    var galItem = new PricebookPageItem()
                    {
                        eRegion = item.Region,
                        eService = item.Service,
                        PageNumber = item.Page,
                        PageTitle = item.Title,
                        Section = item.Section
                    };

                    // List.IndexOf goes through IEquatable<PageNavigatorGalleryItem>.Equals, so
                    // this finds an existing category with the same key.
                    int i = galleryItems.IndexOf(category);
                    if (i < 0)
                    {
                        category.GalleryCategoryItemSource.Add(galItem);
                        galleryItems.Add(category);
                    }
                    else
                    {
                        // Skips a page entry the category already holds, as judged by
                        // PricebookPageItem equality.
                        if (!galleryItems[i].GalleryCategoryItemSource.Contains(galItem))
                            galleryItems[i].GalleryCategoryItemSource.Add(galItem);
                    }
                }

                return galleryItems;
            });
        }

        /// <summary>
        /// Titles to index.
        /// </summary>
        /// <param name="pageTitle">The page title.</param>
        /// <returns></returns>
        private int TitleToIndex(string pageTitle)
        {
            // Returns the first matching title. Returns 0 when nothing matches or the list is
            // empty, never -1.
            for (int i = 0; i < PageNavigatorItems.Count; i++)
            {
                if (PageNavigatorItems[i].Title == pageTitle) return i;
            }
            return 0;
        }

        /// <summary>
        /// Pages to index.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <returns></returns>
        private int PageToIndex(string pageNumber)
        {
            // Returns -1 without a data source, which the number setters treat as page not found.
            if (_contentDataSource == null)
                return -1;

            Language language;
            // The probe's language is French only for the SwitzerlandFrench region and Dutch for
            // every other region.
            if (_contentDataSource.ePriceRegion == PriceRegion.SwitzerlandFrench)
            {
                language = Language.French;
            }
            else
            {
                language = Language.Dutch;
            }

            // The probe sets only language, service, region and page. Whether a match depends on
            // those fields comes from the equality the items use. The result is -1 when nothing
            // matches.
            return PageNavigatorItems.IndexOf(new PageNavigatorItem() { eLanguage = language, Service = _contentDataSource.eService, Region = _contentDataSource.ePriceRegion, Page = pageNumber });
        }

        /// <summary>
        /// Adds the history items.
        /// </summary>
        /// <param name="items">The items.</param>
        public void AddHistoryItems(List<PageNavigatorItem> items)
        {
            // Walks backwards so that, after each insert at the front, items[0] ends up first.
            // Example: [A, B, C] inserts C, then B, then A, leaving A, B, C at the front.
            for (int i = items.Count - 1; i != -1; i--)
            {
                AddHistoryItem(items[i]);
            }
        }

        /// <summary>
        /// Adds the history item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddHistoryItem(PageNavigatorItem item)
        {
            // A null item is ignored.
            if (item == null) return;

            int index = PageHistory.IndexOf(item);
            // An item already present is moved to the front instead of added twice, so the history
            // holds no duplicates.
            if (index > -1)
            {
                var existingItem = PageHistory[index];
                PageHistory.RemoveAt(index);
                PageHistory.Insert(0, existingItem);
            }
            else
            {
                // Trims only when the count is exactly the maximum. The removed entry is the
                // oldest one.
                if (PageHistory.Count == _maxPageHistorySize)
                {
                    PageHistory.RemoveAt(_maxPageHistorySize - 1);
                }

                PageHistory.Insert(0, item);
            }
        }

        /// <summary>
        /// Builds the page navigator items of the current section.
        /// </summary>
        /// <returns></returns>
        private List<PageNavigatorItem> BuildPageNavigatorItems()
        {
            List<PageNavigatorItem> items = new List<PageNavigatorItem>();
            Dictionary<string, string> pages = new Dictionary<string, string>();
            // With no section or no data source, an empty list is returned and the navigator shows
            // no pages.
            if (Section == null)
            {
                return items;
            }
            if (ContentDataSource == null)
            {
                return items;
            }
            else
            {
                pages = ContentDataSource.SectionPages(Section);
            }

            // Starts at -1 so the pre-increment gives 0, 1, 2 and so on. Each Index then equals
            // the item's position in the list, which the skip methods rely on.
            int i = -1;
            foreach (string key in pages.Keys)
            {
                // Dictionary keys are the page numbers and the values are their titles, so page
                // numbers are unique within a section.
                string title = pages[key];
                items.Add(new PageNavigatorItem()
                {
                    eLanguage = this.eLanguage,
                    Service = Service,
                    Region = Region,
                    Section = Section,
                    Page = key,
                    Title = title,
                    Index = ++i
                });
            }
            return items;
        }

        /// <summary>
        /// Gets the number of pages of the loaded section.
        /// </summary>
        public int Count
        {
            get { return PageNavigatorItems.Count; }
        }

        /// <summary>
        /// The page the viewer shows: the primary page on the left, the secondary on the right,
        /// none for any other viewer.
        /// </summary>
        public PageNavigatorItem ViewerPageNavigatorItem(Viewer viewer)
        {
            if (viewer == Viewer.Left)
                return PrimaryPageItem;
            if (viewer == Viewer.Right)
                return SecondaryPageItem;
            return null;
        }

        /// <summary>
        /// Moves the shown pages one page back: the left viewer takes the page before its own
        /// and, with two viewers, the right one takes the former left page. The first page stays.
        /// </summary>
        public void MoveToPreviousPageViewerItem()
        {
            if (PrimaryPageItem == null || PrimaryPageItem.Index < 1)
                return;

            if (ViewerCount == 2)
                SecondaryPageItem = PrimaryPageItem;
            PrimaryPageItem = PageNavigatorItems[PrimaryPageItem.Index - 1];
        }

        /// <summary>
        /// Inserts a page of the section at the position; the items from there on take their new
        /// positions as Index, which the skip methods rely on.
        /// </summary>
        public void AddPageNavigatorItem(int index, string section, string page)
        {
            PageNavigatorItems.Insert(index, new PageNavigatorItem() { eLanguage = eLanguage, Service = Service, Region = Region, Section = section, Page = page });
            for (int i = index; i < PageNavigatorItems.Count; i++)
                PageNavigatorItems[i].Index = i;
        }

        /// <summary>
        /// Shows the current page again, laid out for the present viewer count.
        /// </summary>
        public async Task Update()
        {
            if (PrimaryPageItem != null)
                await GotoPageViewAsync(PrimaryPageItem.Page);
        }
        #endregion Methods

        #region Page Numbers (13)

        /// <summary>
        /// The navigator whose content data source was set last, the open subscription's: the
        /// static page-number members act on it.
        /// </summary>
        private static PageNavigator _current;

        /// <summary>
        /// The open subscription's numbered pages by number, each with its section; read once from
        /// the content data source and dropped when the source changes.
        /// </summary>
        private List<KeyValuePair<int, string>> _numberedPages;

        /// <summary>
        /// Gets or sets the page number the page selector shows on the left: the left page shown,
        /// set by each page view of the open subscription's navigator.
        /// </summary>
        public static int LeftPageNo { get; set; }

        /// <summary>
        /// Gets or sets the page number the page selector shows on the right.
        /// </summary>
        public static int RightPageNo { get; set; }

        /// <summary>
        /// Gets the first page number of the open subscription; 0 without one.
        /// </summary>
        public static int FirstPageNumber
        {
            get
            {
                var pages = NumberedPages();
                return pages.Count > 0 ? pages[0].Key : 0;
            }
        }

        /// <summary>
        /// Gets the last page number of the open subscription; 0 without one.
        /// </summary>
        public static int LastPageNumber
        {
            get
            {
                var pages = NumberedPages();
                return pages.Count > 0 ? pages[pages.Count - 1].Key : 0;
            }
        }

        /// <summary>
        /// Whether the page opens its section: the lowest page number listed for the section.
        /// </summary>
        public static bool IsPageSection(int pageNo)
        {
            var pages = NumberedPages();
            int i = pages.FindIndex(p => p.Key == pageNo);
            return i > -1 && (i == 0 || pages[i - 1].Value != pages[i].Value);
        }

        /// <summary>
        /// Whether the page is one of its section's pages after the one that opens it.
        /// </summary>
        public static bool IsTitleSection(int pageNo)
        {
            return NumberedPages().Exists(p => p.Key == pageNo) && !IsPageSection(pageNo);
        }

        /// <summary>
        /// Whether a spread two pages back still lies within the subscription.
        /// </summary>
        public static bool EnablePageMovePrevious()
        {
            return LeftPageNo - 2 >= FirstPageNumber;
        }

        /// <summary>
        /// Whether a spread two pages on still lies within the subscription.
        /// </summary>
        public static bool EnablePageMoveNext()
        {
            return LeftPageNo + 2 <= LastPageNumber;
        }

        /// <summary>
        /// Places the page selector two pages ahead of the page that opens the section before the
        /// left page's, so that the spread step back that follows lands on it. False when the left
        /// page's section is the first.
        /// </summary>
        public static Task<bool> GetPreviousPageSection()
        {
            return TaskEx.Run(() =>
            {
                var pages = NumberedPages();
                int start = pages.FindIndex(p => p.Key == LeftPageNo);
                while (start > 0 && pages[start - 1].Value == pages[start].Value)
                    start--;
                if (start < 1)
                    return false;

                int previous = start - 1;
                while (previous > 0 && pages[previous - 1].Value == pages[previous].Value)
                    previous--;
                LeftPageNo = pages[previous].Key + 2;
                RightPageNo = LeftPageNo + 1;
                return true;
            });
        }

        /// <summary>
        /// Places the page selector two pages before the page that opens the section after the left
        /// page's, so that the spread step on that follows lands on it. False when the left page's
        /// section is the last.
        /// </summary>
        public static Task<bool> GetNextPageSection()
        {
            return TaskEx.Run(() =>
            {
                var pages = NumberedPages();
                int i = pages.FindIndex(p => p.Key == LeftPageNo);
                int next = (i < 0) ? -1 : pages.FindIndex(i, p => p.Value != pages[i].Value);
                if (next < 0)
                    return false;

                LeftPageNo = pages[next].Key - 2;
                RightPageNo = LeftPageNo + 1;
                return true;
            });
        }

        /// <summary>
        /// Shows the page, loading its section first when another one is loaded, and sets the
        /// page selector to the pages shown. A page number the subscription lacks is refused:
        /// false, and the pages shown stay.
        /// </summary>
        public static async Task<bool> SearchPageNumberAsync(int pageNo)
        {
            PageNavigator navigator = _current;
            var pages = await TaskEx.Run(() => NumberedPages());
            int i = pages.FindIndex(p => p.Key == pageNo);
            if (i < 0)
                return false;

            if (navigator.Section != pages[i].Value)
                await navigator.LoadAsync(pages[i].Value);
            await navigator.GotoPageViewAsync(pageNo.ToString());
            return true;
        }

        private static List<KeyValuePair<int, string>> NumberedPages()
        {
            PageNavigator navigator = _current;
            if (navigator == null || navigator.ContentDataSource == null)
                return new List<KeyValuePair<int, string>>();

            if (navigator._numberedPages == null)
            {
                var pages = new List<KeyValuePair<int, string>>();
                foreach (string section in navigator.ContentDataSource.Sections)
                {
                    foreach (string page in navigator.ContentDataSource.SectionPageList(section))
                    {
                        int number;
                        if (int.TryParse(page, out number))
                            pages.Add(new KeyValuePair<int, string>(number, section));
                    }
                }
                navigator._numberedPages = pages.OrderBy(p => p.Key).ToList();
            }
            return navigator._numberedPages;
        }
        #endregion Page Numbers

        #region Nested Types

        /// <summary>
        /// Defines the PageViewEventHandler
        /// </summary>

        public delegate void PageViewLoadedEventHandler(PageViewEventArgs e);

        /// <summary>
        /// Defines the PageViewEventHandler
        /// </summary>
        public delegate void PageViewUnloadedEventHandler(PageViewEventArgs e);

        public delegate void PageViewerClosedEventHandler(EventArgs e);

        /// <summary>
        /// Defines the PageViewerCountEventHandler
        /// </summary>
        public delegate void PageViewerCountEventHandler(EventArgs e);

        /// <summary>
        /// Defines the SectionLoadedEventHandler
        /// </summary>
        public delegate void SectionLoadedEventHandler(SectionLoadedEventArgs e);
        /// <summary>
        /// Defines the SectionLoadedEventArgs
        /// </summary>
        public class SectionLoadedEventArgs
        {
            #region Properties

            /// <summary>
            /// Gets or sets the section.
            /// </summary>
            /// <value>The section.</value>
            public string Section
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the page the section opens at: its first page.
            /// </summary>
            public PageNavigatorItem PageNavigatorItem
            {
                get;
                set;
            }

            #endregion Properties
        }

        /// <summary>
        /// Defines the PageViewEventArgs
        /// </summary>
        public class PageViewEventArgs
        {
            #region Properties

            /// <summary>
            /// Gets or sets the page number.
            /// </summary>
            /// <value>The page number.</value>
            public string PageNumber
            {
                get;
                set;
            }
            /// <summary>
            /// Defines the PageNavigatorItem
            /// </summary>
            public PageNavigatorItem PageNavigatorItem
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the viewer.
            /// </summary>
            /// <value>The viewer.</value>
            public Viewer Viewer
            {
                get;
                set;
            }

            #endregion Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PageViewEventArgs"/> class.
            /// </summary>

            public PageViewEventArgs()
            {
                // Defaults give handlers an empty number, a non-null empty item and Viewer.Empty
                // unless the caller sets them.
                this.PageNumber = string.Empty;
                this.PageNavigatorItem = new PageNavigatorItem();
                this.Viewer = Viewer.Empty;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Defines the Viewer
        /// </summary>
        public enum Viewer
        {
            /// <summary>
            /// Defines the Empty
            /// </summary>
            Empty,
            /// <summary>
            /// No viewer: another name of Empty
            /// </summary>
            None = Empty,
            /// <summary>
            /// Defines the Left
            /// </summary>
            Left,
            /// <summary>
            /// Defines the Right
            /// </summary>
            Right
        }
        #endregion Nested Types
    }
}
