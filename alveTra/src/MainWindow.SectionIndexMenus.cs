/*
 * Fills and acts on the ribbon's section and index search menus for the main window. Clicking a
 * section submenu replaces a lone placeholder title with that section's subjects. Picking a
 * section or a title closes the drop-down, loads that section into the page navigator and moves to
 * its first page or to the chosen title. Loading the search index first logs the user in when
 * there is no user id. For a local endpoint it then rebuilds every index entry's subject list on a
 * worker task, one entry after another, and rebinds the menu.
 */
#pragma warning disable 1591
namespace alveTra
{
	#region Using

	using obdaLor.Model.Common;
	using obdaLor.Model.Common.Enums;
	using obdaLor.Model.ContentMachine;
	using obdaLor.Model.HostService;
	using alveTra.ViewModels.Collections;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using System.Windows;
	using System.Windows.Media.TextFormatting;
	using Microsoft.Windows.Controls;
	using Microsoft.Windows.Controls.Ribbon;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Automation.Peers;
	using System.Windows.Automation.Provider;

	#endregion

	public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, obdaLor.Model.HostService.IDocumentServicesNotificationsSubscriberContract
	{
		#region Main menu event handlers

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private async void IndexSearchSubMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			var menuItem = (RibbonSplitMenuItem)sender;
			var itemHeader = (SectionItem)menuItem.Header;
			int itemIndex = HomeTabSearchViewModel.Sections.IndexOf(itemHeader);
			if (itemIndex < 0)
			{
				return;
			}
			// A section whose only title has a null PageTitle is treated as not yet loaded; after
			// filling, this test fails, so later clicks do nothing, and a section with no subjects
			// stays empty.
			if (HomeTabSearchViewModel.Sections[itemIndex].SectionPageTitles.Count == 1)
			{
				if (HomeTabSearchViewModel.Sections[itemIndex].SectionPageTitles[0].PageTitle == null)
				{
					HomeTabSearchViewModel.Sections[itemIndex].SectionPageTitles.Clear();

					var subjects = HomeTabPricebookViewModel.ActiveContent.SectionSubjectList(itemHeader.Section);
					foreach (var subject in subjects)
					{
						var titleItem = new TitleItem 
						{ 
							PageTitle = subject,
							Region = itemHeader.Region,
							Section = itemHeader.Section,
							SectionID = itemHeader.SectionID, 
							Sections = new SectionCollection(),
							Service = itemHeader.Service,
						};
						HomeTabSearchViewModel.Sections[itemIndex].SectionPageTitles.Add(titleItem);
						// Yielding after each added title lets the dispatcher update the menu
						// while a long subject list is still being built.
						await TaskEx.Yield();
					}
				}
			}
		}

		private async void SectionSearchMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The finally block below restores the default cursor even when loading or
				// navigation throws.
				Mouse.OverrideCursor = Cursors.AppStarting;
				e.Handled = true;
				var menuItem = (RibbonSplitMenuItem)sender;
				var itemHeader = (SectionItem)menuItem.Header;
				SectionSearchMenuButton.IsDropDownOpen = false;
				// Yielding here lets the closed drop-down be processed before the load begins.
				await TaskEx.Yield();
				await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(itemHeader.Section);
				await HomeTabPageSelectorViewModel.PageNavigator.GotoFirstPageAsync();
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private async void SectionSearchTitleMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Mouse.OverrideCursor = Cursors.AppStarting;
				e.Handled = true;
				var menuItem = (RibbonSplitMenuItem)sender;
				var itemHeader = (TitleItem)menuItem.Header;
				SectionSearchMenuButton.IsDropDownOpen = false;
				await HomeTabPageSelectorViewModel.PageNavigator.LoadAsync(itemHeader.Section);
				await HomeTabPageSelectorViewModel.PageNavigator.GotoTitleAsync(itemHeader.PageTitle);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		#endregion

		#region Index loading

		private async void LoadSearchIndex(ViewModels.NetworkContentDataSource contentDataSource)
		{
			// Only an empty UserId starts a login, and if the user is still not logged in
			// afterwards the index is not loaded.
			if (contentDataSource.UserId == string.Empty)
			{
				contentDataSource.LoginUser();
				if (!contentDataSource.IsUserLoggedIn)
				{
					return;
				}
			}
			HomeTabSearchViewModel.Index.LoadIndex(contentDataSource);
			// Only a local endpoint builds the submenus here; any other host type just yields.
			if (HomeTabSourceViewModel.ActiveEndpoint.eHostType == obdaLor.Models.welderiaEndpoint.HostType.Local)
			{
				await LoadAllIndexSubMenus();
			}
			else
			{
				await TaskEx.Yield();
			}
		}

		private async Task LoadAllIndexSubMenus()
		{
			try
			{
				var index = (IndexCollection)IndexSearchButtonItemsControl.ItemsSource;
				var sectionIDs = HomeTabPricebookViewModel.ActiveContent.SectionIDs;
				// Entries are loaded in order, each awaited before the next starts, and null
				// entries are left as they are.
				for (int i = 0; i < index.Count; i++)
				{
					var indexItem = (IndexItem)IndexSearchButtonItemsControl.Items[i];
					if (indexItem == null)
					{
						continue;
					}
					var loadedItem = await LoadIndexMenuItem(HomeTabPricebookViewModel.ActiveContent, indexItem, sectionIDs);
					index[i] = loadedItem;
				}
				// SetCurrentValue keeps the binding to Index, so the next pricebook's index shows.
				if (index != null)
				{
					IndexSearchButtonItemsControl.SetCurrentValue(ItemsControl.ItemsSourceProperty, index);
				}
				HomeTabSearchViewModel.RaisePropertyChanged("Index");
			}
			catch (Exception exception)
			{
				// Any failure, including one from building an entry's subjects, ends the loop and
				// is reported as a notification.
				ShowNotification(Utils.GetResourceString(Resx.resfeErrorDescription), exception);
			}
		}

		private async Task<IndexItem> LoadIndexMenuItem(ViewModels.NetworkContentDataSource ds, IndexItem indexItem, Dictionary<string, string> sectionIDs)
		{
			// The subject lists are read and the entry's titles are rebuilt on a worker task, and
			// the same entry object is returned.
			return await TaskEx.Run(() =>
			{
				indexItem.IndexPageTitles.Clear();
				var subjects = ds.IndexSubjectList(indexItem.Index);
				foreach (var subject in subjects)
				{
					var titleItem = new TitleItem
					{
						PageTitle = subject,
						Region = indexItem.Region,
						Service = indexItem.Service,
					};
					var subjectSections = ds.SubjectSectionList(subject);
					// A subject found in more than one section gets a nested list of those
					// sections, so one found in sections A and B gets two SectionItems, while a
					// subject in a single section gets none.
					if (subjectSections.Count > 1)
					{
						foreach (var section in subjectSections)
						{
							var sectionItem = new SectionItem
							{
								Service = indexItem.Service,
								Region = indexItem.Region,
								Section = section,
								SectionID = sectionIDs[section],
							};
							// Each nested section holds one title with a non-null PageTitle, so
							// IndexSearchSubMenuItem_OnClick never treats it as a placeholder to
							// refill.
							sectionItem.SectionPageTitles.Add(new TitleItem { PageTitle = subject });
							titleItem.Sections.Add(sectionItem);
						}
					}
					indexItem.IndexPageTitles.Add(titleItem);
				}
				return indexItem;
			});
		}

		#endregion
	}
}
