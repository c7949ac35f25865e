using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataAccess.SqlCeData.Database;
using obdaLor.Model.DataAccess.SqlCeData.Database.Documents;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// The pricebook of one subscription order on this machine: a folder holding the order's
    /// database, data.gdb.
    /// </summary>
    public class DataCore : NotificationEntity
    {
        public const string DataBaseFileName = "data.gdb";

        private readonly List<PageCacheItem> _pagesCache = new List<PageCacheItem>();
        private static readonly XmlSerializer _orderSerializer = new XmlSerializer(typeof(ServiceOrder));

        /// <summary>
        /// Opens the data core in the folder; a folder without a database starts an empty one.
        /// </summary>
        public DataCore(string dataCoreFolder)
        {
            DataCoreFolder = dataCoreFolder;
            Database = new DataCoreDatabase(Path.Combine(dataCoreFolder, DataBaseFileName));
        }

        public string DataCoreFolder { get; private set; }

        public DataCoreDatabase Database { get; private set; }

        #region Order

        public int OrderNum
        {
            get { return (int)Database.GetCoreValue("OrderNumber"); }
            set { Database.SetCoreValue("OrderNumber", value); }
        }

        public Service eService
        {
            get { return (Service)(int)Database.GetCoreValue("Service"); }
            set { Database.SetCoreValue("Service", (int)value); }
        }

        public PriceRegion ePriceRegion
        {
            get { return (PriceRegion)(int)Database.GetCoreValue("PriceRegion"); }
            set { Database.SetCoreValue("PriceRegion", (int)value); }
        }

        public Language eLanguage
        {
            get { return (Language)(int)Database.GetCoreValue("Language"); }
            set { Database.SetCoreValue("Language", (int)value); }
        }

        /// <summary>
        /// How many users may read the pricebook at once.
        /// </summary>
        public int MaxUsers
        {
            get { return (int)Database.GetCoreValue("MaxUsers"); }
            set { Database.SetCoreValue("MaxUsers", value); }
        }

        /// <summary>
        /// When a price update last stored a page.
        /// </summary>
        public DateTime LastUpdate
        {
            get { return (DateTime)Database.GetCoreValue("LastUpdate"); }
            set { Database.SetCoreValue("LastUpdate", value); }
        }

        /// <summary>
        /// The ID of the machine the order was registered to with the vendor; null until it is.
        /// </summary>
        public string MachineID
        {
            get { return Database.GetCoreValue("MachineID") as string; }
            set { Database.SetCoreValue("MachineID", (object)value ?? DBNull.Value); }
        }

        /// <summary>
        /// The order as the vendor's web service last returned it; where it never returned one,
        /// the order's known fields: number, service, region and machine ID.
        /// </summary>
        public ServiceOrder ServiceOrder
        {
            get
            {
                string order = Database.GetCoreValue("ServiceOrder") as string;
                if (string.IsNullOrEmpty(order))
                    return new ServiceOrder() { iNumber = OrderNum, iService = (int)eService, iPriceRegion = (int)ePriceRegion, sMachineID = MachineID };
                using (StringReader reader = new StringReader(order))
                {
                    return (ServiceOrder)_orderSerializer.Deserialize(reader);
                }
            }
            set
            {
                using (StringWriter writer = new StringWriter())
                {
                    _orderSerializer.Serialize(writer, value);
                    Database.SetCoreValue("ServiceOrder", writer.ToString());
                }
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// The pages of the data core. The list is read from the database when it is empty, so
        /// clearing it makes the next read see the database as it is then.
        /// </summary>
        public List<PageCacheItem> PagesCache
        {
            get
            {
                lock (_pagesCache)
                {
                    if (_pagesCache.Count == 0)
                    {
                        foreach (DocumentItem page in Database.Pages())
                        {
                            _pagesCache.Add(new PageCacheItem() { Number = page.Number, Section = page.Section });
                        }
                    }
                    return _pagesCache;
                }
            }
        }

        /// <summary>
        /// The page's stored package; empty when the page has none or is not stored.
        /// </summary>
        public byte[] DocumentBytes(string pageNumber)
        {
            return Database.PageDocumentDataBytes(pageNumber) ?? new byte[0];
        }

        /// <summary>
        /// The numbers of the stored pages whose package is empty.
        /// </summary>
        public List<string> EmptyPagesDocumentBytes()
        {
            List<string> pageNumbers = new List<string>();
            foreach (DocumentItem page in Database.Pages())
            {
                if (DocumentBytes(page.Number).Length == 0)
                    pageNumbers.Add(page.Number);
            }
            return pageNumbers;
        }

        #endregion
    }
}
