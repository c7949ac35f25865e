/*
 * Runs one of two maintenance passes over every cached page, and imports page files into an
 * archive. The run button makes a new cancellation source and progress reporter. RunDataTool then
 * sets the view model's running flags and awaits RunDataToolAsync, which picks a proxy and runs
 * the chosen pass on a background task. Each pass reports once per page, and the progress handler
 * updates the counters and message on the window's thread. Setting IsToolRunning makes
 * viewModel_PropertyChanged lock or unlock the tool picker and run button, while the import button
 * passes the chosen files to the open pricebook content off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.DataAccess;
using obdaLor.Model.Documents;
using HostService = obdaLor.Model.HostService;
using alveTra.ViewModels;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.ServiceModel.Syndication;
using System.ServiceModel;

namespace alveTra.Views
{
	/// <summary>
	/// Interaction logic for DataToolsWindow.xaml
	/// </summary>
	public partial class DataToolsWindow : Window
	{
		/// <summary>
		/// Only the constructor that takes a DataCore sets this, and it is handed to the view model
		/// on load; with the parameterless constructor it stays null and both passes return at
		/// once.
		/// </summary>
		obdaLor.Model.DataAccess.DataCore _dataCore;
		/// <summary>
		/// Set only when the owner is a MainWindow; while it is null both passes return without
		/// doing any work.
		/// </summary>
		MainWindow parentWindow;

		public DataToolsWindowViewModel ViewModel;

		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Each run replaces it in RunToolButton_Click, where the new instance captures the
		/// window's synchronization context, so OnProgressChanged runs on the UI thread.
		/// </summary>
		private Progress<RunDataToolProgress> progress = new Progress<RunDataToolProgress>();

		/// <summary>
		/// One report per processed page: Count is the page total, Counter is the 1-based position
		/// of this page, Tag is the cache item, and Errors is the single list the run keeps adding
		/// to.
		/// </summary>
		public class RunDataToolProgress
		{
			public int Count { get; set; }

			public int Counter { get; set; }

			public object Tag { get; set; }

			public List<RunDataToolProgressError> Errors { get; set; }
		}

		public class RunDataToolProgressError
		{
			public Exception Exception { get; set; }
		}

		public DataToolsWindow()
		{
			InitializeComponent();
			Loaded += DataToolsWindow_Loaded;
		}

		public DataToolsWindow(obdaLor.Model.DataAccess.DataCore dataCore)
			: this()
		{
			_dataCore = dataCore;
		}

		private void DataToolsWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Title = "welderia Reader";

			var ownerWindow = this.Owner as MainWindow;
			if (ownerWindow != null)
			{
				parentWindow = ownerWindow;
			}
			// The cast throws unless DataContext is already a DataToolsWindowViewModel; the
			// subscription below ties the running flag to the controls.
			ViewModel = (DataToolsWindowViewModel)DataContext;
			ViewModel.DataCore = _dataCore;
			ViewModel.PropertyChanged += viewModel_PropertyChanged;
		}

		private void viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsToolRunning":
					// While a tool runs, the tool choice is disabled and the run button collapsed,
					// so a second run cannot start until the finally block in RunDataTool clears
					// the flag.
					if (!ViewModel.IsToolRunning)
					{
						ViewModel.TitleMessage = string.Empty;
						ToolComboBox.IsEnabled = true;
						RunToolButton.Visibility = Visibility.Visible;
					}
					else
					{
						ViewModel.TitleMessage = Utils.GetResourceString(89);
						ToolComboBox.IsEnabled = false;
						RunToolButton.Visibility = Visibility.Collapsed;
					}
					break;
				default:
					break;
			}
		}

		private void ToolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var comboBox = sender as ComboBox;
			var dataTool = (DataToolsWindowViewModel.DataTool)comboBox.SelectedItem;
			ViewModel.SelectedDataTool = dataTool;
		}

		private void RunToolButton_Click(object sender, RoutedEventArgs e)
		{
			// Cancel only sets a flag, which each pass checks before starting a page, so the page
			// in progress still finishes.
			cancellationTokenSource = new CancellationTokenSource();
			progress = new Progress<RunDataToolProgress>();
			progress.ProgressChanged += OnProgressChanged;

			RunDataTool(ViewModel.SelectedDataTool, cancellationTokenSource.Token, progress);
		}

		private void CancelToolButton_Click(object sender, RoutedEventArgs e)
		{
			cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Declared async void so the click handler returns at once; the finally block restores the
		/// saved cursor and hides both grids whether the pass completes, stops early or throws.
		/// </summary>
		private async void RunDataTool(
			DataToolsWindowViewModel.DataTool dataTool,
			CancellationToken cancellationToken, Progress<RunDataToolProgress> progress)
		{
			var cursor = Cursor;

			this.Cursor = Cursors.AppStarting;

			ViewModel.IsToolRunning = true;
			ViewModel.IsMessageGridVisible = true;

			try
			{
				await RunDataToolAsync(dataTool, cancellationToken, progress);
			}
			finally
			{
				ViewModel.IsToolRunning = false;
				ViewModel.IsMessageGridVisible = false;
				ViewModel.IsProgressGridVisible = false;
				this.Cursor = cursor;
			}
		}

		private void OnProgressChanged(object sender, RunDataToolProgress value)
		{
			// Only the first report shows the progress grid and sets the total. For example, with
			// 40 pages and 2 errors so far, report 5 shows "5 / 40, " followed by resource string
			// 94 formatted with 2.
			if (value.Counter == 1)
			{
				ViewModel.IsProgressGridVisible = true;
				ViewModel.ProgressCount = value.Count;
			}

			// The cast expects every PagesCache item to be a PageCacheItem.
			var pageCacheItem = (PageCacheItem)value.Tag;

			ViewModel.ProgressPageCacheItem = pageCacheItem;
			ViewModel.ProgressCounter = value.Counter;
			ViewModel.ProgressMessage = string.Format("{0} / {1}, ", value.Counter, value.Count) + string.Format(Utils.GetResourceString(94), value.Errors.Count);
		}

		private async Task RunDataToolAsync(
			DataToolsWindowViewModel.DataTool dataTool,
			CancellationToken cancellationToken, Progress<RunDataToolProgress> progress)
		{
			WebProxy proxy = null;
			// With an empty global address the system default proxy is used, but only if it is a
			// WebProxy, since the as-cast yields null otherwise; a set address builds a proxy from
			// it.
			if (HostService.Core.GlobalProxyAddress == string.Empty)
			{
				proxy = WebRequest.DefaultWebProxy as WebProxy;
			}
			else
			{
				proxy = new WebProxy(HostService.Core.GlobalProxyAddress);
			}

			// Both passes run synchronously inside this task; any other operation value does
			// nothing.
			await TaskEx.Run(() =>
			{
				switch (dataTool.Task)
				{
					case DataToolsWindowViewModel.DataTool.TaskOperation.RebuildKeywords:
						RebuildKeywords(cancellationToken, progress);
						break;
					case DataToolsWindowViewModel.DataTool.TaskOperation.ValidatePages:
						ValidatePages(cancellationToken, progress, proxy);
						break;
					default:
						break;
				}
			});
		}

		private void RebuildKeywords(CancellationToken cancellationToken, IProgress<RunDataToolProgress> progress)
		{
			if (this.parentWindow == null)
			{
				return;
			}
			var core = ViewModel.DataCore;
			if (core == null)
			{
				return;
			}

			var count = core.PagesCache.Count;
			// Starting at 1 makes the first report the one that sets up the progress grid in
			// OnProgressChanged.
			var counter = 1;
			var errors = new List<RunDataToolProgressError>();

			string pageNumber;
			byte[] pageDocumentDataBytes;
			MemoryStream memoryStreamPage;
			Package pageOriginPackage;
			List<xpsPage.xpsPagePhrase> pagePhrases;

			foreach (var item in core.PagesCache)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					break;
				}

				try
				{
					pageNumber = item.Number;
					// The old keywords are deleted before the document is read, so a page whose
					// bytes fail to parse ends up with no keywords.
					core.Database.DeleteKeywords(pageNumber);

					pageDocumentDataBytes = core.DocumentBytes(pageNumber);

					using (memoryStreamPage = new MemoryStream(pageDocumentDataBytes))
					{
						using (pageOriginPackage = Package.Open(memoryStreamPage, FileMode.Open, FileAccess.Read))
						{
							// The page bytes are opened read-only as a package, and each extracted
							// phrase is stored trimmed.
							pagePhrases = Extensions.FixedPagePhrases(pageOriginPackage, pageNumber);
							foreach (var pagePhrase in pagePhrases)
							{
								core.Database.InsertKeyword(pageNumber, pagePhrase.Content.Trim());
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failing page is recorded and the loop goes on; the finally block still
					// reports it, so the counter advances.
					errors.Add(new RunDataToolProgressError()
					{
						Exception = ex
					});
				}
				finally
				{
					if (progress != null)
					{
						progress.Report(new RunDataToolProgress()
						{
							Count = count,
							Counter = counter,
							Tag = item,
							Errors = errors
						});
					}
				}
				counter++;
			}
		}

		private void ValidatePages(CancellationToken cancellationToken, IProgress<RunDataToolProgress> progress, WebProxy webProxy)
		{
			if (this.parentWindow == null)
			{
				return;
			}
			var core = ViewModel.DataCore;
			if (core == null)
			{
				return;
			}

			// Pages are fetched through this manager only when the stored copy fails to load.
			var remoteFileManager = new RemoteFileManager(core.eService, core.ePriceRegion);
			var wc = new WebClient();
			// The proxy is applied only when it has an address; otherwise the WebClient keeps its
			// default.
			if (webProxy != null && webProxy.Address != null)
			{
				wc.Proxy = webProxy;
			}

			var count = core.PagesCache.Count;
			var counter = 1;
			var errors = new List<RunDataToolProgressError>();

			string pageNumber;
			byte[] pageDocumentDataBytes;
			MemoryStream memoryStreamPage;
			Package pageOriginPackage;
			List<xpsPage.xpsPagePhrase> pagePhrases;

			foreach (var item in core.PagesCache)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					break;
				}

				try
				{
					pageNumber = item.Number;
					pageDocumentDataBytes = core.DocumentBytes(pageNumber);
					// Building an xpsPage is the validity test: if it succeeds nothing changes,
					// and if it throws the page is downloaded again, saved and its keywords
					// rebuilt.
					try
					{
						var testPage = new xpsPage(pageNumber, pageDocumentDataBytes);
					}
					catch
					{
						// A failed download escapes to the outer catch and counts as an error for
						// this page.
						pageDocumentDataBytes = wc.DownloadData(remoteFileManager.PageUri(pageNumber, item.Section));
						// An empty download leaves the stored bytes and keywords unchanged.
						if (pageDocumentDataBytes.Length > 0)
						{
							core.Database.SetPageDocumentDataBytes(pageDocumentDataBytes, pageNumber);

							using (memoryStreamPage = new MemoryStream(pageDocumentDataBytes))
							{
								core.Database.DeleteKeywords(pageNumber);
								using (pageOriginPackage = Package.Open(memoryStreamPage, FileMode.Open, FileAccess.Read))
								{
									pagePhrases = Extensions.FixedPagePhrases(pageOriginPackage, pageNumber);
									foreach (var pagePhrase in pagePhrases)
									{
										core.Database.InsertKeyword(pageNumber, pagePhrase.Content.Trim());
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					errors.Add(new RunDataToolProgressError()
					{
						Exception = ex
					});
				}
				finally
				{
					if (progress != null)
					{
						progress.Report(new RunDataToolProgress()
						{
							Count = count,
							Counter = counter,
							Tag = item,
							Errors = errors
						});
					}
				}
				counter++;
			}
			wc.Dispose();
		}

		private async void ArchiveImportButton_Click(object sender, RoutedEventArgs e)
		{
			var ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.Multiselect = true;
			ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			ofd.Filter = "welderia document import files (*.xps)|*.xps|All files (*.*)|*.*";
			var dr = ofd.ShowDialog();
			if (dr == System.Windows.Forms.DialogResult.OK)
			{
				var files = ofd.FileNames;
				if (files.Length > 0)
				{
					// The button stays disabled while the import is awaited, so a second import
					// cannot start over it.
					ArchiveImportButton.IsEnabled = false;
					await ImportPagesIntoArchiveAsync(files);
					ArchiveImportButton.IsEnabled = true;
				}
			}
		}

		private async Task ImportPagesIntoArchiveAsync(string[] files)
		{
			ViewModel.IsArchiveImportRunning = true;
			// The bar runs from 0 up to the file count, one step per file.
			ViewModel.ArchiveProgressCount = files.Length;
			ViewModel.ArchiveProgressCounter = 0;

			try
			{
				// This requires parentWindow; it is null unless the window is owned by a
				// MainWindow. The open pricebook is read here, on the window's thread.
				var activeContent = parentWindow.HomeTabPricebookViewModel.ActiveContent;

				//raise to background thread
				await TaskEx.Run(() =>
				{
					foreach (var file in files)
					{
						var fi = new FileInfo(file);
						// The page number is the file name without its extension, cut at the first
						// underscore: "A123_2.xps" gives "A123" and "B7.xps" gives "B7".
						var pageNumber = Path.GetFileNameWithoutExtension(fi.Name);
						if (pageNumber.Contains("_"))
						{
							pageNumber = pageNumber.Split('_')[0];
						}
						ViewModel.ArchiveProgressMessage = pageNumber;

						// Each file is loaded from its path and handed to the active content; an
						// exception here skips all remaining files.
						var page = new xpsPage(pageNumber, new Uri(file));
						activeContent.ImportArchivePage(pageNumber, page);

						ViewModel.ArchiveProgressCounter++;
					}
				});
			}
			catch (Exception ex)
			{
				// A file that is no page, or no main window, ends the import with its error shown;
				// the bar and the button are then reset as after an import.
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			ViewModel.IsArchiveImportRunning = false;
			// The bar is left at 0 of 100, ready for the next import.
			ViewModel.ArchiveProgressCount = 100;
			ViewModel.ArchiveProgressCounter = 0;
		}
	}
}
