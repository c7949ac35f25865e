using System;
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

        /// <summary>
        /// The folder of the order's data core on its machine.
        /// </summary>
        [DataMember]
        public string RootPath { get; set; }

        [DataMember]
        public int PageCount { get; set; }

        /// <summary>
        /// When a price update last stored a page.
        /// </summary>
        [DataMember]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// When the machine last checked the content server for an update of the order;
        /// DateTime.MinValue when it has not since it started.
        /// </summary>
        [DataMember]
        public DateTime LastUpdateCheck { get; set; }
    }
}
