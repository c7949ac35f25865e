using System.Runtime.Serialization;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A subscription order whose pricebook a machine's document services host.
    /// </summary>
    [DataContract]
    public class SubscriptionContract
    {
        [DataMember]
        public int OrderNumber { get; set; }

        [DataMember]
        public Service eService { get; set; }

        [DataMember]
        public PriceRegion eRegion { get; set; }

        /// <summary>
        /// The drive the data core is kept on, e.g. "C".
        /// </summary>
        [DataMember]
        public string DriveLetter { get; set; }

        [DataMember]
        public ServiceOrder ServiceOrder { get; set; }
    }
}
