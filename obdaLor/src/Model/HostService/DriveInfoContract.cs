using System.Runtime.Serialization;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A drive of a content machine that a data core can be installed on.
    /// </summary>
    [DataContract]
    public class DriveInfoContract
    {
        /// <summary>
        /// The drive's root, e.g. "D:\".
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }
    }
}
