using System;
using System.Threading.Tasks;
using obdaLor.Model.HostService;
using obdaLor.Model.welderiaWCFService;
using static obdaLor.Model.Common.Helpers;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// Writes the login record of a service order into its data core on this machine, and tells
    /// the subscribed Readers of the login through the notifier.
    /// </summary>
    public class DataCoreLoginDataWriter
    {
        private readonly DocumentServicesNotificationsService _notifier;

        public DataCoreLoginDataWriter(ref DocumentServicesNotificationsService notifier)
        {
            _notifier = notifier;
        }

        /// <summary>
        /// Writes, on a pool thread, the machine ID, user, user agent and the time into the data
        /// core of the order; the password is not kept. An order not hosted here, or a write that
        /// fails, leaves the reason in errorContext.
        /// </summary>
        public Task WriteAsync(DataCoreErrorContext errorContext, ServiceOrder serviceOrder, string machineID, string userID, string password, string userAgent)
        {
            return TaskEx.Run(() =>
            {
                try
                {
                    DataCore dataCore = DocumentDataCores.GetDataCore(serviceOrder.iNumber);
                    if (dataCore == null)
                        throw new InvalidOperationException(string.Format("Order {0} is not hosted on this machine.", serviceOrder.iNumber));
                    DateTime time = DateTime.Now;
                    dataCore.Database.WriteLoginRecord(machineID, userID, userAgent, time);
                    if (_notifier != null)
                        _notifier.PublishUserLogin(serviceOrder.iService, serviceOrder.iPriceRegion, serviceOrder.iNumber, userID, NetworkBrowser.FullComputerName(), time);
                }
                catch (Exception ex)
                {
                    errorContext.Error = ex;
                }
            });
        }
    }
}
