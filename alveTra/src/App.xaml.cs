using System;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Printing;
using System.Windows.Threading;
using System.Diagnostics;
using obdaLor;
using obdaLor.Model.Common;
using obdaLor.Model.DataContract;
using obdaLor.Model.welderiaWCFService.Client;

namespace alveTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private CultureManagement _culture;

        /// <summary>
        /// Source name used for the event log
        /// </summary>
        private const string EventLogSourceName = "welderia Reader";

        /// <summary>
        /// Define public variable for closing application by another VM
        /// </summary>
        public static bool UserClosedApp = false;


        /// <summary>
        /// This reads the default of the designer property, which the designer sets to true. Any
        /// failure reads as not in design mode.
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                try
                {
                    // Use designer Mode property
                    DependencyProperty prop = System.ComponentModel.DesignerProperties.IsInDesignModeProperty;
                    bool isDesignTime = (bool)System.ComponentModel.DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;

                    // Use designer Mode property
                    return isDesignTime;
                }
                catch
                {
                    // Some error in Design Mode. Return false
                    return false;
                }
            }
        }

        public static System.Diagnostics.EventLog SystemEventLog
        {
            get { return ReaderEventLog.Current; }
            set { ReaderEventLog.Current = value; }
        }
        /// <summary>
        /// If Helpers reports an "alveTra" process running, it is closed before startup continues.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (Helpers.IsProcessRunning("alveTra"))
            {
                Helpers.CloseProcess("alveTra");
            }

            base.OnStartup(e);

            // The entry culture is kept so OnExit can restore it; the thread then uses
            // CultureManagement.DefaultCultureInfo.
            _culture = new CultureManagement()
            {
                EntryCultureInfo = Thread.CurrentThread.CurrentCulture
            };
            Thread.CurrentThread.CurrentCulture = CultureManagement.DefaultCultureInfo;

            SystemEventLog = new EventLog()
            {
                Source = EventLogSourceName
            };

            // The text is the product name, a spaced hyphen, then the file version.
            welderiaWCFServiceClient.Version = String.Format("{0} - {1}",
                DeploymentManager.AssemblyProduct,
                DeploymentManager.AssemblyFileVersion);
        }
   

        /// <summary>
        /// OnExit
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // This relies on OnStartup having set _culture and SystemEventLog.
            Thread.CurrentThread.CurrentCulture = _culture.EntryCultureInfo;
            SystemEventLog.Close();
            base.OnExit(e);
        }
    }
}
