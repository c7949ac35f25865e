using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using obdaLor.Model.DataAccess.SqlCeData.Database.Documents;

namespace obdaLor.Model.DataAccess.SqlCeData.Database
{
    /// <summary>
    /// The database of one data core: its pages with their packages, keywords, archived pages and
    /// sections, held in a DataSet and written to the data core's data.gdb after each change;
    /// keyword rows are written with the next change, or once they stop coming.
    /// </summary>
    public class DataCoreDatabase
    {
        #region Table and column names

        internal const string CoreTable = "Core";
        internal const string PagesTable = "Pages";
        internal const string ArchivePagesTable = "ArchivePages";
        internal const string KeywordsTable = "Keywords";
        internal const string SectionsTable = "Sections";

        #endregion

        private readonly object _lock = new object();
        private readonly DataSet _data;
        private readonly Timer _keywordsSaveTimer;
        private bool _unsaved;

        /// <summary>
        /// Opens the database file, or starts an empty one that is written there on its first
        /// change.
        /// </summary>
        public DataCoreDatabase(string dataBasePath)
        {
            DataBasePath = dataBasePath;
            _keywordsSaveTimer = new Timer(state => { lock (_lock) { if (_unsaved) Save(); } });
            _data = CreateDataSet();
            if (File.Exists(dataBasePath))
            {
                _data.ReadXml(dataBasePath, XmlReadMode.IgnoreSchema);
            }
            if (_data.Tables[CoreTable].Rows.Count == 0)
            {
                _data.Tables[CoreTable].Rows.Add(0, 0, 0, 0, 0, DateTime.MinValue);
            }
        }

        public string DataBasePath { get; private set; }

        #region Schema

        private static DataSet CreateDataSet()
        {
            DataSet data = new DataSet("DataCore");

            DataTable core = data.Tables.Add(CoreTable);
            AddColumns(core, typeof(int), "OrderNumber", "Service", "PriceRegion", "Language", "MaxUsers");
            AddColumns(core, typeof(DateTime), "LastUpdate");
            // The login record: who last opened the order, from which machine and program, and when.
            AddColumns(core, typeof(string), "MachineID", "UserID", "UserAgent");
            AddColumns(core, typeof(DateTime), "LastAccessed");
            // The order as the vendor's web service last returned it, as XML.
            AddColumns(core, typeof(string), "ServiceOrder");

            foreach (string name in new[] { PagesTable, ArchivePagesTable })
            {
                DataTable pages = data.Tables.Add(name);
                AddColumns(pages, typeof(Guid), "ID");
                AddColumns(pages, typeof(string), "Number", "Section", "Title", "Mailing", "Comment");
                AddColumns(pages, typeof(DateTime), "Date", "FileDate", "MailingDate", "EffectiveDate", "ReplacementDate");
                AddColumns(pages, typeof(int), "Version");
                AddColumns(pages, typeof(byte[]), "Document", "Image");
            }

            AddColumns(data.Tables.Add(KeywordsTable), typeof(string), "Page", "Keyword");
            AddColumns(data.Tables.Add(SectionsTable), typeof(string), "Section", "SectionID");
            return data;
        }

        private static void AddColumns(DataTable table, Type type, params string[] names)
        {
            foreach (string name in names)
            {
                DataColumn column = table.Columns.Add(name, type);
                if (type == typeof(DateTime))
                    column.DateTimeMode = DataSetDateTime.Unspecified;
            }
        }

        #endregion

        #region Core

        internal object GetCoreValue(string column)
        {
            lock (_lock)
            {
                return _data.Tables[CoreTable].Rows[0][column];
            }
        }

        internal void SetCoreValue(string column, object value)
        {
            lock (_lock)
            {
                _data.Tables[CoreTable].Rows[0][column] = value;
                Save();
            }
        }

        /// <summary>
        /// Keeps the login record of the order, in place of the one before.
        /// </summary>
        public void WriteLoginRecord(string machineID, string userID, string userAgent, DateTime time)
        {
            lock (_lock)
            {
                DataRow core = _data.Tables[CoreTable].Rows[0];
                core["MachineID"] = machineID;
                core["UserID"] = userID;
                core["UserAgent"] = userAgent;
                core["LastAccessed"] = time;
                Save();
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// The description of every page, in page order: shorter numbers first, so "9" precedes
        /// "10".
        /// </summary>
        public List<DocumentItem> Pages()
        {
            List<DocumentItem> pages = DocumentItems(PagesTable);
            pages.Sort((a, b) => SyncLog.SyncLogItem.ComparePageNumbers(a.Number, b.Number));
            return pages;
        }

        /// <summary>
        /// The stored page with its package; null when the data core has no such page.
        /// </summary>
        public PageItem GetPageItem(string pageNumber)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageNumber);
                return (row == null) ? null : ToPageItem(row);
            }
        }

        /// <summary>
        /// Stores the page with its package; a stored page of that number is replaced.
        /// </summary>
        public bool InsertPageItem(PageItem pageItem, byte[] docData)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageItem.Page);
                pageItem.DocData = docData;
                if (row == null)
                {
                    row = _data.Tables[PagesTable].NewRow();
                    _data.Tables[PagesTable].Rows.Add(row);
                }
                FromPageItem(row, pageItem);
                Save();
                return true;
            }
        }

        /// <summary>
        /// Replaces the stored page of that number, its package included; false when there is
        /// none.
        /// </summary>
        public bool UpdatePageItem(PageItem pageItem)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageItem.Page);
                if (row == null)
                    return false;
                FromPageItem(row, pageItem);
                Save();
                return true;
            }
        }

        public void DeletePage(string pageNumber)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageNumber);
                if (row != null)
                {
                    _data.Tables[PagesTable].Rows.Remove(row);
                    Save();
                }
            }
        }

        /// <summary>
        /// The stored package of the page; null when the data core has no such page.
        /// </summary>
        public byte[] PageDocumentDataBytes(string pageNumber)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageNumber);
                return (row == null) ? null : Bytes(row, "Document");
            }
        }

        public void SetPageDocumentDataBytes(byte[] docData, string pageNumber)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageNumber);
                if (row != null)
                {
                    row["Document"] = docData;
                    Save();
                }
            }
        }

        public void InsertPageImage(PageItem pageItem)
        {
            UpdatePageImage(pageItem);
        }

        public void UpdatePageImage(PageItem pageItem)
        {
            lock (_lock)
            {
                DataRow row = FindPage(pageItem.Page);
                if (row != null)
                {
                    row["Image"] = pageItem.ImageData;
                    Save();
                }
            }
        }

        #endregion

        #region Archive

        /// <summary>
        /// The description of every archived page version, in the order they were archived.
        /// </summary>
        public List<DocumentItem> ArchivePages()
        {
            return DocumentItems(ArchivePagesTable);
        }

        /// <summary>
        /// The most recent archived version of the page; null when none is archived.
        /// </summary>
        public PageItem GetArchivePageItem(string pageNumber)
        {
            lock (_lock)
            {
                DataRow latest = null;
                foreach (DataRow row in FindRows(ArchivePagesTable, "Number", pageNumber))
                {
                    if (latest == null || Date(row, "FileDate") > Date(latest, "FileDate"))
                        latest = row;
                }
                return (latest == null) ? null : ToPageItem(latest);
            }
        }

        /// <summary>
        /// Archives the page, its package included, as a version of its mailing.
        /// </summary>
        public bool InsertArchivePageItem(PageItem pageItem)
        {
            lock (_lock)
            {
                DataRow row = _data.Tables[ArchivePagesTable].NewRow();
                FromPageItem(row, pageItem);
                row["ID"] = Guid.NewGuid();
                _data.Tables[ArchivePagesTable].Rows.Add(row);
                Save();
                return true;
            }
        }

        /// <summary>
        /// The package of the page's archived version of that mailing; empty when there is none.
        /// </summary>
        public byte[] ArchivePageDocumentDataBytes(string pageNumber, string mailingNumber)
        {
            lock (_lock)
            {
                DataRow row = FindArchiveRow(pageNumber, mailingNumber);
                return (row == null) ? new byte[0] : Bytes(row, "Document");
            }
        }

        /// <summary>
        /// The ID of the page's archived version of that mailing; Guid.Empty when there is none.
        /// </summary>
        public Guid GetArchivePageMailingPageID(string pageNumber, string mailingNumber)
        {
            lock (_lock)
            {
                DataRow row = FindArchiveRow(pageNumber, mailingNumber);
                return (row == null) ? Guid.Empty : (Guid)row["ID"];
            }
        }

        #endregion

        #region Keywords

        public void InsertKeyword(string pageNumber, string keyword)
        {
            lock (_lock)
            {
                _data.Tables[KeywordsTable].Rows.Add(pageNumber, keyword);
                SaveKeywordsLater();
            }
        }

        public void DeleteKeywords(string pageNumber)
        {
            lock (_lock)
            {
                List<DataRow> rows = FindRows(KeywordsTable, "Page", pageNumber);
                foreach (DataRow row in rows)
                {
                    _data.Tables[KeywordsTable].Rows.Remove(row);
                }
                if (rows.Count > 0)
                    SaveKeywordsLater();
            }
        }

        /// <summary>
        /// The numbers of the pages with a keyword that holds the text, whatever its case.
        /// </summary>
        public List<string> KeywordPages(string text)
        {
            List<string> pages = new List<string>();
            lock (_lock)
            {
                foreach (DataRow row in _data.Tables[KeywordsTable].Rows)
                {
                    string page = Text(row, "Page");
                    if (Text(row, "Keyword").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 && !pages.Contains(page))
                        pages.Add(page);
                }
            }
            return pages;
        }

        #endregion

        #region Sections

        /// <summary>
        /// The ID of each section that has one, by section name.
        /// </summary>
        public Dictionary<string, string> SectionIDs()
        {
            Dictionary<string, string> sectionIDs = new Dictionary<string, string>();
            lock (_lock)
            {
                foreach (DataRow row in _data.Tables[SectionsTable].Rows)
                {
                    sectionIDs[Text(row, "Section")] = Text(row, "SectionID");
                }
            }
            return sectionIDs;
        }

        #endregion

        #region Rows

        private DataRow FindPage(string pageNumber)
        {
            List<DataRow> rows = FindRows(PagesTable, "Number", pageNumber);
            return (rows.Count == 0) ? null : rows[0];
        }

        private DataRow FindArchiveRow(string pageNumber, string mailingNumber)
        {
            return FindRows(ArchivePagesTable, "Number", pageNumber).Find(r => string.Equals(Text(r, "Mailing"), mailingNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The rows whose column holds the value, compared without regard to case.
        /// </summary>
        private List<DataRow> FindRows(string table, string column, string value)
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in _data.Tables[table].Rows)
            {
                if (string.Equals(Text(row, column), value, StringComparison.OrdinalIgnoreCase))
                    rows.Add(row);
            }
            return rows;
        }

        private List<DocumentItem> DocumentItems(string table)
        {
            List<DocumentItem> items = new List<DocumentItem>();
            lock (_lock)
            {
                foreach (DataRow row in _data.Tables[table].Rows)
                {
                    items.Add(new DocumentItem()
                    {
                        ID = (Guid)row["ID"],
                        Number = Text(row, "Number"),
                        Section = Text(row, "Section"),
                        Title = Text(row, "Title"),
                        Date = Date(row, "Date"),
                        FileDate = Date(row, "FileDate"),
                        MailingNumber = Text(row, "Mailing"),
                        MailingDate = Date(row, "MailingDate"),
                        EffectiveDate = Date(row, "EffectiveDate"),
                        ReplacementDate = Date(row, "ReplacementDate"),
                        Version = (row["Version"] == DBNull.Value) ? 0 : (int)row["Version"],
                        Comment = Text(row, "Comment")
                    });
                }
            }
            return items;
        }

        private static PageItem ToPageItem(DataRow row)
        {
            return new PageItem()
            {
                ID = (Guid)row["ID"],
                Page = Text(row, "Number"),
                Section = Text(row, "Section"),
                Title = Text(row, "Title"),
                Date = Date(row, "Date"),
                FileDate = Date(row, "FileDate"),
                Mailing = Text(row, "Mailing"),
                MailingDate = Date(row, "MailingDate"),
                EffectiveDate = Date(row, "EffectiveDate"),
                ReplacementDate = Date(row, "ReplacementDate"),
                Version = (row["Version"] == DBNull.Value) ? 0 : (int)row["Version"],
                Comment = Text(row, "Comment"),
                DocData = Bytes(row, "Document"),
                ImageData = Bytes(row, "Image")
            };
        }

        private static void FromPageItem(DataRow row, PageItem pageItem)
        {
            row["ID"] = pageItem.ID;
            row["Number"] = pageItem.Page;
            row["Section"] = pageItem.Section;
            row["Title"] = pageItem.Title;
            row["Date"] = pageItem.Date;
            row["FileDate"] = pageItem.FileDate;
            row["Mailing"] = pageItem.Mailing;
            row["MailingDate"] = pageItem.MailingDate;
            row["EffectiveDate"] = pageItem.EffectiveDate;
            row["ReplacementDate"] = pageItem.ReplacementDate;
            row["Version"] = pageItem.Version;
            row["Comment"] = pageItem.Comment;
            row["Document"] = (object)pageItem.DocData ?? DBNull.Value;
            row["Image"] = (object)pageItem.ImageData ?? DBNull.Value;
        }

        private static string Text(DataRow row, string column)
        {
            return (row[column] == DBNull.Value) ? string.Empty : (string)row[column];
        }

        private static DateTime Date(DataRow row, string column)
        {
            return (row[column] == DBNull.Value) ? DateTime.MinValue : (DateTime)row[column];
        }

        private static byte[] Bytes(DataRow row, string column)
        {
            return (row[column] == DBNull.Value) ? new byte[0] : (byte[])row[column];
        }

        #endregion

        /// <summary>
        /// Writes every table to the database file.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataBasePath));
            _data.WriteXml(DataBasePath, XmlWriteMode.IgnoreSchema);
            _unsaved = false;
        }

        /// <summary>
        /// Writes the keyword rows with the next change, or half a second after the last of them,
        /// so that a page's phrases are not written one by one.
        /// </summary>
        private void SaveKeywordsLater()
        {
            _unsaved = true;
            _keywordsSaveTimer.Change(500, Timeout.Infinite);
        }
    }
}
