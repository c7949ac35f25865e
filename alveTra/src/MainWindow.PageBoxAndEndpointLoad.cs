/*
 * Filters keystrokes in the page search box and, on Enter, finds the section for the typed page
 * and moves the page navigator there; the previous, next and history controls drive the same
 * navigator. LoadEndpointAsync switches the active machine. It drops any earlier notification
 * client, subscribes a new one when the machine is remote and answered, then loads settings and
 * installed price guides. It marks refreshed subscriptions as having updates and reports load
 * errors. Finally it makes sure a licence exists and loads the purchased orders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls.Ribbon;
using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using obdaLor.Models;
using alveTra.Settings;
using alveTra.ViewModels.Collections;
using alveTra.Views;
using telroLor;

namespace alveTra
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	#pragma warning disable 1591

	public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
	{
        private async void PageSearchTextBox_OnPreviewKeyDown_(object sender, KeyEventArgs e)
        {
            // Cutting the selection before Text is read means the length rules below count only
            // what the keystroke will not replace.
            if (PageSearchTextBox.SelectedText.Length > 0)
            {
                PageSearchTextBox.Cut();
            }

            // PreviewKeyDown runs before the key reaches the box, so this is the text without the
            // pressed key.
            string pageText = PageSearchTextBox.Text.Trim();

            // With no active pricebook content, every key is swallowed.
            if (HomeTabPricebookViewModel.ActiveContent == null)
            {
                e.Handled = true;
            }

            else if (e.Key == Key.Enter)
            {
                // Enter searches only with three or more characters (for example "B12"); shorter
                // input has its Enter swallowed.
                switch (pageText.Length >= 3)
                {
                    case true:

                        string section;

                        // An empty section leaves e.Handled false, so the Enter goes on to the
                        // text box.
                        if ((section = HomeTabPricebookViewModel.ActiveContent.PageSection(pageText)) != string.Empty)
                        {
                            e.Handled = true;

                            PageSearchTextBox.Cursor = Cursors.Wait;

                            // The section is loaded first so that GotoPageViewAsync looks up the
                            // page inside it; the history handler keeps the same order.
                            await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(section);

                            await HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(pageText);

                            PageSearchTextBox.Cursor = Cursors.Arrow;
                        }

                        break;

                    default:
                        e.Handled = true;

                        break;
                }
            }

            else if (!Utils.IsAlphaNumeric(e.Key))
            {
                 // Any other key that Utils.IsAlphaNumeric rejects is blocked.
                 e.Handled = true;   
            }
            
            else if (pageText.Length == 0)
            {
                // The first character depends on the service: a digit for ELCertificate and a
                // letter for the four book services; other services take any alphanumeric first
                // key.
                switch (HomeTabPricebookViewModel.ActiveContent.eService)
                {
                    case Service.ELCertificate:

                        if (!Utils.IsNumeric(e.Key))
                        {
                            e.Handled = true;
                        }

                        break;

                    case Service.ELBasePrice:
                    case Service.ELGreenBook:
                    case Service.ELWaterBook:
                    case Service.ELCookMold:

                        if (!Utils.IsAlpha(e.Key))
                        {
                            e.Handled = true;
                        }

                        break;
                }
            }

            else if (pageText.Length < 4)
            {
                // Characters two to four must be digits, so "B123" can be typed. At four
                // characters the final else blocks everything except Enter.
                if (!Utils.IsNumeric(e.Key))
                {
                    e.Handled = true;
                }
            }

            else
            {
                e.Handled = true;
            }
        }

        private async void PreviousButton_Click_(object sender, RoutedEventArgs e)
        {
            // The event is marked handled before the await, so the click stops routing at once.
            e.Handled = true;

            await HomeTabPageSelectorViewModel.PageNavigator.SkipPreviousPageViewAsync();
        }

        private async void NextButton_Click_(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            await HomeTabPageSelectorViewModel.PageNavigator.SkipNextPageViewAsync();
        }

        private async void HistoryPageButtonItem_Click_(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;

                if (button.DataContext is PageNavigatorItem)
                {
                    PageNavigatorItem pageItem = (PageNavigatorItem)button.DataContext;
                    
                    // Closing the drop-down and yielding lets the dispatcher close it before the
                    // section loads begin.
                    HistoryButton.IsDropDownOpen = false;

                    await TaskEx.Yield();

                    await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(pageItem.Section);

                    await HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(pageItem.Page);
                }
            }
        }

        private async Task LoadEndpointAsync(ConnectionMachineCollectionItem connectionMachine)
        {
            // Both buttons start hidden and are shown again only when the new machine has
            // installed subscriptions or purchased orders.
            HomeTabSourceViewModel.IsServicesButtonVisible = false;

            HomeTabSourceViewModel.IsPurchasedButtonVisible = false;

            if (_serviceNotificationsClient != null)
            {
                _serviceNotificationsClient.Unsubscribe();
            }

            // The machine at its saved address and port, its subscriptions listed.
            var endPoint = Endpoints.GetEndpoint(connectionMachine.MachineName, connectionMachine.MachineIp, connectionMachine.ServicePort);

            // While this window hosts the machine's services (Local), their notices come through
            // _serviceNotificationsSelf already; a machine that did not answer has none to send.
            if (endPoint.IsConnected && endPoint.eHostType != welderiaEndpoint.HostType.Local)
            {
                // The window is the callback instance, so notifications arrive through its
                // subscriber contract; Open must come before Subscribe.
                _serviceNotificationsClient = new TcpNotificationClient(new InstanceContext(this), endPoint.MachineName);

                _serviceNotificationsClient.Open();

                _serviceNotificationsClient.Subscribe();
            }

            // Settings for the endpoint are loaded before it becomes the active endpoint the view
            // binds to.
            await LoadSettingsAsync(endPoint);

            HomeTabSourceViewModel.ActiveEndpoint = endPoint;

            // The AppStarting cursor covers only the price guide load and is cleared right after
            // it.
            Mouse.OverrideCursor = Cursors.AppStarting;

            await endPoint.LoadPriceGuidesAsync();

            Mouse.OverrideCursor = null;

            // Without installed subscriptions, the machine's name is reported through resource 462
            // instead.
            if (HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.Count > 0)
            {
                HomeTabSourceViewModel.IsServicesButtonVisible = true;

                HomeTabSourceViewModel.IsVisible = true;

                foreach (welderiaSubscription subscription in HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions)
                {
                    if (subscription.IsServiceOrderRefreshed)
                    {
                        // The alert carries the subscription's service, region, order and machine,
                        // so it can be matched against alerts already listed.
                        var alert = new AlertNotificationItem
                        {
                            eService = subscription.eService,
                            ePriceRegion = subscription.eRegion,
                            OrderNum = subscription.OrderNumber,
                            MachineName = HomeTabSourceViewModel.ActiveEndpoint.MachineName,
                            Tag = new AlertNotificationItem.AlertTag
                            {
                                AlertID =
                                    AlertNotificationItem.AlertTag.eAlertID.UpdateAvailable
                            }
                        };

                        // A matching UpdateAvailable alert, as AlertNotificationItem's equality
                        // judges it, is removed; the subscription's own state shows the update
                        // instead.
                        if (HomeTabProgramViewModel.Alerts.Contains(alert))
                        {
                            DeleteAlert(alert);
                        }

                        // The subscription is marked Available and its check button hidden before
                        // the endpoint is asked about this order number.
                        subscription.PriceUpdateState = welderiaSubscription.ePriceUpdateState.Available;

                        subscription.Message = Utils.GetResourceString(143);

                        subscription.IsCheckUpdateButtonVisible = false;

                        HomeTabSourceViewModel.ActiveEndpoint.CheckPriceUpdateAvailable(subscription.OrderNumber);
                    }
                }
            }
            else
            {
                ShowNotification(string.Format(Utils.GetResourceString(462), endPoint.MachineName));
            }

            // This check runs whether or not subscriptions loaded, so errors from the price guide
            // load are shown even when some guides arrived.
            if (endPoint.LastException != null)
            {
                var errors = new List<string>();

                // ExpandExceptionMsg fills errors; each entry becomes its own line under resource
                // 476's heading.
                Utils.ExpandExceptionMsg(ref errors, endPoint.LastException);

                string message = string.Format(Utils.GetResourceString(462), endPoint.MachineName) + Environment.NewLine + Environment.NewLine;

                message = message + Utils.GetResourceString(476) + Environment.NewLine;
                
                foreach (string errorMsg in errors)
                {
                    message = message + errorMsg + Environment.NewLine;
                }

                MessageBox.Show(message, Utils.GetResourceString(8), MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The orders are the vendor's web service's answer for this Reader's licence, asked
            // for any machine that answered (InstallWindow installs them there).
            if (endPoint.IsConnected)
            {
                // With no stored licence, the override cursor is cleared and the setup dialog
                // opens modally, with focus in its licence box.
                if (string.IsNullOrEmpty(Settings.General.Default.License))
                {
                    Mouse.OverrideCursor = null;

                    var setup = new SetupWindow();
                
                    setup.LicenceTextBox.Focus();

                    setup.ShowDialog();
                }

                // The licence is read after the dialog closes; if it is still empty, the else
                // branch hides the purchased button.
                endPoint.License = General.Default.License;

                if (endPoint.License != string.Empty)
                {
                    Mouse.OverrideCursor = null;

                    // The cursor is cleared before this load, so it shows no busy state while
                    // purchased orders are fetched.
                    await endPoint.LoadPurchasedPriceGuidesAsync();

                    if (HomeTabSourceViewModel.ActiveEndpoint.PurchasedServiceOrders.Count > 0)
                    {
                        // The property change is raised by hand so that bindings on
                        // PurchasedServiceOrders pick up the newly loaded list.
                        HomeTabSourceViewModel.ActiveEndpoint.RaisePropertyChanged("PurchasedServiceOrders");

                        HomeTabSourceViewModel.IsPurchasedButtonVisible = true;

                        HomeTabSourceViewModel.IsVisible = true;
                    }
                    else
                    {
                        HomeTabSourceViewModel.IsPurchasedButtonVisible = false;

                        // The web service's refusal, or why it could not be reached, is shown.
                        if (endPoint.LastException != null)
                            ShowNotification(string.Format(Utils.GetResourceString(327), 0, endPoint.License), endPoint.LastException);
                    }
                }
                else
                {
                    HomeTabSourceViewModel.IsPurchasedButtonVisible = false;
                }
            }
        }

    }
}
