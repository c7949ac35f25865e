using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The subscription to a content machine's notifications: a window subscribes through its
    /// duplex channel and gets the notices on it until it unsubscribes or the channel goes.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IDocumentServicesNotificationsSubscriberContract))]
    public interface IDocumentServicesNotificationsContract
    {
        [OperationContract]
        void Subscribe(string machineName);

        [OperationContract]
        void Unsubscribe();
    }
}
