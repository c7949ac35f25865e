/*
 * Fans out each publisher call to the callback channel of every subscribed session. Subscribe and
 * Unsubscribe come in on the subscriber contract and find the caller by its session id.
 * UnsubscribeMachine and the notice methods come in on the publisher contract. Each notice method
 * only wraps its arguments in a lambda that Deliver then runs against every callback. The service
 * is one instance taking one call at a time, so the shared subscriber list is never touched by two
 * calls at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The notifications service of a content machine: it keeps its subscribers by machine name
    /// and hands each published notice to every one; a subscriber whose channel has gone is
    /// dropped, and the others still get the notice. Calls are taken one at a time, so notices
    /// reach the subscribers in the order they were published.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class DocumentServicesNotifications : IDocumentServicesNotificationsContract, IDocumentServicesNotificationsPublisherContract
    {
        /// <summary>
        /// One entry per session; the machine name is kept only so that UnsubscribeMachine can find
        /// the entries.
        /// </summary>
        private class Subscriber
        {
            public string MachineName;
            /// <summary>
            /// The session of the subscriber's channel: the one thing that tells a subscriber's
            /// later calls, as Mono gives each call a new callback object.
            /// </summary>
            public string SessionId;
            public IDocumentServicesNotificationsSubscriberContract Callback;
        }

        /// <summary>
        /// Kept in subscription order, and Deliver walks it in that order, so earlier subscribers
        /// hear each notice first.
        /// </summary>
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();

        /// <summary>
        /// Hands the notice to each subscriber in turn; one whose channel fails is dropped.
        /// </summary>
        private void Deliver(Action<IDocumentServicesNotificationsSubscriberContract> notice)
        {
            // Loops over a copy because a failed subscriber is removed inside the loop; removing
            // from the list being enumerated would throw.
            foreach (Subscriber subscriber in _subscribers.ToList())
            {
                try
                {
                    // The filter catches only exceptions that IsChannelGone accepts. Any other
                    // exception leaves Deliver, and the subscribers after this one miss the
                    // notice.
                    notice(subscriber.Callback);
                }
                catch (Exception ex) when (HostServiceCallbackFactory.IsChannelGone(ex))
                {
                    // The entry is removed first, then its callback channel is aborted, not
                    // closed, since the channel has already failed.
                    _subscribers.Remove(subscriber);
                    ((ICommunicationObject)subscriber.Callback).Abort();
                }
            }
        }

        #region IDocumentServicesNotificationsContract Members

        /// <summary>
        /// Keeps the caller's channel, once, under its machine name.
        /// </summary>
        public void Subscribe(string machineName)
        {
            // The caller is known by the session of the channel it called on, not by the machine
            // name it passes.
            string sessionId = OperationContext.Current.SessionId;
            // A second Subscribe from the same session changes nothing, even with another machine
            // name; the first name stays.
            if (!_subscribers.Any(s => s.SessionId == sessionId))
                _subscribers.Add(new Subscriber() { MachineName = machineName, SessionId = sessionId, Callback = OperationContext.Current.GetCallbackChannel<IDocumentServicesNotificationsSubscriberContract>() });
        }

        public void Unsubscribe()
        {
            string sessionId = OperationContext.Current.SessionId;
            // Removes the caller's entry if there is one; a session that never subscribed is a
            // no-op.
            _subscribers.RemoveAll(s => s.SessionId == sessionId);
        }

        #endregion

        #region IDocumentServicesNotificationsPublisherContract Members

        public void UnsubscribeMachine(string machineName)
        {
            // Ignores case, so "HOST1" drops the subscribers of "host1". A null name matches only
            // entries stored with a null name.
            _subscribers.RemoveAll(s => string.Equals(s.MachineName, machineName, StringComparison.OrdinalIgnoreCase));
        }

        public void CheckedPriceUpdateAvailable(string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error)
        {
            // The machine name is only carried to the subscribers; every subscriber gets the
            // notice, whatever machine it names.
            Deliver(s => s.CheckedPriceUpdateAvailable(machineName, orderNumber, mailingNumber, mailingDate, documentCount, error));
        }

        public void PriceUpdateProgress(string machineName, string orderNumber, int counter, int count, string page, string message, Exception error)
        {
            Deliver(s => s.PriceUpdateProgress(machineName, orderNumber, counter, count, page, message, error));
        }

        public void PriceUpdateAborted(string machineName, string orderNumber, int counter, int count, string message)
        {
            Deliver(s => s.PriceUpdateAborted(machineName, orderNumber, counter, count, message));
        }

        public void PriceUpdateCompleted(string machineName, string orderNumber, int counter, int count, string message)
        {
            Deliver(s => s.PriceUpdateCompleted(machineName, orderNumber, counter, count, message));
        }

        public void DataCoreInstalled(string machineName, string rootPath, string orderNumber, bool result, Exception error)
        {
            Deliver(s => s.DataCoreInstalled(machineName, rootPath, orderNumber, result, error));
        }

        public void MachineIDRegistered(string machineName, string orderNumber, string machineID, bool result, Exception error)
        {
            Deliver(s => s.MachineIDRegistered(machineName, orderNumber, machineID, result, error));
        }

        public void OnServiceOrderRefreshed(string machineName, string orderNumber)
        {
            Deliver(s => s.OnServiceOrderRefreshed(machineName, orderNumber));
        }

        public void ConnectionPing(string machineName, DateTime time)
        {
            Deliver(s => s.ConnectionPing(machineName, time));
        }

        /// <summary>
        /// Carries no machine name, so the notice itself does not say which machine's devices
        /// changed.
        /// </summary>
        public void AttachedDevicesChanged()
        {
            Deliver(s => s.AttachedDevicesChanged());
        }

        public void EndpointShutdown(string endpointName, Uri endpointUri)
        {
            // Sent to the subscribers as is; this service keeps all its subscribers after passing
            // it on.
            Deliver(s => s.EndpointShutdown(endpointName, endpointUri));
        }

        public void RemoteConnectionsTestCompleted(string machineName, bool passed, string message)
        {
            Deliver(s => s.RemoteConnectionsTestCompleted(machineName, passed, message));
        }

        public void WindowsServiceUpgradeAvailable(string machineName, string version, string path)
        {
            Deliver(s => s.WindowsServiceUpgradeAvailable(machineName, version, path));
        }

        public void UserLogin(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
        {
            // The integers and the user name go out unchanged; this service does not read or check
            // them.
            Deliver(s => s.UserLogin(iService, iPriceRegion, orderNumber, userName, machineName, time));
        }

        public void UserLogout(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time)
        {
            Deliver(s => s.UserLogout(iService, iPriceRegion, orderNumber, userName, machineName, time));
        }

        #endregion
    }
}
