/*
 * These are the main window's ribbon, alert, archive, search, viewer and print handlers. They read
 * and change shared state held in view models: the active endpoint and subscription, the active
 * content, the page navigator and the document viewer container. They also use the persisted
 * Settings.Pricebooks.Default values Machine, LastPage and Keyword. Showing a page goes through
 * OnPageNavigatorItemLoading, which puts the viewers in their loading state and calls
 * RenderPageView, which hands a paginator source to RenderDocumentViewer. When either viewer
 * reports a page view change, OnDocumentViewersLoaded clears the loading state.
 * OnPageViewSectionLoaded then places the viewers in grid columns by section and viewer count. The
 * notification contract callbacks at the end are either empty, build an install report, or
 * serialize price update results under a lock.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Windows.Controls.Ribbon;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common;
using obdaLor.Model.Documents;
using obdaLor.Model.Common.Enums;
using static obdaLor.Model.Common.Helpers;
using obdaLor.Models;
using obdaLor.Model.ContentMachine;
using obdaLor.Model.HostService;
using obdaLor.Model.DataContract;
using Viewer = alveTra.ViewModels.Collections.PageNavigator.Viewer;
using SectionLoadedEventArgs = alveTra.ViewModels.Collections.PageNavigator.SectionLoadedEventArgs;
using PageViewEventArgs = alveTra.ViewModels.Collections.PageNavigator.PageViewEventArgs;
namespace alveTra
{
    public partial class MainWindow : INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
    {
        private void DeleteMachineConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled before any type check, so ancestors in the drop-down
            // don't also react to it, even when the button's DataContext turns out not to be a
            // connection.
            e.Handled = true;

            if (sender is Button)
            {
                Button button = (Button)sender;

                if (button.DataContext != null && button.DataContext is ConnectionMachineCollectionItem)
                {
                    ConnectionMachineCollectionItem connection = (ConnectionMachineCollectionItem)button.DataContext;
                    DeleteEndpoint(connection);

                    // If the deleted connection was the saved default machine, the setting is
                    // cleared so it no longer names a removed endpoint. The comparison ignores
                    // case, so "HOST1" and "host1" match.
                    string machineName = Settings.Pricebooks.Default.Machine;

                    if (string.Compare(connection.MachineName, machineName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Settings.Pricebooks.Default.Machine = string.Empty;
                    }

                    // This runs the drop-down opening handler directly, which closes the current
                    // endpoint. The next line then reopens the drop-down so the user stays in the
                    // refreshed connection list.
                    OnLocationsButtonDropDownOpened(LocationsButton, EventArgs.Empty);

                    LocationsButton.IsDropDownOpen = true;
                }
            }
        }

        /// <summary>
        /// The prompt runs in the try and the install runs in the finally. Because the finally also
        /// runs on the early return for a No answer, the refused flag is what keeps the install
        /// from happening.
        /// </summary>
        private async void OnInstallMachineButtonClick(object sender, RoutedEventArgs e)
        {
            bool refused = false;
            try
            {
                string rootPath = CacheRootPath;

                // A prompt is only possible when the cache root is not the default content root
                // (compared ignoring case) and the folder exists on disk. With no subdirectories
                // under it, the install goes ahead without asking.
                if ((string.Compare(rootPath, obdaLor.Model.Contracts.Constants.CONTENT_ROOT_DIRECTORY, StringComparison.OrdinalIgnoreCase) != 0) && System.IO.Directory.Exists(rootPath))
                {
                    string[] directories = System.IO.Directory.GetDirectories(rootPath);

                    if (directories.Length > 0)
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show(Utils.GetResourceString(355), Utils.GetResourceString(127), MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (result == MessageBoxResult.No)
                        {
                            // The return leaves the try, but the finally below still runs; with
                            // refused set it asks for no proxy and installs nothing.
                            refused = true;
                            return;
                        }
                    }
                }
            }
            finally
            {
                string machineName = ClientName;

                HostClientProxy proxy = refused ? null : HostClientProxy.GetConfiguredClientProxy(machineName);

                // The user refused, or no proxy is configured for this client name, so nothing is
                // installed.
                if (proxy != null)
                {
                    try
                    {
                        // The window's notifier is handed to the proxy before InstallEndpoint is
                        // called.
                        proxy.Notifier = this.Notifier;
                        proxy.InstallEndpoint(machineName, false);

                        // The success message is shown only when InstallEndpoint returns without
                        // throwing.
                        System.Windows.MessageBox.Show(Utils.GetResourceString(359), Utils.GetResourceString(358), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch(Exception exc)
                    {
                        // Any failure from the install is reported as a warning carrying the
                        // exception's message and does not propagate out of the handler.
                        System.Windows.MessageBox.Show(exc.Message, Utils.GetResourceString(194), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    finally
                    {
                        // The proxy connection is closed on success and on failure alike.
                        proxy.CloseProxyConnection();
                    }
                }
            }
        }

        private async void OnConnectMachineButtonClick(object sender, RoutedEventArgs e)
        {
            // The connection popup is hidden first, and the endpoint is closed and the selection
            // read only after the two-second wait below.
            Microsoft.Windows.Controls.Primitives.PopupControlService.Current.Hide((ConnectMachineButton.PopupService as Microsoft.Windows.Controls.Primitives.PopupService).PopupWindow);

            await Utils.WaitForSecondsAsync(2);

            // Closes the current endpoint through the drop-down opening handler before a new
            // machine is saved.
            OnLocationsButtonDropDownOpened(LocationsButton, EventArgs.Empty);

            // The selection is read only when the popup window is a ConnectionPopupControl;
            // otherwise the saved machine stays as it was.
            if ((ConnectMachineButton.PopupService as Microsoft.Windows.Controls.Primitives.PopupService).PopupWindow is ConnectionPopupControl)
            {
                ConnectionPopupControl popup = (ConnectionPopupControl)(ConnectMachineButton.PopupService as Microsoft.Windows.Controls.Primitives.PopupService).PopupWindow;

                string endPoint = popup.ConnectionsListBox.SelectedValue.ToString();

                // The "none" entry from the resources clears the saved machine; any other selected
                // value is saved as the machine name.
                if (endPoint != Properties.Resources.MachineConnectNone)
                {
                    Settings.Pricebooks.Default.Machine = endPoint;

                }
                else
                {
                    Settings.Pricebooks.Default.Machine = string.Empty;
                }
            }

            // Reopens the locations drop-down so the user sees the list with the new choice.
            LocationsButton.IsDropDownOpen = true;
        }

        #region HomeTabAlertsRibbonGroup EventHandlers

        private void OnAlertsRibbonButtonDropDownOpened(object sender, EventArgs e)
        {
            // ItemsSource is cast straight to AlertNotificationItems; a null source means there
            // are no alerts to refresh.
            AlertNotificationItems alerts = (AlertNotificationItems)AlertsItemsControl.ItemsSource;

            if (alerts == null)
            {
                return;
            }

            foreach (AlertNotificationItem alert in alerts)
            {
                // Raising change notifications for each listed property makes bindings read them
                // again each time the alerts drop-down opens, so the rows show current values.
                alert.RaisePropertyChanged("eLanguage");
                alert.RaisePropertyChanged("eService");
                alert.RaisePropertyChanged("ePriceRegion");
                alert.RaisePropertyChanged("Message");

                if (alert.Tag != null)
                {
                    // The tag carries its own change notification, so its AlertID is refreshed
                    // separately and only when a tag is present.
                    alert.Tag.RaisePropertyChanged("AlertID");
                }
            }
        }

        private void OnAlertRunUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;

                object dataContext = button.DataContext;

                if (dataContext is AlertNotificationItem)
                {
                    AlertNotificationItem item = (AlertNotificationItem)dataContext;

                    // The alert is deleted before the update starts, in the same order as the
                    // AlertNotificationItem branch of OnRunUpdateButtonClick.
                    DeleteAlert(item);

                    // This uses the static RunPriceUpdate with the alert's order number and this
                    // computer's full name, not the active endpoint's instance method.
                    welderiaEndpoint.RunPriceUpdate(item.OrderNum, NetworkBrowser.FullComputerName());
                }
            }
        }

        private void OnDeleteAlertButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // The event is handled whenever the sender is a Button, even if its DataContext is
                // not an alert.
                e.Handled = true;

                Button button = (Button)sender;

                if (button.DataContext is AlertNotificationItem)
                {
                    AlertNotificationItem item = (AlertNotificationItem)button.DataContext;

                    if (item != null)
                    {
                        DeleteAlert(item);
                    }
                }
            }
        }

        #endregion

        #region HomeTabSourceRibbonGroup EventHandlers

        private void OnLocationsButtonDropDownOpened(object sender, EventArgs e)
        {
            // Opening the locations drop-down closes the current endpoint; other handlers call
            // this method directly to get the same effect.
            CloseEndpoint();
        }

        private void OnOpenSubscriptionButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                welderiaSubscription subscription = button.DataContext as welderiaSubscription;

                if (subscription != null)
                {
                    // The event is handled only when the button is bound to a subscription. Clicks
                    // on buttons bound to other data keep bubbling.
                    e.Handled = true;

                    // The current subscription is closed before the clicked one is opened, so only
                    // one is open at a time.
                    CloseSubscription();

                    OpenSubscription(subscription);
                }
            }
        }

     
        private void OnServicesButtonDropDownOpened(object sender, EventArgs e)
        {

        }

        private async void OnPrintUpdatePageButtonClick(object sender, RoutedEventArgs e)
        {
            // The same Thickness value is passed to every print call in this handler.
            Thickness resizer = new Thickness(50000);
            try
            {
                this.Logger.DebugLogMessage("OnPrintUpdatePageButtonClick Started");

                // "eSubscription" is the default choice. A button not bound to
                // ProductRibbonGroupViewModel whose context menu has exactly one item takes that
                // item's CommandParameter instead.
                string subscriptionPropertyName = "eSubscription";

                if (sender is Button)
                {
                    Button button = (Button)sender;

                    // The button and its context menu are read inside a dispatcher call queued
                    // from a pool thread; the task being awaited is the one that queues it.
                    await Task.Run(() =>
                          this.Dispatcher.BeginInvoke(new Action(() =>
                          {
                              if (!(button.DataContext is ProductRibbonGroupViewModel))
                              {
                                  if (button.ContextMenu != null && button.ContextMenu.Items.Count == 1)
                                  {
                                      MenuItem menuItem = (MenuItem)button.ContextMenu.Items[0];

                                      subscriptionPropertyName = (string)menuItem.CommandParameter;
                                  }
                              }
                          }), null));

                    e.Handled = true;

                    // The "eSubscription" path prints the pending update page of the active
                    // subscription. It does so only when that subscription's state is Available;
                    // otherwise nothing is printed.
                    if (subscriptionPropertyName == "eSubscription")
                    {
                        if (HomeTabSourceViewModel.ActiveSubscription != null)
                        {
                            if (HomeTabSourceViewModel.ActiveSubscription.PriceUpdateState == welderiaSubscription.ePriceUpdateState.Available)
                            {
                                // The updater is shown and the status bar reports the busy state
                                // with the subscription's mail date while the update page is
                                // fetched. The finally below hides the updater again on every
                                // exit.
                                HomeTabPricebookViewModel.ActiveContent.IsUpdaterVisible = true;
                                HomeTabPricebookViewModel.ActiveContent.StatusBar.SetStatus(PricebookStatus.DownLoadBusyState, string.Format(Utils.GetResourceString(267), HomeTabSourceViewModel.ActiveSubscription.MailDate));

                                // "U1" is both saved as the last page and made the current page
                                // before the update page for section "01", page "U1" is requested.
                                Settings.Pricebooks.Default.LastPage = "U1";

                                HomeTabPricebookViewModel.ActiveContent.Page = "U1";

                                welderiaEndpoint endpoint = HomeTabSourceViewModel.ActiveEndpoint;

                                Models.Subscription subscription = new Models.Subscription
                                {
                                    SubscriptionName = endpoint.MachineName,
                                    Service = endpoint.eService,
                                    PriceRegion = endpoint.ePriceRegion,
                                    LanguageCode = endpoint.eLanguage,
                                    OrderNum = HomeTabSourceViewModel.ActiveSubscription.OrderNumber,
                                    RootPath = endpoint.RootPath,
                                    MachineName = endpoint.MachineName,
                                    ApplicationName = endpoint.ApplicationName
                                };

                                Visual visual = await GetPendingUpdatePageVisualAsync("01", "U1", subscription.OrderNum, endpoint);

                                // Nothing is printed when the fetch gives no visual. The updater
                                // is then hidden by the finally instead.
                                if (visual != null)
                                {
                                    HomeTabPricebookViewModel.ActiveContent.IsUpdaterVisible = false;
                                    Utils.PrintVisual(visual, HomeTabSourceViewModel.ActiveSubscription.MailDate, resizer, HomeTabPricebookViewModel.ActiveContent.PrintPreFixText);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The other path runs only while the left document viewer is hidden. It
                        // collects visuals in priority order. First come the visible search
                        // results. Next come the pages in the navigator's viewers. After that come
                        // the selected archive search results. Last comes the update page "U1" of
                        // section "01".
                        if (DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible == false)
                        {
                            try
                            {
                                List<Visual> visuals = new List<Visual>();

                                // Search results win only when they are visible and non-empty.
                                // Each result is fetched for the saved keyword and its own page
                                // and added in list order.
                                if (HomeTabSearchViewModel.IsSearchResultsVisible && HomeTabSearchViewModel.SearchResults.Count > 0)
                                {
                                    for (int i = 0; i < HomeTabSearchViewModel.SearchResults.Count; i++)
                                    {
                                        KeywordSearchCollectionItem searchItem = (KeywordSearchCollectionItem)HomeTabSearchViewModel.SearchResults[i];

                                        // This passes 0 as the first argument where the archive
                                        // loop below passes the item's order number twice.
                                        XpsPageImage xpsPageImage = new XpsPageImage(searchItem.Page, HomeTabSourceViewModel.ActiveEndpoint.GetSearchPageStreamBytes(0, HomeTabSourceViewModel.ActiveSubscription.OrderNumber, Settings.Pricebooks.Default.Keyword, searchItem.Page), searchItem.Table, searchItem.TableID, searchItem.Dictionary, searchItem.DictionaryID);

                                        visuals.Add(xpsPageImage.PageVisual);
                                    }
                                }
                                else
                                {
                                    // The navigator is adjusted first, only for content whose
                                    // service is not Document and only when the navigator holds
                                    // items.
                                    if (HomeTabPricebookViewModel.ActiveContent.eService != Service.Document && HomeTabPageSelectorViewModel.PageNavigator.Count > 0)
                                    {
                                        PageNavigator navigator = HomeTabPageSelectorViewModel.PageNavigator;

                                        if (navigator.ViewerPageNavigatorItem(Viewer.Left) != null)
                                        {
                                            // When a left item exists, the navigator steps back
                                            // one viewer item before the pages are read below.
                                            navigator.MoveToPreviousPageViewerItem();
                                        }

                                        if (navigator.ViewerPageNavigatorItem(Viewer.Right) != null)
                                        {
                                            PageNumber pageNumber = new PageNumber(HomeTabPricebookViewModel.ActiveContent.eService, navigator.ViewerPageNavigatorItem(Viewer.Right).Page);

                                            string currentPageSection = pageNumber.Section;

                                            string priorPageSection = pageNumber.GetPriorPageSection();

                                            // For example, take a right page P in section S whose
                                            // prior page section is R, with R different from S. If
                                            // the content has page P in section R, an item for (R,
                                            // P) is inserted at index 0 of the navigator.
                                            if (priorPageSection != currentPageSection)
                                            {
                                                if (HomeTabPricebookViewModel.ActiveContent.PageExists(priorPageSection, pageNumber.Page))
                                                {
                                                    HomeTabPageSelectorViewModel.PageNavigator.AddPageNavigatorItem(0, priorPageSection, pageNumber.Page);
                                                }
                                            }
                                        }
                                    }

                                    PageNavigator pn = HomeTabPageSelectorViewModel.PageNavigator;

                                    // The left and right items are read after the adjustment
                                    // above. Each one present is fetched by its own section and
                                    // page.
                                    if (pn.ViewerPageNavigatorItem(Viewer.Left) != null)
                                    {
                                        XpsPageImage xpsPageLeftImage = new XpsPageImage(pn.ViewerPageNavigatorItem(Viewer.Left).Page, HomeTabSourceViewModel.ActiveEndpoint.GetPageStreamBytes(pn.ViewerPageNavigatorItem(Viewer.Left).Section, pn.ViewerPageNavigatorItem(Viewer.Left).Page));

                                        visuals.Add(xpsPageLeftImage.PageVisual);
                                    }

                                    if (pn.ViewerPageNavigatorItem(Viewer.Right) != null)
                                    {
                                        XpsPageImage xpsPageRightImage = new XpsPageImage(pn.ViewerPageNavigatorItem(Viewer.Right).Page, HomeTabSourceViewModel.ActiveEndpoint.GetPageStreamBytes(pn.ViewerPageNavigatorItem(Viewer.Right).Section, pn.ViewerPageNavigatorItem(Viewer.Right).Page));

                                        visuals.Add(xpsPageRightImage.PageVisual);
                                    }

                                    // The archive results are tried only when neither the search
                                    // results nor the viewers gave a page, and only selected items
                                    // are printed.
                                    if (visuals.Count == 0)
                                    {
                                        if (HomeTabSearchViewModel.ArchiveSearchResults.Count > 0)
                                        {
                                            foreach (KeywordSearchCollectionItem searchItem in HomeTabSearchViewModel.ArchiveSearchResults)
                                            {
                                                if (searchItem.IsSelected)
                                                {
                                                    XpsPageImage xpsPageImage = new XpsPageImage(
                                                        searchItem.Page,
                                                        HomeTabSourceViewModel.ActiveEndpoint.GetSearchPageStreamBytes(
                                                            searchItem.OrderNum,
                                                            searchItem.OrderNum,
                                                            Settings.Pricebooks.Default.Keyword,
                                                            searchItem.Page),
                                                        searchItem.Table,
                                                        searchItem.TableID,
                                                        searchItem.Dictionary,
                                                        searchItem.DictionaryID);

                                                    visuals.Add(xpsPageImage.PageVisual);
                                                }
                                            }
                                        }

                                        // As a last resort the update page "U1" of section "01"
                                        // for the active content's order number is printed, so
                                        // this path always has at least one visual to print.
                                        if (visuals.Count == 0)
                                        {
                                            XpsPageImage xpsPageImage = new XpsPageImage("U1", HomeTabSourceViewModel.ActiveEndpoint.GetUpdatePageStreamBytes(HomeTabPricebookViewModel.ActiveContent.OrderNum, "01", "U1"));

                                            visuals.Add(xpsPageImage.PageVisual);
                                        }
                                    }
                                }

                                // All collected pages go to the printer in one call, with the
                                // active endpoint's root path as the second argument.
                                Utils.PrintVisuals(visuals, HomeTabSourceViewModel.ActiveEndpoint.RootPath, resizer);
                            }
                            catch (Exception exc)
                            {
                                // A failure while fetching or printing any page in this branch is
                                // shown as a warning; nothing is printed then.
                                System.Windows.MessageBox.Show(exc.Message, Utils.GetResourceString(127), MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                    }

                    // The price update PDF button visibility is refreshed after either branch has
                    // finished.
                    UpdatePriceUpdatePDFRibbonButtonVisibility();
                }
            }
            finally
            {
                // The finally hides the updater on every exit, including when the sender is not a
                // Button or the update page was never requested.
                HomeTabPricebookViewModel.ActiveContent.IsUpdaterVisible = false;
                this.Logger.DebugLogMessage("OnPrintUpdatePageButtonClick Ended");
            }
        }

        /// <summary>
        /// The update page package bytes are fetched for the given order number, section and page,
        /// and the page's visual is returned. Any exception gives null instead of propagating.
        /// </summary>
        private Visual GetPendingUpdatePageVisual(string section, string page, int orderNum, welderiaEndpoint endPoint)
        {
            XpsPageImage xpsPageImage = null;

            try
            {
                byte[] buffer = endPoint.GetUpdatePagePackageBytes(orderNum, section, page);

                xpsPageImage = new XpsPageImage(page, buffer);

                return xpsPageImage.PageVisual;
            }
            catch
            {
                return null;
            }
            finally
            {
                // The page image is closed on every path once its visual has been read, including
                // the successful return.
                if (xpsPageImage != null)
                {
                    xpsPageImage.Close();
                }
            }
        }

        private void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;

                if (button.DataContext is welderiaSubscription)
                {
                    // The event is handled for every subscription-bound button, including one
                    // whose order number is 0 and is skipped below.
                    e.Handled = true;

                    welderiaSubscription sub = (welderiaSubscription)button.DataContext;

                    int orderNum = sub.OrderNumber;

                    // An order number of 0 starts no check and leaves the subscription's state
                    // unchanged.
                    if (orderNum == 0)
                    {
                        return;
                    }

                    // The subscription is put in the Checking state and its check button is hidden
                    // before the request starts, so the button can't be pressed again during the
                    // check.
                    sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.Checking;
                    sub.Message = Utils.GetResourceString(143);
                    sub.IsCheckUpdateButtonVisible = false;

                    // The refresh is queued at Background priority on the UI thread, so it runs
                    // only after this handler has returned and higher-priority dispatcher work is
                    // done.
                    this.Dispatcher.BeginInvoke(new Action(() => HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel(sub)), DispatcherPriority.Background, null);

                    HomeTabSourceViewModel.ActiveEndpoint.CheckPriceUpdateAvailable(orderNum);
                }
            }
        }

        private void OnRunUpdateButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // The event is handled for any Button sender, before its DataContext is inspected.
                e.Handled = true;

                Button button = (Button)sender;

                if (button.DataContext is welderiaSubscription)
                {
                    welderiaSubscription sub = (welderiaSubscription)button.DataContext;

                    // A remote client may run the update only when the endpoint allows it. A
                    // content machine host is always allowed. When the update is refused, an error
                    // is shown and the services drop-down is reopened.
                    if ((HomeTabSourceViewModel.ActiveEndpoint.eHostType != welderiaEndpoint.HostType.ContentMachineHost && HomeTabSourceViewModel.ActiveEndpoint.RemoteClientsCanRunUpdate == false))
                    {
                        System.Windows.MessageBox.Show(Utils.GetResourceString(449), Utils.GetResourceString(450), MessageBoxButton.OK, MessageBoxImage.Error);
                        ServicesButton.IsDropDownOpen = true;
                        return;
                    }

                    int orderNum = sub.OrderNumber;

                    // delete alert
                    AlertNotificationItem alert = new AlertNotificationItem();
                    alert.eService = sub.eService;
                    alert.ePriceRegion = sub.eRegion;
                    alert.MachineName = HomeTabSourceViewModel.ActiveEndpoint.MachineName;
                    alert.OrderNum = orderNum;
                    alert.Tag = new AlertNotificationItem.AlertTag() { AlertID = AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable };

                    DeleteAlert(alert);

                    // The update runs through the active endpoint's instance method, and the
                    // services drop-down is reopened afterwards.
                    HomeTabSourceViewModel.ActiveEndpoint.RunPriceUpdate(orderNum);

                    ServicesButton.IsDropDownOpen = true;
                    return;
                }

                // The tools ribbon button runs the update for the active content's order number
                // without the host check above.
                if (button.DataContext is alveTra.ViewModels.ToolsRibbonGroupViewModel)
                {
                    int orderNum = HomeTabPricebookViewModel.ActiveContent.OrderNum;

                    HomeTabSourceViewModel.ActiveEndpoint.RunPriceUpdate(orderNum);
                    return;
                }
            }
            else if (sender is AlertNotificationItem)
            {
                // This branch is reached when the method is called with an alert as the sender
                // instead of through a button click.
                e.Handled = true;

                AlertNotificationItem alert = (AlertNotificationItem)sender;

                if (alert == null)
                {
                    return;
                }

                int orderNum = alert.OrderNum;

                string machine = NetworkBrowser.FullComputerName();

                // delete alert before running price update or alert may be shown one more time
                DeleteAlert(alert);

                // The static RunPriceUpdate is given this computer's full name, as in
                // OnAlertRunUpdateButtonClick.
                welderiaEndpoint.RunPriceUpdate(orderNum, machine);
            }
        }

        private void AbortUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;

                if (button.DataContext is welderiaSubscription)
                {
                    welderiaSubscription sub = (welderiaSubscription)button.DataContext;

                    // The subscription is marked Cancelled and its run button and update panel are
                    // hidden before the cancel request is sent. Unlike the other update buttons,
                    // the event is not marked handled.
                    sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.Cancelled;
                    sub.IsRunUpdateButtonVisible = false;
                    sub.IsUpdatePanelVisible = false;

                    int orderNum = sub.OrderNumber;

                    HomeTabSourceViewModel.ActiveEndpoint.CancelPriceUpdate(orderNum);
                }
            }
        }

        #endregion

        #region ArchiveTabMailingRibbonGroup EventHandlers

        private void OnMailingButtonDropDownOpened(object sender, EventArgs e)
        {
            // The mailing list is built from the archive content's service, region and mailing
            // list only while it is empty. Once filled, later openings keep the existing list.
            if (ArchiveTabMailingViewModel.Mailings.Count == 0)
            {
                ArchiveTabMailingViewModel.Mailings = new MailingsCollection(ArchiveTabPricebookViewModel.ActiveContent.eService, ArchiveTabPricebookViewModel.ActiveContent.ePriceRegion, ArchiveTabPricebookViewModel.ActiveContent.MailingList());
            }
        }
       
        private async void OnArchiveMailingSelected(obdaLor.Model.DataContract.Mailing selectedMailing)
        {
            try
            {
                // Clearing the items first empties the archive list while the new mailing loads.
                ArchiveContainerViewModel.MailingItems = null;

                ArchiveContainerViewModel.IsVisible = true;

                // Puts the viewers in their loading state, which also sets the AppStarting cursor.
                OnDocumentViewersLoading();

                // The drop-down data for the mailing is loaded before the mailing's items are
                // requested and assigned.
                await ArchiveTabMailingViewModel.ViewArchivedMailingButtonDropDownOpened(selectedMailing);

                ArchiveContainerViewModel.MailingItems = await ArchiveContainerViewModel.OnArchiveMailingSelected(selectedMailing);

                UpdatePriceUpdatePDFRibbonButtonVisibility();
            }
            catch(Exception exc)
            {
                // Any failure during the load is written to the window's message text instead of
                // being shown in a dialog.
                Message.Text = exc.Message;
            }
        }

        private void OnArchiveItemsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exactly one added item shows that item. A change that adds no item, or several,
            // clears the archive viewer through the null case.
            if (e.AddedItems.Count == 1)
            {
                OnArchiveMailingItemSelected((MailingItem)e.AddedItems[0]);
            }
            else
            {
                OnArchiveMailingItemSelected(null);
            }
        }

        private void OnArchiveMailingItemSelected(MailingItem item)
        {
            if (item == null)
            {
                // A null item empties the archive viewer and leaves the page history group as it
                // was.
                ArchiveDocumentViewer.Document = null;
                return;
            }

            string Page = item.PageNumber;

            // Archive items load from the active content by page. OldArchive items also pass their
            // mailing number. Any other source leaves the viewer's document unchanged, but the
            // page history below is still refreshed.
            if (item.ContentSource == MailingItem.eContentSource.Archive)
            {
                ArchiveDocumentViewer.Document = HomeTabPricebookViewModel.ActiveContent.xpsDocumentPaginatorSource(Page);
            }
            else if (item.ContentSource == MailingItem.eContentSource.OldArchive)
            {
                ArchiveDocumentViewer.Document = HomeTabPricebookViewModel.ActiveContent.xpsArchiveDocumentPaginatorSource(Page, item.MailingNumber);
            }

            // The page history group lists the page's versions, one for each mailing that brought it.
            ArchiveTabPageHistoryViewModel.PageMailingItems = new ExObservableCollection<MailingItem>(HomeTabPricebookViewModel.ActiveContent.PageMailingItems(Page));
            // The page history group is made visible only once an item has been chosen.
            ArchiveTabPageHistoryViewModel.IsVisible = true;
        }

        #endregion


        #region SearchRibbonGroup EventHandlers
        private void OnArchiveFindPageKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Return key acts. The text is trimmed and upper-cased before lookup, so "
            // a12 " looks up "A12".
            if (e.Key == System.Windows.Input.Key.Return)
            {
                string Page = ArchiveFindPage.Text.Trim().ToUpper();

                // A new collection replaces the old one, so earlier results are dropped. The
                // page's mailing items are then sorted newest mailing date first.
                ArchiveContainerViewModel.MailingItems = new obdaLor.Model.Common.ExObservableCollection<obdaLor.Model.DataContract.MailingItem>();
                ArchiveContainerViewModel.MailingItems.Insert(HomeTabPricebookViewModel.ActiveContent.PageMailingItems(Page));
                ArchiveContainerViewModel.MailingItems.Sort(item => item.MailingDate, ListSortDirection.Descending);

                ArchiveContainerViewModel.IsVisible = true;
            }
        }

        private async void OnKeywordPagesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a single added item loads a page; clearing the selection does nothing.
            if (e.AddedItems.Count == 1)
            {
                // The content's status is saved before the load and restored after it, so the load
                // does not leave its own status behind.
                HomeTabPricebookViewModel.ActiveContent.SaveStatus();

                await LoadDocumentPaginatorSource((KeywordSearchCollectionItem)e.AddedItems[0]);

                HomeTabPricebookViewModel.ActiveContent.RestoreStatus();

                // The keyword and the page now shown are saved as settings only after the load has
                // finished.
                Settings.Pricebooks.Default.Keyword = HomeTabSearchViewModel.Keyword;
                Settings.Pricebooks.Default.LastPage = HomeTabPricebookViewModel.ActiveContent.Page;

                UpdatePriceUpdatePDFRibbonButtonVisibility();
            }
        }

        private async void OnKeywordPageSelected(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;

                if (button.DataContext is KeywordSearchCollectionItem)
                {
                    // The search results are hidden and the status bar is handed to the search
                    // view model before the page loads.
                    HomeTabSearchViewModel.IsSearchResultsVisible = false;

                    HomeTabPricebookViewModel.ActiveContent.StatusBar.StatusBarElement = HomeTabSearchViewModel;

                    // OnDocumentPaginatorSourceLoaded is attached to the active content's
                    // DataSourceLoaded event before the load starts, so it sees the load this
                    // click begins.
                    HomeTabPricebookViewModel.ActiveContent.DataSourceLoaded += OnDocumentPaginatorSourceLoaded;

                    await LoadDocumentPaginatorSource((KeywordSearchCollectionItem)button.DataContext);

                    UpdatePriceUpdatePDFRibbonButtonVisibility();
                }
            }
        }

        #endregion

        #region MainWindow_Loaded Event Handlers

        private void OnGalleryItemSelectedEventHandler(object sender, RoutedEventArgs args)
        {
            // Only gallery items whose DataContext is a Mailing are passed on. The async handler
            // is started without being awaited, so this method returns at once.
            if (args.OriginalSource is RibbonGalleryItem)
            {
                RibbonGalleryItem item = args.OriginalSource as RibbonGalleryItem;

                if (item.DataContext is Mailing)
                {
                    OnArchiveMailingSelected((Mailing)item.DataContext);
                }
            }
        }
        #endregion

        #region DocumentViewers EventHandlers

        private void OnLeftDocumentViewerPageViewsChanged(object sender, EventArgs e)
        {
            // A page view change in either viewer ends the loading state, so the first viewer to
            // report clears the cursor and flags for both.
            OnDocumentViewersLoaded();
        }

        private void OnRightDocumentViewerPageViewsChanged(object sender, EventArgs e)
        {
            OnDocumentViewersLoaded();
        }

        #endregion

        #region DocumentViewersContainerViewModel EventHandlers -- Connected to DocumentViewersViewModel events

        private void OnDocumentViewersLoading()
        {
            // The AppStarting cursor overrides every cursor in the application until
            // OnDocumentViewersLoaded sets the override back to null.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;

            // The two flags are kept opposite while loading; OnDocumentViewersLoaded flips both
            // back.
            DocumentViewersContainerViewModel.IsLoadingDocumentViewers = true;
            DocumentViewersContainerViewModel.IsDocumentViewersLoaded = false;
            DocumentViewersContainerViewModel.IsVisible = true;
        }

        private void OnDocumentViewersLoaded()
        {
            DocumentViewersContainerViewModel.IsLoadingDocumentViewers = false;
            DocumentViewersContainerViewModel.IsDocumentViewersLoaded = true;
            DocumentViewersContainerViewModel.IsVisible = true;

            // Clearing the override restores the normal cursors.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void OnPageViewerClosed(EventArgs e)
        {
            // left DocumentViewer will disappear
            DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = false;
            DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 0;

            // right DocumentViewer will disappear
            DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
            DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;

            DocumentViewersContainerViewModel.IsVisible = false;
        }

        private void OnPageViewerCountChanged(EventArgs e)
        {
            // Every change in the number of viewers relays the viewers out and reloads the
            // navigator, index gallery and archive viewers.
            SetPageViewerLayout();
        }

        /// <summary>
        /// The navigator, index gallery and archive viewers are updated in that order. The finally
        /// block lays the viewers out for the page shown, as a section load does, and hides both
        /// viewers and the container when no page is shown.
        /// </summary>
        private async void SetPageViewerLayout()
        {
            try
            {
                this.WindowState = this.WindowState;
                this.UpdateLayout();

                // Each load is awaited before the next starts, so the index gallery is built after
                // the navigator has updated.
                await HomeTabPageSelectorViewModel.PageNavigator.Update();
                await LoadIndexGallery();
                await HomeTabSearchViewModel.ArchiveSearchDataView.LoadDocumentViewers();

                UpdatePriceUpdatePDFRibbonButtonVisibility();
            }
            finally
            {
                // The layout is read from the navigator after the loads, whether or not they
                // succeeded.
                PageNavigator navigator = HomeTabPageSelectorViewModel.PageNavigator;
                if (navigator.PrimaryPageItem != null)
                    OnPageViewSectionLoaded(new SectionLoadedEventArgs() { Section = navigator.Section, PageNavigatorItem = navigator.PrimaryPageItem });
                else
                    OnPageViewerClosed(EventArgs.Empty);
            }
        }

        private async void OnPageViewSectionLoaded(SectionLoadedEventArgs e)
        {
            this.WindowState = this.WindowState;
            this.UpdateLayout();

            // Layout is chosen by the loaded item's section. "95" and "US" have their own rules,
            // and every other section is laid out by the number of viewers.
            switch (e.PageNavigatorItem.Section)
            {
                case "95":
                    // For section "95" with two viewers, only the right viewer is shown, in column
                    // 3. With any other count, only the left viewer is shown, in column 3.
                    if (HomeTabPageSelectorViewModel.PageNavigator.ViewerCount == 2)
                    {
                        this.WindowState = this.WindowState;
                        this.UpdateLayout();

                        DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = false;
                        DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 0;
                        DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = true;
                        DocumentViewersContainerViewModel.RightDocumentViewerColumn = 3;
                    }
                    else
                    {
                        this.WindowState = this.WindowState;
                        this.UpdateLayout();

                        DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = true;
                        DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 3;
                        DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
                        DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;
                    }

                    // Section "95" saves the loaded page as the last page whichever viewer shows
                    // it.
                    Settings.Pricebooks.Default.LastPage = e.PageNavigatorItem.Page;

                    break;

                case "US":
                    this.WindowState = this.WindowState;
                    this.UpdateLayout();

                    // For section "US" the page name picks the display setting. Each listed index
                    // page has its own setting, and any other page uses the usual one. Pages in
                    // this section are not saved as the last page.
                    PageDisplaySetting pageDisplaySetting = new PageDisplaySetting();

                    switch (e.PageNavigatorItem.Page)
                    {
                        case PageIndex.TableOfContents:
                            pageDisplaySetting = PageDisplaySetting.GetTableOfContentsPageDisplay();
                            break;

                        case PageIndex.PriceIndex:
                            pageDisplaySetting = PageDisplaySetting.GetPriceIndexPageDisplay();
                            break;

                        case PageIndex.CustomPriceIndex:
                            pageDisplaySetting = PageDisplaySetting.GetCustomPriceIndexPageDisplay();
                            break;

                        case PageIndex.CrossReferenceIndex:
                            pageDisplaySetting = PageDisplaySetting.GetCrossReferencePageDisplay();
                            break;

                        case PageIndex.ServicePartModificationIndex:
                            pageDisplaySetting = PageDisplaySetting.GetServicePartModificationPageDisplay();
                            break;

                        case PageIndex.AddModelReplaceIndex:
                            pageDisplaySetting = PageDisplaySetting.GetAddModelReplacePageDisplay();
                            break;

                        case PageIndex.FinishesIndex:
                            pageDisplaySetting = PageDisplaySetting.GetFinishesPageDisplay();
                            break;

                        default:
                            pageDisplaySetting = PageDisplaySetting.GetUsualPageDisplay();
                            break;
                    }

                    // In "US" only the left viewer can show, and only when the chosen setting
                    // views multiple pages; its column comes from the setting.
                    DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = pageDisplaySetting.ViewMultiplePages;
                    DocumentViewersContainerViewModel.LeftDocumentViewerColumn = pageDisplaySetting.LeftDocumentViewerColumn;
                    DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
                    DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;

                    break;

                default:
                    this.WindowState = this.WindowState;
                    this.UpdateLayout();

                    // One viewer puts the left viewer in column 3. Two viewers put the left viewer
                    // in column 1 and the right in column 4. Any count other than 0, 1 or 2 leaves
                    // the layout as it was.
                    switch (HomeTabPageSelectorViewModel.PageNavigator.ViewerCount)
                    {
                        case 0:
                            DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = false;
                            DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 0;
                            DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
                            DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;

                            // With no viewers, the saved last page is cleared so no page is
                            // restored from it.
                            Settings.Pricebooks.Default.LastPage = string.Empty;
                            break;

                        case 1:
                            this.WindowState = this.WindowState;
                            this.UpdateLayout();

                            DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = true;
                            DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 3;
                            DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
                            DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;

                            Settings.Pricebooks.Default.LastPage = e.PageNavigatorItem.Page;
                            break;

                        case 2:
                            this.WindowState = this.WindowState;
                            this.UpdateLayout();

                            DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = true;
                            DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 1;
                            DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = true;
                            DocumentViewersContainerViewModel.RightDocumentViewerColumn = 4;

                            Settings.Pricebooks.Default.LastPage = e.PageNavigatorItem.Page;
                            break;
                    }

                    // For a section other than the announcements section that has announcements,
                    // the section is saved. The active subscription's announcements are then
                    // refreshed in a queued dispatcher call, after this handler returns.
                    if ((e.PageNavigatorItem.Section != PageIndex.AnnouncementsSectionName) && HomeTabPricebookViewModel.ActiveContent.HasSectionAnnouncements(e.PageNavigatorItem.Section))
                    {
                        Settings.Pricebooks.Default.AnnouncementSectionAccess = e.PageNavigatorItem.Section;

                        this.Dispatcher.BeginInvoke(new Action(() => HomeTabSourceViewModel.ActiveEndpoint.RefreshActiveSubscriptionAnnouncements()));
                    }

                    break;
            }
        }

        private void OnPageNavigatorItemLoading(PageViewEventArgs e)
        {
            // The viewers enter their loading state before the page is rendered; their page view
            // change events end it.
            OnDocumentViewersLoading();

            RenderPageView(e.PageNavigatorItem, e.Viewer);
        }

        private void OnPageNavigatorItemUnloaded(PageViewEventArgs e)
        {

        }

        private void RenderPageView(PageNavigatorItem pageNavigatorItem, Viewer viewer)
        {
            try
            {
                // Viewer.None renders nothing and adds no history.
                if (viewer == Viewer.None)
                {
                    return;
                }

                if (pageNavigatorItem != null)
                {
                    // Every non-null item shown in either viewer is added to the navigator's
                    // history.
                    HomeTabPageSelectorViewModel.PageNavigator.AddHistoryItem(pageNavigatorItem);
                }

                if (viewer == Viewer.Left)
                {
                    if (pageNavigatorItem != null)
                    {
                        // Only the left viewer's page is saved as the last page; a right page
                        // never changes it.
                        Settings.Pricebooks.Default.LastPage = pageNavigatorItem.Page;
                        PageSelectorLeftPageNumberBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PageSelectorLeftPageNumberBorder.Visibility = Visibility.Collapsed;
                    }
                }
                else if (viewer == Viewer.Right)
                {
                    if (pageNavigatorItem != null)
                    {
                        PageSelectorRightPageNumberBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PageSelectorRightPageNumberBorder.Visibility = Visibility.Collapsed;
                        // A page shown alone leaves the right viewer empty, not on the last page
                        // shown there; the next two-page spread fills it again.
                        DocumentViewersContainerViewModel.RightDocumentViewerSource = null;
                    }
                }

                // The search phrase is highlighted only when search results exist and the keyword
                // box holds non-blank text, and it is trimmed first.
                if (pageNavigatorItem != null && HomeTabSearchViewModel.SearchResults.Count > 0 && Keyword.Text.Trim().Length > 0)
                {
                    pageNavigatorItem.HighLightPhrase = Keyword.Text.Trim();
                }

                RenderDocumentViewer(viewer, pageNavigatorItem);
            }
            catch (Exception exception)
            {
                // The viewers leave their loading state, and the error is shown.
                OnDocumentViewersLoaded();
                ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
            }
        }

        private void RenderDocumentViewer(Viewer viewer, PageNavigatorItem item)
        {
            try
            {
                // Only the left and right viewers take a source; any other viewer value returns at
                // once.
                if (viewer != Viewer.Left && viewer != Viewer.Right)
                {
                    return;
                }

                IDocumentPaginatorSource viewerSource = null;

                // A null item or an empty page name returns without changing either viewer's
                // source.
                if (item != null && item.Page != String.Empty)
                {
                    viewerSource = item.GetDocumentPaginatorSource(HomeTabPricebookViewModel.ActiveContent);
                }
                else
                {
                    return;
                }

                // When the item yields no paginator source, the viewer keeps what it showed
                // before.
                if (viewerSource == null)
                {
                    return;
                }

                try
                {
                    if (viewer == Viewer.Left)
                    {
                        DocumentViewersContainerViewModel.LeftDocumentViewerSource = viewerSource;
                    }
                    else if (viewer == Viewer.Right)
                    {
                        DocumentViewersContainerViewModel.RightDocumentViewerSource = viewerSource;
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        private void OnPageViewCloseLeftDocument()
        {
            // Only an xpsPage bound as the left viewer's DataContext is closed; any other
            // DataContext is left alone.
            if (LeftDocumentViewer.DataContext is xpsPage)
            {
                ((xpsPage)LeftDocumentViewer.DataContext).Close();
            }
        }

        private void OnPageViewCloseRightDocument()
        {
            // Only an xpsPage bound as the right viewer's DataContext is closed; any other
            // DataContext is left alone.
            if (RightDocumentViewer.DataContext is xpsPage)
            {
                ((xpsPage)RightDocumentViewer.DataContext).Close();
            }
        }

        #endregion

        #region OnPrint Event Handlers

        private void OnPrintPage(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            List<Visual> visuals = new List<Visual>();

            if (LeftDocumentViewer.Document != null)
            {
                // Only the first page view of each viewer is printed.
                visuals.Add(LeftDocumentViewer.PageViews[0].DocumentPage.Visual);
            }

            // The right viewer is printed only while the navigator uses two viewers, so a document
            // left in a hidden right viewer is skipped.
            if (RightDocumentViewer.Document != null && HomeTabPageSelectorViewModel.PageNavigator.ViewerCount == 2)
            {
                visuals.Add(RightDocumentViewer.PageViews[0].DocumentPage.Visual);
            }

            // With neither viewer holding a document, nothing is printed and no message is shown.
            if (visuals.Count > 0)
            {
                try
                {
                    Utils.PrintVisuals(visuals, "", new Thickness(50));
                }
                catch (Exception exc)
                {
                    // The failure message names the page shown. With both page numbers present it
                    // reads "12 - 13"; with only the left, "12".
                    string strPage = PageSelectorLeftPageNumber.Text;

                    if (PageSelectorRightPageNumber.Text != string.Empty)
                    {
                        strPage += " - " + PageSelectorRightPageNumber.Text;
                    }

                    System.Windows.MessageBox.Show(string.Format(Utils.GetResourceString(400), strPage, exc.Message), Utils.GetResourceString(401), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnPrintArchiveDocument(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            DocumentViewer viewer = sender as DocumentViewer;

            try
            {
                // Prints the first page view of the viewer that raised the command.
                Utils.PrintVisual(viewer.PageViews[0].DocumentPage.Visual, "", new Thickness(50));
            }
            catch (Exception exc)
            {
                // The failure message names the failed page by the page view's page number.
                System.Windows.MessageBox.Show(string.Format(Utils.GetResourceString(400), viewer.PageViews[0].PageNumber, exc.Message), Utils.GetResourceString(401), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CanExecuteArchiveDocument(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The archive print command is enabled only while the archive viewer holds a document.
            if (ArchiveDocumentViewer.Document == null)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }

            // Marking the query handled keeps it from continuing up the element tree.
            e.Handled = true;
        }
        #endregion

        #region IDocumentServicesNotificationsSubscriberContract implementation
        /// <summary>
        /// This contract callback takes no action.
        /// </summary>
        public void ConnectionPing(string machineName, DateTime time)
        {
        }

        /// <summary>
        /// This contract callback takes no action.
        /// </summary>
        public void MachineIDRegistered(string machineName, string orderNumber, string machineID, bool result, Exception error)
        {
        }

        public void DataCoreInstalled(string machineName, string rootPath, string orderNumber, bool result, Exception error)
        {
            // The report has one line per item: success or failure, then the machine name, root
            // path and order number. The error's expanded text is added only when an error is
            // given. For example, a failed install with an error gives five lines, each ending in
            // a newline.
            string message = string.Empty;

            if (result)
            {
                message += Utils.GetResourceString(359) + Environment.NewLine;
            }
            else
            {
                message += Utils.GetResourceString(432) + Environment.NewLine;
            }

            message += string.Format("{0}: {1}", Utils.GetResourceString(345), machineName) + Environment.NewLine;
            message += string.Format("{0}: {1}", Utils.GetResourceString(202), rootPath) + Environment.NewLine;
            message += string.Format("{0}: {1}", Utils.GetResourceString(128), orderNumber) + Environment.NewLine;

            if (error != null)
            {
                message += string.Format("{0}: {1}", Utils.GetResourceString(194), Utils.ExpandExceptionToParagraphString(error)) + Environment.NewLine;
            }

            ShowNotification(message);
        }

        public void CheckedPriceUpdateAvailable(string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error)
        {
            // The lock makes callbacks that arrive together handle their results one at a time.
            lock (_critcialSectionLockObject)
            {
                _CheckedPriceUpdateAvailable(machineName, orderNumber, mailingNumber, mailingDate, documentCount, error);
            }
        }
        #endregion
    }
}
