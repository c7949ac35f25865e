/*
 * Ribbon drop-down handlers for the main window. They fill index menu entries on demand, move the
 * page navigator to a chosen section and title or page, open an install window for a purchased
 * order, and switch the active endpoint. An index entry is loaded only when it holds exactly one
 * title whose PageTitle is null; ExpandIndexMenuItem replaces that entry with titles drawn from
 * the active content, and the click handlers read those items to pick a target. Each navigation
 * handler closes its drop-down and yields before awaiting LoadAsync and then a goto call, so the
 * section is loaded before the jump.
 */
namespace alveTra
{
    using System;
    using System.ComponentModel;
    using System.Deployment.Application;
    using System.Linq;
    using System.Threading.Tasks;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Management;
    using System.Windows.Input;
    using Microsoft.Windows.Controls.Ribbon;
    using obdaLor.Model.Common;
    using obdaLor.Model.Common.Enums;
    using obdaLor.Model.ContentMachine;
    using obdaLor.Model.HostService;
    using obdaLor.Models;
    using alveTra.Settings;
    using alveTra.ViewModels;
    using alveTra.ViewModels.Collections;
    using alveTra.Views;
    using Microsoft.Win32;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps;
    using System.Printing;
    using System.Xaml;
    using obdaLor.Model;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
    {
        #region IndexSearchButton

        /// <summary>
        /// Fills an index entry's titles on expansion. The header is swapped for the matching
        /// instance held in HomeTabSearchViewModel.Index, so the list being edited is the one the
        /// menu shows. An entry not found in the index is left untouched.
        /// </summary>
        private async void ExpandIndexMenuItem(RibbonSplitMenuItem expandedMenuItem)
        {
            var index = (IndexItem) expandedMenuItem.Header;
            var indexOf = HomeTabSearchViewModel.Index.IndexOf(index);
            if (indexOf < 0)
                return;
            expandedMenuItem.Header = HomeTabSearchViewModel.Index[indexOf];
            // Anything other than a single title with a null PageTitle counts as already loaded,
            // so repeat expansions return here without reloading.
            if ((HomeTabSearchViewModel.Index[indexOf].IndexPageTitles.Count != 1) ||
                (HomeTabSearchViewModel.Index[indexOf].IndexPageTitles[0].PageTitle != null))
                return;

            try
            {
                // The wait cursor and half opacity mark the item as busy. The finally block
                // restores both even if loading throws.
                expandedMenuItem.Cursor = Cursors.Wait;
                expandedMenuItem.Opacity = 0.5;
                // Removes the null placeholder before the real titles are added.
                HomeTabSearchViewModel.Index[indexOf].IndexPageTitles.Clear();
                var sectionIDs = HomeTabPricebookViewModel.ActiveContent.SectionIDs;
                foreach (var title in HomeTabPricebookViewModel.ActiveContent.IndexSubjectList(index.Index))
                {
                    var expandedMenuItemHeaderTitle = new TitleItem
                        {
                            PageTitle = title,
                            Region = index.Region,
                            Service = index.Service
                        };

                    var sections = HomeTabPricebookViewModel.ActiveContent.SubjectSectionList(title);
                    // Sections are attached only when a subject appears in more than one of them.
                    // A subject in a single section keeps an empty Sections list, and the title
                    // click handler then looks that section up itself. For example, a title found
                    // in sections A and B gets two SectionItems, each holding just that title and
                    // its ID from sectionIDs.
                    if (sections.Count > 1)
                        foreach (var sectionItem in sections.Select(section => new SectionItem
                            {
                                Service = index.Service,
                                Region = index.Region,
                                Section = section,
                                SectionID = sectionIDs[section]
                            }))
                        {
                            sectionItem.SectionPageTitles.Add(new TitleItem
                                {
                                    PageTitle = title
                                });
                            expandedMenuItemHeaderTitle.Sections.Add(sectionItem);
                        }
                    HomeTabSearchViewModel.Index[indexOf].IndexPageTitles.Add(expandedMenuItemHeaderTitle);
                    // Yielding after each title lets the UI refresh, so the list grows while
                    // loading instead of appearing only when every title is in.
                    await TaskEx.Yield();
                }
                // Sets the header again once the whole title list has been built.
                expandedMenuItem.Header = HomeTabSearchViewModel.Index[indexOf];
                await TaskEx.Yield();
            }
            finally
            {
                expandedMenuItem.Cursor = Cursors.Arrow;
                expandedMenuItem.Opacity = 1;
            }
        }

        /// <summary>
        /// Handles a click on a title in the index menu and jumps to that title's page.
        /// </summary>
        private async void IndexSearchButtonMenu_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var expandedMenuItem = (RibbonSplitMenuItem) sender;
            var titleItem = (TitleItem) expandedMenuItem.Header;
            var targetSection = string.Empty;
            // With no sub-items, the jump goes ahead only when the subject lies in exactly one
            // section. Zero or several sections leave the menu open and do nothing; a subject with
            // sub-items lies in several, and its section is chosen from them.
            if (titleItem.Sections.Count == 0)
            {
                var sections = HomeTabPricebookViewModel.ActiveContent.SubjectSectionList(titleItem.PageTitle);
                if (sections.Count == 1)
                    targetSection = sections[0];
                else
                    return;
            }
            else
                return;
            // The drop-down is closed and a yield is taken before loading, so the menu can close
            // on screen first. The wait cursor covers only the section load, not the jump to the
            // title.
            var matchedTitle = titleItem.PageTitle;
            Mouse.OverrideCursor = Cursors.Wait;
            IndexSearchButton.IsDropDownOpen = false;
            await TaskEx.Yield();
            await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(targetSection);
            Mouse.OverrideCursor = null;
            await HomeTabPageSelectorViewModel.PageNavigator.GotoTitleAsync(matchedTitle);
        }

        /// <summary>
        /// Handles a click on one section under a title that appears in several sections. Only a
        /// section holding exactly one page title leads to a jump; any other count returns with
        /// nothing done. ExpandIndexMenuItem gives each section it builds a single title.
        /// </summary>
        private async void IndexSubjectHyperlink_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var sectionItem = (SectionItem) ((RibbonMenuItem) sender).Header;
            var section = sectionItem.Section;
            var matchedTitle = string.Empty;
            if (sectionItem.SectionPageTitles.Count == 1)
                matchedTitle = sectionItem.SectionPageTitles[0].PageTitle;
            else
                return;
            Mouse.OverrideCursor = Cursors.Wait;
            IndexSearchButton.IsDropDownOpen = false;
            await TaskEx.Yield();
            await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(section);
            Mouse.OverrideCursor = null;
            await HomeTabPageSelectorViewModel.PageNavigator.GotoTitleAsync(matchedTitle);
        }
        #endregion IndexSearchButton

        #region PageSelectorIndexButton

        /// <summary>
        /// Navigation happens only when exactly one item is added. A cleared selection or a
        /// multi-item change returns without action. The chosen item supplies both the section to
        /// load and the page number to show.
        /// </summary>
        private async void PageSelectorIndexButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (e.AddedItems.Count != 1)
                return;
            var match = (PricebookPageItem) e.AddedItems[0];

            PageSelectorIndexButton.IsDropDownOpen = false;
            await TaskEx.Yield();
            await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(match.Section);
            await HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(match.PageNumber);
        }
        #endregion PageSelectorIndexButton

        #region ProfileButton

        /// <summary>
        /// Opens the install window for the purchased order behind the clicked button, aimed at the
        /// source group's active endpoint. Show is modeless, so the main window stays usable while
        /// the install window is open, and Owner ties the new window to this one.
        /// </summary>
        private async void CutOverButton_Click(object sender, RoutedEventArgs e)
        {
            PurchasedButton.IsDropDownOpen = false;
            await TaskEx.Yield();
            var purchasedOrder = (obdaLor.Models.PurchasedOrdersCollectionItem) ((System.Windows.Controls.Button) sender).DataContext;
            var order = purchasedOrder.Order;
            var wizard = new InstallWindow
                {
                    SourceRibbonGroupViewModel = HomeTabSourceViewModel
                };
            wizard.ViewModel.Machine = HomeTabSourceViewModel.ActiveEndpoint;
            wizard.ViewModel.Order = order;
            wizard.Owner = this;
            wizard.Show();
        }
        #endregion ProfileButton

        #region LocationsButton
        /// <summary>
        /// Switches to the endpoint behind the clicked button. The machine name is written to the
        /// settings and saved before OnEndpointChanged is awaited, and the wait cursor is cleared
        /// once that call completes.
        /// </summary>
        private async void OpenEndpointLocation_Click(object sender, RoutedEventArgs e)
        {
            var endpointLocationItem = (ConnectionMachineCollectionItem) ((System.Windows.Controls.Button) sender).DataContext;
            Settings.Pricebooks.Default.Machine = endpointLocationItem.MachineName;
            Settings.Pricebooks.Default.Save();
            LocationsButton.IsDropDownOpen = false;

            Mouse.OverrideCursor = Cursors.Wait;
            await OnEndpointChanged(endpointLocationItem);
            Mouse.OverrideCursor = null;
        }
        #endregion LocationsButton
    }
}
