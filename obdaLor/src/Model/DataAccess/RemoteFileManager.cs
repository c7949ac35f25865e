using System;
using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// The addresses of a service and region's files on the vendor's content server, under the
    /// base address of the ContentServerAddress setting: {base}{service}/{region}/checklist.xml,
    /// {base}{service}/{region}/{section}/{page}.xps for each page, and
    /// {base}{service}/{region}/{order}/data.gdb.zip for the data core of an order.
    /// </summary>
    public class RemoteFileManager
    {
        private readonly Uri _serviceUri;

        public RemoteFileManager(Service service, PriceRegion priceRegion)
        {
            string address = obdaLor.Properties.Settings.Default.ContentServerAddress;
            if (!address.EndsWith("/"))
                address += "/";
            _serviceUri = new Uri(new Uri(address), Uri.EscapeDataString(service.ToString()) + "/" + Uri.EscapeDataString(priceRegion.ToString()) + "/");
        }

        /// <summary>
        /// The address of the checklist that lists the service and region's current pages.
        /// </summary>
        public Uri CheckListUri
        {
            get { return new Uri(_serviceUri, "checklist.xml"); }
        }

        /// <summary>
        /// The address of the archive that holds the order's data core database.
        /// </summary>
        public Uri DataCoreUri(int orderNum)
        {
            return new Uri(_serviceUri, orderNum + "/" + DataCore.DataBaseFileName + ".zip");
        }

        /// <summary>
        /// The address of the page's package.
        /// </summary>
        public Uri PageUri(string pageNumber, string section)
        {
            return new Uri(_serviceUri, Uri.EscapeDataString(section) + "/" + Uri.EscapeDataString(pageNumber) + ".xps");
        }
    }
}
