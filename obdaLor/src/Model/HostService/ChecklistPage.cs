using System.Runtime.Serialization;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A page that the last price update check of an order found to bring: new, newer, to be
    /// deleted or empty on the machine.
    /// </summary>
    [DataContract]
    public class ChecklistPage
    {
        [DataMember]
        public int OrderNum { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Section { get; set; }
    }
}
