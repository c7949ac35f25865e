using System;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A data core that a machine hosts: whose order, which pricebook, and where it is kept.
    /// </summary>
    [Serializable]
    public class DataCoreSource : IEquatable<DataCoreSource>
    {
        public string MachineName { get; set; }
        public int OrderNum { get; set; }
        public Service eService { get; set; }
        public PriceRegion ePriceRegion { get; set; }
        public Language eLanguage { get; set; }
        public string RootPath { get; set; }
        public string DriveLetter { get; set; }

        /// <summary>
        /// The ID of the machine the order is installed on.
        /// </summary>
        public string DeviceID { get; set; }

        #region IEquatable<DataCoreSource> Members

        /// <summary>
        /// The same order's pricebook on the same machine, whatever the case of its name.
        /// </summary>
        public bool Equals(DataCoreSource other)
        {
            return other != null
                && string.Equals(MachineName, other.MachineName, StringComparison.OrdinalIgnoreCase)
                && OrderNum == other.OrderNum
                && eService == other.eService
                && ePriceRegion == other.ePriceRegion;
        }

        #endregion
    }
}
