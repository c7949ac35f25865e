using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using obdaLor.Model.Common;
using alveTra.Settings;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using alveTra.Views;
using RibbonDropDown = Microsoft.Windows.Controls.Ribbon.RibbonMenuButton;

namespace alveTra
{
  /// <summary>
  /// Page navigation of the main window: the page number box, the section and index menus, the
  /// keyword search hits and the archive's page history.
  /// </summary>
  public partial class MainWindow
  {
    #region Keyword search

    /// <summary>
    /// Time stamp of the last key typed in the keyword box, as KeyEventArgs.Timestamp ticks.
    /// </summary>
    private TimeSpan _lastKeywordSearchKeyPressTime;

    /// <summary>
    /// Pause in typing, in milliseconds, after which the keyword typed is searched.
    /// </summary>
    private const double _standardKeywordTimerInterval = 500;

    /// <summary>
    /// Shows the page of a keyword hit, with its section loaded first: the first page the hit
    /// lists, else the page its title names. The source's status tells of the download meanwhile.
    /// The page shown is then read through the source, which makes it the source's page and tells
    /// the source's listeners that it has loaded.
    /// </summary>
    private async Task LoadDocumentPaginatorSource(KeywordSearchCollectionItem item)
    {
      var content = HomeTabPricebookViewModel.ActiveContent;
      var navigator = HomeTabPageSelectorViewModel.PageNavigator;
      var page = item.Pages.Count > 0 ? item.Pages[0].PageNumber : item.Page;

      content.StatusBar.SetStatus(PricebookStatus.DownLoadBusyState, item.Title);

      await LoadSectionPageAsync(null, item.Section, page, item.Title);

      // A page that cannot be read raises no load event, so the status is made ready here and a
      // waiting handler let go.
      if (navigator.PrimaryPageItem == null || content.xpsDocumentPaginatorSource(navigator.PrimaryPageItem.Page) == null)
      {
        content.DataSourceLoaded -= OnDocumentPaginatorSourceLoaded;
        content.StatusBar.SetStatus(PricebookStatus.ReadyState, string.Empty);
      }
    }

    /// <summary>
    /// Ends the load of a keyword hit once its source has read the page: the source's status is
    /// ready again and shows no element, and the keyword and page are kept for the next start.
    /// </summary>
    private void OnDocumentPaginatorSourceLoaded(object sender, EventArgs e)
    {
      var content = (NetworkContentDataSource)sender;

      // Attached anew for each hit opened, so it lets go of the source after one load.
      content.DataSourceLoaded -= OnDocumentPaginatorSourceLoaded;

      content.StatusBar.SetStatus(PricebookStatus.ReadyState, string.Empty);
      content.StatusBar.StatusBarElement = null;

      Pricebooks.Default.Keyword = HomeTabSearchViewModel.Keyword;
      Pricebooks.Default.LastPage = content.Page;
    }

    #endregion

    #region Page selector

    /// <summary>
    /// Applies the page number typed in the page search box: the page is shown, its section loaded
    /// first when needed, and the page selector set to it; the box is then emptied, so a number is
    /// applied once. A number the subscription lacks changes nothing and stays selected in the box
    /// to be typed over.
    /// </summary>
    private async Task ValidateAndSearchPageNumber()
    {
      var text = PageSearchTextBox.Text.Trim();
      if (text.Length == 0 || HomeTabPricebookViewModel.ActiveContent == null)
        return;

      int pageNo;
      if (int.TryParse(text, out pageNo) && await PageNavigator.SearchPageNumberAsync(pageNo))
      {
        PageSearchTextBox.Text = string.Empty;
        await SynchronizeSelectedPageSectionAsync(pageNo);
      }
      else
      {
        PageSearchTextBox.SelectAll();
      }
    }

    /// <summary>
    /// Brings the page selector in line with the section that holds the page: the navigator's
    /// section ID and the selector's label name it, and the page gallery is built anew when the
    /// section changed. A page the subscription lacks is taken to lie in the section loaded.
    /// </summary>
    private async Task SynchronizeSelectedPageSectionAsync(int pageNo)
    {
      var content = HomeTabPricebookViewModel.ActiveContent;
      var navigator = HomeTabPageSelectorViewModel.PageNavigator;
      if (content == null)
        return;

      var section = await TaskEx.Run(() => content.PageSection(pageNo.ToString()));
      if (section == string.Empty)
        section = navigator.Section;
      if (string.IsNullOrEmpty(section))
        return;

      var sectionItem = HomeTabSearchViewModel.Sections.FirstOrDefault(item => item.Section == section);
      navigator.SectionID = sectionItem != null ? sectionItem.SectionID : null;

      if (HomeTabPageSelectorViewModel.Label != section)
      {
        HomeTabPageSelectorViewModel.Label = section;
        await LoadIndexGallery();
      }
    }

    /// <summary>
    /// Steps the viewers a page view on, then has the viewers' forward and back commands asked
    /// again whether they can run, as the pages shown have changed since input last asked.
    /// </summary>
    private async Task RunCommandSkipNextPageView(PageNavigator navigator)
    {
      await navigator.SkipNextPageViewAsync();
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Steps the viewers a page view back, then has the viewers' commands asked again.
    /// </summary>
    private async Task RunCommandSkipPreviousPageView(PageNavigator navigator)
    {
      await navigator.SkipPreviousPageViewAsync();
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Shows the page chosen in the index pages gallery, with its section loaded first, and closes
    /// the gallery's drop-down.
    /// </summary>
    private async Task SetSelectedPageWithResultsAsync(SelectionChangedEventArgs e)
    {
      e.Handled = true;

      // Only a single newly chosen page is shown; deselections are ignored.
      if (e.AddedItems.Count != 1)
        return;

      var pageItem = e.AddedItems[0] as PricebookPageItem;
      if (pageItem == null)
        return;

      await LoadSectionPageAsync(IndexPagesButton, pageItem.Section, pageItem.PageNumber, null);
    }

    /// <summary>
    /// Closes the drop-down the choice was made in, loads the section into the page navigator and
    /// shows a page of it: the one numbered; else the first page the title is listed on in the
    /// section, or the first page of that title; else the section's first page.
    /// </summary>
    private async Task LoadSectionPageAsync(RibbonDropDown dropDown, string section, string page, string title)
    {
      var content = HomeTabPricebookViewModel.ActiveContent;
      var navigator = HomeTabPageSelectorViewModel.PageNavigator;

      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        if (dropDown != null)
          dropDown.IsDropDownOpen = false;

        // Yields so the drop-down has closed before the section loads.
        await TaskEx.Yield();

        if (string.IsNullOrEmpty(page) && !string.IsNullOrEmpty(title))
          page = (await TaskEx.Run(() => content.SectionSubjectPageList(section, title))).FirstOrDefault();

        await navigator.LoadAsync(section);

        if (!string.IsNullOrEmpty(page))
          await navigator.GotoPageViewAsync(page);
        else if (!string.IsNullOrEmpty(title))
          await navigator.GotoTitleAsync(title);
        else
          await navigator.GotoFirstPageAsync();
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    #endregion

    #region Sections and index menus

    /// <summary>
    /// Fills a section's menu with its page titles the first time it opens; until then it holds
    /// the one placeholder title that LoadSections gives it. Each title carries its section, so
    /// that choosing it loads the section at that title.
    /// </summary>
    private async Task LoadSectionSelection(SectionItem sectionItem)
    {
      if (sectionItem.SectionPageTitles.Count != 1 || sectionItem.SectionPageTitles[0].PageTitle != null)
        return;

      var content = HomeTabPricebookViewModel.ActiveContent;
      var sections = HomeTabSearchViewModel.Sections;
      var titles = await TaskEx.Run(() => sections.GetSectionPageTitles(content, sectionItem));

      var pageTitles = new ExObservableCollection<TitleItem>();
      foreach (var title in titles)
      {
        title.Service = sectionItem.Service;
        title.Region = sectionItem.Region;
        title.Section = sectionItem.Section;
        title.SectionID = sectionItem.SectionID;
        pageTitles.Add(title);
      }

      // Replaced in one step, so the menu rebuilds once.
      sectionItem.SectionPageTitles = pageTitles;
    }

    /// <summary>
    /// Opens the first page of the section a section menu item names by its number.
    /// </summary>
    private Task LoadPageFromPageIndex(PageType pageType, SectionCollection sections, string sectionNo, RoutedEventArgs e)
    {
      return LoadPageFromPageIndex(pageType, null, null, sections, null, sectionNo, e);
    }

    /// <summary>
    /// Opens the page a section or index menu item names: the section with the section ID, at the
    /// first page it lists the subject on, or at its first page when no subject is named. The
    /// section is sought in the sections given, else in the open subscription's. The menu of the
    /// page type is closed.
    /// </summary>
    /// <param name="index">The index entries the item is listed under. The item names its own
    /// section and subject, so the page is found without them.</param>
    /// <param name="index2">Further index entries, likewise.</param>
    private async Task LoadPageFromPageIndex(PageType pageType, IndexCollection index, IndexCollection index2, SectionCollection sections, string subject, string sectionID, RoutedEventArgs e)
    {
      e.Handled = true;

      var sectionItem = (sections ?? HomeTabSearchViewModel.Sections).FirstOrDefault(item => item.SectionID == sectionID);
      if (sectionItem == null)
        return;

      RibbonDropDown dropDown;
      if (pageType == PageType.Section)
        dropDown = SectionSearchMenuButton;
      else
        dropDown = IndexSearchButton;

      await LoadSectionPageAsync(dropDown, sectionItem.Section, null, subject);
    }

    /// <summary>
    /// Opens the page an index entry bookmarks, for a menu item that names no section: of the
    /// entry's subjects, the one the item shows (its Tag) comes first and the others follow in
    /// their order; the first that a section lists opens in the first such section.
    /// </summary>
    private async Task SetSelectedPageWithBookmarks(IndexItem indexItem, RoutedEventArgs e)
    {
      e.Handled = true;

      if (indexItem == null)
        return;

      var content = HomeTabPricebookViewModel.ActiveContent;
      var source = e.Source as FrameworkElement;
      var shown = (source != null && source.Tag != null) ? source.Tag.ToString() : null;

      var bookmark = await TaskEx.Run(() =>
      {
        foreach (var subject in content.IndexSubjectList(indexItem.Index).OrderBy(s => s != shown))
        {
          var subjectSections = content.SubjectSectionList(subject);
          if (subjectSections.Count > 0)
            return new KeyValuePair<string, string>(subjectSections[0], subject);
        }
        return new KeyValuePair<string, string>();
      });

      if (bookmark.Key == null)
        return;

      await LoadSectionPageAsync(IndexSearchButton, bookmark.Key, null, bookmark.Value);
    }

    /// <summary>
    /// An index entry's menu without the items that show nothing or repeat another: an item whose
    /// text (Tag) is blank goes, and of items with the same text and section the first stays.
    /// </summary>
    private Task<TMenu> ScrubRibbonIndexItems<TMenu>(TMenu contentsMenu) where TMenu : ICollection<ucIndexMenuItem>, new()
    {
      var scrubbed = new TMenu();
      if (contentsMenu == null)
        return Task.FromResult(scrubbed);

      var seen = new HashSet<string>();
      foreach (var item in contentsMenu)
      {
        var text = item.Tag == null ? string.Empty : item.Tag.ToString().Trim();
        if (text.Length > 0 && seen.Add(text + "|" + item.SectionID))
          scrubbed.Add(item);
      }

      return Task.FromResult(scrubbed);
    }

    #endregion

    #region Archive page history

    /// <summary>
    /// Shows the page history of a mailing: the archive lists the pages the mailing brought, by
    /// page number, and the page history group appears.
    /// </summary>
    private async Task LoadPageHistory(obdaLor.Model.DataContract.Mailing mailing)
    {
      var content = ArchiveTabPricebookViewModel.ActiveContent;
      var mailingItems = await TaskEx.Run(() => content.MailingItems(mailing.Number));

      var pages = new ExObservableCollection<obdaLor.Model.DataContract.MailingItem>(mailingItems);
      pages.Sort(item => item.PageNumber, ListSortDirection.Ascending);

      ArchiveContainerViewModel.SelectedMailing = mailing;
      ArchiveContainerViewModel.MailingItems = pages;
      ArchiveContainerViewModel.IsVisible = true;

      ArchiveTabPageHistoryViewModel.IsVisible = true;
    }

    #endregion
  }
}
