/*
 * Lets the user pick a drive on a host machine and install a purchased service order there, then
 * follows the host's progress through callbacks on a duplex notification channel. After the window
 * renders, it opens and subscribes a TcpNotificationClient with itself as the callback instance,
 * then loads the host's drives. The Install button starts registration on a worker thread.
 * MachineIDRegistered, DataCoreInstalled, CheckedPriceUpdateAvailable, PriceUpdateProgress and
 * then PriceUpdateCompleted or PriceUpdateAborted move ViewModel.State along and update the ribbon
 * group's purchased and installed lists. Each order-specific callback first ignores notifications
 * whose order number differs from ViewModel.Order.iNumber, and the window closes itself on failure
 * or after completion.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using obdaLor.Model.Common;
using obdaLor.Model.DataAccess;
using obdaLor.Model.HostService;
using obdaLor.Models;
using obdaLor.ViewModels;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;
using alveTra.Settings;
using alveTra.ViewModels;

#endregion


namespace alveTra.Views
{
  /// <summary>
  /// Interaction logic for InstallWindow.xaml
  /// </summary>
  public partial class InstallWindow: IDocumentServicesNotificationsSubscriberContract
  {
    #region Fields (2) 

    /// <summary>
    /// Created when content is first rendered, not in the constructor; the Closing handler
    /// unsubscribes through it.
    /// </summary>
    public TcpNotificationClient ServiceNotificationsClient;

    private readonly object _criticalLock = new object();

    #endregion Fields 

    #region Constructors (1) 

    public InstallWindow()
    {
      InitializeComponent();

      Title = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_TITLE");
      // The cast requires the XAML to set DataContext to an InstallWindowViewModel, and it throws
      // otherwise. The progress bar then starts hidden at 0 of 100.
      ViewModel = (InstallWindowViewModel) DataContext;
      ViewModel.Message = string.Empty;
      ViewModel.ProgressBarVisibility = Visibility.Hidden;
      ViewModel.ProgressBarValue = 0;
      ViewModel.ProgressBarMaximum = 100;

      // Opening the channel and loading drives wait for ContentRendered, so the window is drawn
      // before any host call is made.
      ContentRendered+= InstallWindow_ContentRendered;
      Closing+= InstallWindow_Closing;
    }

    /// <summary>
    /// Passing InstanceContext(this) routes host callbacks to this window's contract methods.
    /// Subscribe follows Open on the same client. ViewModel.Machine must already be set, because
    /// MachineName is read here. The saved license is restored before the drives are loaded.
    /// </summary>
    private async void InstallWindow_ContentRendered(object sender,
      EventArgs e)
    {
      ServiceNotificationsClient= new TcpNotificationClient(new InstanceContext(this),
        ViewModel.Machine.MachineName);
      ServiceNotificationsClient.Open();
      ServiceNotificationsClient.Subscribe();

      ViewModel.License = General.Default.License;
      await LoadDrives();
    }

    /// <summary>
    /// Closing is never cancelled. Only when State is InitializingContent, which
    /// PriceUpdateProgress sets, does closing also ask the host to cancel the running price update
    /// through Quit.
    /// </summary>
    private void InstallWindow_Closing(object sender,
      System.ComponentModel.CancelEventArgs e)
    {
      ServiceNotificationsClient.Unsubscribe();

      if (ViewModel.State == InstallWindowViewModel.InstallationState.InitializingContent)
        Quit();
    }
    #endregion Constructors 

    #region Properties (2) 

    public InstallWindowViewModel ViewModel { get; set; }

    /// <summary>
    /// Set by the caller. MachineIDRegistered and DataCoreInstalled skip their list updates when it
    /// is null, but CheckedPriceUpdateAvailable and the later update callbacks read it without a
    /// check, so it is expected to be set before an install starts.
    /// </summary>
    public SourceRibbonGroupViewModel SourceRibbonGroupViewModel { get; set; }

    #endregion Properties 

    #region Methods (27) 

      // Private Methods (22) 

    private async Task<bool> LoadDrives()
    {
      // LoadDrives returns true only when the host reports its drives. With no machine it returns
      // false and changes nothing on screen.
      if (ViewModel.Machine == null)
        return false;
        
      // The cursor is saved so the finally block can restore it on every exit path.
      Cursor currentCursor= Drives.Cursor;
      // The drive border and Install button stay hidden while drives are fetched. The border
      // reappears only on success, and the button reappears through Drives_SelectionChanged.
      DrivesBorder.Visibility = Visibility.Hidden;
      InstallButton.Visibility = Visibility.Hidden;

      try
      {
        Drives.Cursor = Cursors.AppStarting;
        DriveLabel.Text= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_LOCAL_DRIVES_LABEL");
        // GetLocalDrives reports only success. The drive list itself is then read from
        // ServiceHostedLocalDrives.
        var result=await ViewModel.Machine.GetLocalDrives();
        if (result)
        {
          ViewModel.Drives = ViewModel.Machine.ServiceHostedLocalDrives;

          // Each drive is checked locally. A drive whose description carries an error produces its
          // own message box, but the drive remains in the list.
          foreach (var driveInfo in ViewModel.Drives)
          {
            DriveMetrics.DriveDescription description=DriveMetrics.GetDriveDescription(driveInfo.Name);
            if (description.Error != null)
            {
              string msg=string.Empty;
              msg += description.Error.ExpandExceptionToParagraphString();
              MessageBox.Show(msg, obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_TITLE"), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
          }

          DriveLabel.Text= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_LOCAL_DRIVES_COMPLETED_LABEL");
          DrivesBorder.Visibility= Visibility.Visible;
          return true;
        }
        DriveLabel.Text= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_LOCAL_DRIVES_COMPLETED_UNABLE_LABEL");
        return false; 
      }
      catch (Exception ex)
      {
        // On an exception the label shows the failure text followed by the exception message on a
        // new line.
        DriveLabel.Text= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_LOCAL_DRIVES_COMPLETED_UNABLE_LABEL") + Environment.NewLine + ex.Message;
        return false;
      }
      finally
      {
        Drives.Cursor= currentCursor;

        // Selecting the first item raises SelectionChanged, which shows the Install button. This
        // also runs after a failed load if items from an earlier load remain bound.
        if (Drives.Items.Count > 0)
          Drives.SelectedIndex= 0;
      }
    }

    /// <summary>
    /// Asks the host to cancel the price update for this order. It does not close the window.
    /// </summary>
    private void Quit()
    {
      ViewModel.Machine.CancelPriceUpdate(ViewModel.Order.iNumber);
    }

    private async void InstallButton_Click(object sender,
      RoutedEventArgs e)
    {
      // With no selected drive the click does nothing.
      if (Drives.SelectedItem != null)
        ViewModel.SelectedInstallationDrive= (DriveInfoContract) Drives.SelectedItem;
      else
        return;

      // The install folder sits at the root of the chosen drive. For example, a drive Name of
      // "D:\" gives "D:\welderia".
      string installRootPath = ViewModel.SelectedInstallationDrive.Name + "welderia";
      // The license typed by the user is saved to settings and copied to DocumentDataCores before
      // the install request, so a later session and the data-core lookups use the same value.
      int orderNumber = ViewModel.Order.iNumber;
      string machineNumber = ViewModel.Machine.MachineName;
      // The drive's serial number is what gets passed as the machineID argument of
      // InstallOrderAsync.
      string licenseKeyDriveSN = ViewModel.SelectedInstallationDrive.SerialNumber;
      ViewModel.License = LicenseNumber.Text;
      General.Default.License = ViewModel.License;
      General.Default.Save();
      DocumentDataCores.License = ViewModel.License;

      await InstallOrderAsync(installRootPath, orderNumber, machineNumber, licenseKeyDriveSN, ViewModel.License); 
    }

    /// <summary>
    /// Hides the selection controls, sets the Registering state, then runs InstallOrder on a
    /// thread-pool task so the UI thread stays free. Whatever InstallOrder returns is discarded;
    /// the window moves on only through the notification callbacks below.
    /// </summary>
    private async Task InstallOrderAsync(string rootPath,
      int orderNum,
      string fromMachine,
      string machineID,
      string license)
    {
      #region Implementation (4) 

      Cursor = Cursors.AppStarting;
      InstallButton.Visibility = Visibility.Hidden;
      DriveLabel.Visibility = Visibility.Hidden;
      Drives.Visibility = Visibility.Hidden;
      InstallButton.Visibility = Visibility.Hidden;

      ViewModel.State = InstallWindowViewModel.InstallationState.Registering;
      ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTERING_INSTALLATION_WAIT_MSG");

      await TaskEx.Run(() => ViewModel.Machine.InstallOrder(rootPath, orderNum,
        fromMachine, machineID, license));

      #endregion Implementation  
    }

    /// <summary>
    /// The Quit button only requests cancellation; the window stays open until a callback or the
    /// user closes it.
    /// </summary>
    private void QuitButtonClick(object sender,
      RoutedEventArgs e)
    {
      Quit();
    }

    /// <summary>
    /// A cleared selection hides the Install button. An item that is not a DriveInfoContract leaves
    /// both the view model and the button unchanged.
    /// </summary>
    private void Drives_SelectionChanged(object sender,
      SelectionChangedEventArgs e)
    {
      if (Drives.SelectedItem == null)
      {
        ViewModel.SelectedInstallationDrive = null;
        InstallButton.Visibility= Visibility.Hidden;
        return;
      }

      if (Drives.SelectedItem as DriveInfoContract != null)
      {
        var driveInfo = (DriveInfoContract) Drives.SelectedItem;
        ViewModel.SelectedInstallationDrive= driveInfo;
        InstallButton.Visibility= Visibility.Visible;
      }
    }

      // Implementation of IDocumentServicesNotificationsSubscriberContract (2) 

    public void ConnectionPing(string machineName,
      DateTime time)
    {
    }

    /// <summary>
    /// Convert.ToInt32 gives 0 for a null order number and throws for non-numeric text. There are
    /// three outcomes: an error shows the expanded exception and resets to Empty; success removes
    /// the order from the purchased list; a false result without an error shows a generic message
    /// and also resets to Empty.
    /// </summary>
    public void MachineIDRegistered(string machineName,
      string orderNumber,
      string machineID,
      bool result,
      Exception error)
    {
      int order = Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order) 
        return;

      if(error != null)
      {
        List<string> messages= new List<string>();
        obdaLor.Model.Common.Utils.ExpandExceptionMsg(ref messages, error);
        string msg= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTER_ERROR_MSG")+Environment.NewLine;
        // Each message line is appended after the header with its own newline. For example, the
        // lines "A" and "B" give header, newline, "A", newline, "B", newline.
        msg= messages.Aggregate(msg,
          (current, errorLine) => current + (errorLine + Environment.NewLine));
        MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTER_ERROR_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.Empty;
        Cursor = Cursors.Arrow;        
      }
      else if (result)
      {
        if (SourceRibbonGroupViewModel == null)
          return;

        // IndexOf finds the entry only if PurchasedOrdersCollectionItem equality compares the
        // orders' numbers, since this is a new instance. Without a match the state stays
        // Registering.
        var lookupItem= new PurchasedOrdersCollectionItem(){Order=new ServiceOrder(){iNumber=order}};
        var idx= SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.IndexOf(lookupItem);
        if (idx == -1)
          return;

        SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.RemoveAt(idx);
        // Raised explicitly after RemoveAt so bindings on the purchased list are told it changed.
        SourceRibbonGroupViewModel.ActiveEndpoint.RaisePropertyChanged("PurchasedServiceOrders");
        // The purchased-orders button is hidden once the last purchased order is gone.
        if (SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.Count == 0)
          SourceRibbonGroupViewModel.IsPurchasedButtonVisible = false;

        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTERED_CREATING_DATABASE_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.DatabaseCreation;
      }
      else
      {
        MessageBox.Show(obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTER_ERROR_MSG"),
          Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTER_ERROR_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.Empty;
        Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Runs when the host finishes creating the order's data core. A failure shows the expanded
    /// exception, or a generic message when there is none, and closes the window. Success finds the
    /// new data core, adds it to the active endpoint and starts the update check.
    /// </summary>
    public async void DataCoreInstalled(string machineName,
      string rootPath,
      string orderNumber,
      bool result,
      Exception error)
    {
      int order = Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order)
        return;

      if(!result)
      {
        if (error != null)
        {
          var messages= new List<string>();
          obdaLor.Model.Common.Utils.ExpandExceptionMsg(ref messages, error);

          string msg=
            obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_ERR_INSTALLATION_MSG")+
            Environment.NewLine;
          msg= messages.Aggregate(msg,
            (current, errorLine) => current + (errorLine + Environment.NewLine));

          MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        }
        else
        {
          string msg= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_ERR_INSTALLATION_MSG")+Environment.NewLine;
          MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        }

        // Close runs before State is reset, so the Closing handler still sees Registering or
        // DatabaseCreation and does not send a cancel request.
        Close();
        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_ERR_INSTALLATION_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.Empty;
        Cursor = Cursors.Arrow;
        return;
      }

      // An empty DocumentDataCores after a successful install is reported as a license problem for
      // the named machine, and the window closes.
      if (DocumentDataCores.DataCores.Count == 0)
      {         
        var msg=string.Format(obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_ERR_LICENSE_MSG"), machineName)+Environment.NewLine;
        MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        Close();
        return;
      }

      // The data core is looked up by order number first, then by the order's service and price
      // region, cast from its integer fields to the Service and PriceRegion enums.
      DataCore dataCore= DocumentDataCores.GetDataCore(order);
      if(dataCore == null)
        dataCore = DocumentDataCores.GetDataCore((Service) ViewModel.Order.iService, (PriceRegion) ViewModel.Order.iPriceRegion);

      if (dataCore == null)
      {
        string msg= obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_ERRLOADING_FILES_MSG")+Environment.NewLine;
        MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
        Close();
        return;
      }

      // Order matters here. The data core is added, price guides are loaded, and then the update
      // check runs. Its result comes back in CheckedPriceUpdateAvailable, which starts the page
      // download. Without the ribbon group's view model there is no endpoint to add it to.
      if (SourceRibbonGroupViewModel == null)
        return;
      SourceRibbonGroupViewModel.ActiveEndpoint.AddSubscriptionDataCore(dataCore, ViewModel.Order);
      await SourceRibbonGroupViewModel.ActiveEndpoint.LoadPriceGuidesAsync();
      SourceRibbonGroupViewModel.ActiveEndpoint.CheckPriceUpdateAvailable(dataCore.OrderNum);

      // If MachineIDRegistered already removed the purchased entry, idx is -1 here and the method
      // returns without touching the message or state.
      if(SourceRibbonGroupViewModel != null)
      {
        var lookupItem= new PurchasedOrdersCollectionItem(){Order=new ServiceOrder(){iNumber=order}};
        var idx= SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.IndexOf(lookupItem);
        if (idx == -1)
          return;

        SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.RemoveAt(idx);
        SourceRibbonGroupViewModel.ActiveEndpoint.RaisePropertyChanged("PurchasedServiceOrders");
        if (SourceRibbonGroupViewModel.ActiveEndpoint.PurchasedServiceOrders.Count == 0)
          SourceRibbonGroupViewModel.IsPurchasedButtonVisible = false;

        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_REGISTERED_CREATING_DATABASE_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.DatabaseCreation;
      }
    }

    /// <summary>
    /// Stamps the installed subscription's LastUpdateCheck, then branches. An error resets to
    /// Empty; a positive document count starts the page download; zero means the content is already
    /// current and the window closes.
    /// </summary>
    public async void CheckedPriceUpdateAvailable(string machineName,
      string orderNumber,
      string mailingNumber,
      string mailingDate,
      int documentCount,
      Exception error)
    {
      int order= Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order)
        return;

      // The lookup matches only if welderiaSubscription equality compares by OrderNumber, since
      // this is a new instance. A missing entry only skips the timestamp refresh.
      var lookupSubscription = new welderiaSubscription { OrderNumber = ViewModel.Order.iNumber };
      var subsIdx = SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf(lookupSubscription);
      if (subsIdx > -1)
      {
        var subscription = SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(ViewModel.Order.iNumber);
        if (subscription != null)
        {
          subscription.LastUpdateCheck = DateTime.Now;
          SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions[subsIdx] = subscription;
          SourceRibbonGroupViewModel.ActiveEndpoint.RaisePropertyChanged("InstalledSubscriptions");
        }
      }

      if (error != null)
      {
        var messages = new List<string>();
        obdaLor.Model.Common.Utils.ExpandExceptionMsg(ref messages, error);

        string msg = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_UPDATE_ERROR_MSG") + Environment.NewLine;
        foreach (var m in messages)
          msg = msg + m + Environment.NewLine;

        MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Stop);

        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_UPDATE_ERROR_MSG");
        ViewModel.State = InstallWindowViewModel.InstallationState.Empty;
        Cursor = Cursors.Arrow;
        return;
      }

      if (documentCount > 0)
      {
        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_UPDATE_WAIT_MSG");
        // The bar's maximum becomes the document count, so 40 documents show 0 of 40 until
        // PriceUpdateProgress reports. RunPriceUpdate starts the download, and its progress
        // arrives through PriceUpdateProgress.
        ViewModel.ProgressBarMaximum = documentCount;
        ViewModel.ProgressBarValue = 0;
        ViewModel.Machine.RunPriceUpdate(ViewModel.Order.iNumber);
        return;
      }

      else
      {
        ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_UPDATE_COMPLETED_MSG");
        Cursor = Cursors.Arrow; 

        // Three seconds leave the completion message readable. State is still DatabaseCreation, so
        // the Closing handler does not call Quit.
        await TaskEx.Delay(3000);
        Close();
        return;
      }
    }

    /// <summary>
    /// Each report sets the bar directly from the host's counters; for example, counter 5 of count
    /// 40 shows the bar at 5 of 40. Setting InitializingContent here is what makes closing the
    /// window cancel the download.
    /// </summary>
    public void PriceUpdateProgress(string machineName,
      string orderNumber,
      int counter,
      int count,
      string page,
      string message,
      Exception error)
    {
      int order = Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order) 
        return;

      ViewModel.Message = string.Format(obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_UPDATE_PAGE_PROGRESS_MSG"), counter, count);
      ViewModel.ProgressBarValue = counter;
      ViewModel.ProgressBarMaximum = count;
      ViewModel.ProgressBarMessage = message;
      ViewModel.ProgressBarVisibility = Visibility.Visible;
      ViewModel.State = InstallWindowViewModel.InstallationState.InitializingContent;

      // The progress text shown last is either the error message or the page header resource
      // followed by "#: " and the page identifier, replacing the message assigned above.
      if (error != null)
        ViewModel.ProgressBarMessage = error.Message;
      else
        ViewModel.ProgressBarMessage = string.Format(obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_PAGE_HEADER_LABEL") + "#: {0}", page);
    }

    /// <summary>
    /// State is set to ContentInitializationAborted before Close, so the Closing handler does not
    /// send another cancel. The installed subscription is refreshed and marked UpdateAvailable with
    /// its check button visible, so the update can be started again from the ribbon.
    /// </summary>
    public void PriceUpdateAborted(string machineName,
      string orderNumber,
      int counter,
      int count,
      string message)
    {
      int order = Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order)
        return;

      ViewModel.State = InstallWindowViewModel.InstallationState.ContentInitializationAborted;
      ViewModel.ProgressBarMaximum = 100;
      ViewModel.ProgressBarValue = 100;
      ViewModel.ProgressBarVisibility = Visibility.Hidden;      

      ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_RETRIEVING_UPDATE_ABORTED_MSG");
      Cursor = Cursors.Arrow;

      var lookupSubscription= new welderiaSubscription(){OrderNumber = order};
      var subsIdx = SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf(lookupSubscription);
      if(subsIdx > -1)
      {
        var subscription= SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscription(order);
        if (subscription != null)
        {
          // Check time, last update and page count are copied from the endpoint's own record of
          // the order into the list item.
          subscription.LastUpdateCheck=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).LastUpdateCheck;
          subscription.LastUpdate=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).LastUpdate;
          subscription.PageCount=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).PageCount;

          subscription.IsCheckUpdateButtonVisible = true;
          subscription.PriceUpdateState = welderiaSubscription.ePriceUpdateState.UpdateAvailable;

          SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions[subsIdx] = subscription;
          SourceRibbonGroupViewModel.ActiveEndpoint.RaisePropertyChanged("InstalledSubscriptions");
        }
      }

      Close();
    }

    /// <summary>
    /// State is set to ContentInitializationCompleted before the delayed Close, so the Closing
    /// handler does not call Quit. The subscription is refreshed as in PriceUpdateAborted but
    /// marked eUpdateIsReady, and the window waits five seconds so the message can be read.
    /// </summary>
    public async void PriceUpdateCompleted(string machineName,
      string orderNumber,
      int counter,
      int count,
      string message)
    {
      int order= Convert.ToInt32(orderNumber);
      if (ViewModel.Order.iNumber != order)
        return;

      ViewModel.State = InstallWindowViewModel.InstallationState.ContentInitializationCompleted;
      ViewModel.ProgressBarMaximum = 100;
      ViewModel.ProgressBarValue = 100;
      ViewModel.ProgressBarVisibility = Visibility.Hidden;
      ViewModel.Message = obdaLor.Model.Common.Utils.GetResourceString("T_21_INSTALLWINDOW_UPDATE_COMPLETED_MSG");
      Cursor = Cursors.Arrow;

      var lookupSubscription= new welderiaSubscription(){OrderNumber = order};
      var subsIdx= SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions.IndexOf(lookupSubscription);
      if(subsIdx > -1)
      {
        var subscription= SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions.FindSubscription(order);
        if (subscription != null)
        {
          subscription.LastUpdateCheck=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).LastUpdateCheck;
          subscription.LastUpdate=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).LastUpdate;
          subscription.PageCount=SourceRibbonGroupViewModel.ActiveEndpoint.GetSubscription(order).PageCount;

          subscription.IsCheckUpdateButtonVisible = true;
          subscription.PriceUpdateState = welderiaSubscription.ePriceUpdateState.eUpdateIsReady;

          SourceRibbonGroupViewModel.ActiveEndpoint.InstalledSubscriptions[subsIdx] = subscription;
          SourceRibbonGroupViewModel.ActiveEndpoint.RaisePropertyChanged("InstalledSubscriptions");
        }
      }

      await TaskEx.Delay(TimeSpan.FromSeconds(5));
      Close();
    }

    /// <summary>
    /// Runs when the host reports a device change. The drive list is reloaded, which hides the
    /// Install button until a drive is selected again.
    /// </summary>
    public async void AttachedDevicesChanged()
    {
      await LoadDrives();
    }

    /// <summary>
    /// This and the other empty handlers complete the subscriber contract; this window takes no
    /// action on these notifications.
    /// </summary>
    public void EndpointShutdown(string endpointName,
      Uri endpointUri)
    {
    }
    public void RemoteConnectionsTestCompleted(string machineName,
      bool passed,
      string message)
    {
    }
    public void OnServiceOrderRefreshed(string machineName,
      string orderNumber)
    {
    }
    public void WindowsServiceUpgradeAvailable(string machineName,
      string version,
      string path)
    {
    }

    public void UserLogin(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
    {
    }

    public void UserLogout(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
    {
    }

    #endregion Methods 

  }
}
