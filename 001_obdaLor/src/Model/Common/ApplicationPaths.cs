using System;
using System.IO;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Folders the program keeps its data in.
    /// </summary>
    public static class ApplicationPaths
    {
        private static string _dataCoreFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "welderia", "DataCores");

        /// <summary>
        /// The folder of the data cores: one subfolder per subscription order, named by its
        /// number, holding that order's data.gdb.
        /// </summary>
        public static string DataCoreFolder
        {
            get { return _dataCoreFolder; }
            set { _dataCoreFolder = value; }
        }
    }
}
