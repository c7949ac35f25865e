/*
 * Handles printing of pending checklist pages and navigation among pricebook pages, sections and
 * the page gallery for the main window. To print, the handler hides the page's print button and
 * shows a message with the default print queue name. It then yields so the UI can update, and
 * fetches the page package bytes from the active endpoint. It builds the page visual on the
 * dispatcher, prints it through a cached PrintDialog, and restores the button. The other handlers
 * fill and sort the archive mailing list, refresh the page selector and gallery when a section
 * loads, and place one or two document viewers in grid columns. Selections from the page selector
 * or combo box load their section before switching to the page.
 */
using System;
using System.ComponentModel;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using obdaLor.Model.Common;
using obdaLor.Model.DataContract;
using obdaLor.Model.HostService;
using obdaLor.Models;
using alveTra.ViewModels.Collections;

namespace alveTra
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
    {
        #region Button Handlers

        /// <summary>
        /// Marks the event handled so it does not bubble further. A DataContext that is not a
        /// PendingChecklistPage makes the cast throw.
        /// </summary>
        private async void OnPendingChecklistPagesChecklistPageThumbnailListImageButtonMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Button src = (Button)sender;
            welderiaSubscription.PendingChecklistPage pcp = (welderiaSubscription.PendingChecklistPage)src.DataContext;
            LocalPrintServer server = new LocalPrintServer();

            pcp.IsPrintButtonVisible = false;
            // The message is resource string 413, a line break, then the name of the default print
            // queue from the LocalPrintServer created above.
            pcp.Message = string.Format("{0}{1}{2}",
                Utils.GetResourceString(413),
                Environment.NewLine,
                server.DefaultPrintQueue.Name);
            pcp.IsMessageVisible = true;
            src.DataContext = pcp;
            // Yielding lets the dispatcher render the updated message and hidden button before the
            // page package is fetched and rendered.
            await TaskEx.Yield();

            Visual visual = await this.GetPendingUpdatePageVisualAsync(pcp.Section, pcp.Number, pcp.OrderNum, this.HomeTabSourceViewModel.ActiveEndpoint);

            // The page is printed only when a visual was produced; the button and message are
            // restored either way, so the print can be tried again.
            if (visual != null)
            {
                // The dialog is created once and kept in _printDlg. Its queue is set only at
                // creation, so later print jobs from this window use the default queue found on
                // the first print.
                if (this._printDlg == null)
                {
                    this._printDlg = new PrintDialog();
                    this._printDlg.PrintQueue = server.DefaultPrintQueue;
                }
                // Prints with an empty title and a uniform margin of 50 on every side.
                Utils.PrintVisual(visual, "", new System.Windows.Thickness(50), this._printDlg);
            }

            // Restored on both paths, so a failed render (null visual) leaves the button ready for
            // another try.
            pcp.IsPrintButtonVisible = true;
            pcp.IsMessageVisible = false;
            pcp.Message = "";
            src.DataContext = pcp;

            await TaskEx.Yield();
        }

        /// <summary>
        /// Returns null when the endpoint gives no bytes for the order, section and page, or when
        /// building the page image or reading its visual throws. Otherwise it returns the
        /// XpsPageImage's PageVisual.
        /// </summary>
        private async Task<Visual> GetPendingUpdatePageVisualAsync(string section, string page, int orderNum, welderiaEndpoint endPoint)
        {
            XpsPageImage pageImage = null;

            byte[] packageBytes = await endPoint.GetUpdatePagePackageBytesAsync(orderNum, section, page);

            if (packageBytes != null)
            {
                // The delegate assigns the captured local pageImage, so the image created on the
                // dispatcher thread is visible here after Invoke returns.
                Action createPageImage = delegate()
                {
                    pageImage = new XpsPageImage(page, packageBytes);
                };

                try
                {
                    // Dispatcher.Invoke runs the delegate synchronously on the window's dispatcher
                    // thread, so the XpsPageImage is created on the UI thread.
                    this.Dispatcher.Invoke(createPageImage, DispatcherPriority.Normal, null);
                    // PageVisual is read before the finally block closes the image, so the
                    // returned visual is obtained while the image is still open.
                    return pageImage.PageVisual;
                }
                catch
                {
                    // Any exception here becomes a null result, which the print handler treats as
                    // nothing to print.
                    return null;
                }
                finally
                {
                    if (pageImage != null)
                        pageImage.Close();
                }
            }
            return null;
        }

        private async void ShowArchiveMailing(Mailing selectedMailing)
        {
            // The drop down is closed, and the yield gives it a chance to close before the mailing
            // list is rebuilt.
            this.MailingButton.IsDropDownOpen = false;

            await TaskEx.Yield();

            this.ArchiveContainerViewModel.SelectedMailing = selectedMailing;
            // A new collection replaces any items from a previously shown mailing before the
            // active content's items for this mailing number are inserted.
            this.ArchiveContainerViewModel.MailingItems = new ExObservableCollection<MailingItem>();
            this.ArchiveContainerViewModel.MailingItems.Insert(
                this.HomeTabPricebookViewModel.ActiveContent.MailingItems(selectedMailing.Number));

            // Items are ordered by PageNumber ascending, for example pages 7, 2, 5 become 2, 5, 7.
            this.ArchiveContainerViewModel.MailingItems.Sort(
                item => item.PageNumber,
                ListSortDirection.Ascending);

            // Show the drop down
            this.ArchiveContainerViewModel.IsVisible = true;
        }

        #endregion

        #region Rendering Methods

        /// <summary>
        /// Labels and shows the selector for the loaded section, then raises change notifications
        /// for both page lists so their bindings re-read them before the gallery loads.
        /// </summary>
        private async void OnHomeTabPageSelectorViewModelSectionLoaded(object sender, alveTra.ViewModels.Collections.PageNavigator.SectionLoadedEventArgs e)
        {
            // Setup the selector view model
            this.HomeTabPageSelectorViewModel.Label = e.Section;
            this.HomeTabPageSelectorViewModel.IsVisible = true;

            // Reload the selector with pages
            this.HomeTabPageSelectorViewModel.PageNavigator.RaisePropertyChanged("PageNavigatorItems");
            this.HomeTabPageSelectorViewModel.PageNavigator.RaisePropertyChanged("PageGalleryItems");

            // Now load the gallery
            await this.LoadIndexGallery();
        }

        /// <summary>
        /// The gallery button is hidden while LoadGalleryAsync runs and shown again once it
        /// completes.
        /// </summary>
        private async Task LoadIndexGallery()
        {
            // A bogus button we'll use as a trigger
            this.HomeTabPageSelectorViewModel.PageNavigator.IsIndexGalleryButtonVisible = false;

            await this.HomeTabPageSelectorViewModel.PageNavigator.LoadGalleryAsync();

            // Replace our trigger
            this.HomeTabPageSelectorViewModel.PageNavigator.IsIndexGalleryButtonVisible = true;
        }

        private async void OnHomeTabPricebookViewModelActiveContent(object sender, EventArgs e)
        {
            // With no active content both viewers are hidden and moved back to column 0.
            if (this.HomeTabPricebookViewModel.ActiveContent == null)
            {
                // Collapse both sides
                this.DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = false;
                this.DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 0;

                this.DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;
                this.DocumentViewersContainerViewModel.RightDocumentViewerColumn = 0;
            }
            else
            {
                // A ViewerCount other than 1 or 2 leaves both viewers' visibility and columns as
                // they were.
                if (this.HomeTabPageSelectorViewModel.PageNavigator.ViewerCount == 1)
                {
                    // Show the left side on the middle column
                    this.DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = true;
                    this.DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = false;

                    // A single viewer starts in column 1 and spans two columns, taking the middle
                    // and right columns.
                    this.DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 1;
                    this.DocumentViewersContainerViewModel.LeftDocumentViewerColumnSpan = 2;
                }
                else if (this.HomeTabPageSelectorViewModel.PageNavigator.ViewerCount == 2)
                {
                    // Show both sides
                    this.DocumentViewersContainerViewModel.IsLeftDocumentViewerVisible = true;
                    this.DocumentViewersContainerViewModel.IsRightDocumentViewerVisible = true;

                    // LEFT takes the middle column
                    this.DocumentViewersContainerViewModel.LeftDocumentViewerColumn = 1;
                    this.DocumentViewersContainerViewModel.LeftDocumentViewerColumnSpan = 1;

                    // RIGHT takes the right-most (third) column
                    this.DocumentViewersContainerViewModel.RightDocumentViewerColumn = 2;
                }

                // The primary page is shown only when the navigator has one, after the columns are
                // set.
                if (this.HomeTabPageSelectorViewModel.PageNavigator.PrimaryPageItem != null)
                {
                    // SHOW the first page
                    await this.HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(this.HomeTabPageSelectorViewModel.PageNavigator.PrimaryPageItem.Page);
                }
            }
        }
        #endregion

        private async void OnTabPageSelectorSectionContentButtonClick(object sender, RoutedEventArgs e)
        {
            // If here, our button is from the page selector's expanded view
            Button src = sender as Button;
            // Senders that are not buttons, or whose DataContext is not a PricebookPageItem, are
            // ignored.
            if (src != null)
            {
                if (src.DataContext is PricebookPageItem)
                {
                    // Close our (narrowed) drop down
                    this.KeywordSearchButton.IsDropDownOpen = false;

                    await TaskEx.Yield();

                    PricebookPageItem pbpi = (PricebookPageItem)src.DataContext;

                    // Load the other section first
                    await this.HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(pbpi.Section);

                    // Switch page
                    await this.HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(pbpi.PageNumber);
                }
            }
        }

        private async void OnLeftDocumentViewerPageIndexComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            // Selections that add no item, such as clearing, or that add several items are
            // ignored.
            if (e.AddedItems.Count != 1)
                return; // Interested in first added record only

            // Whats the new page?
            PricebookPageItem pbpi = (PricebookPageItem)e.AddedItems[0];

            // Close our (narrowed) drop down
            this.KeywordSearchButton.IsDropDownOpen = false;

            await TaskEx.Yield();

            // Load the other section first
            await this.HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(pbpi.Section);

            // Switch page on the left
            await this.HomeTabPageSelectorViewModel.PageNavigator.GotoPageViewAsync(pbpi.PageNumber);
        }
    }
}
