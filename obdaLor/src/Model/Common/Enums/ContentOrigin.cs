namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// Where the content a view shows comes from.
    /// </summary>
    public enum ContentOrigin
    {
        PriceBook,
        Repository,
        eDirectory,
        eMachine
    }
}
