namespace obdaLor.Model.Common
{
    /// <summary>
    /// Keys of texts in the string table.
    /// </summary>
    public static class Resx
    {
        public const string resDataCoreLoaded = "resDataCoreLoaded";
        public const string resImportingCoreDatabases = "resImportingCoreDatabases";
        public const string resfeCreatingWorkspace = "resfeCreatingWorkspace";
        public const string resfeErrorDescription = "resfeErrorDescription";
    }
}
