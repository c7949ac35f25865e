// Stand-in for the vendor's online web service (IwelderiaWCFService): it answers ping, and
// refuses every licence, order and registration call with the service's fault. It holds no
// licences or orders, so no key, setting or input makes one of those calls pass.
using System.Collections.Generic;
using System.ServiceModel;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.welderiaWCFService.Client;

namespace welderiaWebService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WebService : IwelderiaWCFService
    {
        /// <summary>
        /// Opens the web service at the address, e.g. "http://localhost:9510/welderiaWebService".
        /// </summary>
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(new WebService());
            host.AddServiceEndpoint(typeof(IwelderiaWCFService), welderiaWCFServiceClient.Binding, address);
            host.Open();
            return host;
        }

        private static FaultException<string> Refused(string call)
        {
            return new FaultException<string>(call, new FaultReason("The welderia web service stand-in holds no licences or orders: " + call + " is refused."));
        }

        public bool Ping()
        {
            return true;
        }

        public List<ServiceOrder> AllOrders(string license)
        {
            throw Refused("AllOrders");
        }

        public ServiceOrder RegisterMachineID(string license, int orderNumber, string machineID)
        {
            throw Refused("RegisterMachineID");
        }

        public ServiceOrder RefreshOrder(string license, int orderNumber, string machineID)
        {
            throw Refused("RefreshOrder");
        }
    }
}
