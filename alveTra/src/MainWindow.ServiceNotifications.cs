/*
 * Handles the notifications the document services send to the main window about price updates and
 * service orders, and updates the matching subscription on the active endpoint. Most handlers
 * follow the same path: they parse the order number and return on zero. They stop if an owned
 * InstallWindow already shows that order. They find the subscription in the active endpoint's
 * InstalledSubscriptions through an equality probe, set its state and button flags, and then queue
 * RefreshSubscriptionViewModel on the Dispatcher so the UI picks up the change. The public
 * progress, abort and completion callbacks hold _critcialSectionLockObject around their private
 * workers, so those three never change a subscription at the same time. Several contract callbacks
 * are accepted with no effect.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Threading;

using Microsoft.Windows.Controls.Ribbon;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;

using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using alveTra.Views;

using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.HostService;
using obdaLor.Models;
using static obdaLor.Model.Common.Helpers;
using System.Windows.Markup;

namespace alveTra
    {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
        {
        #region ----endpoint---------

        // Iesakot pieprasījumu no strādājola:
        private void _CheckedPriceUpdateAvailable( string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error )
            {
            // Convert.ToInt32 turns a null string into 0, so a missing or zero order number ends
            // the method here. A non-numeric string throws before any state is touched.
            int iOrderNumber = Convert.ToInt32( orderNumber );

            if ( iOrderNumber == 0 )
                return;

            // dataCore may be null; it decides whether the update notification carries a service
            // and price region or depends on the sender's machine name.
            DataCore dataCore = DocumentDataCores.GetDataCore( iOrderNumber );

            WindowCollection windows = base.OwnedWindows;
            // Only InstallWindow instances are checked. If one shows this order, the method clears
            // its UpdateAvailable alerts (when a data core exists and alerts are present) and
            // returns, without touching the subscription.
            foreach ( Window wnd in windows )
                {
                if ( wnd is InstallWindow )
                    {
                    InstallWindow win = (InstallWindow)wnd;
                    if ( iOrderNumber == win.ViewModel.Order.iNumber )
                        {
                        if ( dataCore != null && HomeTabProgramViewModel.Alerts.Count > 0 )
                            {
                            DeleteAlerts( dataCore.eService, dataCore.ePriceRegion, iOrderNumber, machineName, AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable );
                            }
                        return;
                        }
                    }
                }

            // The balloon notification comes before the subscription lookup, so it can appear even
            // when the active endpoint has no such order installed.
            if ( documentCount > 0 )
                {
                if ( dataCore != null )
                    {
                    ShowNotification( Utils.GetResourceString( StringResources.Index.UpdateAvailable ) + " " +
                                      Utils.GetResourceString( StringResources.Index.Remote ) + ": " + machineName,
                                      dataCore.eService, dataCore.ePriceRegion );
                    }
                else
                    {
                    // Without a data core, the notification is shown only when the sender is the
                    // active endpoint's machine.
                    if (( HomeTabSourceViewModel.ActiveEndpoint != null ) && ( HomeTabSourceViewModel.ActiveEndpoint.MachineName == machineName ))
                        {
                        ShowNotification( Utils.GetResourceString( StringResources.Index.UpdateAvailable ) + " " +
                                      Utils.GetResourceString( StringResources.Index.Remote ) + ": " + machineName );
                        }
                    }
                }

            if ( HomeTabSourceViewModel.ActiveEndpoint == null )
                return;

            // sub stays null until the lookup succeeds; the finally block relies on this to decide
            // whether to queue a refresh.
            welderiaSubscription sub = null;
            // The probe holds only OrderNumber and is matched through welderiaSubscription's own
            // equality. An index of -1 means the order is not installed on the active endpoint,
            // and nothing changes.
            int i = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf( new welderiaSubscription() { OrderNumber = iOrderNumber } );
            if ( i > -1 )
                sub = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[i];
            else
                return;

            // The finally block runs on every exit from here, including the return after
            // RunPriceUpdate, so the subscription view is always refreshed once it has been found.
            try
                {
                if ( documentCount > 0 )
                    {
                    // Local and service-host endpoints share one path that can add an alert or
                    // start the update. Remote hosts only update the subscription's flags.
                    if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eLocal || HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eServiceHost )
                        {
                        #region local
                        // With AutoUpdate off, the user is told through an alert and the update
                        // panel. With it on, the update is started directly when possible.
                        if ( Settings.General.Default.AutoUpdate == false )
                            {
                            AlertNotificationItem alert = new AlertNotificationItem()
                            {
                                eService = sub.eService,
                                ePriceRegion = sub.eRegion,
                                OrderNum = Convert.ToInt32( orderNumber ),
                                Message = string.Format( Utils.GetResourceString( StringResources.Index.UpdateAvailableDocuments_Count ), documentCount ),
                                Tag = new AlertNotificationItem.AlertTag { AlertID = AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable },
                                MachineName = machineName,
                                PriceUpdateDocumentsAvailable = documentCount
                            };

                            // The alert's run button is shown only when IstelroLorRunning is false
                            // and the sender is this computer. The name comparison ignores case
                            // through ToUpper, so "pc01" and "PC01" match.
                            if ( Helpers.IstelroLorRunning == false )
                                {
                                if ( machineName.ToUpper() == Helpers.NetworkBrowser.FullComputerName().ToUpper() )
                                    alert.IsRunUpdateButtonVisible = true;
                                else
                                    alert.IsRunUpdateButtonVisible = false;

                                }
                            else
                                {
                                alert.IsRunUpdateButtonVisible = false;
                                }
                            AddAlert( alert );

                            // The subscription's run and preview buttons are shown here whatever
                            // the alert's own run button got. The check button is hidden while an
                            // update is pending.
                            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsAvailable;
                            sub.Message = string.Format( Utils.GetResourceString( StringResources.Index.UpdateAvailableDocuments_Count ), documentCount );
                            sub.IsCheckUpdateButtonVisible = false;
                            sub.IsUpdatePanelVisible = true;
                            sub.IsUpdateAvailable = true;
                            sub.IsPreviewUpdateButtonVisible = true;
                            sub.IsRunUpdateButtonVisible = true;
                            sub.IsUpdateRunning = false;
                            sub.UpdateMessage = "";

                            // Pending pages are added to whatever PendingPriceUpdatePages already
                            // holds.
                            List<ChecklistPage> pages = HomeTabSourceViewModel.ActiveEndpoint.PriceUpdatePendingPages( iOrderNumber );
                            foreach ( ChecklistPage p in pages )
                                {
                                sub.PendingPriceUpdatePages.Add( new welderiaSubscription.PendingChecklistPage( p ) );
                                }
                            // Page numbers are sorted as strings after padding to four characters,
                            // so "7" becomes "0007" and sorts before "12" ("0012"). Numbers longer
                            // than four characters are not shortened and compare as plain strings.
                            sub.PendingPriceUpdatePages.Sort( p => p.Number.PadLeft( 4, '0' ), System.ComponentModel.ListSortDirection.Ascending );
                            }
                        else
                            {
                            // Automatic update runs only on the sender's own computer and only
                            // when IstelroLorRunning is false. In every other case this branch
                            // leaves the subscription unchanged, but the finally block still
                            // refreshes it.
                            if ( Helpers.IstelroLorRunning == false )
                                {
                                if ( machineName.ToUpper() == Helpers.NetworkBrowser.FullComputerName().ToUpper() )
                                    {
                                    welderiaEndpoint.RunPriceUpdate( Convert.ToInt32( orderNumber ), machineName );
                                    return;
                                    }
                                }
                            }
                        #endregion
                        }
                    else if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eRemoteHost )
                        {
                        #region service
                        // Both remote branches set the same state. The only difference is that
                        // preview and run buttons appear once RemoteClientsNotifiedOfUpdates is
                        // true. No alert is raised for remote hosts.
                        if ( HomeTabSourceViewModel.ActiveEndpoint.RemoteClientsNotifiedOfUpdates == false )
                            {
                            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsAvailable;
                            sub.Message = string.Format( Utils.GetResourceString( StringResources.Index.UpdateAvailableDocuments_Count ), documentCount );
                            sub.IsCheckUpdateButtonVisible = false;
                            sub.IsUpdatePanelVisible = true;
                            sub.IsUpdateAvailable = true;
                            sub.IsPreviewUpdateButtonVisible = false;
                            sub.IsRunUpdateButtonVisible = false;
                            sub.IsUpdateRunning = false;
                            sub.UpdateMessage = "";

                            List<ChecklistPage> pages = HomeTabSourceViewModel.ActiveEndpoint.PriceUpdatePendingPages( iOrderNumber );
                            foreach ( ChecklistPage p in pages )
                                {
                                sub.PendingPriceUpdatePages.Add( new welderiaSubscription.PendingChecklistPage( p ) );
                                }
                            sub.PendingPriceUpdatePages.Sort( p => p.Number.PadLeft( 4, '0' ), System.ComponentModel.ListSortDirection.Ascending );
                            }
                        else if ( HomeTabSourceViewModel.ActiveEndpoint.RemoteClientsNotifiedOfUpdates == true )
                            {
                            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsAvailable;
                            sub.Message = string.Format( Utils.GetResourceString( StringResources.Index.UpdateAvailableDocuments_Count ), documentCount );
                            sub.IsCheckUpdateButtonVisible = false;
                            sub.IsUpdatePanelVisible = true;
                            sub.IsUpdateAvailable = true;
                            sub.IsPreviewUpdateButtonVisible = true;
                            sub.IsRunUpdateButtonVisible = true;
                            sub.IsUpdateRunning = false;
                            sub.UpdateMessage = "";

                            List<ChecklistPage> pages = HomeTabSourceViewModel.ActiveEndpoint.PriceUpdatePendingPages( iOrderNumber );
                            foreach ( ChecklistPage p in pages )
                                {
                                sub.PendingPriceUpdatePages.Add( new welderiaSubscription.PendingChecklistPage( p ) );
                                }
                            sub.PendingPriceUpdatePages.Sort( p => p.Number.PadLeft( 4, '0' ), System.ComponentModel.ListSortDirection.Ascending );
                            }
                        #endregion
                        }
                    }
                else
                    {
                    // A document count of zero or less marks the order as up to date and brings
                    // back the check-for-update button.
                    sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsNotAvailable;
                    sub.Message = Utils.GetResourceString( StringResources.Index.Up_to_date );
                    sub.IsUpdatePanelVisible = false;
                    sub.IsUpdateAvailable = false;
                    sub.IsPreviewUpdateButtonVisible = false;
                    sub.IsRunUpdateButtonVisible = false;
                    sub.IsUpdateRunning = false;
                    sub.UpdateMessage = "";
                    sub.IsCheckUpdateButtonVisible = true;
                    }
                }
            finally
                {
                // ActiveEndpoint is checked again because it can change while this runs. The
                // lambda reads it once more when the Dispatcher executes it at Background
                // priority, which is after this handler returns.
                if ( ( HomeTabSourceViewModel.ActiveEndpoint != null ) && ( sub != null ) )
                    { Dispatcher.BeginInvoke( (Action)( () => { HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel( sub ); } ), DispatcherPriority.Background ); }
                }
            }

        // Antrais EP strādājols sūta šo...
        public void PriceUpdateProgress( string machineName, string orderNumber, int counter, int count, string page, string message, Exception error )
            {
            // Progress, abort and completion all lock _critcialSectionLockObject, so updates to
            // the same subscription's flags and error count are applied one callback at a time.
            lock ( _critcialSectionLockObject )
                {
                _PriceUpdateProgress( machineName, orderNumber, counter, count, page, message, error );
                }
            }

        private void _PriceUpdateProgress( string machineName, string orderNumber, int counter, int count, string page, string message, Exception error )
            {
            if ( HomeTabSourceViewModel.ActiveEndpoint == null )
                return;

            int iOrderNumber = Convert.ToInt32( orderNumber );

            if ( iOrderNumber == 0 )
                return;

            // isInstalling becomes true if any InstallWindow is owned, even one for another order.
            // It later suppresses the "running update" notification. A window for this very order
            // makes the method return.
            bool isInstalling = false;
            WindowCollection windows = base.OwnedWindows;
            foreach ( Window wnd in windows )
                {
                if ( wnd is InstallWindow )
                    {
                    isInstalling = true;
                    InstallWindow win = (InstallWindow)wnd;
                    if ( iOrderNumber == win.ViewModel.Order.iNumber )
                        return;
                    }
                }

            // Same OrderNumber probe as in the availability handler; -1 means the order is not
            // installed on the active endpoint.
            int i = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf( new welderiaSubscription() { OrderNumber = iOrderNumber } );
            if ( i == -1 )
                return;

            welderiaSubscription sub = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[i];
            if ( sub == null )
                return;

            // The abort button is offered only for local and service-host endpoints; remote hosts
            // hide it.
            if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eLocal )
                {
                sub.IsAbortButtonVisible = true;
                }
            else if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eServiceHost )
                {
                sub.IsAbortButtonVisible = true;
                }
            else
                sub.IsAbortButtonVisible = false;

            // Each progress call puts the subscription into the running state. This holds even if
            // an earlier call already did so, which keeps the panel consistent when calls arrive
            // out of order.
            sub.IsOpenButtonVisible = false;
            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsRunning;
            sub.Message = Utils.GetResourceString( StringResources.Index.RunningDataUpdate );
            sub.IsCheckUpdateButtonVisible = false;
            sub.IsRunUpdateButtonVisible = false;
            sub.IsUpdatePanelVisible = true;
            sub.IsUpdateAvailable = false;
            sub.IsUpdateRunning = true;

            // PageCount and LastUpdate are copied from the endpoint's GetSubscription result when
            // it returns one; otherwise the previous values stay.
            welderiaSubscription serverOrder = HomeTabSourceViewModel.ActiveEndpoint.GetSubscription( iOrderNumber );

            if ( serverOrder != null )
                {
                sub.PageCount = serverOrder.PageCount;
                sub.LastUpdate = serverOrder.LastUpdate;
                }

            // An error is recorded as a RunUpdateException alert. Contains and IndexOf use
            // AlertNotificationItem's equality, so when an equal alert is already listed, that
            // existing instance receives the page message, and errors of one run gather in one
            // alert.
            if ( error != null )
                {
                sub.IsUpdateMessageVisible = true;
                sub.UpdateMessage = error.Message;

                AlertNotificationItem alert = new AlertNotificationItem()
                {
                    eService = sub.eService,
                    ePriceRegion = sub.eRegion,
                    eLanguage = ViewModel.eLanguage,
                    MachineName = machineName,
                    OrderNum = sub.OrderNumber,
                    Tag =
                        new AlertNotificationItem.AlertTag()
                        {
                            AlertID = AlertNotificationItem.AlertTag.eAlertID.RunUpdateException,
                            Exception = error
                        }
                };

                if ( !HomeTabProgramViewModel.Alerts.Contains( alert ) )
                    {
                    HomeTabProgramViewModel.Alerts.Add( alert );
                    }
                else
                    {
                    int j = HomeTabProgramViewModel.Alerts.IndexOf( alert );
                    if ( j > -1 )
                        alert = HomeTabProgramViewModel.Alerts[j];
                    }

                AlertNotificationItem.AlertMessage am = new AlertNotificationItem.AlertMessage()
                {
                    PageNumber = page,
                    Message = error.Message
                };

                // UpdateErrorCount grows only when the alert does not already hold an equal page
                // message, so a repeated report of the same page and text is counted once.
                if ( !alert.AlertMessages.Contains( am ) )
                    {
                    sub.UpdateErrorCount += 1;
                    alert.AlertMessages.Add( am );
                    }
                }
            else if ( string.IsNullOrEmpty( message ) == false )
                {
                sub.IsUpdateMessageVisible = true;
                sub.UpdateMessage = message;
                }
            else
                {
                sub.IsUpdateMessageVisible = false;
                sub.UpdateMessage = "";
                }

            // The progress text is built from counter and count, for example 3 and 10 for the
            // third of ten pages. A second line with the error count is appended once errors
            // exist.
            sub.ProgressBarMessage = string.Format( Utils.GetResourceString( StringResources.Index.DataUpdateProcess ), counter, count );
            if ( sub.UpdateErrorCount > 0 )
                sub.ProgressBarMessage += System.Environment.NewLine + string.Format( Utils.GetResourceString( StringResources.Index.DataUpdateErrors ), sub.UpdateErrorCount );

            // The bar's maximum is count and its value counter; with count 0 the bar has a zero
            // range.
            sub.ProgressBarMaxValue = count;
            sub.ProgressBarValue = counter;
            Dispatcher.BeginInvoke( (Action)( () =>
            {
                HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel( sub );
                // The "running update from remote" notice is shown once per run, on counter 1, and
                // only when no install window is open. It is shown for 1000 ms.
                if ( ( isInstalling == false ) && ( counter == 1 ) )
                    {
                    ShowNotification( string.Format( Utils.GetResourceString( StringResources.Index.RunningUpdateFromRemote ), machineName ),
                        base.Title, ToolTipIcon.Info, (int)TimeSpan.FromSeconds( 1 ).TotalMilliseconds );
                    }
            } ), DispatcherPriority.Normal );
            }

        // Retranslētājs #1:
        public void PriceUpdateAborted( string machineName, string orderNumber, int counter, int count, string message )
            {
            lock ( _critcialSectionLockObject )
                {
                _PriceUpdateAborted( machineName, orderNumber, counter, count, message );
                }
            }

        private void _PriceUpdateAborted( string machineName, string orderNumber, int counter, int count, string message )
            {
            if ( HomeTabSourceViewModel.ActiveEndpoint == null )
                return;

            // The abort notice depends only on the sender matching the active endpoint's machine.
            // It is shown before the order checks, so it appears even for order 0 or an order open
            // in an install window.
            if ( HomeTabSourceViewModel.ActiveEndpoint.MachineName == machineName )
                {
                ShowNotification( Utils.GetResourceString( StringResources.Index.DataUpdateAbort ), base.Title, ToolTipIcon.Info, (int)TimeSpan.FromSeconds( 1 ).TotalMilliseconds );
                }

            int iOrderNumber =Convert.ToInt32( orderNumber );

            if ( iOrderNumber == 0 )
                return;

            WindowCollection windows = base.OwnedWindows;
            foreach ( Window wnd in windows )
                {
                if ( wnd is InstallWindow )
                    {
                    InstallWindow win = (InstallWindow)wnd;
                    if ( iOrderNumber == win.ViewModel.Order.iNumber )
                        return;
                    }
                }

            // After the abort, the installed subscription is found the same way as for progress;
            // unknown orders are ignored.
            int i = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf( new welderiaSubscription() { OrderNumber = iOrderNumber } );
            if ( i == -1 )
                return;

            welderiaSubscription sub = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[i];
            if ( sub == null )
                return;

            // Check-for-update returns only for local and service-host endpoints, matching where
            // the abort button was offered.
            if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eLocal )
                {
                sub.IsCheckUpdateButtonVisible = true;
                }
            else if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eServiceHost )
                {
                sub.IsCheckUpdateButtonVisible = true;
                }
            else
                sub.IsCheckUpdateButtonVisible = false;

            // Aborting returns the subscription to the ready state and clears its update messages.
            // The progress bar is set to 100 of 100 so it shows as full rather than stuck
            // part-way.
            sub.IsOpenButtonVisible = true;
            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsReady;
            sub.Message = "";
            sub.IsRunUpdateButtonVisible = false;
            sub.IsUpdatePanelVisible = false;
            sub.IsUpdateAvailable = false;
            sub.IsUpdateRunning = false;
            sub.UpdateMessage = "";

            sub.ProgressBarMessage = "";
            sub.ProgressBarMaxValue = 100;
            sub.ProgressBarValue = 100;
            // The refresh is queued at Background priority, so it runs on the UI thread after the
            // lock is released.
            Dispatcher.BeginInvoke( (Action)( () => { HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel( sub ); } ), DispatcherPriority.Background );
            }

        // Retranslētājs #2:
        public void PriceUpdateCompleted( string machineName, string orderNumber, int counter, int count, string message )
            {
            lock ( _critcialSectionLockObject )
                {
                _PriceUpdateCompleted( machineName, orderNumber, counter, count, message );
                }
            }

        private void _PriceUpdateCompleted( string machineName, string orderNumber, int counter, int count, string message )
            {
            if ( HomeTabSourceViewModel.ActiveEndpoint == null )
                return;

            int iOrderNumber = Convert.ToInt32( orderNumber );

            if ( iOrderNumber == 0 )
                return;

            WindowCollection windows = base.OwnedWindows;
            foreach ( Window wnd in windows )
                {
                if ( wnd is InstallWindow )
                    {
                    InstallWindow win = (InstallWindow)wnd;
                    if ( iOrderNumber == win.ViewModel.Order.iNumber )
                        return;
                    }
                }

            int i = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf( new welderiaSubscription() { OrderNumber = iOrderNumber } );
            if ( i == -1 )
                return;

            welderiaSubscription sub = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions[i];
            if ( sub == null )
                return;

            // Completion restores the same buttons as an abort, but it keeps a "complete" message
            // where an abort clears Message.
            if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eLocal )
                {
                sub.IsCheckUpdateButtonVisible = true;
                }
            else if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.eServiceHost )
                {
                sub.IsCheckUpdateButtonVisible = true;
                }
            else
                sub.IsCheckUpdateButtonVisible = false;

            sub.IsOpenButtonVisible = true;
            sub.Message = Utils.GetResourceString( StringResources.Index.DataUpdateComplete );
            sub.IsRunUpdateButtonVisible = false;
            sub.IsUpdatePanelVisible = false;
            sub.IsUpdateAvailable = false;
            sub.IsUpdateRunning = false;
            sub.UpdateMessage = "";

            sub.ProgressBarMessage = "";
            sub.ProgressBarMaxValue = 100;
            sub.ProgressBarValue = 100;
            // The ready state is set last, after all flags and progress values are in place.
            sub.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsReady;
            Dispatcher.BeginInvoke( (Action)( () =>
            {
                HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.RefreshSubscriptionViewModel( sub );
                // Only the active endpoint's own machine gets the completion notice, shown for
                // 3000 ms. UpdateErrorCount is not reset in this handler, so it reflects errors
                // counted by the progress callbacks. Any errors switch the text and open the
                // alerts drop-down.
                if ( HomeTabSourceViewModel.ActiveEndpoint.MachineName == machineName )
                    {
                    if ( sub.UpdateErrorCount == 0 )
                        {
                        ShowNotification( Utils.GetResourceString( StringResources.Index.DataUpdateComplete ), base.Title, ToolTipIcon.Info, (int)TimeSpan.FromSeconds( 3 ).TotalMilliseconds );
                        }
                    else
                        {
                        ShowNotification( Utils.GetResourceString( StringResources.Index.DataUpdateComplete_Errors ), base.Title, ToolTipIcon.Info, (int)TimeSpan.FromSeconds( 3 ).TotalMilliseconds );
                        AlertsRibbonButton.IsDropDownOpen = true;
                        }
                    }
            } ), DispatcherPriority.Background );
            }

        /// <summary>
        /// Device changes and endpoint shutdowns are accepted by this window with no effect.
        /// </summary>
        public void AttachedDevicesChanged()
            {
            return;
            }

        public async void EndpointShutdown( string endpointName, Uri endpointUri )
            {
            return;
            }

        /// <summary>
        /// The notices of the telroLor service's upgrades and of the users' logins and logouts
        /// are for the install window; the main window accepts them with no effect.
        /// </summary>
        public void WindowsServiceUpgradeAvailable( string machineName, string version, string path )
            {
            return;
            }

        public void UserLogin( int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time )
            {
            return;
            }

        public void UserLogout( int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time )
            {
            return;
            }

        // Attālināto pieslēgumu tests beidzies
        public void RemoteConnectionsTestCompleted( string machineName, bool passed, string message )
            {
            // The result is shown only for non-local endpoints, and only in owned SetupWindow
            // instances.
            if ( HomeTabSourceViewModel.ActiveEndpoint.eHostType != welderiaEndpoint.HostType.eLocal )
                {
                WindowCollection windows = base.OwnedWindows;
                foreach ( Window wnd in windows )
                    {
                    if ( wnd is SetupWindow )
                        {
                        // The wait cursor is cleared and the message is appended to the proxy
                        // settings text, so the results of several tests build up in one message.
                        Mouse.OverrideCursor = null;

                        SetupWindow win = (SetupWindow)wnd;
                        win.ViewModel.IsProxySettingsMessageVisible = true;
                        win.ViewModel.ProxySettingsMessage += message;
                        }
                    }
                }
            }

        public void OnServiceOrderRefreshed( string machineName, string orderNumber )
            {
            // Any exception, including a non-numeric order number, ends this handler with no
            // effect.
            try
                {
                int iOrderNumber = Convert.ToInt32( orderNumber );

                if ( iOrderNumber == 0 )
                    return;

                if ( HomeTabSourceViewModel.ActiveEndpoint == null )
                    return;

                welderiaEndpoint endpoint = HomeTabSourceViewModel.ActiveEndpoint;
                // The subscription comes from the endpoint's GetSubscription; a null result means
                // there is nothing to refresh.
                welderiaSubscription sub = endpoint.GetSubscription( iOrderNumber );

                if ( sub == null )
                    return;

                // The list is changed inside the Dispatcher callback at Background priority, so
                // InstalledSubscriptions is replaced and refreshed on the UI thread.
                base.Dispatcher.BeginInvoke( (Action)( () =>
                {
                    try
                        {
                        Mouse.OverrideCursor = null;

                        // The entry to replace is found by service and region, not by order
                        // number. If no installed entry matches, nothing changes.
                        int i= endpoint.InstalledSubscriptions.FindSubscriptionIndex( sub.eService, sub.eRegion );
                        if ( i < 0 )
                            return;

                        // The installed entry is replaced with the object returned by
                        // GetSubscription, and then its view model is refreshed.
                        endpoint.InstalledSubscriptions[i] = sub;
                        endpoint.InstalledSubscriptions.RefreshSubscriptionViewModel( sub );

                        // Any status other than eGOOD raises an ExpiredOrder alert. Its message
                        // has a title line, a blank line, then the order number, status name,
                        // start-to-expiry dates and cancellation date, each on its own line.
                        if ( sub.ServiceOrder.iStatus != (decimal)obdaLor.Model.Common.Enums.WinSub.Status.eGOOD )
                            {
                            Service eService = sub.eService;
                            PriceRegion ePriceRegion = sub.eRegion;
                            obdaLor.Model.Common.Enums.WinSub.Status eStatus = (obdaLor.Model.Common.Enums.WinSub.Status)sub.ServiceOrder.iStatus;
                            ServiceOrder order = sub.ServiceOrder;

                            string message = Utils.GetResourceString( StringResources.Index.OrderErrorTitle ) + System.Environment.NewLine;
                            message += System.Environment.NewLine;

                            message += string.Format( Utils.GetResourceString( StringResources.Index.Ui_OrderNr_Input_Label ) + ": {0}", orderNumber ) + System.Environment.NewLine;
                            message += string.Format( Utils.GetResourceString( StringResources.Index.SubscriptionStatus ) + ": {0}", eStatus.ToString() ) + System.Environment.NewLine;
                            message += string.Format( Utils.GetResourceString( StringResources.Index.SubscriptionExpiry ) + ": {0} - {1}", order.dStartDate.ToShortDateString(), order.dExpiryDate.ToShortDateString() ) + System.Environment.NewLine;
                            message += string.Format( Utils.GetResourceString( StringResources.Index.SubscriptionCancelled ) + ": {0}", order.dCancelledDate.ToShortDateString() ) + System.Environment.NewLine;

                            // The alert's MachineName is this computer's full name, not the
                            // machineName that sent the notification.
                            AlertNotificationItem alert = new AlertNotificationItem()
                            {
                                eService = eService,
                                ePriceRegion = ePriceRegion,
                                OrderNum = iOrderNumber,
                                Message = message,
                                Tag = new AlertNotificationItem.AlertTag { AlertID = AlertNotificationItem.AlertTag.eAlertID.ExpiredOrder },
                                MachineName = obdaLor.Model.Common.Helpers.NetworkBrowser.FullComputerName()
                            };

                            AddAlert( alert );

                            // The alerts drop-down is opened so the order problem is seen at once.
                            AlertsRibbonButton.IsDropDownOpen = true;
                            }
                        }
                    catch
                        {
                        }
                } ), DispatcherPriority.Background );
                }
            catch
                {
                }
            }

        #endregion
        }
    }
