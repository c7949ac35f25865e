using System;
using System.IO;
using obdaLor.Model.Contracts;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Folders the program keeps its data in.
    /// </summary>
    public static class ApplicationPaths
    {
        private static string _dataCoreFolder = Constants.CONTENT_ROOT_DIRECTORY;

        /// <summary>
        /// The folder of the data cores: one subfolder per subscription order, named by its
        /// number, holding that order's data.gdb.
        /// </summary>
        public static string DataCoreFolder
        {
            get { return _dataCoreFolder; }
            set { _dataCoreFolder = value; }
        }

        private static string _dataDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// The program's data directory: the data cores shipped with the program, one subfolder
        /// each, beside the program in Data.
        /// </summary>
        public static string DataDirectory
        {
            get { return _dataDirectory; }
            set { _dataDirectory = value; }
        }
    }
}
