/*
 * Drives the main window's page navigation, view settings, history tab, section and index menus,
 * tray icon and endpoint lifecycle, and receives alert callbacks from the document services. Two
 * pieces of state link these handlers: HomeTabSourceViewModel.ActiveEndpoint, the connected
 * machine, and HomeTabPricebookViewModel.ActiveContent, the open subscription's data source.
 * OpenSubscription builds ActiveContent and hands the same instance to the page navigator, search
 * and archive view models. CloseSubscription closes it, and CloseEndpoint calls CloseSubscription
 * before it clears the endpoint and hides the tabs. Alert callbacks queue their changes onto the
 * window's Dispatcher, so the bound Alerts collection changes only on the UI thread.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.ContentMachine;
using obdaLor.Model.HostService;
using obdaLor.Models;
using alveTra.Settings;
using alveTra.ViewModels;
using alveTra.Views;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Forms.Clipboard;
using ColorConverter = System.Windows.Media.ColorConverter;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using RangeBase = System.Windows.Controls.Primitives.RangeBase;
using UserControl = System.Windows.Controls.UserControl;
using System.Media;

using Microsoft.Win32;
using Microsoft.Windows.Controls.Ribbon;
using RibbonComboBox = Microsoft.Windows.Controls.Ribbon.RibbonComboBox;
using RibbonMenuButton = Microsoft.Windows.Controls.Ribbon.RibbonSplitButton;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using EventSetter = System.Windows.EventSetter;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MenuItem = System.Windows.Controls.MenuItem;
using RichTextBox = System.Windows.Controls.RichTextBox;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;

namespace alveTra
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
  {

    /***********************************
    *  Page viewer control events      *
    ***********************************/
    private async void OnPageSearchKeyDown(object sender, KeyEventArgs e)
    {
      // Key.Enter and Key.Return are the same WPF key value, so this test passes for that one key
      // and every other key returns without searching.
      if (!(e.Key == Key.Enter || e.Key == Key.Return))
        return;

      await ValidateAndSearchPageNumber();
    }

    /***********************************
     *  PageSelectorViewModel          *
     ***********************************/
    private async void PageSelectorPreviousButton_Click(object sender, RoutedEventArgs e)
    {
      // Awaited first, so the section and page logic below reads LeftPageNo and RightPageNo only
      // after the typed page number has been handled.
      await ValidateAndSearchPageNumber();

      // isSearch decides whether the two-page step below runs. Section skipping applies only when
      // the table-of-contents setting is EnableSkipSectionPage and the click did not come from a
      // MenuItem; a menu item click always takes the plain page step.
      var isSearch = false;
      if (alveTra.Settings.General.Default.TableOfContentsOption == ((int)TableOfContentsOption.EnableSkipSectionPage) && !(e.OriginalSource is MenuItem))
      {
        if (PageNavigator.IsPageSection(PageNavigator.LeftPageNo) || PageNavigator.IsPageSection(PageNavigator.RightPageNo))
        {
          // Either result leaves isSearch true, so the page step below runs in both cases; the
          // result only decides which panel buttons change.
          isSearch = await PageNavigator.GetPreviousPageSection();
          if (!isSearch)
          {
            isSearch = true; // Move to Previous Page
            PreviousPanelButton.IsEnabled = false;
          }
          else
          {
            top.Visibility = Visibility.Visible;
            NextPanelButton.IsEnabled = true;
          }
        }
        else if (PageNavigator.IsTitleSection(PageNavigator.LeftPageNo) || PageNavigator.IsTitleSection(PageNavigator.RightPageNo))
        {
          isSearch = true; // Move to Previous Page
          PreviousPanelButton.IsEnabled = true;
        }
      }
      else
      {
        isSearch = true;
      }

      if (isSearch)
      {
        // The chained assignment stores the new left page and uses the same value for the search,
        // so left page 7 becomes 5 and page 5 is searched.
        if (PageNavigator.EnablePageMovePrevious())
        {
          var previousPageNo = PageNavigator.LeftPageNo = PageNavigator.LeftPageNo - 2;
          await PageNavigator.SearchPageNumberAsync(previousPageNo);
          await SynchronizeSelectedPageSectionAsync(previousPageNo);
        }
        else if (PageNavigator.LeftPageNo > PageNavigator.FirstPageNumber && PageNavigator.LeftPageNo > 1)
        {
          var previousPageNo = PageNavigator.FirstPageNumber;
          await PageNavigator.SearchPageNumberAsync(previousPageNo);
          await SynchronizeSelectedPageSectionAsync(previousPageNo);
        }
      }
    }

    private async void PageSelectorNextButton_Click(object sender, RoutedEventArgs e)
    {
      await ValidateAndSearchPageNumber();

      var isSearch = false;
      // Uses the same gate as the previous button: section skipping only for the
      // EnableSkipSectionPage setting and a click that did not come from a menu item.
      if (alveTra.Settings.General.Default.TableOfContentsOption == ((int)TableOfContentsOption.EnableSkipSectionPage) && !(e.OriginalSource is MenuItem))
      {

        if (PageNavigator.IsPageSection(PageNavigator.LeftPageNo) || PageNavigator.IsPageSection(PageNavigator.RightPageNo))
        {
          // As with the previous button, a false result still sets isSearch, so the page step runs
          // either way.
          isSearch = await PageNavigator.GetNextPageSection();
          if (!isSearch)
          {
            isSearch = true; // Move to Next Page
          }
          else
          {
            NextPanelButton.IsEnabled = true;
          }
        }
        else if (PageNavigator.IsTitleSection(PageNavigator.LeftPageNo) || PageNavigator.IsTitleSection(PageNavigator.RightPageNo))
        {
          isSearch = true;
          top.Visibility = Visibility.Visible;
          PreviousPanelButton.IsEnabled = true;
        }
      }
      else
      {
        isSearch = true;
      }

      if (isSearch)
      {
        // Holds the old right page number so the view can fall back to it if the advanced page
        // can't be found.
        var lastPageNo = PageNavigator.RightPageNo;
        if (PageNavigator.EnablePageMoveNext())
        {
          // Both pages move forward by two. With left 5 and right 6 they become 7 and 8, and page
          // 7 is searched.
          var nextPageNo = PageNavigator.LeftPageNo = PageNavigator.LeftPageNo + 2;
          var rightPageNo = PageNavigator.RightPageNo = PageNavigator.RightPageNo + 2;

          var isPageSearch = await PageNavigator.SearchPageNumberAsync(nextPageNo);
          // On a failed search the left page becomes the old right page while the right page keeps
          // its advanced value. Continuing the example, left is 6, right is 8, and page 6 is
          // searched.
          if (!isPageSearch)
          {
            PageNavigator.LeftPageNo = lastPageNo;
            PageNavigator.RightPageNo = rightPageNo;

            await PageNavigator.SearchPageNumberAsync(lastPageNo);
          }

          // Receives nextPageNo, the advanced number, whether or not the fallback above ran.
          await SynchronizeSelectedPageSectionAsync(nextPageNo);
        }

        // Moving to last page
        else if (PageNavigator.LeftPageNo < PageNavigator.LastPageNumber)
        {
          // When a two-page step isn't allowed but the left page is still below LastPageNumber,
          // the view jumps straight to the last page.
          var nextPageNo = PageNavigator.LastPageNumber;
          await PageNavigator.SearchPageNumberAsync(nextPageNo);
          await SynchronizeSelectedPageSectionAsync(nextPageNo);
        }
      }
    }

    /***********************************
    *  PageViewOneMenuItem             *
    ***********************************/
    private void PageViewOneMenuItem_Checked(object sender, RoutedEventArgs e)
    {
      // The one-page and two-page items act as a radio pair: checking one unchecks the other, then
      // the navigator's viewer count and the stored setting are set to match.
      PageViewTwoMenuItem.IsChecked = false;

      HomeTabPageSelectorViewModel.PageNavigator.ViewerCount = 1;

      alveTra.Settings.General.Default.DocumentViewerCount = 1;
    }

    private void PageViewTwoMenuItem_Checked(object sender, RoutedEventArgs e)
    {
      PageViewOneMenuItem.IsChecked = false;

      HomeTabPageSelectorViewModel.PageNavigator.ViewerCount = 2;

      alveTra.Settings.General.Default.DocumentViewerCount = 2;
    }

    private void RibbonMenuButton_DropDownOpened(object sender, EventArgs e)
    {
      // Restores the check marks from the stored count each time the drop-down opens. Any value
      // other than 1 or 2, such as 0, falls back to one-page view.
      if (alveTra.Settings.General.Default.DocumentViewerCount == 1)
      {
        PageViewOneMenuItem.IsChecked = true;
        PageViewTwoMenuItem.IsChecked = false;
      }
      else if (alveTra.Settings.General.Default.DocumentViewerCount == 2)
      {
        PageViewOneMenuItem.IsChecked = false;
        PageViewTwoMenuItem.IsChecked = true;
      }
      else
      {
        PageViewOneMenuItem.IsChecked = true;
        PageViewTwoMenuItem.IsChecked = false;
      }
    }

    /***********************************
    *  SettingsRibbonButton            *
    ***********************************/
    private void SettingsRibbonButton_Click(object sender, RoutedEventArgs e)
    {
      // Marked handled so the click does not route further up the ribbon.
      e.Handled = true;

      // The active subscription and endpoint are closed before the setup window opens, so the
      // window shows no content while settings change.
      CloseEndpoint();

      ShowSetupWindow();
    }

    /***********************************
    *  HistoryTab                      *
    ***********************************/
    private async void OnHistoryPageSelected(object sender, RoutedEventArgs e)
    {
      // With no subscription open, selecting the history tab changes nothing.
      if (HomeTabPricebookViewModel.ActiveContent == null)
        return;

      ArchiveTabViewModel.IsVisible = true;
      ArchiveTabPageHistoryViewModel.IsVisible = false;

      // Clear Page History Panel
      if (sender is RibbonTabItem)
      {
        ArchiveTabViewModel.IsDetailsCheck = false;
      }

      ArchiveTabPricebookViewModel.ActiveContent = HomeTabPricebookViewModel.ActiveContent;
      ArchiveTabPricebookViewModel.IsVisible = true;

      // The update button is hidden for an endpoint of the Connected host type and shown for every
      // other host type.
      if (HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.Connected)
      {
        ArchiveTabPricebookViewModel.IsUpdateButtonVisible = false;
      }
      else
      {
        ArchiveTabPricebookViewModel.IsUpdateButtonVisible = true;
      }

      // The mailing list is rebuilt from the active content's service, region and MailingList each
      // time the tab is selected. The selected mailing is then read from the new collection's
      // MailingItem.
      ArchiveTabMailingViewModel.Mailings = new MailingsCollection(ArchiveTabPricebookViewModel.ActiveContent.eService, ArchiveTabPricebookViewModel.ActiveContent.ePriceRegion, ArchiveTabPricebookViewModel.ActiveContent.MailingList());
      ArchiveContainerViewModel.SelectedMailing = ArchiveTabMailingViewModel.MailingItem;

      // An empty mailing list hides both the mailing and page history panels and loads no history.
      if (ArchiveTabMailingViewModel.Mailings.Count > 0)
      {
        if (ArchiveTabMailingViewModel.MailingItem != null)
        {
          // As with the details check, the mailing check is set only when the tab itself was
          // clicked.
          if (sender is RibbonTabItem)
            ArchiveTabViewModel.IsMailingCheck = true;

          await LoadPageHistory(ArchiveTabMailingViewModel.MailingItem);
        }

        ArchiveTabMailingViewModel.IsVisible = true;

        ArchiveTabViewModel.IsDetailsEnabled = true;
      }
      else
      {
        ArchiveTabMailingViewModel.IsVisible = false;
        ArchiveTabPageHistoryViewModel.IsVisible = false;
      }
    }

    /***********************************
    *  Search Tab                      *
    ***********************************/
    private void OnSectionSearchMenuButtonDropDownOpened(object sender, EventArgs e)
    {
    }

    private void OnIndexSearchButtonDropDownOpened(object sender, EventArgs e)
    {

    }

    private void OnResetOrderButtonClick(object sender, RoutedEventArgs e)
    {
      // Acts only on a Button whose DataContext is a welderiaSubscription; any other sender or
      // data context is ignored.
      var btn = sender as Button;
      if (btn != null && btn.DataContext != null)
      {
        var sub = btn.DataContext as welderiaSubscription;
        if (sub != null)
          HomeTabSourceViewModel.ActiveEndpoint.RefreshSubscriptionServiceOrder(sub.OrderNumber);
      }
    }

    /***********************************
    *  NotifyIcon Service Menu         *
    ***********************************/
		private void AppNotifyIconInitialize()
		{
			// The icon belongs to the window's components container, and the balloon title and
			// hover text both use the window title.
			this.AppNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components)
			{
				Icon = alveTra.Resources.Resources.welderiareader
			};
			this.AppNotifyIcon.BalloonTipClicked += new System.EventHandler(this.AppNotifyIcon_BalloonTipClicked);
			this.AppNotifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.AppNotifyIcon.BalloonTipTitle = this.Title;
			// A single space keeps the balloon text non-empty, since Windows Forms will not show a
			// balloon tip whose text is empty.
			this.AppNotifyIcon.BalloonTipText = " ";
			this.AppNotifyIcon.Text = this.Title;

			AppNotifyIconInitializeMenu();

			// Setup leaves the icon out of the tray; it appears only once Visible is set to true.
			this.AppNotifyIcon.Visible = false;

		}

		private void AppNotifyIconInitializeMenu()
		{
			// The Windows Forms icon opens this WPF menu at the pointer on a right click.
			this.AppNotifyIconMenu = new System.Windows.Controls.ContextMenu();
			// The Exit header is the localized "Exit" string with a period appended.
			System.Windows.Controls.MenuItem exit = new System.Windows.Controls.MenuItem
			{
				Header = Utils.GetResourceString("Exit") + "."
			};
			exit.Click += new System.Windows.RoutedEventHandler(this.OnAppNotifyIconExitMenuItemClick);
			this.AppNotifyIconMenu.Items.Add(exit);

			this.AppNotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnAppNotifyIconMouseDoubleClick);
			this.AppNotifyIcon.MouseUp += (sender, e) =>
			{
				// Any button other than the right one is ignored here; a double click goes to the
				// separate handler above.
				if (e.Button == System.Windows.Forms.MouseButtons.Right)
					this.AppNotifyIconMenu.IsOpen = true;
			};
		}

    /***********************************
    *  Login                           *
    ***********************************/
    private async Task OnEndpointChanged(ConnectionMachineCollectionItem connectionMachine)
    {
      // The open subscription's data source is closed and cleared before another machine loads, so
      // its content is never tied to the new endpoint.
      if (HomeTabPricebookViewModel.ActiveContent != null)
      {
        HomeTabPricebookViewModel.ActiveContent.Close();
        HomeTabPricebookViewModel.ActiveContent = null;
      }

      if (HomeTabSourceViewModel.ActiveEndpoint != null)
      {
        // The old endpoint is marked disconnected before the load replaces it.
        HomeTabSourceViewModel.ActiveEndpoint.IsConnected = false;
      }

      // LoadEndpointAsync connects the machine at its saved address and port and loads it:
      // settings, subscriptions, their notices and the purchased orders. The machine is marked
      // connected only when it answered.
      await LoadEndpointAsync(connectionMachine);
      // Copies the connected state of the endpoint that is active once the load finishes onto the
      // chosen machine item, so the machine list shows whether that machine answered.
      connectionMachine.IsConnected = HomeTabSourceViewModel.ActiveEndpoint.IsConnected;
    }

    private async Task<bool> LoadSettingsAsync(welderiaEndpoint endPoint)
    {
      // A null endpoint returns false without touching any buttons or alerts.
      if (endPoint == null)
        return false;

      // The telroLor settings are read where that service runs. A failed read (none runs while
      // the Reader hosts the services itself) leaves the endpoint's values and is not a failed
      // connection: the endpoint stays, and only the result tells of it.
      bool loaded = await endPoint.LoadSettingsAsync();

      // The services and purchased buttons appear only when the loaded lists have entries, so
      // these checks must come after the settings read.
      HomeTabSourceViewModel.IsServicesButtonVisible = endPoint.InstalledSubscriptions.Count > 0;
      HomeTabSourceViewModel.IsPurchasedButtonVisible = endPoint.PurchasedServiceOrders.Count > 0;
      LocationsButton.IsDropDownOpen = false;

      // Alerts load whatever the settings read returned.
      await LoadAlerts(endPoint);

      return loaded;
    }

    private void OnAlertsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Runs on every add or remove. While any alerts remain, a disabled but visible button is
      // enabled; otherwise the button is made visible.
      if (HomeTabProgramViewModel.Alerts.Count > 0)
      {
        if (AlertsRibbonButton.Visibility == Visibility.Visible && !AlertsRibbonButton.IsEnabled)
        {
          AlertsRibbonButton.IsEnabled = true;
        }
        else
        {
          AlertsRibbonButton.Visibility = Visibility.Visible;
        }
        // The notice shows the current count and stays up for five minutes, 300000 ms. Removing
        // one of three alerts shows it again with the count 2.
        var message = string.Format(Utils.GetResourceString("Pricebooks_Notification_MessageCount"), HomeTabProgramViewModel.Alerts.Count);
        ShowNotification(message, (int)TimeSpan.FromMinutes(5).TotalMilliseconds);
      }
      else if (AlertsRibbonButton.Visibility == Visibility.Visible)
      {
        AlertsRibbonButton.IsEnabled = false;
      }
    }

    /***********************************
    *  Sections                        *
    ***********************************/

    private void LoadSections()
    {
      LoadSections(HomeTabPricebookViewModel.ActiveContent);
    }

    private void LoadSections(NetworkContentDataSource contentDataSource)
    {
      // An empty UserId triggers a login. If the user is still not logged in, the method returns
      // and the previous sections stay. A null UserId does not equal string.Empty, so it skips the
      // login.
      if (contentDataSource.UserId == string.Empty)
      {
        contentDataSource.LoginUser();

        if (!contentDataSource.IsUserLoggedIn)
          return;
      }

      // A new collection replaces the old one before loading, so sections from an earlier
      // subscription are not mixed in.
      HomeTabSearchViewModel.Sections = new SectionCollection();
      HomeTabSearchViewModel.Sections.LoadSections(contentDataSource);
    }

    private async void OnSectionMenuItemSubmenuOpened(object sender, RoutedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // The sender must be a RibbonSplitMenuItem whose DataContext is a SectionItem; the direct
        // casts throw for anything else.
        await LoadSectionSelection((SectionItem)(((RibbonSplitMenuItem)sender).DataContext));
      }
      else
      {
        // Every section handler shows this warning in place of loading while the active endpoint
        // is disconnected.
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"), Utils.GetResourceString("CaptionWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    private async void OnSectionMenuItemClick(object sender, RoutedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // Loads the page for the clicked item's section number from the current Sections
        // collection.
        await LoadPageFromPageIndex(PageType.Section, HomeTabSearchViewModel.Sections, (sender as ucSectionMenuItem).SectionItem.SectionNo, e);
      }
      else
      {
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"), Utils.GetResourceString("CaptionWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    private async void OnSectionPageItemMenuItemClick(object sender, RoutedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // Does the same as the section item click, for menu items at the page level.
        await LoadPageFromPageIndex(PageType.Section, HomeTabSearchViewModel.Sections, (sender as ucSectionMenuItem).SectionItem.SectionNo, e);
      }
      else
      {
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"), Utils.GetResourceString("CaptionWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    /***********************************
    *  Index									           *
    ***********************************/

    private void LoadIndex()
    {
      LoadIndex(HomeTabPricebookViewModel.ActiveContent);
    }

    private async void LoadIndex(NetworkContentDataSource contentDataSource)
    {
      // Uses the same login check as LoadSections: an empty UserId must end up logged in, or the
      // index is left unchanged.
      if (contentDataSource.UserId == string.Empty)
      {
        contentDataSource.LoginUser();

        if (!contentDataSource.IsUserLoggedIn)
          return;
      }

      HomeTabSearchViewModel.Index = new IndexCollection();

      var indexList = HomeTabSearchViewModel.Index;

      await indexList.LoadIndex(contentDataSource);

      // Submenus are loaded only when the index has at least one entry.
      if (indexList.Count > 0)
        await LoadAllIndexSubMenus();
    }

    private async void LoadIndexSubMenu(RibbonSplitMenuItem expandedMenuItem)
    {
      if (expandedMenuItem == null)
        return;

      var indexItem = expandedMenuItem.DataContext as IndexItem;
      if (indexItem == null)
        return;

      // The contents menu is built only on the first expansion, but the scrub runs on every
      // expansion.
      if (indexItem.ContentsMenu.Count == 0)
        indexItem.ContentsMenu = IndexContentsMenu(indexItem);
      indexItem.ContentsMenu = await ScrubRibbonIndexItems(indexItem.ContentsMenu);

      // Clearing ItemsSource before assigning it makes the menu rebind even when the scrub returns
      // the same collection instance.
      expandedMenuItem.ItemsSource = null;
      expandedMenuItem.ItemsSource = indexItem.ContentsMenu;
    }

    private void OnIndexMenuItemClicked(object sender, RoutedEventArgs e)
    {
      // Clicks on an index item that has children stop here, so they don't route on to parent menu
      // handlers.
      e.Handled = true;
    }

    private void OnIndexMenuItemSubMenuOpened(object sender, RoutedEventArgs e)
    {
      e.Handled = true;

      var expandedMenuItem = (RibbonSplitMenuItem)sender;
      // LoadIndexSubMenu is async void and is not awaited, so this handler returns before the
      // submenu is filled.
      LoadIndexSubMenu(expandedMenuItem);
    }

    private async void OnIndexPageMenuItemClicked(object sender, RoutedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // An item with a SectionID loads through the index page lookup, keyed by the item's Tag
        // text. Without one, the sender is read as a welderiaMenuItem whose DataContext is an
        // IndexItem, and the page is selected through its bookmarks.
        if ((sender as ucIndexMenuItem).SectionID != null)
        {
          await LoadPageFromPageIndex(PageType.Index, HomeTabSearchViewModel.Index, HomeTabSearchViewModel.Index2, null, (sender as ucIndexMenuItem).Tag.ToString(), (sender as ucIndexMenuItem).SectionID, e);
        }
        else
        {
          await SetSelectedPageWithBookmarks((sender as welderiaMenuItem).DataContext as IndexItem, e);
        }
      }
      else
      {
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"), Utils.GetResourceString("CaptionWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    private async void OnIndexPageSectionMenuItemClicked(object sender, RoutedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // Behaves the same as OnIndexPageMenuItemClicked, for index entries reached at the section
        // level.
        if ((sender as ucIndexMenuItem).SectionID != null)
        {
          await LoadPageFromPageIndex(PageType.Index, HomeTabSearchViewModel.Index, HomeTabSearchViewModel.Index2, null, (sender as ucIndexMenuItem).Tag.ToString(), (sender as ucIndexMenuItem).SectionID, e);
        }
        else
        {
          await SetSelectedPageWithBookmarks((sender as welderiaMenuItem).DataContext as IndexItem, e);
        }
      }
      else
      {
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"), Utils.GetResourceString("CaptionWarning"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }
    private void OnIndexPageMenuItemSubmenuOpened(object sender, RoutedEventArgs e)
    {
    }

    private async void OnIndexPagesGalleryListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (HomeTabSourceViewModel.ActiveEndpoint.IsConnected)
      {
        // The selection event args are passed on, so the chosen gallery page comes from the event
        // rather than from the list box.
        await SetSelectedPageWithResultsAsync(e);
      }
      else
      {
        MessageBox.Show(Utils.GetResourceString("SecurityOptions_Hosted_Connected_ToHost_Failed_Message"),
            Utils.GetResourceString("CaptionWarning"),
            MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }

    /***********************************
    *	Subscriptions                   *
    ***********************************/
    public void OpenSubscription(welderiaSubscription sub)
    {
      // The machine name, database path, service, region and order number are saved to the
      // Pricebooks settings before the content opens, so the choice persists.
      var machine = HomeTabSourceViewModel.ActiveEndpoint.MachineName;

      Pricebooks.Default.Machine = machine;
      Pricebooks.Default.RootPath = sub.DatabasePath;
      Pricebooks.Default.Service = sub.eService;
      Pricebooks.Default.Region = sub.eRegion;
      Pricebooks.Default.OrderNum = sub.OrderNumber;

      Pricebooks.Default.Save();

      HomeTabPricebookViewModel.IsVisible = true;

      HomeTabToolsViewModel.IsVisible = true;
      HomeTabSearchViewModel.IsVisible = true;

      // One data source instance is created here and shared below with the page navigator, archive
      // view models and archive search view.
      HomeTabPricebookViewModel.ActiveContent = new NetworkContentDataSource(sub.eService, sub.eRegion, sub.OrderNumber, machine);
      HomeTabPricebookViewModel.ActiveContent.Endpoint = HomeTabSourceViewModel.ActiveEndpoint;

      HomeTabPageSelectorViewModel.PageNavigator.ContentDataSource = HomeTabPricebookViewModel.ActiveContent;

      // Data tools appear only when the endpoint's host type is Host, and then only if the
      // ShowDataTools setting allows them.
      if (HomeTabSourceViewModel.ActiveEndpoint.eHostType == welderiaEndpoint.HostType.Host)
      {
        HomeTabToolsViewModel.IsDataToolsButtonVisible = alveTra.Settings.General.Default.ShowDataTools;
      }
      else
      {
        HomeTabToolsViewModel.IsDataToolsButtonVisible = false;
      }

      HomeTabToolsViewModel.IsLogoutButtonVisible = true;
      HomeTabToolsViewModel.IsVisible = true;

      HomeTabToolsViewModel.IsUpdateAvailable = sub.IsUpdateAvailable;

      HomeTabToolsViewModel.PendingPriceUpdatePages = sub.PendingPriceUpdatePages;

      // LoadSections runs synchronously, so the section button stays disabled for the whole load.
      SectionSearchMenuButton.IsEnabled = false;
      LoadSections();
      SectionSearchMenuButton.IsEnabled = true;

      // LoadIndex is async void, so the index button is re-enabled as soon as LoadIndex reaches
      // its first await, not when the index has finished loading.
      IndexSearchButton.IsEnabled = false;
      LoadIndex();
      IndexSearchButton.IsEnabled = true;

      HomeTabSearchViewModel.IsVisible = true;

      HomeTabPageSelectorViewModel.IsVisible = false;
      HomeTabViewViewModel.IsVisible = true;

      HomeTabZoomViewModel.IsVisible = true;

      // History
      ArchiveTabPricebookViewModel.ActiveContent = HomeTabPricebookViewModel.ActiveContent;
      ArchiveContainerViewModel.ActiveContent = HomeTabPricebookViewModel.ActiveContent;
      HomeTabSearchViewModel.ArchiveSearchDataView.ContentDataSource = HomeTabPricebookViewModel.ActiveContent;
      HomeTabSourceViewModel.ActiveEndpoint.CurrentSubscription = sub;

      // Mailings are built from the same active content that the archive view models were just
      // given.
      ArchiveTabMailingViewModel.Mailings = new MailingsCollection(ArchiveTabPricebookViewModel.ActiveContent.eService, ArchiveTabPricebookViewModel.ActiveContent.ePriceRegion, ArchiveTabPricebookViewModel.ActiveContent.MailingList());

      ArchiveTabViewModel.IsVisible = true;

      ArchiveContainerViewModel.IsVisible = false;

      SetPageViewerLayout();

      SectionSearchMenuButton.IsDropDownOpen = true;

      // A subscription with no sections closes the whole endpoint, which undoes the setup above
      // and clears ActiveEndpoint.
      if (HomeTabPricebookViewModel.ActiveContent.Sections.Count == 0)
      {
        CloseEndpoint();
      }

    }

    public void CloseSubscription()
    {
      if (HomeTabPricebookViewModel.ActiveContent != null)
      {
        // The navigator is closed before the content data source it reads from is closed.
        if (HomeTabPageSelectorViewModel.PageNavigator != null)
        {
          HomeTabPageSelectorViewModel.PageNavigator.Close();
        }

        HomeTabPricebookViewModel.ActiveContent.Close();
        HomeTabPricebookViewModel.ActiveContent = null;

        // The viewer layout is refreshed only when content was actually closed.
        SetPageViewerLayout();
      }

      // The archive mailing items and selection are reset whether or not any content was open.
      ArchiveContainerViewModel.MailingItems = new obdaLor.Model.Common.ExObservableCollection<obdaLor.Model.DataContract.MailingItem>();
      ArchiveContainerViewModel.SelectedMailing = null;
    }

    public void CloseEndpoint()
    {
      // With no active endpoint the method returns at once, so CloseSubscription is also skipped.
      if (HomeTabSourceViewModel.ActiveEndpoint == null)
        return;

      // Don't clear Alerts.
      CloseSubscription();

      // Every machine in the list is marked disconnected, not only the active one, and the
      // Machines notification makes the bindings re-read the list.
      foreach (var currentMachine in HomeTabSourceViewModel.Machines)
      {
        currentMachine.IsConnected = false;
      }

      HomeTabSourceViewModel.RaisePropertyChanged("Machines");

      // The endpoint's subscription and order lists are emptied before the reference is cleared.
      HomeTabSourceViewModel.ActiveEndpoint.InstalledSubscriptions.Clear();
      HomeTabSourceViewModel.ActiveEndpoint.PurchasedServiceOrders.Clear();
      HomeTabSourceViewModel.ActiveEndpoint = null;
      HomeTabSourceViewModel.IsServicesButtonVisible = false;
      HomeTabSourceViewModel.IsPurchasedButtonVisible = false;
      HomeTabPricebookViewModel.IsVisible = false;

      HomeTabToolsViewModel.IsVisible = false;
      HomeTabToolsViewModel.IsDataToolsButtonVisible = false;
      HomeTabToolsViewModel.IsLogoutButtonVisible = false;

      HomeTabSearchViewModel.IsVisible = false;

      HomeTabPageSelectorViewModel.IsVisible = false;
      HomeTabViewViewModel.IsVisible = false;

      HomeTabZoomViewModel.IsVisible = false;

      DocumentViewersContainerViewModel.IsVisible = false;

      // Sections, index and search results are cleared so the next endpoint starts with empty
      // search menus.
      HomeTabSearchViewModel.Sections.Clear();
      HomeTabSearchViewModel.Index.Clear();
      HomeTabSearchViewModel.SearchResults.Clear();

      // Called even when CloseSubscription has already closed the navigator above.
      HomeTabPageSelectorViewModel.PageNavigator.Close();

      ArchiveTabViewModel.IsVisible = false;
      ArchiveTabPricebookViewModel.IsVisible = false;
      ArchiveTabMailingViewModel.IsVisible = false;
      ArchiveTabMailingViewModel.IsVisible = false;
      ArchiveTabPageHistoryViewModel.IsVisible = false;

      ArchiveContainerViewModel.IsVisible = false;

    }

    /*****************************************************
    * IDocumentServicesNotificationsSubscriberContract   *
    *****************************************************/
    public void AddAlert(AlertNotificationItem item)
    {
      // Callbacks can arrive off the UI thread, so the change is queued to the Dispatcher at
      // Background priority and the method returns before the alert is added.
      Dispatcher.BeginInvoke((Action)(() =>
      {
        if (!HomeTabProgramViewModel.Alerts.Contains(item))
        {
          HomeTabProgramViewModel.Alerts.Add(item);
        }
        else
        {
          // For an alert that is already listed, only the first message of the incoming item is
          // added to the stored one. For example, a stored alert with 2 messages becomes 3, and
          // any further incoming messages are dropped.
          if (HomeTabProgramViewModel.Alerts.Count > 0)
          {
            var index = HomeTabProgramViewModel.Alerts.IndexOf(item);
            if (index > -1)
            {
              if (item.AlertMessages.Count > 0)
              {
                var alertMessage = item.AlertMessages[0];
                HomeTabProgramViewModel.Alerts[index].AlertMessages.Add(alertMessage);
              }
            }
          }
        }
      }), DispatcherPriority.Background);
    }

    public void DeleteAlert(AlertNotificationItem item)
    {
      Dispatcher.BeginInvoke((Action)(() =>
      {
        // Removal is queued on the UI thread in the same way; an item that isn't in the list is
        // ignored.
        if (HomeTabProgramViewModel.Alerts.Contains(item))
        {
          HomeTabProgramViewModel.Alerts.Remove(item);
        }
      }), DispatcherPriority.Background);
    }

    public void DeleteAlerts(Service service, PriceRegion priceRegion, int orderNum, string machineName, AlertNotificationItem.AlertTag.eAlertID alertID)
    {
      Dispatcher.BeginInvoke((Action)(() =>
      {
        var isContains = true;
        while (isContains)
        {
          // A probe item is built from the service, region, order, machine name and alert id, and
          // Remove matches it through AlertNotificationItem's equality.
          var alert = new AlertNotificationItem()
          {
            eService = service,
            ePriceRegion = priceRegion,
            OrderNum = orderNum,
            MachineName = machineName,
            Tag = new AlertNotificationItem.AlertTag() { AlertID = alertID }
          };

          // Remove takes out one match per pass, and the loop ends on the first false. Three
          // matching alerts mean four Remove calls.
          isContains = HomeTabProgramViewModel.Alerts.Remove(alert);
        }
      }), DispatcherPriority.Background);
    }

    public void DeleteEndpoint(ConnectionMachineCollectionItem deletedConnectionMachineItem)
    {
      // Nothing changes unless the user answers Yes.
      var result = MessageBox.Show(Utils.GetResourceString("Pricebooks_Message_ConfirmDelete"), Utils.GetResourceString("Pricebooks_Message_ConfirmDelete_Title"), MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (result == MessageBoxResult.Yes)
      {
        HomeTabSourceViewModel.Machines.Remove(deletedConnectionMachineItem);
        // The whole Machines collection is written back to settings and saved, so the deletion
        // persists.
        Pricebooks.Default.ConnectionMachines = HomeTabSourceViewModel.Machines;

        Pricebooks.Default.Save();

        HomeTabSourceViewModel.RaisePropertyChanged("Machines");
      }
    }

    /***********************************
    * ViewModelChanged                 *
    ***********************************/
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only eLanguage is handled; other property names are ignored.
      switch (e.PropertyName)
      {
        case ("eLanguage"):
          {
            // The ribbon, home tab, document viewers container and archive container get the new
            // language assigned. The other view models only raise eLanguage, so their bindings
            // re-read it.
            RibbonViewModel.eLanguage = ViewModel.eLanguage;

            HomeTabViewModel.eLanguage = ViewModel.eLanguage;
            ArchiveTabViewModel.RaisePropertyChanged("eLanguage");

            HomeTabProgramViewModel.RaisePropertyChanged("eLanguage");

            HomeTabSourceViewModel.RaisePropertyChanged("eLanguage");

            HomeTabPricebookViewModel.RaisePropertyChanged("eLanguage");
            HomeTabToolsViewModel.RaisePropertyChanged("eLanguage");

            HomeTabSearchViewModel.RaisePropertyChanged("eLanguage");

            HomeTabPageSelectorViewModel.RaisePropertyChanged("eLanguage");
            HomeTabViewViewModel.RaisePropertyChanged("eLanguage");

            HomeTabZoomViewModel.RaisePropertyChanged("eLanguage");

            ArchiveTabPricebookViewModel.RaisePropertyChanged("eLanguage");
            ArchiveTabMailingViewModel.RaisePropertyChanged("eLanguage");
            ArchiveTabPageHistoryViewModel.RaisePropertyChanged("eLanguage");

            DocumentViewersContainerViewModel.eLanguage = ViewModel.eLanguage;

            ArchiveContainerViewModel.eLanguage = ViewModel.eLanguage;

            break;
          }
      }
    }

    private void AddMachineButton_Click(object sender, RoutedEventArgs e)
    {
      var endpointWindow = new AddEndpointWindow();
      // ShowDialog blocks until the window closes, and the refresh below runs whatever the dialog
      // returned.
      endpointWindow.ShowDialog();

      // An exception from the refresh is shown, and the locations drop-down then stays closed.
      try
      {
        HomeTabSourceViewModel.UpdateMachinesDataContext();
        HomeTabSourceViewModel.UpdateDataCoreSourcesDataContext();

        HomeTabSourceViewModel.RaisePropertyChanged("Machines");

        LocationsButton.IsDropDownOpen = true;
      }
      catch (Exception exception)
      {
        ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
      }

    }

  }
}
