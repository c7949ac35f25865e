/*
 * Runs the main window's startup. The window is locked with a wait cursor while the ribbon is set
 * up, and then each service is brought up in its own try block, so a failing step only raises a
 * notification and later steps still run. Without remote file access, local data cores are
 * discovered and initialized, the host services start, a TCP notification subscription opens, and
 * the cores open. Saved connection machines then come back from Pricebooks.Default, and the saved
 * or only machine is connected with its saved subscription reopened.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using obdaLor;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using alveTra.Settings;
using alveTra.ViewModels.Collections;

namespace alveTra
{
  public partial class MainWindow : INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
  {
    /// <summary>
    /// Being async void, this handler keeps its own outer try/finally, which restores the cursor
    /// and IsEnabled whichever step fails.
    /// </summary>
    private async void MainWindowStartup(object sender, RoutedEventArgs e)
    {
      try
      {
        Title = DeploymentManager.AssemblyDescription;
        
        // The wait cursor and disabled window block user input across every await below, until the
        // finally block releases them.
        Mouse.OverrideCursor = Cursors.Wait;
        IsEnabled = false;

        // force databindings for settings to initialize
        ViewModel.RaisePropertyChanged("eLanguage");

        RibbonViewModel.IsVisible        = true;
        RibbonViewModel.TabIndex         = 0;

        HomeTabViewModel.IsVisible       = true;
        HomeTabProgramViewModel.IsVisible = true;
        // The alerts button starts collapsed, and its handler is attached before any service step
        // can add alerts.
        AlertsRibbonButton.Visibility = Visibility.Collapsed;
        HomeTabProgramViewModel.Alerts.CollectionChanged += OnAlertsCollectionChanged;

        // Every home tab except the program tab starts hidden; the source tab is shown again once
        // the machine list is ready.
        HomeTabSourceViewModel.IsVisible = false;
        HomeTabPricebookViewModel.IsVisible = false;
        HomeTabToolsViewModel.IsVisible = false;
        HomeTabSearchViewModel.IsVisible = false;
        HomeTabPageSelectorViewModel.IsVisible = false;
        HomeTabViewViewModel.IsVisible = false;
        HomeTabZoomViewModel.IsVisible = false;
        ArchiveContainerViewModel.IsVisible = false;

        try
        {
          // StartupFlash runs on a worker thread, and any exception from it is ignored so that
          // startup goes on.
          await TaskEx.Run(new Action(StartupFlash));
        }
        catch (Exception)
        {

        }

        // Starts at false, so if the running check throws, the local branch below still runs.
        bool useRemoteFileAccess = false;
        try
        {
          useRemoteFileAccess = Helpers.IstelroLorRunning;
        }
        catch (Exception exception)
        {
          ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
        }
        
        // Order matters here: cores are initialized before the host starts, and the load handler
        // is attached before cores open, so no load event is missed.
        if (false == useRemoteFileAccess)
        {
          try
          {
            ShowNotification(Utils.GetResourceString(Resx.resImportingCoreDatabases));

            await InitLocalDocumentServicesHostAsync();
            await StartHostServicesAsync();
          }
          catch (Exception exception)
          {
            ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
          }

          // establish network communication
          try
          {
            // Passing this window as the InstanceContext makes it the receiver of the subscriber
            // contract's callbacks, addressed to the local computer's full name.
            _serviceNotificationsSelf = new TcpNotificationClient(new InstanceContext(this), Helpers.NetworkBrowser.FullComputerName());
            _serviceNotificationsSelf.Open();
            _serviceNotificationsSelf.Subscribe();
          }
          catch (Exception exception)
          {
            ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
          }

          // link local data core events
          try
          {
            InitLocalDataCoreEventHandlers();
            // A core is loaded on a service thread, often before any endpoint is connected: the
            // handler writes the order through the active endpoint, so it runs on the window's
            // thread once that endpoint lists the order.
            DocumentServices.OnDataCoreLoaded += e => Dispatcher.BeginInvoke((Action)(() =>
            {
              var endpoint = HomeTabSourceViewModel.ActiveEndpoint;
              if (endpoint != null && endpoint.InstalledSubscriptions.FindSubscription(e.eService, e.ePriceRegion) != null)
                OnDataCoreLoaded(this, e);
            }));
          }
          catch (Exception exception)
          {
            ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
          }

          // open local data cores
          try
          {
            await OpenLocalDataCoresAsync();
          }
          catch (Exception exception)
          {
            ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
          }

        }

        // Saved machines are reused but marked disconnected, because no connection exists yet;
        // with none saved, an empty list and an empty Machine are written back to settings.
        if(Pricebooks.Default.ConnectionMachines != null && Pricebooks.Default.ConnectionMachines.Count > 0)
        {
          HomeTabSourceViewModel.Machines = Pricebooks.Default.ConnectionMachines;
          foreach (ConnectionMachineCollectionItem machine in HomeTabSourceViewModel.Machines)
            machine.IsConnected = false;
        }
        else
        {
          Pricebooks.Default.ConnectionMachines = new ConnectionMachineCollection();
          Pricebooks.Default.Machine = string.Empty;
          Pricebooks.Default.Save();
        }

        Ribbon.SelectedIndex = 0;

        // Adds the local computer when the list is still empty.
        if (HomeTabSourceViewModel.Machines.Count == 0)
        {
          HomeTabSourceViewModel.Machines.Add(new ConnectionMachineCollectionItem{ MachineName = Helpers.NetworkBrowser.FullComputerName() });
        }

        HomeTabSourceViewModel.IsLocationsButtonVisible = true;
        HomeTabSourceViewModel.IsVisible = true;

        try
        {
          ShowNotification(Utils.GetResourceString(Resx.resfeCreatingWorkspace));

          // A saved machine wins; otherwise exactly one listed machine is used. With two machines
          // listed and none saved, no endpoint is connected at startup.
          string initialMachine = Pricebooks.Default.Machine;
          
          if (false == string.IsNullOrEmpty(initialMachine))
          {
            if (false == HomeTabSourceViewModel.Machines.Contains(new ConnectionMachineCollectionItem(initialMachine)))
              HomeTabSourceViewModel.Machines.Add(new ConnectionMachineCollectionItem(initialMachine));

            await OnEndpointChanged(new ConnectionMachineCollectionItem {MachineName = initialMachine, IsConnected = true});

            // The subscription is reopened only when both service and region are set and the
            // now-active endpoint lists it as installed.
            if (Pricebooks.Default.Service != Service.none && Pricebooks.Default.Region != PriceRegion.none)
            {
              welderiaSubscription installedSubscription = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscription(Pricebooks.Default.Service, Pricebooks.Default.Region);

              if (installedSubscription != null)
                OpenSubscription(installedSubscription);
            }
          }
          else
          {
            // if only one machine configured, use that...
            if (HomeTabSourceViewModel.Machines.Count == 1)
            {
              if (false == string.IsNullOrEmpty(HomeTabSourceViewModel.Machines[0].MachineName))
              {
                await OnEndpointChanged(new ConnectionMachineCollectionItem {MachineName = HomeTabSourceViewModel.Machines[0].MachineName, IsConnected = true});

                if (Pricebooks.Default.Service != Service.none && Pricebooks.Default.Region != PriceRegion.none)
                {
                  welderiaSubscription installedSubscription = HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscription(Pricebooks.Default.Service, Pricebooks.Default.Region);

                  if (installedSubscription != null)
                    OpenSubscription(installedSubscription);
                }
              }
            }
          }
        }
        catch (Exception exception)
        {
          ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
        }

        // The web update check runs only when the application was not installed through ClickOnce;
        // its result arrives through OnUpdateAvailable rather than being awaited.
        if(false == ApplicationDeployment.IsNetworkDeployed)
        {
          // check with the web server
          var updater = new DeploymentManager(ManifestUriString, "http://www.vendor.example");
          updater.OnUpdateAvailable += OnwelderiaReaderUpdateAvailable;
          updater.UpdateCheckAsync();
        }
      }
      catch (Exception exception)
      {
        ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
      }
      finally
      {
        Mouse.OverrideCursor = null;
        IsEnabled = true;
        // Refreshes bindings on Machines, which may have been replaced or extended above.
        HomeTabSourceViewModel.RaisePropertyChanged("Machines");

        // Opens the alerts drop-down when startup produced any alerts.
        if (AlertsItemsControl.Items.Count > 0)
          AlertsRibbonButton.IsDropDownOpen = true;
      }
    }

    /// <summary>
    /// Starts the document-services host and then the callback host on a worker thread, returning
    /// true only when both start; every exception becomes false.
    /// </summary>
    private async Task<bool> StartHostServicesAsync()
    {
      return await TaskEx.Run(() =>
        {
          var success = true;

          try
          {
            success = HostServiceFactory.StartHost();
          }
          catch (Exception exception)
          {
            success = false;

            var fault = exception.InnerException as AddressAlreadyInUseException;

            if(fault != null)
            {
              return false; // nothing we can do...
            }
            else
            {
              return false; // other faults...
            }
          }

          if(success)
          {
            try
            {
              HostServiceCallbackFactory.StartHost();
              // The Faulted handler is attached only after both hosts have started.
              HostServiceFactory.Host.Faulted += OnDocumentServicesHostFaulted;
              return true;
            }
            catch
            {
              // the host was unable to open
              return false;
            }
          }
          else
            return false;
        }
      );
    }

    /// <summary>
    /// Marks the command handled so routing stops, then advances the page navigator.
    /// </summary>
    private async void OnRibbonPageChangeExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      await HomeTabPageSelectorViewModel.PageNavigator.SkipNextPageViewAsync();
    }

    /// <summary>
    /// Same as the forward command, but moves the navigator back one page.
    /// </summary>
    private async void OnRibbonPageBackExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      await HomeTabPageSelectorViewModel.PageNavigator.SkipPreviousPageViewAsync();
    }

    /// <summary>
    /// Copies the event data into a DataCoreSource; the current service order is written only for a
    /// positive OrderNum, so an OrderNum of 0 only shows the notification.
    /// </summary>
    private async void OnDataCoreLoaded(object sender, DocumentServices.DataCoreLoadedEventArgs e)
    {
      DataCoreSource dataCoreSource = new DataCoreSource
      {
        DeviceID = e.MachineID,
        DriveLetter = e.DriveLetter,
        eLanguage = e.eLanguage,
        ePriceRegion = e.ePriceRegion,
        eService = e.eService,
        MachineName = e.MachineName,
        OrderNum = e.OrderNum,
        RootPath = e.RootPath
      };

      if (dataCoreSource.OrderNum > 0)
        await WriteCurrentServiceOrderToDataCoreAsync(dataCoreSource.eService, dataCoreSource.ePriceRegion, dataCoreSource.DeviceID);

      ShowNotification(Utils.GetResourceString(Resx.resDataCoreLoaded), dataCoreSource.eService, dataCoreSource.ePriceRegion);
    }

    /// <summary>
    /// Discovers data-core sources and initializes them off the UI thread. The initialized set is
    /// saved to settings and added to the source view model after the await. Errors are rethrown to
    /// the caller.
    /// </summary>
    public async Task<bool> InitLocalDocumentServicesHostAsync()
    {
      try
      {
        DataCoreSources dataCoreSources = await DiscoveredDataCoreSourcesAsync();

        await TaskEx.Run(() =>
        {
          // The variable is replaced by InitDataCores' result, so what gets saved and listed below
          // is the initialized set, not the discovered one.
          dataCoreSources = DocumentDataCores.InitDataCores(dataCoreSources.Serialize());
        });

        Pricebooks.Default.DiscoveredDataCoreSources = dataCoreSources.Serialize();
        Pricebooks.Default.Save();

        foreach (DataCoreSource dataCoreSource in dataCoreSources)
          HomeTabSourceViewModel.DataCoreSources.Add(dataCoreSource);

        return true;
      }
      catch (Exception exception)
      {
        throw exception;
      }
    }
  }
}
