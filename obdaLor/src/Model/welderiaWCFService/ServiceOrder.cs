using System;
using System.Runtime.Serialization;

namespace obdaLor.Model.welderiaWCFService
{
    /// <summary>
    /// A subscription order as the vendor's web service describes it.
    /// </summary>
    [DataContract]
    public class ServiceOrder
    {
        [DataMember]
        public int iNumber { get; set; }

        [DataMember]
        public int iService { get; set; }

        [DataMember]
        public int iPriceRegion { get; set; }

        [DataMember]
        public decimal iStatus { get; set; }

        [DataMember]
        public bool bActivated { get; set; }

        [DataMember]
        public DateTime dStartDate { get; set; }

        [DataMember]
        public DateTime dExpiryDate { get; set; }

        [DataMember]
        public DateTime dCancelledDate { get; set; }

        /// <summary>
        /// The machine the order is installed on.
        /// </summary>
        [DataMember]
        public string sMachineID { get; set; }
    }
}
