/*
 * Lets a user find a machine by browsing a workgroup or domain, or by typing its name, then checks
 * that the machine's document service answers over TCP and records the machine in the saved
 * settings. The radio buttons, name boxes and find buttons keep each other's enabled state in
 * step, and a find fills the view model's NetworkMachines list with sorted names. A test, run for
 * one listed machine or for the typed name, pings the host service on a background task and shows
 * the result. Saving adds the machine to the stored connection list and merges its hosted data
 * sources into the discovered sources loaded when the window first renders. It then writes the
 * settings and closes the window.
 */
namespace alveTra.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using alveTra.Settings;
    using alveTra.ViewModels;
    using alveTra.ViewModels.Collections;
    using System.Threading.Tasks;
    using System.Windows;
    using obdaLor.Model.HostService;
    using static obdaLor.Model.Common.Helpers;
    using System.Windows.Controls;
    using obdaLor.Model.Common;
    using obdaLor.Model.Common.Enums;
    using Enums = obdaLor.Model.Common.Enums;
    using obdaLor.Models;

    /// <summary>
    /// Interaction logic for AddEndpointWindow.xaml
    /// </summary>
    public partial class AddEndpointWindow : Window
    {
        /// <summary>
        /// Chooses which NetworkBrowser lookup GetNetworkMachines calls.
        /// </summary>
        private enum NetworkType
        {
            Workgroup,
            Domain
        }

        /// <summary>
        /// Taken from DataContext in the constructor. If DataContext is not an
        /// AddEndpointWindowViewModel, that cast throws InvalidCastException.
        /// </summary>
        private AddEndpointWindowViewModel _viewModel;
        /// <summary>
        /// Null until ContentRendered loads it from the saved discovered sources.
        /// SaveSelectedMachineLocation merges new sources into it and serializes the whole set
        /// back.
        /// </summary>
        private DataCoreSources _existingDataCoreSources;

        public System.Threading.CancellationTokenSource CancellationTokenSource;

        public AddEndpointWindow()
        {
            this.InitializeComponent();

            // DataContext is read after InitializeComponent, once the XAML has been loaded.
            _viewModel = (AddEndpointWindowViewModel)DataContext;

            // Setup that reads settings and the network membership runs after the first draw
            // rather than in the constructor.
            this.ContentRendered += AddEndpointWindow_ContentRendered;
        }

        private void AddEndpointWindow_ContentRendered(object sender, EventArgs e)
        {
            // A snapshot of the saved sources. Later merges work on this copy until
            // SaveSelectedMachineLocation writes it back.
            _existingDataCoreSources = new DataCoreSources(Pricebooks.Default.DiscoveredDataCoreSources);

            // Test stays hidden until a name is typed, and Add until a typed name passes a test.
            TestButton.Visibility = System.Windows.Visibility.Collapsed;
            AddButton.Visibility = System.Windows.Visibility.Collapsed;

            SearchExpander.IsExpanded = false;

            // The starting mode follows this computer's own membership. Its domain or workgroup
            // name is filled in, and only the matching find button is enabled.
            if (NetworkBrowser.IsDomainMember())
            {
                WorkgroupRadioButton.IsChecked = false;
                DomainRadioButton.IsChecked = true;

                DomainName.Text = NetworkBrowser.DomainName();

                this.FindWorkgroupMachinesButton.IsEnabled = false;
                this.FindDomainMachinesButton.IsEnabled = true;
            }
            else
            {
                WorkgroupRadioButton.IsChecked = true;
                DomainRadioButton.IsChecked = false;

                WorkgroupName.Text = NetworkBrowser.WorkgroupName();

                this.FindWorkgroupMachinesButton.IsEnabled = true;
                this.FindDomainMachinesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Tests IsChecked itself, so it handles the unchecked state too. The domain find button is
        /// enabled only when domain text is present, and the workgroup side is switched off.
        /// </summary>
        private void DomainRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (DomainRadioButton.IsChecked == true)
            {
                DomainName.IsEnabled = true;

                if (DomainName.Text.Length > 0)
                {
                    FindDomainMachinesButton.IsEnabled = true;
                }
                else
                {
                    FindDomainMachinesButton.IsEnabled = false;
                }

                WorkgroupName.IsEnabled = false;
                FindWorkgroupMachinesButton.IsEnabled = false;
            }
            else
            {
                DomainName.IsEnabled = false;
                FindDomainMachinesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The typed-address row is shown only while the search area is collapsed, so the user
        /// either browses or types, not both.
        /// </summary>
        private void SearchExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.MachineAddressLabel.Visibility = System.Windows.Visibility.Visible;
            this.MachineAddressPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hides the typed-address row while the browse area is open.
        /// </summary>
        private void SearchExpander_Expanded(object sender, RoutedEventArgs e)
        {
            this.MachineAddressLabel.Visibility = System.Windows.Visibility.Collapsed;
            this.MachineAddressPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Tests one row of the browse list. The button's DataContext is that row's NetworkMachine,
        /// so status text goes to the row itself. Save is disabled for the duration and re-enabled
        /// only on success.
        /// </summary>
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                if (btn.DataContext is NetworkMachine)
                {
                    NetworkMachine machine = (NetworkMachine)btn.DataContext;
                    if(machine != null)
                    {
                        machine.TestResultMessage = Utils.GetResourceString("Machine_Testing");
                        machine.IsTestResultMessageActive = true;
                        machine.IsSaveMachineButtonActive = false;

                        // The busy cursor is set before the await and cleared after it returns.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
                        var valid = await this.IsValid(machine.Name);


                        System.Windows.Input.Mouse.OverrideCursor = null;

                        if (valid)
                        {
                            machine.TestResultMessage = Utils.GetResourceString("Machine_Test_Succeeded");
                            machine.IsSaveMachineButtonActive = true;
                        }
                        else
                        {
                            machine.TestResultMessage = Utils.GetResourceString("Machine_Test_Failed");
                            machine.IsSaveMachineButtonActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves one listed machine. SelectedMachine is set first because
        /// SaveSelectedMachineLocation reads the name from it.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                if (btn.DataContext is NetworkMachine)
                {
                    NetworkMachine machine = (NetworkMachine)btn.DataContext;
                    if (machine != null)
                    {
                        _viewModel.SelectedMachine = machine;
                        SaveSelectedMachineLocation();

                        //Redraw the Machines list
                        _viewModel.RaisePropertyChanged("Machines");
                    }
                }
            }
        }

        /// <summary>
        /// Both find buttons call the same loader. The loader picks workgroup or domain from the
        /// radio buttons, not from which button was clicked.
        /// </summary>
        private async void FindWorkgroupMachinesButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the retrieval message while the search runs; it is cleared once the search
            // returns.
            _viewModel.Message = Utils.GetResourceString("Machine_Retrieve");

            await this.LoadNetworkMachinesAsync();

            _viewModel.Message = "";
        }

        private async void FindDomainMachinesButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Message = Utils.GetResourceString("Machine_Retrieve");

            await this.LoadNetworkMachinesAsync();

            _viewModel.Message = "";
        }

        /// <summary>
        /// Keeps the view model's search flag and the button's enabled state equal. Both are true
        /// only for non-empty text.
        /// </summary>
        private void WorkgroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.WorkgroupName.Text.Length > 0)
            {
                _viewModel.RunWorkgroupSearchEnabled = true;
                FindWorkgroupMachinesButton.IsEnabled = true;
            }
            else
            {
                _viewModel.RunWorkgroupSearchEnabled = false;
                FindWorkgroupMachinesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables the domain find button only while the domain box has text.
        /// </summary>
        private void DomainName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.DomainName.Text.Length > 0)
            {
                FindDomainMachinesButton.IsEnabled = true;
            }
            else
            {
                FindDomainMachinesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors DomainRadioButton_Checked for the workgroup side.
        /// </summary>
        private void WorkgroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (WorkgroupRadioButton.IsChecked == true)
            {
                WorkgroupName.IsEnabled = true;

                if (WorkgroupName.Text.Length > 0)
                {
                    FindWorkgroupMachinesButton.IsEnabled = true;
                }
                else
                {
                    FindWorkgroupMachinesButton.IsEnabled = false;
                }

                DomainName.IsEnabled = false;
                FindDomainMachinesButton.IsEnabled = false;
            }
            else
            {
                WorkgroupName.IsEnabled = false;
                FindWorkgroupMachinesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the list, then looks up machines for whichever mode is checked with a non-empty
        /// name. If neither applies, the list stays empty and the label reports zero machines. The
        /// finally block always shows the count label and resets the cursor.
        /// </summary>
        private async Task LoadNetworkMachinesAsync()
        {
            List<String> networkMachines = new List<String>();
            string networkName = string.Empty;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;

                this.NetworkMachinesLabel.Visibility = System.Windows.Visibility.Collapsed;
                this._viewModel.NetworkMachines.Clear();

                if (this.WorkgroupRadioButton.IsChecked == true && this.WorkgroupName.Text.Length > 0)
                {
                    networkName = this.WorkgroupName.Text;
                    // The find button is disabled for the length of the lookup, so a second click
                    // cannot start an overlapping search.
                    FindWorkgroupMachinesButton.IsEnabled = false;
                    networkMachines = await GetNetworkMachines(NetworkType.Workgroup, this.WorkgroupName.Text);
                    FindWorkgroupMachinesButton.IsEnabled = true;
                }
                else if (this.DomainRadioButton.IsChecked == true && this.DomainName.Text.Length > 0)
                {
                    networkName = this.DomainName.Text;
                    FindDomainMachinesButton.IsEnabled = false;
                    networkMachines = await GetNetworkMachines(NetworkType.Domain, this.DomainName.Text);
                    FindDomainMachinesButton.IsEnabled = true;
                }

                // Each name becomes a NetworkMachine carrying the view model's language, with its
                // test button active.
                foreach (var machine in networkMachines)
                {
                    var nmachine = new NetworkMachine();
                    nmachine.Name = machine;
                    nmachine.eLanguage = _viewModel.eLanguage;
                    nmachine.IsTestConnectionButtonActive = true;
                    this._viewModel.NetworkMachines.Add(nmachine);
                }
            }
            finally
            {
                this.NetworkMachinesLabel.Visibility = System.Windows.Visibility.Visible;
                // The resource format string receives the machine count as its first argument and
                // the network name as its second.
                this.NetworkMachinesLabel.Text = string.Format(obdaLor.Model.Common.Utils.GetResourceString("Machine_Found"), networkMachines.Count, networkName);

                _viewModel.IsNetworkMachinesVisible = true;

                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sorts the names in place with the default string comparison. For example, "PC10" sorts
        /// before "PC2" because the characters are compared one by one.
        /// </summary>
        private async Task<List<string>> GetNetworkMachines(NetworkType eNetworkType, string networkName)
        {
            List<String> networkMachines = new List<String>();

            if (eNetworkType == NetworkType.Workgroup)
            {
                networkMachines = await NetworkBrowser.WorkgroupMachinesAsync(networkName);
            }
            else if (eNetworkType == NetworkType.Domain)
            {
                networkMachines = await NetworkBrowser.DomainMachinesAsync(networkName);
            }

            networkMachines.Sort();

            return networkMachines;
        }

        /// <summary>
        /// Any edit hides Add, so a changed name has to pass a test again before it can be added.
        /// Test is shown only for non-empty text.
        /// </summary>
        private void MachineName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.AddButton.Visibility = System.Windows.Visibility.Collapsed;

            if (this.MachineName.Text.Length > 0)
            {
                this.TestButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.TestButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void NetworkMachines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the box text as typed, with no trimming, domain suffix or upper-casing.
        /// </summary>
        private async void TestButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedMachine = new NetworkMachine() { Name = MachineName.Text };

            await TestSelectedMachine();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSelectedMachineLocation();
            this.Close();
        }


        /// <summary>
        /// Cleans the typed name and qualifies it with the domain before testing. For example,
        /// "pc1\r\n" becomes "pc1 \n" after the replace, then "pc1" after Trim. On domain "dom1" it
        /// becomes "pc1.dom1", then "PC1.DOM1". The Contains check is case-sensitive, so a name
        /// already ending in "DOM1" would still get ".dom1" appended.
        /// </summary>
        private async Task<bool> TestSelectedMachineOnDomain()
        {
            try
            {
                string machineName = this.MachineName.Text;

                // Strip out line breaks, returns
                machineName = machineName.Replace('\r', ' ').Trim();

                //Abandon if text is empty
                if (string.IsNullOrEmpty(machineName))
                    return false;

                // IF the name doesn't already include the domain 
                // and
                // we're running on the domain 
                // (and presumably find this machine via the (Get)NetworkMachines() call)
                // THEN append the domain to be sure "TestSelectedMachine()" can find it again. 
                if (NetworkBrowser.IsDomainMember())
                {
                    var domainName = NetworkBrowser.DomainName();

                    if (!machineName.Contains(domainName))
                    {
                        machineName += ".";
                        machineName += domainName;
                    }
                }

                // Store the activated machine name, forcing upper-case
                _viewModel.SelectedMachine = new NetworkMachine() { Name = machineName.ToUpper() };

                return await TestSelectedMachine();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Tests SelectedMachine.Name with the whole window disabled, and shows the result in
        /// SearchMessage. Any exception gives false. The finally block clears the message, shows
        /// Add only if connected, restores Test when the box has text, and re-enables the window.
        /// </summary>
        private async Task<bool> TestSelectedMachine()
        {
            bool connected = false;

            //Disable the main UI
            this.IsEnabled = false;

            //Hide the test and add buttons
            TestButton.Visibility = System.Windows.Visibility.Collapsed;
            AddButton.Visibility = System.Windows.Visibility.Collapsed;

            //Show a progress message
            this.SearchMessage.Text = obdaLor.Model.Common.Utils.GetResourceString("Machine_Testing") + "...";

            try
            {
                //Test the connection
                connected = await this.IsValid(_viewModel.SelectedMachine.Name);

                if (connected)
                {
                    //Show success message
                    this.SearchMessage.Text = obdaLor.Model.Common.Utils.GetResourceString("Machine_Test_Succeeded");
                    // Holds the result on screen for one second before the finally block clears
                    // it.
                    await System.Threading.Tasks.TaskEx.Delay(1000);
                }
                else
                {
                    //Show failure message
                    this.SearchMessage.Text = obdaLor.Model.Common.Utils.GetResourceString("Machine_Test_Failed");
                    await System.Threading.Tasks.TaskEx.Delay(1000);
                }

                return connected;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                //Do cleanup regardless of exception/no exception
                this.SearchMessage.Text = "";

                // connected is still false when an exception was thrown, so Add stays hidden in
                // that case.
                this.AddButton.Visibility = connected ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                //Restore the test button
                if (!String.IsNullOrEmpty(MachineName.Text))
                    this.TestButton.Visibility = System.Windows.Visibility.Visible;

                //Enable the controls once again
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Because this method is async void, callers continue without waiting for it; it closes
        /// the window itself once the settings are written. A new connection entry is added only
        /// when the collection's Contains reports no match.
        /// </summary>
        private async void SaveSelectedMachineLocation()
        {
            var connectionName = _viewModel.SelectedMachine.Name;

            var connections = Pricebooks.Default.ConnectionMachines;

            if (connections == null)
            {
                // A new collection is stored in the settings only if the entry is actually added
                // to it.
                connections = new ConnectionMachineCollection();
            }

            var newConnection = new ConnectionMachineCollectionItem();
            newConnection.MachineName = connectionName;

            if (!connections.Contains(newConnection))
            {
                connections.Add(newConnection);
                Pricebooks.Default.ConnectionMachines = connections;
            }

            // Queries the machine again. On any failure this returns an empty set, so only the
            // connection entry is saved.
            var newDataCoreSources = await GetMachineHostedDataCoreSourcesAsync(connectionName);
            foreach (var dataCoreSource in newDataCoreSources)
            {
                // Only sources not already present are merged, so saving the same machine twice
                // adds nothing new.
                if (!_existingDataCoreSources.Contains(dataCoreSource))
                {
                    _existingDataCoreSources.Add(dataCoreSource);
                }
            }

            // The merged set, old and new sources together, replaces the stored string before Save
            // persists it.
            Pricebooks.Default.DiscoveredDataCoreSources = _existingDataCoreSources.Serialize();
            Pricebooks.Default.Save();

            this.Close();
        }

        /// <summary>
        /// Pings the machine's document service; a null exception means success. On failure, the
        /// messages of the exception and its inner exceptions are collected and shown in one error
        /// box. After a successful ping, the hosted sources are also fetched. The method returns
        /// true whether or not any sources come back.
        /// </summary>
        private async Task<bool> IsValid(string machineName)
        {
            bool valid = true;
            var exception = await PingMachineServicesAsync(machineName);

            if (exception != null)
            {
                valid = false;

                string message = "";
                List<string> exceptionMessage = new List<string>();
                obdaLor.Model.Common.Utils.ExpandExceptionMsg(ref exceptionMessage, exception);
                foreach (string msgline in exceptionMessage)
                {
                    // This is a substring check on the text built so far, so a line that already
                    // appears in it is skipped. For example, an inner message that repeats the
                    // outer one is shown once.
                    if (!message.Contains(msgline))
                    {
                        message += msgline + Environment.NewLine;
                    }
                }

                System.Windows.MessageBox.Show(message, this.Title, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }

            if (valid)
            {
                var dataCoreSources = await GetMachineHostedDataCoreSourcesAsync(machineName);
                if (dataCoreSources.Count > 0)
                {
                    return true;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the TCP ping on a worker thread and returns any exception instead of throwing it,
        /// so IsValid can report the failure.
        /// </summary>
        private async Task<Exception> PingMachineServicesAsync(string machineName)
        {
            return await TaskEx.Run(() =>
            {
                try
                {
                    IDocumentServicesContract documentServiceChannel = HostServiceFactory.TcpDocumentServiceClient(machineName, welderiaEndpoint.WindowsServiceDocumentServicesPort);
                    documentServiceChannel.PingHost();
                    return null;
                }
                catch (Exception exc)
                {
                    return exc;
                }
            });
        }

        /// <summary>
        /// Asks the machine for its subscriptions and builds one DataCoreSource per subscription,
        /// tagged with the given machine name. Any failure, including a connection failure, yields
        /// an empty collection.
        /// </summary>
        private async Task<DataCoreSources> GetMachineHostedDataCoreSourcesAsync(string machineName)
        {
            return await TaskEx.Run(() =>
            {
                try
                {
                    IDocumentServicesContract documentServiceChannel = HostServiceFactory.TcpDocumentServiceClient(machineName, welderiaEndpoint.WindowsServiceDocumentServicesPort);
                    var subscriptions = documentServiceChannel.Subscriptions();

                    DataCoreSources dataCoreSources = new DataCoreSources();
                    foreach (SubscriptionContract subscription in subscriptions)
                    {
                        // china editions
                        Language eLanguage = Enums.Language.English;
                        // China-region subscriptions get Chinese; every other region gets English.
                        if (subscription.eRegion == PriceRegion.China)
                        {
                            eLanguage = Enums.Language.Chinese;
                        }

                        // RootPath is built from the drive letter, so drive "D" gives
                        // "D:\welderia".
                        DataCoreSource dataCoreSource = new DataCoreSource()
                        {
                            DeviceID = subscription.ServiceOrder.sMachineID,
                            DriveLetter = subscription.DriveLetter,
                            RootPath = subscription.DriveLetter + ":\\welderia",
                            OrderNum = subscription.OrderNumber,
                            MachineName = machineName,
                            eService = subscription.eService,
                            ePriceRegion = subscription.eRegion,
                            eLanguage = eLanguage
                        };

                        dataCoreSources.Add(dataCoreSource);
                    }
                    return dataCoreSources;
                }
                catch
                {
                    return new DataCoreSources();
                }
            });
        }

        /// <summary>
        /// Compares each stored name with the upper-cased argument, so a stored name matches only
        /// if it is upper-case. For example, "pc1" matches a stored "PC1", but a stored "pc1" never
        /// matches.
        /// </summary>
        private bool MachineExistInDataCoreSources(string machineName)
        {
            foreach (var source in _existingDataCoreSources)
            {
                if (source.MachineName == machineName.ToUpper())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the saved settings fresh rather than _existingDataCoreSources, so sources merged
        /// in memory but not yet saved are not seen.
        /// </summary>
        private bool DataCoreSourceExists(DataCoreSource dataCoreSource)
        {
            DataCoreSources existing = new obdaLor.Model.HostService.DataCoreSources(Pricebooks.Default.DiscoveredDataCoreSources);

            return existing.Contains(dataCoreSource);
        }
    }
}
