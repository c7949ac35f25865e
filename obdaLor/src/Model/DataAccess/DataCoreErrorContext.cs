using System;

namespace obdaLor.Model.DataAccess
{
    /// <summary>
    /// What went wrong while a data core was written for the caller.
    /// </summary>
    public class DataCoreErrorContext
    {
        /// <summary>
        /// Why the write failed; null while none did.
        /// </summary>
        public Exception Error { get; set; }
    }
}
