using obdaLor.Model.Common;
using obdaLor.Model.ContentMachine;

namespace obdaLor.ViewModels
{
    /// <summary>
    /// The view of one subscription in the service list.
    /// </summary>
    public class SubscriptionViewModel : NotificationEntity
    {
        public SubscriptionModel Model { get; private set; }
    }
}
