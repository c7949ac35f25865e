/*
 * Code-behind for the setup dialog, which tests service connections and a licence against the web
 * service. OnLoaded links the view model to the owning main window's view model. OnContentRendered
 * sets the language flag, hides the program settings button, and hides the Connections tab unless
 * the main window has an active endpoint. A connection test first stores the proxy address. A
 * remote endpoint is then asked to run the test, while a local one runs it directly. Both paths
 * append each reported result to the view model's message text, and closing the window detaches
 * the static result handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Contracts;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;
using obdaLor.Models;
using alveTra;
using alveTra.ViewModels;
using alveTra.Settings;

namespace alveTra.Views
{
    /// <summary>
    /// Setup Window
    /// </summary>
    public partial class SetupWindow : Window
    {
        /// <summary>
        /// Set in OnLoaded from the DataContext and used by every later handler.
        /// </summary>
        public SetupWindowViewModel ViewModel;
        public MainWindow MainWindow { get; set; }

        public SetupWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.ContentRendered += new System.EventHandler(OnContentRendered);
            this.Closing += new CancelEventHandler(OnClosing);
        }

        /// <summary>
        /// The owner link is only made when the DataContext is a SetupWindowViewModel and the owner
        /// is a MainWindow. Otherwise MainWindow stays null.
        /// </summary>
        private void OnLoaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.DataContext is SetupWindowViewModel)
            {
                this.ViewModel = (SetupWindowViewModel)this.DataContext;
                if (this.Owner is MainWindow)
                {
                    this.MainWindow = (MainWindow)this.Owner;
                    // Gives the setup view model access to the main window's view model.
                    this.ViewModel.OwnerViewModel = this.MainWindow.ViewModel;
                }
            }
        }

        /// <summary>
        /// OnContentRendered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContentRendered(System.Object sender, System.EventArgs e)
        {
            // Display of Language Radio Buttons
            if (General.Default.Language == obdaLor.Model.Common.Enums.Language.English)
            {
                ViewModel.IsLanguageEnglish = true;
            }
            else if (General.Default.Language == obdaLor.Model.Common.Enums.Language.French)
            {
                ViewModel.IsLanguageFrench = true;
            }

            // Program Settings Button Display - Set to collapsed
            ProgramSettingsButton.Visibility = Visibility.Collapsed;

            // Connections Tab Display
            if (this.MainWindow == null)
            {
                // Each missing link in the chain hides the tab: no owning main window, no home tab
                // view model, or no active endpoint.
                ConnectionsTabItem.Visibility = Visibility.Collapsed;
            }
            else if (this.MainWindow.HomeTabSourceViewModel == null)
            {
                ConnectionsTabItem.Visibility = Visibility.Collapsed;
            }
            else if (this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint == null)
            {
                ConnectionsTabItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// OnClosing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The event is static and keeps its handlers, and so this window, after close unless
            // they are removed. Both handlers are removed, because either one may have been
            // attached.
            DocumentServices.OnRemoteConnectionsTestCompleted -= OnLocalConnectionsTestCompleted;
            DocumentServices.OnRemoteConnectionsTestCompleted -= DocumentServices_OnRemoteConnectionsTestCompleted;
        }

        #region Events

        private void TestConnectionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the connection test for the active endpoint, if there is one.
            CheckServiceConnections();
        }

        private void OnProxyAddressChanged(object sender, TextChangedEventArgs e)
        {
        }

        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CheckServiceConnections
        /// </summary>
        public async void CheckServiceConnections()
        {
            // Nothing happens without an active endpoint, which matches the Connections tab being
            // hidden in that case.
            if (this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint != null)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Clears the previous run's text before new results are appended.
                ViewModel.IsProxySettingsMessageVisible = false;
                ViewModel.ProxySettingsMessage = string.Empty;

                // Whitespace-only input ends up as an empty proxy address. Any other input is
                // stored trimmed before either test path starts.
                string proxyAddress = ProxyAddressTextBlock.Text.Trim();
                if (proxyAddress.Length > 0)
                {
                    Core.GlobalProxyAddress = proxyAddress;
                }
                else
                {
                    Core.GlobalProxyAddress = string.Empty;
                }

                if (this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.Remote)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // The wait cursor is not cleared here. The result handler clears it when the
                    // remote answer arrives.
                    ViewModel.IsProxySettingsMessageVisible = true;

                    DocumentServices docSvc = new DocumentServices();
                    // OnRemoteConnectionsTestCompleted is static, so the handler is attached to
                    // the type rather than to docSvc, once, until this window closes.
                    DocumentServices.OnRemoteConnectionsTestCompleted -= DocumentServices_OnRemoteConnectionsTestCompleted;
                    DocumentServices.OnRemoteConnectionsTestCompleted += DocumentServices_OnRemoteConnectionsTestCompleted;
                    // The request is addressed by the endpoint's machine name, and results come
                    // back through the static event attached above.
                    docSvc.RequestCheckRemoteConnections(this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint.MachineName);
                }
                else
                {
                    // A Reader hosting the services itself runs the test in this process and tells
                    // each result on a service thread, once to this window.
                    if (this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.Local)
                    {
                        // Removing before adding keeps one subscription when the button is clicked
                        // more than once.
                        DocumentServices.OnRemoteConnectionsTestCompleted -= OnLocalConnectionsTestCompleted;
                        DocumentServices.OnRemoteConnectionsTestCompleted += OnLocalConnectionsTestCompleted;
                    }
                    // The request answers once every test has run (none when no data core is
                    // open), and the wait cursor goes with it.
                    await this.MainWindow.HomeTabSourceViewModel.ActiveEndpoint.CheckServiceConnections();
                    // Clears the wait cursor only after the awaited check has finished.
                    Mouse.OverrideCursor = null;
                }
            }
        }

        private void OnProxySettingsClearMessageButtonClick(Object sender, RoutedEventArgs e)
        {
            // Clears the shown results and hides the message area until the next test.
            ViewModel.ProxySettingsMessage = string.Empty;
            ViewModel.IsProxySettingsMessageVisible = false;
        }

        /// <summary>
        /// A result of this machine's own document services, shown on this window's thread.
        /// </summary>
        private void OnLocalConnectionsTestCompleted(DocumentServices.RemoteConnectionsTestCompletedEventArgs e)
        {
            // Results arrive on a service thread, so the work is queued to this window's
            // dispatcher. The cursor and bound view model properties are then only touched on the
            // UI thread.
            Dispatcher.BeginInvoke(new Action(() => DocumentServices_OnRemoteConnectionsTestCompleted(e)));
        }

        /// <summary>
        /// DocumentServices_OnRemoteConnectionsTestCompleted
        /// </summary>
        /// <param name="e"></param>
        private void DocumentServices_OnRemoteConnectionsTestCompleted(DocumentServices.RemoteConnectionsTestCompletedEventArgs e)
        {
            // Clears the wait cursor set when the test started.
            Mouse.OverrideCursor = null;

            string Msg = string.Empty;
            // Each result becomes a block: a header with the test name and local time, then a pass
            // or fail line, then, if there is an error, a heading followed by each expanded
            // exception message on its own line.
            Msg += Utils.GetResourceString(439) + ": " + e.Test + " @ " + DateTime.Now.ToString() + Environment.NewLine;
            if (e.Passed)
            {
                Msg += Utils.GetResourceString(272) + Environment.NewLine;
            }
            else
            {
                Msg += Utils.GetResourceString(273) + Environment.NewLine;
            }
            if (e.Error != null)
            {
                Msg += Utils.GetResourceString(425) + ": " + Environment.NewLine;
                List<string> messages = new List<string>();
                Utils.ExpandExceptionMsg(ref messages, e.Error);
                foreach (string message in messages)
                {
                    Msg += message + Environment.NewLine;
                }
            }

            // The blank line keeps each result's block apart. With two results, the text holds two
            // blocks one after the other.
            Msg += Environment.NewLine;
            // Appends rather than replaces, so results from several tests add up until they are
            // cleared.
            ViewModel.ProxySettingsMessage += Msg;
        }

        /// <summary>
        /// TestSerialNumberButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TestSerialNumberButton_Click(Object sender, RoutedEventArgs e)
        {
            string license = this.LicenceTextBox.Text;
            // An empty box becomes the empty Guid's text, which TestSerialNumberWebService takes
            // to mean the ping alone is tested.
            if (string.IsNullOrEmpty(license)) license = Guid.Empty.ToString();
            Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
            // Disables the window during the background call so the test cannot be started twice.
            this.IsEnabled = false;

            // Success or failure, the result comes back as an Exception used only to carry text.
            // Its expanded messages form the report.
            Exception exception = await TestSerialNumberWebService(license);

            string resultMsg;
            List<string> messages = new List<string>();
            // Flattens the exception and its inner exceptions into one line each for the message
            // box.
            Utils.ExpandExceptionMsg(ref messages, exception);
            resultMsg = string.Empty;

            foreach (string str in messages)
            {
                resultMsg += str + System.Environment.NewLine;
            }

            MessageBox.Show(resultMsg, Utils.GetResourceString(439));
            // Turns the window back on and resets the cursor once the message box is closed.
            this.IsEnabled = true;
            Mouse.OverrideCursor = null;
            return;
        }

        private async System.Threading.Tasks.Task<Exception> TestSerialNumberWebService(string license)
        {
            // Runs on a worker thread so the web calls do not block the UI. Every path returns an
            // Exception rather than throwing.
            return await System.Threading.Tasks.TaskEx.Run(() =>
            {
                try
                {
                    string webServiceCheck = welderiaWCFServiceClient.PingWithExceptionMessage();
                    // A non-empty ping string means failure. It is wrapped as the inner exception
                    // under the fail text.
                    if (!string.IsNullOrEmpty(webServiceCheck))
                    {
                        return new Exception(Utils.GetResourceString(273) + System.Environment.NewLine,
                                             new Exception(webServiceCheck));
                    }
                    else
                    {
                        List<ServiceOrder> orders;
                        string message;

                        // do we need to check license
                        if (license != Guid.Empty.ToString())
                        {
                            // With a real licence, the number of orders found is put into resource
                            // 327 together with the licence.
                            orders = welderiaWCFServiceClient.AllOrders(license);
                            message = Utils.GetResourceString(272) + System.Environment.NewLine + System.Environment.NewLine;
                            message += string.Format(Utils.GetResourceString(327), orders.Count, license) + System.Environment.NewLine;
                            return new Exception(message);
                        }
                        else
                        {
                            return new Exception(Utils.GetResourceString(272));
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any error from the ping or the order lookup is reported as a failure, with
                    // the cause kept as the inner exception.
                    return new Exception(Utils.GetResourceString(273), err);
                }
            });
        }

        /// <summary>
        /// ProgramSettingsButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgramSettingsButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Opened modally with no owner set, so this call blocks until that window closes.
            ProgramSettingsWindow programSettingsWindow = new ProgramSettingsWindow();

            programSettingsWindow.ShowDialog();
        }
    }
}
