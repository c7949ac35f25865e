/*
 * Holds the state the data tools window binds to: a fixed list of two tools, the tool picked, the
 * data core they work on, and two separate sets of progress fields, one for a tool run and one,
 * prefixed Archive, for an archive import. Each changing value is set through SetValue with its
 * own property name. DataCore is a plain auto-property and is not set through SetValue. The nested
 * DataTool pairs a TaskOperation with the text the list shows for it.
 */
using System.Collections.Generic;
using obdaLor.Model.DataAccess;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the data tools window: the tools it runs on a data core, the one chosen and
    /// the progress of a run and of an archive import.
    /// </summary>
    public class DataToolsWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Built once per view model, and its entries fix the list's order, RebuildKeywords first.
        /// A tool the window should offer has to be added here.
        /// </summary>
        private readonly List<DataTool> _DataTools = new List<DataTool>()
        {
            new DataTool(DataTool.TaskOperation.RebuildKeywords, "Rebuild keywords"),
            new DataTool(DataTool.TaskOperation.ValidatePages, "Validate pages")
        };

        /// <summary>
        /// The tools the window runs, offered in its tool list.
        /// </summary>
        public List<DataTool> DataTools
        {
            // Hands out the same List each time. A List raises no collection change, so entries
            // added after the window has bound to it do not appear there.
            get { return _DataTools; }
        }

        /// <summary>
        /// The data core the tools run on.
        /// </summary>
        public DataCore DataCore { get; set; }

        /// <summary>
        /// Starts null, before any tool is picked.
        /// </summary>
        private DataTool _SelectedDataTool;
        public DataTool SelectedDataTool
        {
            get { return _SelectedDataTool; }
            set { SetValue(ref _SelectedDataTool, value, "SelectedDataTool"); }
        }

        private bool _IsToolRunning;
        public bool IsToolRunning
        {
            get { return _IsToolRunning; }
            set { SetValue(ref _IsToolRunning, value, "IsToolRunning"); }
        }

        private string _TitleMessage;
        public string TitleMessage
        {
            get { return _TitleMessage; }
            set { SetValue(ref _TitleMessage, value, "TitleMessage"); }
        }

        private bool _IsMessageGridVisible;
        public bool IsMessageGridVisible
        {
            get { return _IsMessageGridVisible; }
            set { SetValue(ref _IsMessageGridVisible, value, "IsMessageGridVisible"); }
        }

        private bool _IsProgressGridVisible;
        public bool IsProgressGridVisible
        {
            get { return _IsProgressGridVisible; }
            set { SetValue(ref _IsProgressGridVisible, value, "IsProgressGridVisible"); }
        }

        /// <summary>
        /// ProgressCount and ProgressCounter belong to a tool run. The Archive fields below are the
        /// import's matching pair, kept in separate fields so one run's values do not overwrite the
        /// other's.
        /// </summary>
        private int _ProgressCount;
        public int ProgressCount
        {
            get { return _ProgressCount; }
            set { SetValue(ref _ProgressCount, value, "ProgressCount"); }
        }

        private int _ProgressCounter;
        public int ProgressCounter
        {
            get { return _ProgressCounter; }
            set { SetValue(ref _ProgressCounter, value, "ProgressCounter"); }
        }

        private PageCacheItem _ProgressPageCacheItem;
        /// <summary>
        /// The page the running tool works on.
        /// </summary>
        public PageCacheItem ProgressPageCacheItem
        {
            get { return _ProgressPageCacheItem; }
            set { SetValue(ref _ProgressPageCacheItem, value, "ProgressPageCacheItem"); }
        }

        private string _ProgressMessage;
        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set { SetValue(ref _ProgressMessage, value, "ProgressMessage"); }
        }

        private bool _IsArchiveImportRunning;
        public bool IsArchiveImportRunning
        {
            get { return _IsArchiveImportRunning; }
            set { SetValue(ref _IsArchiveImportRunning, value, "IsArchiveImportRunning"); }
        }

        private int _ArchiveProgressCount;
        public int ArchiveProgressCount
        {
            get { return _ArchiveProgressCount; }
            set { SetValue(ref _ArchiveProgressCount, value, "ArchiveProgressCount"); }
        }

        private int _ArchiveProgressCounter;
        public int ArchiveProgressCounter
        {
            get { return _ArchiveProgressCounter; }
            set { SetValue(ref _ArchiveProgressCounter, value, "ArchiveProgressCounter"); }
        }

        private string _ArchiveProgressMessage;
        public string ArchiveProgressMessage
        {
            get { return _ArchiveProgressMessage; }
            set { SetValue(ref _ArchiveProgressMessage, value, "ArchiveProgressMessage"); }
        }

        /// <summary>
        /// One tool of the window: the work it does on the data core, and its name in the list.
        /// </summary>
        public class DataTool
        {
            /// <summary>
            /// Neither value is checked, so a null description makes ToString return null.
            /// </summary>
            public DataTool(TaskOperation task, string description)
            {
                Task = task;
                Description = description;
            }

            public TaskOperation Task { get; private set; }

            public string Description { get; private set; }

            /// <summary>
            /// A list that shows its items without a template displays this text, so Description is
            /// what the user sees for each tool.
            /// </summary>
            public override string ToString()
            {
                return Description;
            }

            /// <summary>
            /// No values are given, so RebuildKeywords is 0 and ValidatePages is 1.
            /// </summary>
            public enum TaskOperation
            {
                RebuildKeywords,
                ValidatePages
            }
        }
    }
}
