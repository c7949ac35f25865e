/*
 * Runs the main window's startup, shutdown and local data-core event handling. MainWindowLoaded
 * attaches settings, view-model and viewer handlers, reloads settings, starts the dispatcher
 * timers and sets up page navigation, commands and touch zoom; MainWindowContentRendered then
 * installs or upgrades the local database off the UI thread. Closing goes through CloseApp, which
 * saves window and catalogue settings, may ask before closing while data cores have users, then
 * stops timers, detaches the USB watcher and announces the endpoint shutdown. The OnLocalDataCore
 * handlers turn data-core events into notifications, alerts and subscription state, and all except
 * the refresh handler republish the event through _documentServicesNotificationService.
 */
using static obdaLor.DeploymentManager;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using static obdaLor.Model.Common.Helpers;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using static obdaLor.Model.HostService.DocumentServices;
using obdaLor.Models;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using Microsoft.Windows.Controls.Ribbon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using alveTra.Views;

namespace alveTra
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
    {
        /// <summary>
        /// Attaches every handler before UpgradeSettings and the three Reload calls, so the
        /// reloaded values are in place when DocumentViewerCount and DocumentViewerZoomLevel are
        /// read further down.
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // An exception at any step is shown and logged, and the steps after it are skipped, so
            // the window stays only partly set up.
            try
            {
                // Routes exceptions that nothing else catches, on any thread of the app domain, to
                // UnhandledException.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);

                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
                // Gives the view model a back-reference to this window, which it can then use to
                // reach the window's members.
                ViewModel.MainWindow = this;

                Settings.General.Default.SettingsLoaded += OnGeneralSettingsLoaded;
                Settings.General.Default.SettingChanging += OnGeneralSettingChanging;
                Settings.General.Default.SettingsSaving += OnGeneralSettingsSaving;

                Settings.Pricebooks.Default.SettingChanging += OnPriceBooksSettingChanging;
                Settings.Pricebooks.Default.SettingsLoaded += OnPriceBooksSettingsLoaded;
                Settings.Pricebooks.Default.SettingsSaving += OnPriceBooksSettingsSaving;

                Settings.Search.Default.SettingChanging += OnSearchSettingsChanging;
                Settings.Search.Default.SettingsLoaded += OnSearchSettingsLoaded;
                Settings.Search.Default.SettingsSaving += OnSearchSettingsSaving;                

                // Runs before Reload so that values carried over by the upgrade are the ones
                // reloaded.
                UpgradeSettings();

                Settings.General.Default.Reload();
                Settings.Pricebooks.Default.Reload();
                Settings.Search.Default.Reload();

                // The ribbon and the document viewers start hidden.
                RibbonViewModel.IsVisible = false;
                DocumentViewersContainerViewModel.IsVisible = false;

                // DispatcherTimer ticks run on the UI thread, so the tick handlers may touch
                // controls directly; this one fires every 10 seconds.
                PingUserTimer = new DispatcherTimer();
                PingUserTimer.Tick += OnPingUserTimerTick;
                PingUserTimer.Interval = TimeSpan.FromSeconds(10);
                PingUserTimer.Start();

                // Fires every 15 seconds.
                ConnectionPingTimer = new DispatcherTimer();
                ConnectionPingTimer.Tick += OnConnectionPingTimerTick;
                ConnectionPingTimer.Interval = TimeSpan.FromSeconds(15);
                ConnectionPingTimer.Start();
                
                // Gets a tick handler but no interval and is not started here.
                KeywordTimer = new DispatcherTimer();
                KeywordTimer.Tick += OnKeywordTimerTick;

                // The 12-hour interval is set here, but this method does not start the timer.
                CheckUpdatesTimer = new DispatcherTimer();
                CheckUpdatesTimer.Tick += OnCheckUpdatesTimerTick;
                CheckUpdatesTimer.Interval = TimeSpan.FromHours(12);

                // Each minute this timer republishes the pending update-available alerts through
                // OnFireAlertsNotificationsTimerTick.
                FireAlertsNotificationsTimer = new DispatcherTimer();
                FireAlertsNotificationsTimer.Tick += OnFireAlertsNotificationsTimerTick;
                FireAlertsNotificationsTimer.Interval = TimeSpan.FromMinutes(1);
                FireAlertsNotificationsTimer.Start();

                // The navigator must exist before InitCommandBindings, because the CanExecute
                // handlers read its CanSkipNextPageView and CanSkipPreviousPageView.
                HomeTabPageSelectorViewModel.PageNavigator = new PageNavigator();
                HomeTabPageSelectorViewModel.PageNavigator.ViewerCount = Settings.General.Default.DocumentViewerCount;
                HomeTabPageSelectorViewModel.PageNavigator.OnSectionLoaded += OnPageViewSectionLoaded;
                HomeTabPageSelectorViewModel.PageNavigator.OnPageViewLoaded += OnPageNavigatorItemLoading;
                HomeTabPageSelectorViewModel.PageNavigator.OnPageViewUnloaded += OnPageNavigatorItemUnloaded;
                HomeTabPageSelectorViewModel.PageNavigator.OnPageViewerCountChanged += OnPageViewerCountChanged;
                HomeTabPageSelectorViewModel.PageNavigator.OnPageViewerClosed += OnPageViewerClosed;
                // A second handler on OnSectionLoaded, which passes the navigator itself as
                // sender.
                HomeTabPageSelectorViewModel.PageNavigator.OnSectionLoaded += e => OnHomeTabPageSelectorViewModelSectionLoaded(HomeTabPageSelectorViewModel.PageNavigator, e);
                // Reacts only when the ActiveContent property changes; all other property changes
                // are ignored.
                HomeTabPricebookViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "ActiveContent") OnHomeTabPricebookViewModelActiveContent(s, e); };
                ConnectMachineButton.PopupService.PopupWindow = new ConnectionPopupControl();
                LeftDocumentViewer.PageViewsChanged += OnLeftDocumentViewerPageViewsChanged;
                RightDocumentViewer.PageViewsChanged += OnRightDocumentViewerPageViewsChanged;

                // Catches SelectedEvent as it bubbles up from a RibbonGalleryItem anywhere in the
                // window.
                AddHandler(RibbonGalleryItem.SelectedEvent, new RoutedEventHandler(OnGalleryItemSelectedEventHandler));
                
                LoadLanguageResources();
                InitCommandBindings();
                InitTouchGestures();
                // The viewers open at the zoom saved when the Reader last closed.
                LeftDocumentViewer.Zoom = RightDocumentViewer.Zoom = Settings.General.Default.DocumentViewerZoomLevel;
                AppNotifyIconInitialize();
                // The window is maximized as the last step, whatever size the saved settings hold.
                WindowState = WindowState.Maximized;
            }
            catch (Exception error)
            {
                // The message box blocks until dismissed; the log entry is written after that.
                System.Windows.MessageBox.Show(error.Message, Title + " Window Load Error");
                App.SystemEventLog.WriteReaderError("Main application window load error.", error);   
            }
        }

        /// <summary>
        /// The tick already runs on the UI thread; BeginInvoke at Background priority defers the
        /// work until more urgent dispatcher work is done.
        /// </summary>
        private void OnFireAlertsNotificationsTimerTick(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {

                // Alerts with a null Tag are skipped. ToList takes a snapshot, so the publish loop
                // does not enumerate the live Alerts collection.
                List<AlertNotificationItem> updateAvailableAlerts = HomeTabProgramViewModel.Alerts.Where(
                    alert => alert.Tag != null && alert.Tag.AlertID == AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable).ToList();

                foreach (AlertNotificationItem alert in updateAvailableAlerts)
                {   
                    // Each UpdateAvailable alert is sent again with its machine, order number and
                    // document count; the mailing number and date are left empty and the error is
                    // null.
                    _documentServicesNotificationService.PublishCheckedPriceUpdateAvailable(
                        alert.MachineName, 
                        alert.OrderNum.ToString(), 
                        String.Empty,
                        String.Empty, 
                        alert.PriceUpdateDocumentsAvailable, 
                        null); 
                }

            }), DispatcherPriority.Background, null);
        }

        /// <summary>
        /// async void, so the window does not wait for it. When the config database is missing, a
        /// fresh local database is installed from the data directory; otherwise the existing one is
        /// upgraded from it.
        /// </summary>
        private async void MainWindowContentRendered(object sender, EventArgs e)
        {
            try
            {
                bool isWebServerRunning = await WebServer.Current.IsRunning();

                // The comparison with false marks the database as missing exactly when
                // ConfigDatabaseExists returns false.
                bool configDatabaseMissing = (await obdaLor.Model.Common.Helpers.DataAccessFileManager.ConfigDatabaseExists() == false);

                // Task.Run keeps the database work off the UI thread. A failure in the checks, the
                // install or the upgrade is shown and logged below.
                var result = configDatabaseMissing
                    ? await Task.Run(() => obdaLor.Model.Common.Helpers.DataAccessFileManager.InstallLocalDatabaseFromDataDirectory())
                    : await Task.Run(() => obdaLor.Model.Common.Helpers.DataAccessFileManager.UpgradeLocalDatabaseFromDataDirectory());
            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show(error.Message, Title + " Local Database Error");
                App.SystemEventLog.WriteReaderError("Local database install or upgrade error.", error);
            }
        }
        
        /// <summary>
        /// When the document services host faults, a new host is started.
        /// </summary>
        private static void OnDocumentServicesHostFaulted(object sender, EventArgs e)
        {
            HostServiceFactory.StartHost();
        }

        /// <summary>
        /// The caption carries the new version and the message carries the update URI, followed by
        /// one more resource line between line breaks; the box offers only OK.
        /// </summary>
        void OnwelderiaReaderUpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            string caption = String.Format(Utils.GetResourceString("Msg.DeploymentUpdateAvailable1.Text"), e.Version);
            string message = String.Format(Utils.GetResourceString("Msg.DeploymentUpdateAvailable2.Text"), e.UriString);

            message += Environment.NewLine;
            message += Utils.GetResourceString("Msg.AppUpdateAvailable7.Text");
            message += Environment.NewLine;
	        
            MessageBoxResult result =
                System.Windows.MessageBox.Show(
                message,
                caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Passes the closing event's args on, so CloseApp can cancel the close by setting
        /// e.Cancel.
        /// </summary>
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseApp(sender, e);
        }

        /// <summary>
        /// The args may be null; in that case no in-use prompt is shown and the close cannot be
        /// cancelled. A wait cursor and a disabled window cover the whole run, and the finally
        /// block restores them only when the close is cancelled.
        /// </summary>
        private void CloseApp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                IsEnabled = false;

                ShowNotification(Utils.GetResourceString("Message.ClosingApplication.Text"));

                try
                {
                    ShowNotification(Utils.GetResourceString("Message.ChecksBeforeAppClose1.Text"));
                    // Any failure while saving settings is swallowed, so the shutdown steps still
                    // run.
                    try
                    {
                        // SaveSettingsLastCatalogueOpened reads ActiveContent without its own null
                        // check, so it is called only when a pricebook is open.
                        if (HomeTabPricebookViewModel.ActiveContent != null)
                        {
                            SaveSettingsLastCatalogueOpened();
                        }
                        
                        // SaveSettingsLastCatalogueOpened sets DocumentViewerZoomLevel but saves
                        // only the Pricebooks and Search settings; the General Save below is what
                        // stores the zoom, together with this window geometry and the selected
                        // ribbon tab.
                        Settings.General.Default.WindowHeight = Height;
                        Settings.General.Default.WindowLeft = Left;
                        Settings.General.Default.WindowState = WindowState;
                        Settings.General.Default.WindowTop = Top;
                        Settings.General.Default.WindowWidth = Width;
                        Settings.General.Default.LastRibbonTabIndex = Ribbon.SelectedIndex;

                        Settings.General.Default.Save();
                    }
                    catch
                    {
                    }

                    // Runs before the in-use prompt, so it happens whether or not the close is
                    // later cancelled.
                    ShutdownLastCatalogueOpened();

                    List<string> CurrentDataCoresUsers = DataCoresUsers();

                    // The prompt appears only when the method received args and at least one
                    // data-core user is listed; the user count fills the message.
                    if (e != null && CurrentDataCoresUsers.Count > 0)
                    {
                        MessageBoxResult result =
                            System.Windows.MessageBox.Show(
                            String.Format(Utils.GetResourceString("Message.CatalogueCurrentlyInUse.Text"), CurrentDataCoresUsers.Count),
                            Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);

                        // Yes lets the close go on. No cancels it and minimizes the window.
                        // Cancel, which is also returned when the dialog is closed, cancels
                        // without minimizing.
                        switch (result)
                        {
                            case MessageBoxResult.Yes:

                                e.Cancel = false;

                                break;

                            case MessageBoxResult.No:

                                e.Cancel = true;

                                WindowState = WindowState.Minimized;

                                break;

                            case MessageBoxResult.Cancel:

                                e.Cancel = true;

                                break;
                        }

                        if (e.Cancel)
                        {
                            // The return still runs the finally block, which re-enables the window
                            // and restores the cursor.
                            return;
                        }
                    }
                }
                catch
                {
                }
                
                ShowNotification(Utils.GetResourceString("Message.ReleasingCatalogueCore.Text"));

                // These four timers are stopped before the watcher and the service are released.
                PingUserTimer.Stop();
                ConnectionPingTimer.Stop();
                CheckUpdatesTimer.Stop();
                FireAlertsNotificationsTimer.Stop();

                try
                {
                    // The handler is detached before the watcher is stopped, and a failure here
                    // does not stop the remaining steps.
                    if (_devicesChangedDetection != null)
                    {
                        _devicesChangedDetection.USBManagementEventWatcher.EventArrived -= this.OnDevicesChanged;
                        _devicesChangedDetection.USBManagementEventWatcher.Stop();
                    }
                }
                catch
                {
                }
                        
                try
                {
                    // Unsubscribes first and then announces the shutdown under this computer's
                    // full name.
                    if (this._documentServicesNotificationService != null)
                    {
                        this._documentServicesNotificationService.Unsubscribe();
                        this._documentServicesNotificationService.PublishEndpointShutdown(
                            NetworkBrowser.FullComputerName(),
                            null);
                    }
                }
                catch
                {
                }

                ShowNotification(Utils.GetResourceString("Message.ClosingApplication3.Text"));
            }
            catch
            {
            }
            finally
            {
                // When the close goes ahead, the tray icon is hidden before it is disposed. When
                // it is cancelled, a cancel notice is shown and the window becomes usable again.
                if (e == null || !e.Cancel)
                {
                    AppNotifyIcon.Visible = false;
                    AppNotifyIcon.Dispose();
                }
                else
                {
                    ShowNotification(Utils.GetResourceString("Caption.CancelProcess.Text") + ".");
                    IsEnabled = true;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Returns false if reading the source view model throws, or if CloseEndpoint throws, and
        /// true once CloseEndpoint completes. Local data cores are closed only when the active
        /// endpoint is of the Local host type, and a failure there is swallowed so the endpoint is
        /// still closed.
        /// </summary>
        private bool ShutdownLastCatalogueOpened()
        {
            try
            {
                SourceRibbonGroupViewModel sourceView;
                sourceView = this.HomeTabSourceViewModel;

                if (sourceView != null)
                {
                    obdaLor.Models.welderiaEndpoint endpoint;
                    endpoint = sourceView.ActiveEndpoint;

                    if (endpoint != null && endpoint.eHostType == obdaLor.Models.welderiaEndpoint.HostType.Local)
                    {
                        try
                        {
                            CloseLocalDataCores();
                        }
                        catch
                        {
                        }                        
                    }
                }
            }
            catch
            {
                return false;
            }

            try
            {
                CloseEndpoint();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores service, region, order number, machine and zoom from the open pricebook. Order
        /// number and machine are written only when they are present, so earlier values stay
        /// otherwise. The finally block saves Pricebooks and Search even when a step throws, so a
        /// partial set of values can be stored; the method then returns false.
        /// </summary>
        private bool SaveSettingsLastCatalogueOpened()
        {
            try
            {
                alveTra.Settings.Pricebooks.Default.Service = HomeTabPricebookViewModel.ActiveContent.eService;
                alveTra.Settings.Pricebooks.Default.Region = HomeTabPricebookViewModel.ActiveContent.ePriceRegion;
                
                if (HomeTabPricebookViewModel.ActiveContent.Order != null)
                {
                    alveTra.Settings.Pricebooks.Default.OrderNum = HomeTabPricebookViewModel.ActiveContent.Order.iNumber;
                }

                // The root path is cleared and the origin set to Repository, whatever source the
                // content came from.
                alveTra.Settings.Pricebooks.Default.RootPath = String.Empty;
                alveTra.Settings.Pricebooks.Default.Origin = ContentOrigin.Repository;
                
                if (HomeTabSourceViewModel.ActiveEndpoint != null)
                {
                    alveTra.Settings.Pricebooks.Default.Machine = HomeTabSourceViewModel.ActiveEndpoint.MachineName;
                }

                alveTra.Settings.General.Default.DocumentViewerZoomLevel = LeftDocumentViewer.Zoom;

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                alveTra.Settings.Pricebooks.Default.Save();
                alveTra.Settings.Search.Default.Save();
            }
        }

        private void OnSearchSettingsSaving(object sender, CancelEventArgs e)
        {
        }

        private void OnSearchSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
        }

        private void OnSearchSettingsChanging(object sender, SettingChangingEventArgs e)
        {
        }

        private void OnGeneralSettingsSaving(object sender, CancelEventArgs e)
        {
        }

        private void OnGeneralSettingChanging(object sender, SettingChangingEventArgs e)
        {
        }

        private void OnGeneralSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
        }

        private void OnPriceBooksSettingsSaving(object sender, CancelEventArgs e)
        {
        }

        private void OnPriceBooksSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
        }

        private void OnPriceBooksSettingChanging(object sender, SettingChangingEventArgs e)
        {
        }

        /// <summary>
        /// One CommandBinding per command is shared by both viewers, so forward and back act on the
        /// same PageNavigator, whichever viewer has focus.
        /// </summary>
        private void InitCommandBindings()
        {
            CommandBinding NavigationCommandsBrowseForward = 
                new CommandBinding(NavigationCommands.BrowseForward,
                    DocumentViewersBrowseForwardCommandHandler,
                    CanExecuteDocumentViewersBrowseForwardCommandHandler);

            LeftDocumentViewer.CommandBindings.Add(NavigationCommandsBrowseForward);
            RightDocumentViewer.CommandBindings.Add(NavigationCommandsBrowseForward);
            
            CommandBinding NavigationCommandsBrowseBack = 
                new CommandBinding(NavigationCommands.BrowseBack, 
                    DocumentViewersBrowseBackCommandHandler, 
                    CanExecuteDocumentViewersBrowseBackCommandHandler);

            LeftDocumentViewer.CommandBindings.Add(NavigationCommandsBrowseBack);
            RightDocumentViewer.CommandBindings.Add(NavigationCommandsBrowseBack);
        }

        /// <summary>
        /// async void, so the command returns before the skip completes.
        /// </summary>
        private async void DocumentViewersBrowseForwardCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
    	    await RunCommandSkipNextPageView(HomeTabPageSelectorViewModel.PageNavigator);
        }

        private void CanExecuteDocumentViewersBrowseForwardCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // Mirrors the navigator, which enables or disables any control bound to BrowseForward.
            e.CanExecute = HomeTabPageSelectorViewModel.PageNavigator.CanSkipNextPageView;
        }

        private async void DocumentViewersBrowseBackCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            await RunCommandSkipPreviousPageView(HomeTabPageSelectorViewModel.PageNavigator);
        }

        private void CanExecuteDocumentViewersBrowseBackCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HomeTabPageSelectorViewModel.PageNavigator.CanSkipPreviousPageView;
        }

        /// <summary>
        /// Manipulation must be enabled on each viewer, or WPF raises no ManipulationCompleted
        /// events for it.
        /// </summary>
        private void InitTouchGestures()
        {
            LeftDocumentViewer.IsManipulationEnabled = true;
            LeftDocumentViewer.ManipulationCompleted += DocumentViewer_ManipulationCompleted;

            RightDocumentViewer.IsManipulationEnabled = true;
            RightDocumentViewer.ManipulationCompleted += DocumentViewer_ManipulationCompleted;
        }

        /// <summary>
        /// Changes zoom only for a strong pinch, with a total vertical scale above 5 or below 0.5.
        /// A spread to 6 adds 50, a pinch to 0.4 subtracts 50, and 2 does nothing. When
        /// OriginalSource is not a DocumentViewer, the cast yields null and the zoom is left
        /// unchanged. The event is marked handled in every case.
        /// </summary>
        void DocumentViewer_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            DocumentViewer manipulatedDocumentViewer = e.OriginalSource as DocumentViewer;

            if (e.TotalManipulation.Scale.Y > 5 || e.TotalManipulation.Scale.Y < 0.5)
            {
                if (e.TotalManipulation.Scale.Y > 1)
                {
                    if (manipulatedDocumentViewer != null) manipulatedDocumentViewer.Zoom += 50;
                }
                else
                {
                    if (manipulatedDocumentViewer != null) manipulatedDocumentViewer.Zoom -= 50;
                }
            }

            e.Handled = true;
        }
        
        /// <summary>
        /// Passes nothing from the WMI event on; it only announces that the attached devices
        /// changed.
        /// </summary>
        private void OnDevicesChanged(object sender, EventArrivedEventArgs e)
        {
            _documentServicesNotificationService.PublishAttachedDevicesChanged();
        }

        /// <summary>
        /// Has the object-state signature of a threading timer callback; it sends this computer's
        /// full name and the current local time.
        /// </summary>
        private void ConnectionPingTimerCallback(object state)
        {
            this._documentServicesNotificationService.PublishConnectionPing(
                    NetworkBrowser.FullComputerName(),
                    DateTime.Now);
        }

        /// <summary>
        /// Reads ServiceOrder without a null check, so the args must carry an order.
        /// </summary>
        private void OnMachineIDRegistered(MachineIDRegisteredEventArgs e)
        {
            _documentServicesNotificationService.PublishMachineIDRegistered(
                e.Machine, e.ServiceOrder.iNumber.ToString(),
                e.ServiceOrder.sMachineID, e.Result, e.Error);
        }

        /// <summary>
        /// A successful install with a ServiceOrder reports that order's number; every other case
        /// reports e.OrderNum.
        /// </summary>
        private void OnLocalDataCoreInstalled(DataCoreInstalledEventArgs e)
        {
            if (e.Result == true && e.ServiceOrder != null)
            {
                _documentServicesNotificationService.PublishDataCoreInstalled(
                    e.Machine, e.RootPath, e.ServiceOrder.iNumber.ToString(), e.Result, e.Error);
            }

            else if (e.ServiceOrder != null)
            {
                _documentServicesNotificationService.PublishDataCoreInstalled(
                    e.Machine, e.RootPath, e.OrderNum.ToString(), e.Result, e.Error);
            }

            else
            {
                _documentServicesNotificationService.PublishDataCoreInstalled(
                    e.Machine, e.RootPath, e.OrderNum.ToString(), e.Result, e.Error);
            }
        }

        /// <summary>
        /// The order number comes from ServiceOrder when present, otherwise from the first run of
        /// digits in EndpointRootPath: "D:\Cores\4521\Book" gives "4521", and "A12\B345" gives
        /// "12". Exceptions are swallowed.
        /// </summary>
        private async void OnLocalDataCoreLoaded(DataCoreLoadedEventArgs e)
        {
            try
            {
                if (e.ServiceOrder != null)
                {
                    _documentServicesNotificationService.PublishDataCoreLoaded(
                        e.RootPath, e.ServiceOrder.iNumber.ToString(), e.Result, e.Error);
                }
                else
                {
                    _documentServicesNotificationService.PublishDataCoreLoaded(
                        e.RootPath, Regex.Match(e.EndpointRootPath, @"\d+").Value, e.Result, e.Error);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only shows a notification tagged with the core's service and region; nothing is
        /// published.
        /// </summary>
        private void OnLocalDataCoreRefreshed(DataCoreRefreshedEventArgs e)
        {
            ShowNotification(Utils.GetResourceString("Msg.DataCoreRefreshed.Text"), e.eService, e.ePriceRegion);
        }

        /// <summary>
        /// The finally block publishes the check result in every case, including the early return
        /// for order 0, the auto-update return and any exception. When the order number is not
        /// numeric, Convert throws; the result is published and the exception then leaves the
        /// handler.
        /// </summary>
        private void OnLocalDataCorePriceUpdateCheck(CheckedPriceUpdateAvailableEventArgs e)
        {
            try
            {
                int orderNum = Convert.ToInt32(e.OrderNumber);

                if (orderNum == 0)
                    return;

                DataCore aPricebook;

                aPricebook = DocumentDataCores.GetDataCore(orderNum);

                if (aPricebook != null)
                {
                    // With a known data core, the notice names the machine when documents are
                    // waiting and says none are available otherwise.
                    if (e.DocumentCount > 0)
                    {
                        ShowNotification(
                            (Utils.GetResourceString("Msg.PriceUpdateAvailable.Text") + " " + Utils.GetResourceString("data.infileType.Text") + ": " + e.MachineName),
                            aPricebook.eService, aPricebook.ePriceRegion);
                    }

                    else
                    {
                        ShowNotification(Utils.GetResourceString("Msg.PriceUpdateNotAvailable.Text"), aPricebook.eService, aPricebook.ePriceRegion);
                    }

                    // Without AutoUpdate, the result becomes an UpdateAvailable alert for this
                    // computer, which the one-minute timer keeps republishing. With AutoUpdate on
                    // and IstelroLorRunning false, the update runs at once and the method returns
                    // before the subscription state changes. With IstelroLorRunning true, the code
                    // falls through to the state update.
                    if (e.DocumentCount > 0)
                    {
                        if (!alveTra.Settings.General.Default.AutoUpdate)
                        {
                            AlertNotificationItem notification = new AlertNotificationItem()
                            {
                                eService = aPricebook.eService,
                                ePriceRegion = aPricebook.ePriceRegion,
                                OrderNum = orderNum,
                                Message = String.Format(Utils.GetResourceString("Message.EligiblePagesForUpdate.Text"), e.DocumentCount),
                                Tag = new AlertNotificationItem.AlertTag() { AlertID = AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable },
                                MachineName = NetworkBrowser.FullComputerName(),
                                PriceUpdateDocumentsAvailable = e.DocumentCount
                            };

                            notification.IsRunUpdateButtonVisible = true;

                            AddAlert(notification);
                        }
                        else if (!obdaLor.Model.Common.Helpers.IstelroLorRunning)
                        {
                            welderiaEndpoint.RunPriceUpdate(orderNum, NetworkBrowser.FullComputerName());
                            return;
                        }
                    }
                    
                    // Queued on the UI thread. It stops silently if there is no source view model,
                    // no active endpoint or no matching subscription; otherwise it stamps the
                    // check time and sets Remote when documents are waiting, or WasSynchronized
                    // otherwise.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (HomeTabSourceViewModel == null)
                            return;

                        if (HomeTabSourceViewModel.ActiveEndpoint == null)
                            return;
                        
                        int index =
                            HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscriptionIndex(
                            aPricebook.eService, aPricebook.ePriceRegion);

                        if (index < 0)
                            return;
                        
                        obdaLor.Model.HostService.welderiaSubscription subscription;
                        subscription = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[index];

                        if (subscription == null)
                            return;

                        subscription.LastUpdateCheck = DateTime.Now;
                        
                        if (e.DocumentCount > 0)
                        {
                            subscription.PriceUpdateState = obdaLor.Model.HostService.welderiaSubscription.ePriceUpdateState.Remote;
                        }
                        else 
                        {
                            subscription.PriceUpdateState = obdaLor.Model.HostService.welderiaSubscription.ePriceUpdateState.WasSynchronized;                            
                        }

                        // The subscription is assigned back at the same index before the view
                        // model refresh.
                        HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[index] = subscription;
                        HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel(subscription);

                    }), DispatcherPriority.Background, null);
                }
                else
                {
                    // Without a local data core, the subscription is found by order number alone,
                    // always marked WasSynchronized, and the notice carries no service or region.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (HomeTabSourceViewModel == null)
                            return;

                        if (HomeTabSourceViewModel.ActiveEndpoint == null)
                            return;

                        int index =
                            HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscriptionIndex(orderNum);

                        if (index < 0)
                            return;

                        obdaLor.Model.HostService.welderiaSubscription subscription;
                        subscription = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[index];

                        if (subscription == null)
                            return;

                        subscription.LastUpdateCheck = DateTime.Now;
                        subscription.PriceUpdateState = obdaLor.Model.HostService.welderiaSubscription.ePriceUpdateState.WasSynchronized;

                        HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[index] = subscription;
                        HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel(subscription);

                    }), DispatcherPriority.Background, null);

                    ShowNotification((Utils.GetResourceString("Msg.PriceUpdateAvailable.Text") + " " +
                        Utils.GetResourceString("data.infileType.Text") + ": " + e.MachineName));
                }
            }
            finally
            {
                _documentServicesNotificationService.PublishCheckedPriceUpdateAvailable(
                    e.MachineName, e.OrderNumber, e.MailingNumber, e.MailingDate, e.DocumentCount, e.Error);
            }
        }

        /// <summary>
        /// A Counter of 1 is treated as the completion report. With a known data core, that notice
        /// appears only when there is no error; without one, it appears regardless. Progress is
        /// published on every call, but a non-numeric order number throws before that.
        /// </summary>
        private void OnLocalDataCorePriceUpdateProgress(PriceUpdateProgressEventArgs e)
        {
            int orderNum = Convert.ToInt32(e.OrderNumber);

            DataCore aPricebook = DocumentDataCores.GetDataCore(orderNum);

            if (e.Counter == 1)
            {
                if (aPricebook != null)
                {
                    if (e.Error == null)
                    {
                        ShowNotification(
                            Utils.GetResourceString("Msg.PriceUpdateCompleted.Text"),
                        aPricebook.eService, aPricebook.ePriceRegion);
                    }
                }
                else
                {
                    ShowNotification(Utils.GetResourceString("Msg.PriceUpdateCompleted.Text"));
                }
            }

            else if (e.Error != null && aPricebook != null)
            {
                AlertNotificationItem notification = new AlertNotificationItem();

                notification.MachineName = e.MachineName;
                notification.OrderNum = Convert.ToInt32(e.OrderNumber);
                notification.eLanguage = aPricebook.eLanguage;
                notification.eService = aPricebook.eService;
                notification.ePriceRegion = aPricebook.ePriceRegion;
                notification.Tag = new AlertNotificationItem.AlertTag() { AlertID = AlertNotificationItem.AlertTag.eAlertID.RunUpdateException };

                AlertNotificationItem.AlertMessage message = new AlertNotificationItem.AlertMessage();

                message.PageNumber = e.PageNumber;

                string stringMessage = "";

                // The alert text puts the formatted page line first and then the error message
                // from the args: for page 12, the page line, a line break, then e.Message.
                stringMessage += String.Format(Utils.GetResourceString("Message.UpdateExceptionPageNumber.Text"), e.PageNumber) + Environment.NewLine;
                stringMessage += e.Message;

                message.Message = stringMessage;

                notification.AlertMessages.Add(message);

                AddAlert(notification);

                ShowNotification(
                    String.Format(Utils.GetResourceString("Message.UpdateExceptionPageNumber.Text"), e.PageNumber),
                    aPricebook.eService, aPricebook.ePriceRegion);
            }

            _documentServicesNotificationService.PublishPriceUpdateProgress(
                e.MachineName, e.OrderNumber, e.Counter, e.Count, e.PageNumber, e.Message, e.Error);
        }

        /// <summary>
        /// An abort is only forwarded to the notification service, with no local notice or alert.
        /// </summary>
        private void OnLocalDataCorePriceUpdateAborted(PriceUpdateProgressEventArgs e)
        {
            _documentServicesNotificationService.PublishPriceUpdateAborted(
                e.MachineName, e.OrderNumber, e.Counter, e.Count, e.Message);
        }
    }
}
