namespace obdaLor.Model.Common
{
    /// <summary>
    /// Names of texts in the string table; Utils.GetResourceString reads each by its name.
    /// </summary>
    public static class StringResources
    {
        public enum Index
        {
            DataUpdateAbort,
            DataUpdateComplete,
            DataUpdateComplete_Errors,
            DataUpdateErrors,
            DataUpdateProcess,
            OrderErrorTitle,
            Remote,
            RunningDataUpdate,
            RunningUpdateFromRemote,
            SubscriptionCancelled,
            SubscriptionExpiry,
            SubscriptionStatus,
            Ui_OrderNr_Input_Label,
            Up_to_date,
            UpdateAvailable,
            UpdateAvailableDocuments_Count
        }
    }
}
