using System;
using System.IO;

namespace obdaLor.Model.Contracts
{
    /// <summary>
    /// Values the program and its document services agree on.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The folder the data cores are kept in unless another is chosen: welderia\DataCores in
        /// the machine's common application data.
        /// </summary>
        public static readonly string CONTENT_ROOT_DIRECTORY = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "welderia", "DataCores");
    }
}
