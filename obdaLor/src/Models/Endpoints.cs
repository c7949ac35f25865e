using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using obdaLor.Model.HostService;

namespace obdaLor.Models
{
    /// <summary>
    /// The endpoints of the content machines the Reader connects to, one for each address.
    /// </summary>
    public static class Endpoints
    {
        private static readonly welderiaEndpoints _endpoints = new welderiaEndpoints();

        /// <summary>
        /// The endpoint of a saved content machine, reached at its address when one is saved and
        /// by its name otherwise, on the port given; the one made for that address before, if
        /// any. The endpoint is connected before it is returned: the machine's subscriptions are
        /// listed (IsConnected then tells whether it answered).
        /// </summary>
        public static welderiaEndpoint GetEndpoint(string machineName, string machineIp, int servicePort)
        {
            string address = string.IsNullOrEmpty(machineIp) ? machineName : machineIp;
            welderiaEndpoint endpoint;
            lock (_endpoints)
            {
                endpoint = _endpoints.EndpointByURL(HostServiceFactory.NetTcpServiceAddress(address, servicePort));
                if (endpoint == null)
                {
                    endpoint = new welderiaEndpoint(address) { ServicePort = servicePort };
                    _endpoints.Add(endpoint);
                }
            }
            WaitFor(endpoint.LoadPriceGuidesAsync());
            return endpoint;
        }

        /// <summary>
        /// Waits for the task. On a thread that runs a dispatcher (a window's), the task ends on
        /// that thread, so its queue keeps running meanwhile, as under a modal dialog.
        /// </summary>
        private static void WaitFor(Task task)
        {
            if (!task.IsCompleted && Dispatcher.FromThread(Thread.CurrentThread) != null)
            {
                DispatcherFrame frame = new DispatcherFrame();
                task.ContinueWith(t => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }
            task.Wait();
        }
    }
}
