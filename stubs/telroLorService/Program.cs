// Stand-in for the telroLor Windows service: a console program that hosts, on this machine, the
// document services over the data cores in ApplicationPaths.DataCoreFolder (HostServiceFactory),
// their notifications service (HostServiceCallbackFactory), to which it tells an order's install, and the service's settings (ServicesSettings, kept in telroLorService.settings beside it).
// It runs until Ctrl+C.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using obdaLor.Model.HostService;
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
            PublishInstallNotices(new DocumentServicesNotificationsService());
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
        /// Tells the subscribed Readers what the document services tell of an order's install, as
        /// the Reader does when it hosts them itself.
        /// </summary>
        public static void PublishInstallNotices(DocumentServicesNotificationsService notifier)
        {
            DocumentServices.OnMachineIDRegistered += e => notifier.PublishMachineIDRegistered(e.Machine, e.ServiceOrder.iNumber.ToString(), e.ServiceOrder.sMachineID, e.Result, e.Error);
            DocumentServices.OnDataCoreInstalled += e => notifier.PublishDataCoreInstalled(e.Machine, e.RootPath, e.OrderNum.ToString(), e.Result, e.Error);
        }
    }
}
