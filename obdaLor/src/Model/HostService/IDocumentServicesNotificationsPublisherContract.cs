using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// Publishing to a content machine's notifications: each notice of the subscriber contract,
    /// sent here, goes on to every subscriber.
    /// </summary>
    [ServiceContract]
    public interface IDocumentServicesNotificationsPublisherContract : IDocumentServicesNotificationsSubscriberContract
    {
        /// <summary>
        /// Drops every subscriber of the machine.
        /// </summary>
        [OperationContract]
        void UnsubscribeMachine(string machineName);
    }
}
