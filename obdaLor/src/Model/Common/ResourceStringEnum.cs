namespace obdaLor.Model.Common
{
    /// <summary>
    /// Names of texts in the string table; Utils.GetResourceString reads each by its name.
    /// </summary>
    public enum ResourceStringEnum
    {
        SourceOnDiskQuestionLabel
    }
}
