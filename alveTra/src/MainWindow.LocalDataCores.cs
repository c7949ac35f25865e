/*
 * Connects the static data core and document service events to the main window and turns them into
 * notifications, alerts, published messages and view model updates. It also holds startup work:
 * settings upgrade, choice of UI language, and discovery of data core sources. It drives visual
 * states, ribbon tab visibility and the keyword search. Shared state includes
 * HomeTabSourceViewModel.ActiveEndpoint, the settings defaults and KeywordTimer.
 * InitLocalDataCoreEventHandlers must run before any of the OnLocalDataCore handlers can fire. A
 * search runs only from the timer tick: each key release restarts KeywordTimer, and its tick stops
 * the timer and calls FindKeyword.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using static obdaLor.Model.Common.Helpers;
using obdaLor.Model.DataAccess;
using obdaLor.Model.DataContract;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.HostService;
using static obdaLor.Model.HostService.DocumentDataCores;
using static obdaLor.Model.HostService.DocumentServices;
using obdaLor.Models;
using alveTra.Settings;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using alveTra.Views;
using Microsoft.Windows.Controls.Ribbon;
using WinSub = obdaLor.Model.Common.Enums.WinSub;
using AppLanguage = obdaLor.Model.Common.Enums.Language;

namespace alveTra
{
    public partial class MainWindow : Window, INotifyPropertyChanged, obdaLor.Model.HostService.IDocumentServicesNotificationsSubscriberContract
    {
        /// <summary>
        /// Builds one message from the completion event, shows it in the window, then republishes
        /// the completion through the notification service.
        /// </summary>
        private void OnLocalDataCorePriceUpdateCompleted(PriceUpdateProgressEventArgs e)
        {
            // If the event carries neither an error nor a message, an empty notification is still
            // shown and the completion is still published.
            var message = string.Empty;

            // An error takes precedence. When both Error and Message are set, only the error text
            // is shown, but the publish call below still passes e.Message.
            if (e.Error != null)
            {
                message += Utils.GetResourceString(196);
                message += Environment.NewLine;
                message += e.Error.Message;
            }
            else if (e.Message != null)
            {
                message += Utils.GetResourceString(423);
                message += Environment.NewLine;
                message += e.Message;
            }

            // The order number is converted to int only for the data core lookup; the publish call
            // receives the original e.OrderNumber.
            var orderNum = Convert.ToInt32( e.OrderNumber);
            // If the data core is found, the notification carries that core's service and price
            // region; otherwise the plain overload is used.
            var dataCore = DocumentDataCores.GetDataCore(orderNum);
            if (dataCore != null)
            {
                ShowNotification(message, dataCore.eService, dataCore.ePriceRegion);
            }
            else
            {
                ShowNotification(message);
            }

            // Runs whether or not the lookup found a core, so subscribers hear about every
            // completion this handler receives.
            _documentServicesNotificationService.PublishPriceUpdateCompleted(e.MachineName, e.OrderNumber, e.Counter, e.Count, e.Message);
        }

        private void OnLocalDataCoreUserPinged(DocumentDataCores.LoginUserEventArgs e)
        {
        }

        private void OnLocalDataCoreUserLoggedOut(DocumentDataCores.LoginUserEventArgs e)
        {
            // Service and PriceRegion are sent as ints. Logout and login forward the same fields
            // and differ only in the publish method.
            _documentServicesNotificationService.PublishUserLogout((int) e.Service, (int)e.PriceRegion, e.OrderNumber, e.UserName, e.MachineName, e.LoginDate);
        }

        private void OnLocalDataCoreUserLoggedIn(DocumentDataCores.LoginUserEventArgs e)
        {
            _documentServicesNotificationService.PublishUserLogin((int)e.Service, (int)e.PriceRegion, e.OrderNumber, e.UserName, e.MachineName, e.LoginDate);
        }

        /// <summary>
        /// Raises two things for a data exception: a short notification with resource 467, and an
        /// alert that adds the expanded message.
        /// </summary>
        private void OnLocalDataCoreDataException(DocumentDataCores.DataExceptionEventArgs e)
        {
            ShowNotification(Utils.GetResourceString(467));

            var alert = new AlertNotificationItem();

            alert.eService = e.Service;
            alert.ePriceRegion = e.PriceRegion;
            // The alert records the window's current language and this machine's full name, so it
            // can be identified later in the alert list.
            alert.eLanguage = eLanguage;
            alert.MachineName = NetworkBrowser.FullComputerName();
            
            alert.Message = Utils.GetResourceString(467) + Environment.NewLine + e.MessageExpanded;

            AddAlert(alert);
        }

        /// <summary>
        /// With five or fewer data cores, the update check runs right away. For example, with 6
        /// cores CheckUpdatesTimer is started instead and the check is left to its tick.
        /// </summary>
        private void OnLocalDataCoreContentSourcesInitialized(object sender, EventArgs e)
        {
            //scan for updates post data core refresh
            if (DocumentDataCores.DataCores.Count <= 5)  AutoCheckUpdates();
            else
            {
                //start deferred timed auto check updates
                CheckUpdatesTimer.Start();
            }
        }

        private void OnLocalDataCoreInternetException(Exception e)
        {
        }

        /// <summary>
        /// Updates the installed subscription that matches a refreshed service order and raises an
        /// alert when its status is not active.
        /// </summary>
        private void OnLocalDataCoreServiceOrderRefreshed(DocumentDataCores.ServiceOrderRefreshedEventArgs e)
        {
            try
            {
                // A refresh without an order is ignored before any UI work is queued.
                if (e.ServiceOrder == null)
                {
                    return;
                }

                // The work is queued to the UI thread at Background priority because it changes
                // view models and ribbon controls. The surrounding try only covers the null check
                // and the queuing. An exception inside the queued action is raised on the
                // dispatcher, not caught here.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Clears any override cursor before the endpoint check, so the cursor is reset
                    // even when no endpoint is active.
                    Mouse.OverrideCursor = null;

                    // The active endpoint is read when the queued action runs, not when the event
                    // was raised.
                    if (HomeTabSourceViewModel.ActiveEndpoint == null)
                        return;

                    var endpoint = HomeTabSourceViewModel.ActiveEndpoint;

                    var orderNumber = e.ServiceOrder.iNumber;
                    var service = (Service) e.ServiceOrder.iService;
                    var priceRegion = (PriceRegion)e.ServiceOrder.iPriceRegion;
                    var status = (WinSub.Status)e.ServiceOrder.iStatus;

                    // The subscription is fetched by order number, but the slot it replaces is
                    // found by service and price region.
                    var subscription = endpoint.GetSubscription(orderNumber);

                    //first update local subscriptions
                    var idx = endpoint.InstalledSubscriptions.FindSubscriptionIndex(service, priceRegion);

                    // If no installed subscription matches the service and region, idx is -1:
                    // nothing is replaced and no alert is raised, whatever the status.
                    if (idx > -1)
                    {
                        //update local subscription from downloaded info
                        endpoint.InstalledSubscriptions[idx] = subscription;

                        //update installed subscription view models
                        endpoint.InstalledSubscriptions.RefreshSubscriptionViewModel(subscription);

                        // Every status other than active produces an alert. The message lists the
                        // order number, status, start to expiry dates and the cancelled date. The
                        // cancelled date is formatted even when the order was never cancelled.
                        if (status != WinSub.Status.SUBSCRIPTION_STATUS_ACTIVE)
                        {
                            var msg = Utils.GetResourceString(374) + Environment.NewLine;
                            msg += Environment.NewLine;
                            msg = msg + string.Format(Utils.GetResourceString(128) + ": {0}", orderNumber) + Environment.NewLine;
                            msg = msg + string.Format(Utils.GetResourceString(119) + ": {0}", status.ToString()) + Environment.NewLine;
                            msg = msg + string.Format(Utils.GetResourceString(127) + ": {0} - {1}", e.ServiceOrder.dStartDate.ToShortDateString(), e.ServiceOrder.dExpiryDate.ToShortDateString()) + Environment.NewLine;
                            msg = msg + string.Format(Utils.GetResourceString(206) + ": {0}", e.ServiceOrder.dCancelledDate.ToShortDateString()) + Environment.NewLine;

                            //notify
                            var alert = new AlertNotificationItem
                                            {
                                                eService = service,
                                                ePriceRegion = priceRegion,
                                                OrderNum = orderNumber,
                                                Message = msg,
                                                Tag = new AlertNotificationItem.AlertTag{AlertID = AlertNotificationItem.AlertTag.eAlertID.ExpiredOrder},
                                                MachineName = NetworkBrowser.FullComputerName() 
                                            };
                            // The alert is tagged ExpiredOrder for every non-active status, not
                            // only for expired orders.
                            AddAlert(alert);

                            // Opens the alerts drop-down so the new alert is shown without a
                            // click.
                            AlertsRibbonButton.IsDropDownOpen = true;
                        }
                    }

                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
            catch { }
        }

        //eg. set visibility of ribbon control items to menu, home or archive etc.
        //depending upon visual states  Launching, Launched, LoginFailed, LoginSucceeded, LogoutSucceeded etc.
        //and whether documentviewer is viewing or hidden etc.
        public void AsyncGotoVisualStates(List<string> visualStateNames)
        {
            // Queues every state change as one Background dispatcher call, so this method returns
            // before any state is applied. States are applied in list order. The first state that
            // fails throws inside the queued call, skips the rest, and raises on the dispatcher
            // rather than to the caller.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (var visualStateName in visualStateNames)
                {
                    //changing visual state via code behind:
                    if (VisualStateManager.GoToElementState(LayoutRoot, visualStateName, true) == false)
                    {
                        //failed to go to specified visual state
                        throw new Exception(string.Format("Was not able to move to \"{0}\" visual state.", visualStateName));
                    }
                }

            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Runs synchronously, so it must be called on the UI thread. A failed state throws to the
        /// caller.
        /// </summary>
        public void GotoVisualStates(List<string> visualStateNames)
        {
            // States are applied in list order. When a later state fails, the states before it
            // stay applied.
            foreach (var visualStateName in visualStateNames)
            {
                //changing visual state via code behind:
                if (VisualStateManager.GoToElementState(LayoutRoot, visualStateName, true) == false)
                {
                    //failed to go to specified visual state
                    throw new Exception(string.Format("Was not able to move to \"{0}\" visual state.", visualStateName));
                }
            }
        }

        /// <summary>
        /// Queues a single state change. Unlike AsyncGotoVisualStates, a state that cannot be
        /// reached raises no exception.
        /// </summary>
        public void AsyncGotoVisualState(string visualStateName)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                GotoVisualState(visualStateName);

            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// The bool from GoToElementState is discarded, so an unknown state name leaves the layout
        /// as it is without any error.
        /// </summary>
        public void GotoVisualState(string visualStateName)
        {
            //changing visual state via code behind:
            VisualStateManager.GoToElementState(LayoutRoot, visualStateName, true);
        }

        #region Initialise

        /// <summary>
        /// Shows the setup dialog modally. When it closes, the language-dependent bindings on the
        /// window and the installed subscriptions are told to re-read their strings.
        /// </summary>
        private void ShowSetupWindow()
        {
            var window = new SetupWindow {Owner = this};
            window.ShowDialog();

            // Raising eLanguage on both view models makes their bindings fetch resource strings
            // again in whatever language the dialog left set.
            ViewModel.RaisePropertyChanged("eLanguage");
            HomeTabSourceViewModel.RaisePropertyChanged("eLanguage"); 
            
            //set subscription view models dirty - because view window is showing resource strings which are subject to current language set
            if (HomeTabSourceViewModel.ActiveEndpoint == null)
                return;


            // Only reached when an endpoint is active. Each installed subscription re-raises its
            // language and description properties and has its Message text cleared.
            foreach (var sub in HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions)
            {
                sub.RaisePropertyChanged("eLanguage");
                sub.RaisePropertyChanged("ServiceDescription");
                sub.RaisePropertyChanged("RegionDescription");
                sub.Message = "";
            }

            
        }

        /// <summary>
        /// Carries user settings forward when the running assembly version differs from the stored
        /// ApplicationVersion. That includes the first start after a version change.
        /// </summary>
        private void UpgradeSettings()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Version version = assembly.GetName().Version;

            try
            {
                // A matching version skips the upgrade. Otherwise each of the three settings
                // groups is upgraded and saved in turn.
                if (version.ToString() != General.Default.ApplicationVersion)
                {
                    try
                    {
                        General.Default.Upgrade();
                        // The new version is stored before Save, so a later start with the same
                        // assembly version takes the skip branch.
                        General.Default.ApplicationVersion = version.ToString();
                        General.Default.Save();

                        Pricebooks.Default.Upgrade();
                        Pricebooks.Default.Save();

                        alveTra.Settings.Search.Default.Upgrade();
                        alveTra.Settings.Search.Default.Save();
                    }
                    catch
                    {
                        // A failure in any group's upgrade resets all three groups, including any
                        // that had already upgraded.
                        SaveDefaultSettings();
                    }
                }
            }
            catch
            {
                // Catches a failure in the version comparison itself, such as reading
                // ApplicationVersion, and falls back to defaults as well.
                SaveDefaultSettings();
            }
        }

        /// <summary>
        /// Returns the General, Pricebooks and Search settings groups to their default values and
        /// saves each one.
        /// </summary>
        private void SaveDefaultSettings()
        {
            General.Default.Reset();
            General.Default.Save();

            Pricebooks.Default.Reset();
            Pricebooks.Default.Save();

            alveTra.Settings.Search.Default.Reset();
            alveTra.Settings.Search.Default.Save();
        }

        private void LoadLanguageResources()
        {
            try
            {
                LoadCultureInfo();
            }
            catch (Exception ex)
            {
                // Wraps anything that escapes LoadCultureInfo in an exception with a fixed
                // message, keeping the original as the inner exception.
                throw new Exception(string.Format("Error loading language resources."), ex);
            }
        }

        /// <summary>
        /// Sets ResourceStrings' culture and language from the stored setting. When no language is
        /// stored, it picks one from the installed UI culture and saves the choice.
        /// </summary>
        public bool LoadCultureInfo()
        {
            try
            {
                // Only the first-run branch saves a language, so later starts go through the
                // French or English branches below.
                if (General.Default.Language == AppLanguage.NotSet)
                {
                    // Both en-US and en-CA map to English with the en-US culture. So does any
                    // culture that is not listed. For example, fr-FR becomes English.
                    if (System.Globalization.CultureInfo.InstalledUICulture.Name == "en-US")
                    {
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("en-US");
                        General.Default.Language = AppLanguage.English;
                        General.Default.Save();
                        ResourceStrings.eLanguage = AppLanguage.English;
                        return true;
                    }
                    else if (System.Globalization.CultureInfo.InstalledUICulture.Name == "en-CA")
                    {
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("en-US");
                        General.Default.Language = AppLanguage.English;
                        General.Default.Save();
                        ResourceStrings.eLanguage = AppLanguage.English;
                        return true;
                    }
                    else if (System.Globalization.CultureInfo.InstalledUICulture.Name == "fr-CA")
                    {
                        // Only the exact name fr-CA selects French. No other French culture does.
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("fr-CA");
                        General.Default.Language = AppLanguage.French;
                        General.Default.Save();
                        ResourceStrings.eLanguage = AppLanguage.French;
                        return true;
                    }
                    else
                    {
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("en-US");
                        General.Default.Language = AppLanguage.English;
                        General.Default.Save();
                        ResourceStrings.eLanguage = AppLanguage.English;
                        return true;
                    }
                }
                else if (General.Default.Language == AppLanguage.French)
                {
                    ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("fr-CA");
                    ResourceStrings.eLanguage = AppLanguage.French;
                    return true;
                }
                else if (General.Default.Language == AppLanguage.English)
                {
                    ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("en-US");
                    ResourceStrings.eLanguage = AppLanguage.English;
                    return true;
                }

                // A stored language other than NotSet, French or English reaches here and leaves
                // ResourceStrings unchanged.
                return false;
            }
            catch
            {
                // Any exception, for example while saving settings, is turned into false instead
                // of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Subscribes the window's handlers to static events on DocumentDataCores and
        /// DocumentServices. Each call adds another subscription, so a second call would make every
        /// handler run twice per event.
        /// </summary>
        void InitLocalDataCoreEventHandlers()
        {
            DocumentDataCores.OnInternetException += OnLocalDataCoreInternetException;
            DocumentDataCores.OnContentSourcesInitialized += OnLocalDataCoreContentSourcesInitialized;
            DocumentDataCores.OnDataException += OnLocalDataCoreDataException;
            DocumentDataCores.OnUserLoggedIn += OnLocalDataCoreUserLoggedIn;
            DocumentDataCores.OnUserLoggedOut += OnLocalDataCoreUserLoggedOut;
            DocumentDataCores.OnUserPinged += OnLocalDataCoreUserPinged;
            DocumentDataCores.OnServiceOrderRefreshed += OnLocalDataCoreServiceOrderRefreshed;

            //document services event handlers 
            DocumentServices.OnMachineIDRegistered += OnMachineIDRegistered;
            DocumentServices.OnDataCoreInstalled += OnLocalDataCoreInstalled;
            DocumentServices.OnDataCoreLoaded += OnLocalDataCoreLoaded;
            DocumentServices.OnDataCoreRefreshed += OnLocalDataCoreRefreshed;

            DocumentServices.OnCheckedPriceUpdateAvailable += OnLocalDataCorePriceUpdateCheck;
            DocumentServices.OnPriceUpdateProgress += OnLocalDataCorePriceUpdateProgress;
            DocumentServices.OnPriceUpdateCompleted += OnLocalDataCorePriceUpdateCompleted;
            DocumentServices.OnPriceUpdateAborted += OnLocalDataCorePriceUpdateAborted;
        }

        /// <summary>
        /// mainly to update 'LastAccessed', but can be used to update other information also
        /// </summary>
        private async Task WriteCurrentServiceOrderToDataCoreAsync(Service service, PriceRegion priceRegion, string machineID)
        {
            //save current endpoint subscription
            var currentEndpointURL = HomeTabSourceViewModel.ActiveEndpoint.EndpointUrl;

            // The endpoint is looked up again in MountedEndpoints by the active endpoint's URL. If
            // it is no longer mounted, nothing is written. ActiveEndpoint itself must not be null,
            // because its URL is read first.
            var endpoint = HomeTabSourceViewModel.MountedEndpoints.EndpointByURL(currentEndpointURL);
            if (endpoint == null)
                return;

            // The subscription is chosen by service and price region, and its ServiceOrder is
            // passed to the writer without a null check.
            var subscription= endpoint.GetSubscription(service, priceRegion);
            
            // The writer gets the notification service field by reference. A fresh error context
            // is created for each write and is not read afterwards.
            var accessRecord = new DataCoreLoginDataWriter(ref _documentServicesNotificationService);
            var errorContext = new DataCoreErrorContext();
            
            await accessRecord.WriteAsync(errorContext, subscription.ServiceOrder, machineID, endpoint.UserID, endpoint.Password, endpoint.UserAgent);
        }

        /// <summary>
        /// write each mounted endpoint current service order to datacore
        /// </summary>
        private async Task  WriteCurrentServiceOrdersToDataCoresAsync()
        {
            // Writes are awaited one after another, one per mounted endpoint. Each uses that
            // endpoint's CurrentSubscription and credentials together with the shared
            // DocumentServices.MachineID.
            foreach (var endpoint in HomeTabSourceViewModel.MountedEndpoints)
            {
                var accessRecord = new DataCoreLoginDataWriter(ref _documentServicesNotificationService);
                var errorContext = new DataCoreErrorContext();

                await accessRecord.WriteAsync(errorContext, endpoint.CurrentSubscription.ServiceOrder, DocumentServices.MachineID, endpoint.UserID, endpoint.Password, endpoint.UserAgent);
            }
        }

        private async Task<DataCoreSources> DiscoveredDataCoreSourcesAsync()
        {
            // Always asks for a reset, so the persisted source list is discarded and rebuilt.
            return await DiscoverDataCoreSourcesAsync(true);
        }
        
        /// <summary>
        /// Returns the discovered data core sources. It reuses the serialized list in Pricebooks
        /// settings when that list is not empty. Otherwise it loads the list from the local data
        /// cores and saves it.
        /// </summary>
        private DataCoreSources DiscoverDataCoreSources(bool reset)
        {
            // Storing an empty collection makes the count check below true, which forces a fresh
            // load.
            if (reset)
            {
                Pricebooks.Default.DiscoveredDataCoreSources = new StringCollection();
                Pricebooks.Default.Save();
            }

            //read from settings the current serialized discovered datacore source collection
            var results = new DataCoreSources(Pricebooks.Default.DiscoveredDataCoreSources);
            
            //the datacore collection is emptied when a new data update is applied
            if (results.Count == 0)
            {
                //we need to initialize it (assuming refresh has just been performed on the datacores (in loading screen process)
                results = DocumentDataCores.LoadLocalDataCoreSources();

                //persist to settings persistner
                Pricebooks.Default.DiscoveredDataCoreSources = results.Serialize();
                Pricebooks.Default.Save();
            }

            // The result comes from either the cached settings or the fresh load. Both paths leave
            // the settings holding the same list.
            return results;
        }

        #endregion

        #region RibbonTab Commands

        /// <summary>
        /// Opens the data cores, then awaits a refresh. Any exception from either step becomes
        /// false, and its details are not kept.
        /// </summary>
        public async Task<bool> OpenLocalDataCoresAsync()
        {
            try
            {
                DocumentDataCores.OpenDataCores();
                await DocumentDataCores.RefreshAsync();
                return true;
            }
            catch
            {
                return false;
            }
        }

        void CloseLocalDataCores()
        {
            DocumentDataCores.CloseDataCores();
        }

        List<string> DataCoresUsers()
        {
            return DocumentDataCores.DataCoresUsers();
        }

        /// <summary>
        /// Hides the container that belongs to the tab being left, then shows the one for the
        /// selected tab. Tabs other than Home and Archive change nothing.
        /// </summary>
        private void RenderRibbonTabs(RibbonTab selectedTab, RibbonTab removedTab)
        {
            //remove document viewer viewmodel from
            if (removedTab == HomeTab)
            {
                DocumentViewersContainerViewModel.IsVisible = false;
            }
            else if (removedTab == ArchiveTab)
            {
                ArchiveContainerViewModel.IsVisible = false;
            }

            //set document viewer viewmodel for
            if (selectedTab == HomeTab)
            {
                DocumentViewersContainerViewModel.IsVisible = true;
            }
            else if (selectedTab == ArchiveTab)
            {
                // The archive container is shown only when a mailing is selected, so moving to the
                // Archive tab without one keeps it hidden.
                if (ArchiveContainerViewModel.SelectedMailing == null)
                {
                    ArchiveContainerViewModel.IsVisible = false;
                }
                else
                {
                    ArchiveContainerViewModel.IsVisible = true;                    
                }
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Checks each local data core for a price update; the results come back through
        /// OnLocalDataCorePriceUpdateCheck.
        /// </summary>
        private void AutoCheckUpdates()
        {
            // Starts one background task per data core, each with its own DocumentServices
            // instance. The tasks are not awaited, so this returns at once.
            foreach (DataCore dataCore in DocumentDataCores.DataCores)
            {
                // The lambda captures only the int order number, not the data core object.
                int orderNum = dataCore.OrderNum;
                TaskEx.Run(() => new DocumentServices().CheckPriceUpdateAvailable(orderNum, NetworkBrowser.FullComputerName()));
            }
        }

        void OnRibbonTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is marked handled so the ribbon's selection change does not bubble further
            // up the tree.
            e.Handled = true;

            if (Ribbon.Visibility == Visibility.Collapsed)
                return;

            RibbonTab addedTab = null;
            RibbonTab removedTab = null;

            // Returns when nothing was added or the ribbon is collapsed. A removed tab is used
            // only when exactly one item was removed. Items that are not RibbonTab instances
            // become null through the as casts.
            if (e.AddedItems.Count == 0)
                return;

            addedTab = e.AddedItems[0] as RibbonTab;

            if (e.RemovedItems.Count == 1)
                removedTab = e.RemovedItems[0] as RibbonTab;

            RenderRibbonTabs(addedTab, removedTab);
        }

        private void OnImportArchiveButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the same data tools dialog as DataToolsButton_Click, for the data core of the
            // active content's order number.
            var dialog = new DataToolsWindow(DocumentDataCores.GetDataCore(HomeTabPricebookViewModel.ActiveContent.OrderNum)) { Owner = this };
            dialog.ShowDialog();
        }

        private void LogoutPricebookButton_Click(object sender, RoutedEventArgs e)
        {
            CloseEndpoint();
        }

        private void DataToolsButton_Click(object sender, RoutedEventArgs e)
        {
            var dataCore = DocumentDataCores.GetDataCore(HomeTabPricebookViewModel.ActiveContent.OrderNum);
            var dialog = new DataToolsWindow(dataCore) { Owner = this };
            dialog.ShowDialog();
        }

        void OnKeywordTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped before the search, so one pause in typing gives one search.
            KeywordTimer.Stop();
            FindKeyword();
        }

        private void OnKeywordSearchButtonKeyUp(object sender, KeyEventArgs e)
        {
            OnKeywordSearchKeyUp(sender, e);
        }

        private void OnKeywordSearchButtonKeyDown(object sender, KeyEventArgs e)
        {
            OnKeywordSearchKeyDown(sender, e);
        }

        /// <summary>
        /// Keeps focus in the Keyword box and swallows Enter, so Enter does not reach the drop-down
        /// button.
        /// </summary>
        private void OnKeywordSearchKeyDown(object sender, KeyEventArgs e)
        {
            Keyword.Focus();
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Both branches mark the key handled. Enter starts no search. Any other key, including
        /// navigation keys, sets the standard interval and starts KeywordTimer, whose tick runs
        /// FindKeyword.
        /// </summary>
        private void OnKeywordSearchKeyUp(object sender, KeyEventArgs e)
        {
            Keyword.Focus();
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = true;

                // The key's timestamp is stored in _lastKeywordSearchKeyPressTime and is not read
                // in this method.
                TimeSpan span = TimeSpan.FromTicks(e.Timestamp);
                //update last key pressed for next key press event
                _lastKeywordSearchKeyPressTime = span;

                //reset the timer's interval to that of low key press speed
                KeywordTimer.Interval = TimeSpan.FromMilliseconds(_standardKeywordTimerInterval);
                KeywordTimer.Start();
            }
        }

        /// <summary>
        /// Runs the keyword search for the active content and shows the results. It is async void,
        /// so callers cannot await it, and an exception after an await goes to the dispatcher.
        /// </summary>
        private async void FindKeyword()
        {
            if (string.IsNullOrEmpty(Keyword.Text))
                return;

            if (HomeTabSourceViewModel.ActiveEndpoint == null)
                return;

            var ds = HomeTabPricebookViewModel.ActiveContent;
            if (ds == null)
                return;
            
            // The keyword is wrapped as a LIKE pattern with single quotes doubled. For example,
            // O'Brien becomes '%O''Brien%'.
            ExObservableCollection<KeywordSearchResult> results = await GetSearchResults(ds, string.Format("'%{0}%'", Keyword.Text.Replace("'", "''")));

            // A null result means the data access failed. It is reported like an empty search, and
            // earlier results give way to an empty list so they are not shown for the new keyword.
            if (results == null || results.Count == 0)
            {
                ShowNotification(Properties.Resources.KEYWORD_SEARCH_NORESULTS);
                HomeTabSearchViewModel.SearchResults = new KeywordSearchCollection();
                return;
            }

            // The second stage turns the raw matches into the collection shown in the search view.
            var resultsCollection = await GetSearchResultsCollection(ds, results);

            // Unlike the first stage, an empty second stage shows the notice but leaves the
            // previous results in place.
            if (resultsCollection == null || resultsCollection.Count == 0)
            {
                ShowNotification(Properties.Resources.KEYWORD_SEARCH_NORESULTS);
                return;
            }

            HomeTabSearchViewModel.SearchResults = resultsCollection;

            // The tab header and badge are updated only when the search content is hidden. While
            // it is visible, only the breadcrumb label below changes.
            if (HomeTabSearchContent.Visibility == Visibility.Visible)
            {
                //do nothing if in content tab
            }
            else
            {
                //update menu icon count notification
                var text = string.Format("{0} ({1})", ResourceStrings.Tabs_ContentSource, resultsCollection.Count);
                // The badge is capped at "99+". For example, 150 results give "99+", which is
                // three characters and selects HasContentSearchResults2. 42 or 7 results give one
                // or two characters and select HasContentSearchResults1.
                var count = resultsCollection.Count > 99 ? "99+" : string.Format("{0}", resultsCollection.Count);

                var visualStateName = (count.Length <= 2) ? "HasContentSearchResults1" : "HasContentSearchResults2";
                AsyncGotoVisualState(visualStateName);

                // The count is always above zero here, because empty results returned earlier, so
                // the header always takes the form with the count.
                this.ContentRibbonTabItem.Header = (resultsCollection.Count > 0) ? text : ResourceStrings.Tabs_ContentSource;
                this.PageNotificationLabel.Content = count;
                this.PageNotificationLabel.ToolTip = HomeTabSearchViewModel.ToString();
            }

            //set breadcrumb text to Search icon tooltip
            this.HomeTabSearchViewModel.Search.Label = string.Format("{0} ({1})", this.Keyword.Text.Replace("'%", "").Replace("%'", ""), resultsCollection.Count );

        }

        /// <summary>
        /// When the drop-down opens, the last keyword is put back in the box if there are results.
        /// Otherwise the box is cleared.
        /// </summary>
        private void OnKeywordSearchButtonDropDownOpened(object sender, EventArgs e)
        {
            //update kw search textbox on drop down opened
            //text was cleared when Enter key was pressed
            if (HomeTabSearchViewModel.SearchResults == null || HomeTabSearchViewModel.SearchResults.Count == 0)
            {
                Keyword.Text = string.Empty;
                return;
            }
            else
            {
                Keyword.Text = HomeTabSearchViewModel.LastSearchKeyword;
            }
        }

        private void OnKeywordSearchButtonDropDownClosed(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
