using System.Collections.Generic;
using System.ServiceModel;

namespace obdaLor.Model.welderiaWCFService
{
    /// <summary>
    /// The vendor's web service: the subscription orders bought under a licence, and the
    /// registration of the machine an order is installed on. A call it refuses comes back as a
    /// FaultException&lt;string&gt; carrying the reason.
    /// </summary>
    [ServiceContract]
    public interface IwelderiaWCFService
    {
        [OperationContract]
        bool Ping();

        [OperationContract]
        [FaultContract(typeof(string))]
        List<ServiceOrder> AllOrders(string license);

        /// <summary>
        /// Registers the machine ID for the order and gives the order as it then stands.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(string))]
        ServiceOrder RegisterMachineID(string license, int orderNumber, string machineID);

        /// <summary>
        /// The order as it stands now: status, term and the machine it is registered to.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(string))]
        ServiceOrder RefreshOrder(string license, int orderNumber, string machineID);
    }
}
