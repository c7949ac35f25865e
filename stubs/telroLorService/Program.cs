// Stand-in for the telroLor Windows service: a console program that hosts, on this machine, the
// document services over the data cores in ApplicationPaths.DataCoreFolder (HostServiceFactory),
// their notifications service (HostServiceCallbackFactory), to which it tells what the document services and data cores
// tell (an order's install, price updates, logins, connection tests), and the service's settings (ServicesSettings, kept in
// telroLorService.settings beside it).
// It runs until Ctrl+C.
using System;
using System.IO;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using obdaLor.Model.Common;
using obdaLor.Model.HostService;
using static obdaLor.Model.Common.Helpers;
using telroLor;

namespace telroLorService
{
    public static class Program
    {
        public static void Main()
        {
            DocumentDataCores.OpenDataCores();
            HostServiceFactory.StartHost();
            HostServiceCallbackFactory.StartHost();
            PublishNotices(new DocumentServicesNotificationsService());
            ServiceHost settings = ServicesSettings.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telroLorService.settings"));
            Console.WriteLine("telroLor stand-in: document services on port {0}, notifications on port {1}, settings on port {2}; Ctrl+C ends it.",
                HostServiceFactory.TcpServiceHostPort, HostServiceCallbackFactory.TcpServiceHostPort, ServiceSettingsHostCore.TcpServiceHostPort);

            ManualResetEvent end = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                end.Set();
            };
            end.WaitOne();

            settings.Close();
            HostServiceFactory.Host.Close();
            HostServiceCallbackFactory.Host.Close();
            DocumentDataCores.CloseDataCores();
        }

        /// <summary>
        /// Tells the subscribed Readers each event of the document services and data cores that the
        /// Reader publishes when it hosts them itself (MainWindow's OnMachineIDRegistered and
        /// OnLocalDataCore* handlers), with the same values, and the outcome of each connection test.
        /// </summary>
        public static void PublishNotices(DocumentServicesNotificationsService notifier)
        {
            DocumentServices.OnMachineIDRegistered += e => notifier.PublishMachineIDRegistered(e.Machine, e.ServiceOrder.iNumber.ToString(), e.ServiceOrder.sMachineID, e.Result, e.Error);
            DocumentServices.OnDataCoreInstalled += e => notifier.PublishDataCoreInstalled(e.Machine, e.RootPath, ((e.Result && e.ServiceOrder != null) ? e.ServiceOrder.iNumber : e.OrderNum).ToString(), e.Result, e.Error);
            DocumentServices.OnDataCoreLoaded += e =>
            {
                // Without a service order, the order number is the first run of digits in the
                // endpoint's root path; without that path nothing is published.
                if (e.ServiceOrder != null)
                    notifier.PublishDataCoreLoaded(e.RootPath, e.ServiceOrder.iNumber.ToString(), e.Result, e.Error);
                else if (e.EndpointRootPath != null)
                    notifier.PublishDataCoreLoaded(e.RootPath, Regex.Match(e.EndpointRootPath, @"\d+").Value, e.Result, e.Error);
            };
            DocumentServices.OnCheckedPriceUpdateAvailable += e => notifier.PublishCheckedPriceUpdateAvailable(e.MachineName, e.OrderNumber, e.MailingNumber, e.MailingDate, e.DocumentCount, e.Error);
            DocumentServices.OnPriceUpdateProgress += e => notifier.PublishPriceUpdateProgress(e.MachineName, e.OrderNumber, e.Counter, e.Count, e.PageNumber, e.Message, e.Error);
            DocumentServices.OnPriceUpdateCompleted += e => notifier.PublishPriceUpdateCompleted(e.MachineName, e.OrderNumber, e.Counter, e.Count, e.Message);
            DocumentServices.OnPriceUpdateAborted += e => notifier.PublishPriceUpdateAborted(e.MachineName, e.OrderNumber, e.Counter, e.Count, e.Message);
            DocumentDataCores.OnUserLoggedIn += e => notifier.PublishUserLogin((int)e.Service, (int)e.PriceRegion, e.OrderNumber, e.UserName, e.MachineName, e.LoginDate);
            DocumentDataCores.OnUserLoggedOut += e => notifier.PublishUserLogout((int)e.Service, (int)e.PriceRegion, e.OrderNumber, e.UserName, e.MachineName, e.LoginDate);
            DocumentServices.OnRemoteConnectionsTestCompleted += e => notifier.PublishRemoteConnectionsTestCompleted(NetworkBrowser.FullComputerName(), e.Passed, ConnectionsTestMessage(e));
        }

        /// <summary>
        /// A connection test's outcome as the Reader's setup window writes one: the test and the
        /// time, passed or failed, the error's messages, then a blank line.
        /// </summary>
        private static string ConnectionsTestMessage(DocumentServices.RemoteConnectionsTestCompletedEventArgs e)
        {
            string message = Utils.GetResourceString(439) + ": " + e.Test + " @ " + DateTime.Now.ToString() + Environment.NewLine
                + Utils.GetResourceString(e.Passed ? 272 : 273) + Environment.NewLine;
            if (e.Error != null)
                message += Utils.GetResourceString(425) + ": " + Environment.NewLine + e.Error.ExpandExceptionToParagraphString() + Environment.NewLine;
            return message + Environment.NewLine;
        }
    }
}
