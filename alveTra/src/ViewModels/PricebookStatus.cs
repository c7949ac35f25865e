namespace alveTra.ViewModels
{
    /// <summary>
    /// What a pricebook source is busy with.
    /// </summary>
    public enum PricebookStatus
    {
        ReadyState,
        DownLoadBusyState
    }
}
