using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataContract;
using obdaLor.Model.HostService;
using static obdaLor.Model.HostService.welderiaSubscription;
using obdaLor.Model.ContentMachine;
using System.Windows.Forms;
using System.ServiceModel;
using alveTra.Settings;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using MessageBox = System.Windows.MessageBox;
using Mouse = System.Windows.Input.Mouse;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Forms.ToolTip;
using Timer = System.Windows.Threading.DispatcherTimer;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Xaml;
using XamlReader = System.Windows.Markup.XamlReader;

namespace alveTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDocumentServicesNotificationsSubscriberContract
    {
        /// <summary>
        /// These are DispatcherTimer through the Timer alias, so their Tick handlers run on the UI
        /// thread and can read ribbon view models and element DataContexts directly.
        /// </summary>
        public Timer KeywordTimer;
        public Timer PingUserTimer;
        public Timer ConnectionPingTimer;
        public Timer CheckUpdatesTimer;
        public Timer FireAlertsNotificationsTimer;

        /// <summary>
        /// The publisher of this machine's notices, made with the window: whether the Reader or
        /// the telroLor service hosts the notifications service, it is reached on this machine.
        /// </summary>
        private DocumentServicesNotificationsService _documentServicesNotificationService = new DocumentServicesNotificationsService();

        private DevicesStateChangedDectection _devicesChangedDetection;

        private TcpNotificationClient _serviceNotificationsClient;

        private TcpNotificationClient _serviceNotificationsSelf;

        private System.Windows.Controls.PrintDialog _printDlg;

        private readonly IContainer components;

        /// <summary>
        /// This is a Windows Forms NotifyIcon used inside the WPF window, so its balloon timeouts
        /// are given as int milliseconds.
        /// </summary>
        public NotifyIcon AppNotifyIcon;

        public System.Windows.Controls.ContextMenu AppNotifyIconMenu;

        // Section name and their ID's are here.
        private Dictionary<string, string> SectionsIDs = new Dictionary<string, string>();

        /// <summary>
        /// Lock object for critical sections
        /// </summary>
        private readonly object _critcialSectionLockObject = new object();

        /// <summary>
        /// Notify balloon timeout - Continued update
        /// </summary>
        public int NotificationBalloonStandardTimeout = TimeSpan.FromMilliseconds(800).Milliseconds; 

        /// <summary>
        /// Notify balloon timeout - Continued update
        /// </summary>
        public int NotificationBalloonFlashTimeout = TimeSpan.FromMilliseconds(400).Milliseconds;

        /// <summary>
        /// Notify balloon timeout - Continued update
        /// </summary>
        public int NotificationBalloonExtendedTimeout = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public MainWindow()
        {
            
            // InitializeComponent has to run first, because the named elements (RibbonPanel,
            // HomeTab, Program and the others) only exist after it, and every view model getter
            // reads their DataContext.
            InitializeComponent();

            // This is the Windows Forms component container. It is readonly, so the constructor is
            // the only place it can be assigned.
            components = new Container();

            // The window starts collapsed, so it stays hidden until something sets Visibility
            // again.
            Visibility = Visibility.Collapsed;

            // Handlers are attached after InitializeComponent. Loaded is raised before
            // ContentRendered, and Closing only when the window is asked to close.
            Loaded += MainWindowLoaded;
            Loaded += MainWindowStartup;

            ContentRendered += MainWindowContentRendered;

            Closing += MainWindowClosing;

        }

        /// <summary>
        /// Application View Model
        /// </summary>
        public AppViewModel ViewModel
        {
            get
            {
                var viewModel = DataContext;

                // If DataContext is null or not an AppViewModel, a new AppViewModel is returned on
                // every call. It is not bound to the window, so changes made to it are lost and
                // two reads give two different objects.
                return viewModel != null && viewModel is AppViewModel
                           ? (AppViewModel) DataContext
                           : new AppViewModel();
            }
        }

        /// <summary>
        /// Ribbon view model
        /// </summary>
        public RibbonViewModel RibbonViewModel
        {
            get
            {
                // A bound RibbonViewModel whose language is still NotFound gets the default
                // language from General settings written into it. The getter therefore changes the
                // shared bound view model, not just the returned value.
                if (RibbonPanel.DataContext is RibbonViewModel)
                {
                    var viewModel = (RibbonViewModel)RibbonPanel.DataContext;

                    if (viewModel.eLanguage == obdaLor.Model.Common.Enums.Language.NotFound)
                        viewModel.eLanguage = alveTra.Settings.General.Default.Language;

                    return viewModel;
                }

                // Return default empty view model
                return new RibbonViewModel()
                {
                    eLanguage = alveTra.Settings.General.Default.Language
                };
            }
        }

        /// <summary>
        /// Home tab view model
        /// </summary>
        public HomeTabViewModel HomeTabViewModel
        {
            get
            {
                if (HomeTab.DataContext is HomeTabViewModel)
                {
                    var viewModel = (HomeTabViewModel) HomeTab.DataContext;

                    // This makes the same write-back to the bound HomeTabViewModel as the ribbon
                    // getter when its language is NotFound.
                    if (viewModel.eLanguage == obdaLor.Model.Common.Enums.Language.NotFound)
                        viewModel.eLanguage = alveTra.Settings.General.Default.Language;

                    return viewModel;
                }

                // Return default empty view model
                return new HomeTabViewModel()
                {
                    eLanguage = alveTra.Settings.General.Default.Language
                };
            }
        }

        /// <summary>
        /// Archive tab view model
        /// </summary>
        public ArchiveTabViewModel ArchiveTabViewModel
        {
            get
            {
                // When the DataContext is missing or of another type, this getter and those that
                // follow return a fresh detached instance on each call, so state set through it is
                // not kept.
                return ArchiveTab.DataContext is ArchiveTabViewModel
                    ? (ArchiveTabViewModel) ArchiveTab.DataContext
                    : new ArchiveTabViewModel();
            }
        }

        /// <summary>
        /// Program view model on home tab
        /// </summary>
        public ProgramRibbonGroupViewModel HomeTabProgramViewModel
        {
            get
            {
                return Program.DataContext is ProgramRibbonGroupViewModel
                           ? (ProgramRibbonGroupViewModel) Program.DataContext
                           : new ProgramRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Source view model on home tab
        /// </summary>
        public SourceRibbonGroupViewModel HomeTabSourceViewModel
        {
            get
            {
                return Source.DataContext is SourceRibbonGroupViewModel
                           ? (SourceRibbonGroupViewModel) Source.DataContext
                           : new SourceRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Pricebook view model on home tab
        /// </summary>
        public PricebookRibbonGroupViewModel HomeTabPricebookViewModel
        {
            get
            {
                return Pricebook.DataContext is PricebookRibbonGroupViewModel
                           ? (PricebookRibbonGroupViewModel) Pricebook.DataContext
                           : new PricebookRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Tools view model on home tab
        /// </summary>
        public ToolsRibbonGroupViewModel HomeTabToolsViewModel
        {
            get
            {
                return Tools.DataContext is ToolsRibbonGroupViewModel
                           ? (ToolsRibbonGroupViewModel) Tools.DataContext
                           : new ToolsRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Search view model on home tab
        /// </summary>
        public SearchRibbonGroupViewModel HomeTabSearchViewModel
        {
            get
            {
                return Search.DataContext is SearchRibbonGroupViewModel
                           ? (SearchRibbonGroupViewModel) Search.DataContext
                           : new SearchRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Page selector view model on home tab
        /// </summary>
        public PageSelectorRibbonGroupViewModel HomeTabPageSelectorViewModel
        {
            get
            {
                return PageSelector.DataContext is PageSelectorRibbonGroupViewModel
                           ? (PageSelectorRibbonGroupViewModel) PageSelector.DataContext
                           : new PageSelectorRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// View view model on home tab
        /// </summary>
        public ViewRibbonGroupViewModel HomeTabViewViewModel
        {
            get
            {
                return View.DataContext is ViewRibbonGroupViewModel
                           ? (ViewRibbonGroupViewModel) View.DataContext
                           : new ViewRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Zoom view model on home tab
        /// </summary>
        public ZoomRibbonGroupViewModel HomeTabZoomViewModel
        {
            get
            {
                return Zoom.DataContext is ZoomRibbonGroupViewModel
                           ? (ZoomRibbonGroupViewModel) Zoom.DataContext
                           : new ZoomRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Pricebook view model on archive tab
        /// </summary>
        public ArchivePricebookRibbonGroupViewModel ArchiveTabPricebookViewModel
        {
            get
            {
                return ArchivePricebookInfo.DataContext is ArchivePricebookRibbonGroupViewModel
                           ? (ArchivePricebookRibbonGroupViewModel) ArchivePricebookInfo.DataContext
                           : new ArchivePricebookRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Mailing view model on archive tab
        /// </summary>
        public ArchiveMailingRibbonGroupViewModel ArchiveTabMailingViewModel
        {
            get
            {
                return ArchiveMailing.DataContext is ArchiveMailingRibbonGroupViewModel
                           ? (ArchiveMailingRibbonGroupViewModel)ArchiveMailing.DataContext
                           : new ArchiveMailingRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Page history view model on archive tab
        /// </summary>
        public ArchivePageHistoryRibbonGroupViewModel ArchiveTabPageHistoryViewModel
        {
            get
            {
                return PageHistory.DataContext is ArchivePageHistoryRibbonGroupViewModel
                           ? (ArchivePageHistoryRibbonGroupViewModel)PageHistory.DataContext
                           : new ArchivePageHistoryRibbonGroupViewModel();
            }
        }

        /// <summary>
        /// Document viewers container view model on home tab
        /// </summary>
        public DocumentViewersContainerViewModel DocumentViewersContainerViewModel
        {
            get
            {
                return DocumentViewersContainer.DataContext is DocumentViewersContainerViewModel
                           ? (DocumentViewersContainerViewModel) DocumentViewersContainer.DataContext
                           : new DocumentViewersContainerViewModel();
            }
        }

        /// <summary>
        /// Archive container view model on archive tab 
        /// </summary>
        public ArchiveContainerViewModel ArchiveContainerViewModel
        {
            get
            {
                return ArchiveContainer.DataContext is ArchiveContainerViewModel
                           ? (ArchiveContainerViewModel) ArchiveContainer.DataContext
                           : new ArchiveContainerViewModel();
            }
        }


        /// <summary>
        /// Link to listview
        /// </summary>
        public System.Windows.Controls.ListBox NavigatorListBox { get; set; }

        /// <summary>
        /// Link to listview left button
        /// </summary>
        public System.Windows.Controls.Button NavigatorListBoxLeftButton { get; set; }

        /// <summary>
        /// Link to listview right button
        /// </summary>
        public System.Windows.Controls.Button NavigatorListBoxRightButton { get; set; }

        /// <summary>
        /// Link to listview toggle button
        /// </summary>
        public Microsoft.Windows.Controls.Ribbon.RibbonToggleButton NavigatorListBoxToggleButton { get; set; }

        /// <summary>
        /// This is the INotifyPropertyChanged event; raise it through RaisePropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Trigger a property changed event
        /// </summary>
        /// <param name="propertyName">string property name</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the call does nothing, and no exception is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Expose ribbon tool selected language for access in resources
        /// </summary>
        public Language eLanguage
        {
            // The value comes from the static ResourceStrings language, not from RibbonViewModel,
            // and no PropertyChanged is raised here when it changes.
            get { return obdaLor.Model.Common.ResourceStrings.eLanguage; }
        }

        /// <summary>
        /// User ping Timer on tick event
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event args</param>
        private void OnPingUserTimerTick(object sender, EventArgs e)
        {
            // If there is no active content the tick does nothing. The getter is read twice, and
            // without a bound PricebookRibbonGroupViewModel each read yields a separate new
            // instance.
            if (HomeTabPricebookViewModel.ActiveContent != null)
            {
                HomeTabPricebookViewModel.ActiveContent.PingUser();
            }
        }

        /// <summary>
        /// Connection Ping Timer on tick event
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event args</param>
        private void OnConnectionPingTimerTick(object sender, EventArgs e)
        {
            
            // Each ping carries the full computer name and the local, not UTC, time.
            if(_documentServicesNotificationService != null)
                _documentServicesNotificationService.PublishConnectionPing(
                    obdaLor.Model.Common.Helpers.NetworkBrowser.FullComputerName(), DateTime.Now);
        }


        /// <summary>
        /// Check update timer notifiation
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event args</param>
        private void OnCheckUpdatesTimerTick(object sender, EventArgs e)
        {
            // We only need to do this if the service is not running.
            if (obdaLor.Model.Common.Helpers.IstelroLorRunning)
            {
                // When the Windows service is running, update checks are left to it and this tick
                // returns without queuing anything.
                return;
            }

            // Invoke the updates in the main thread as background.
            Dispatcher.BeginInvoke(
                new Action(AutoCheckUpdates), DispatcherPriority.Background, null);
        }

        #region Unhandled Exception Dection

        /// <summary>
        /// Detect unhandled exceptions and display to customer
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="args">Event args</param>
        private void UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is typed as object; the cast requires it to be an Exception and
            // throws InvalidCastException otherwise.
            var exc = (Exception)args.ExceptionObject;

            // ExpandExceptionMsg fills this list through the ref parameter, and each entry becomes
            // one line under "Detail:".
            var summary = new List<string>();

            // Build exception to tell user about
            Utils.ExpandExceptionMsg(ref summary, exc);

            // List of strings, which will be appended as a string
            string exceptionMsg = string.Format("Exception: {0}", exc.Message) + Environment.NewLine + Environment.NewLine;
            // For a message "Boom" and summary lines A and B, the text is "Exception: Boom", a
            // blank line, then "Detail:", "A", "B", each ending with a newline.
            exceptionMsg += "Detail:" + Environment.NewLine;

            // Append all of exception to string
            foreach (string line in summary)
            {
                exceptionMsg += line + Environment.NewLine;
            }

            // Title
            string exceptionTitle = "System Error";

            // IsTerminating true means the runtime ends the process after the handlers return,
            // whatever the user does in the box.
            if (args.IsTerminating)
                exceptionTitle += " [Fatal - Application will terminate]";

            // Create a message box with the string
            MessageBox.Show(exceptionMsg, exceptionTitle, MessageBoxButton.OK);
            
            // Log the exception
            App.SystemEventLog.WriteReaderError(exc.Message, exc);

            // Terminate - forcefully
            CloseApp(this, null);
        }
        
        #endregion

        #region Helper Methods

        /// <summary>
        /// Sends a mail.
        /// </summary>
        /// <param name="toAddress">Email address where mail should be sent.</param>
        /// <param name="subject">The subject of mail.</param>
        /// <param name="body">The body of mail.(String.Empty is allowed)</param>
        public static void SendMail(string toAddress, string subject, string body)
        {
            // The mail goes through an SMTP server on localhost using the SmtpClient default port
            // 25. Send blocks the calling thread, and nothing here catches SmtpException, so send
            // failures reach the caller.
            var mail = new System.Net.Mail.MailMessage();
            mail.From = new System.Net.Mail.MailAddress("");
            // A null toAddress throws ArgumentNullException and a malformed one throws
            // FormatException before anything is sent.
            mail.To.Add(new System.Net.Mail.MailAddress(toAddress));
            mail.Subject = subject;
            mail.Body = body;
            // The body is read as HTML, so plain-text line breaks do not render as breaks, and any
            // "<" in the text is taken as markup unless it is encoded first.
            mail.IsBodyHtml = true;
            mail.Priority = System.Net.Mail.MailPriority.Normal;

            var smtpClient = new System.Net.Mail.SmtpClient("localhost");
            // This is synchronous; on the UI thread the window does not respond until the server
            // accepts or rejects the message.
            smtpClient.Send(mail);

        }

        #endregion
    }

}
