namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// Subscription order values as the web service numbers them.
    /// </summary>
    public static class WinSub
    {
        /// <summary>
        /// The status of a subscription order.
        /// </summary>
        public enum Status
        {
            eGOOD = 0,
            SUBSCRIPTION_STATUS_ACTIVE = eGOOD
        }
    }
}
