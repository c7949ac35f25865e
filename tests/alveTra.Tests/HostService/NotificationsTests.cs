/*
 * Hosts the notifications service on a free loopback port and has Window instances subscribe to it
 * as callback clients. Each window queues every notice it gets as one "|"-joined line. A
 * DocumentServicesNotificationsService publishes the notices, and each test reads the queues with
 * a timeout to see who got what, in what order. The tests cover delivery to every subscriber,
 * unsubscribing, a subscriber whose channel was aborted, and a host that went down and came back.
 * The last one checks a shutdown notice that, after the publisher unsubscribes, skips the window
 * registered under this computer's name.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using obdaLor.Model.Common;
using obdaLor.Model.HostService;
using Xunit;

namespace alveTra.Tests.HostService
{
    /// <summary>
    /// The notifications service hosted on a loopback port, with windows subscribed to it and the
    /// publisher the windows call.
    /// </summary>
    public class NotificationsTests : IDisposable
    {
        private readonly DocumentServicesNotificationsService _publisher;

        public NotificationsTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 asks the system for a free port; the listener stops so the callback host can
            // bind that port.
            HostServiceCallbackFactory.TcpServiceHostPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            HostServiceCallbackFactory.StartHost();
            _publisher = new DocumentServicesNotificationsService();
        }

        public void Dispose()
        {
            // Abort tears the host down without waiting for sessions to close, which windows in a
            // test may still hold open.
            HostServiceCallbackFactory.Host.Abort();
        }

        /// <summary>
        /// A window that writes down the price-update and install notices it gets.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        internal class Window : IDocumentServicesNotificationsSubscriberContract
        {
            /// <summary>
            /// Callbacks add from WCF threads while the test takes on its own, which
            /// BlockingCollection allows without a lock.
            /// </summary>
            private readonly BlockingCollection<string> _notices = new BlockingCollection<string>();

            public TcpNotificationClient Subscribe()
            {
                // The window is the InstanceContext that receives the callbacks; this overload
                // subscribes with no machine name.
                var client = new TcpNotificationClient(new InstanceContext(this), "localhost");
                client.Open();
                client.Subscribe();
                return client;
            }

            /// <summary>
            /// Subscribes through a channel of its own, which the test may keep open or abort.
            /// </summary>
            public IDocumentServicesNotificationsContract Subscribe(string machineName)
            {
                // A channel of its own on the host's binding and address, so the window subscribes
                // under a machine name chosen by the test.
                var channel = new DuplexChannelFactory<IDocumentServicesNotificationsContract>(new InstanceContext(this),
                    HostServiceCallbackFactory.NetTcpServiceBinding, HostServiceCallbackFactory.NetTcpServiceAddress("localhost")).CreateChannel();
                channel.Subscribe(machineName);
                return channel;
            }

            public string Next(int milliseconds = 10000)
            {
                string notice;
                // Waits up to the given time and returns null if nothing arrived; 0 checks without
                // waiting.
                return _notices.TryTake(out notice, milliseconds) ? notice : null;
            }

            private void Note(params object[] values)
            {
                // Note("completed", "HOST", "7", 40, 40, "done") queues
                // "completed|HOST|7|40|40|done".
                _notices.Add(string.Join("|", values));
            }

            /// <summary>
            /// Records only whether an error came, as True or False.
            /// </summary>
            public void CheckedPriceUpdateAvailable(string machineName, string orderNumber, string mailingNumber, string mailingDate, int documentCount, Exception error) { Note("available", machineName, orderNumber, mailingNumber, mailingDate, documentCount, error == null); }
            /// <summary>
            /// Records the error's message and its inner exception's message, so it expects an
            /// error with an inner exception, as the one progress test sends.
            /// </summary>
            public void PriceUpdateProgress(string machineName, string orderNumber, int counter, int count, string page, string message, Exception error) { Note("progress", machineName, orderNumber, counter, count, page, message, error.Message, error.InnerException.Message); }
            public void PriceUpdateCompleted(string machineName, string orderNumber, int counter, int count, string message) { Note("completed", machineName, orderNumber, counter, count, message); }
            /// <summary>
            /// Callbacks with empty bodies record nothing, so no test can observe them.
            /// </summary>
            public void PriceUpdateAborted(string machineName, string orderNumber, int counter, int count, string message) { }
            public void DataCoreInstalled(string machineName, string rootPath, string orderNumber, bool result, Exception error) { Note("installed", orderNumber, result); }
            public void MachineIDRegistered(string machineName, string orderNumber, string machineID, bool result, Exception error) { Note("registered", machineName, orderNumber, machineID, result, error.Message); }
            public void OnServiceOrderRefreshed(string machineName, string orderNumber) { }
            public void ConnectionPing(string machineName, DateTime time) { }
            public void AttachedDevicesChanged() { }
            /// <summary>
            /// Records whether the endpoint URI arrived as null.
            /// </summary>
            public void EndpointShutdown(string endpointName, Uri endpointUri) { Note("shutdown", endpointName, endpointUri == null); }
            public void RemoteConnectionsTestCompleted(string machineName, bool passed, string message) { Note("connections", machineName, passed, message); }
            public void WindowsServiceUpgradeAvailable(string machineName, string version, string path) { }
            public void UserLogin(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time) { }
            public void UserLogout(int iService, int iPriceRegion, int orderNumber, string userName, string machineName, DateTime time) { }
        }

        [Fact]
        public void EverySubscriberGetsThePriceUpdateNoticesWithTheirValues()
        {
            var first = new Window();
            var second = new Window();
            first.Subscribe();
            second.Subscribe();

            // The exception crosses the channel: each window gets its message and its inner
            // exception's message.
            _publisher.PublishPriceUpdateProgress("HOST", "7", 3, 40, "12A", "Updated", new InvalidOperationException("page failed", new System.IO.IOException("disk full")));
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 40, 40, "done");
            _publisher.PublishCheckedPriceUpdateAvailable("HOST", "7", "M5", "01/02/2024", 12, null);

            foreach (Window window in new[] { first, second })
            {
                // Each window gets the three notices in the order they were published.
                Assert.Equal("progress|HOST|7|3|40|12A|Updated|page failed|disk full", window.Next());
                Assert.Equal("completed|HOST|7|40|40|done", window.Next());
                Assert.Equal("available|HOST|7|M5|01/02/2024|12|True", window.Next());
            }
        }

        [Fact]
        public void AfterOneUnsubscribesOnlyTheOtherGetsTheNotices()
        {
            var leaving = new Window();
            var keptOpen = new Window();
            var staying = new Window();
            // leaving unsubscribes through its client; keptOpen subscribes as PC2 and unsubscribes
            // but keeps its channel open, so only the subscription is gone.
            leaving.Subscribe().Unsubscribe();
            keptOpen.Subscribe("PC2").Unsubscribe();
            staying.Subscribe();

            _publisher.PublishPriceUpdateCompleted("HOST", "7", 1, 1, "done");

            Assert.Equal("completed|HOST|7|1|1|done", staying.Next());
            Assert.Null(leaving.Next(300));
            // Checked with no wait, because staying's notice has already arrived by now.
            Assert.Null(keptOpen.Next(0));
        }

        [Fact]
        public void ASubscriberWhoseChannelClosedIsDroppedAndTheOthersStillGetTheNotices()
        {
            var gone = new Window();
            var staying = new Window();
            var channel = (ICommunicationObject)gone.Subscribe("GONE");
            staying.Subscribe();
            // The channel is aborted after both windows subscribe, so the publisher still lists
            // gone when it publishes.
            channel.Abort();

            _publisher.PublishPriceUpdateCompleted("HOST", "7", 1, 2, "first");
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 2, 2, "second");

            Assert.Equal("completed|HOST|7|1|2|first", staying.Next());
            // Both notices arrive in order, so the dead subscriber blocks neither of them.
            Assert.Equal("completed|HOST|7|2|2|second", staying.Next());
            Assert.Null(gone.Next(300));
        }

        [Fact]
        public void NoticesWhileTheServiceIsGoneAreLostAndTheNextOneReachesItBack()
        {
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 1, 3, "first");
            // With the host aborted, the next two publishes have nowhere to go; the test continues
            // only because they throw nothing.
            HostServiceCallbackFactory.Host.Abort();
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 2, 3, "lost");
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 2, 3, "lost");
            // StartHost binds the same static port again, and the window subscribes to the new
            // host before the notice it expects is sent.
            HostServiceCallbackFactory.StartHost();
            var window = new Window();
            window.Subscribe();

            // The publisher reaches the restarted host, and the new subscriber gets the notice.
            _publisher.PublishPriceUpdateCompleted("HOST", "7", 3, 3, "back");

            Assert.Equal("completed|HOST|7|3|3|back", window.Next());
        }

        [Fact]
        public void TheShutdownNoticeAfterUnsubscribeReachesOnlyTheOtherMachines()
        {
            var own = new Window();
            var other = new Window();
            // own subscribes under this computer's full name, other under a different name.
            own.Subscribe(Helpers.NetworkBrowser.FullComputerName());
            other.Subscribe("OTHER-PC");

            // Once the publisher unsubscribes, the shutdown notice reaches OTHER-PC and not the
            // window registered under this machine's name.
            _publisher.Unsubscribe();
            _publisher.PublishEndpointShutdown("HOST", null);

            // True because the URI sent was null.
            Assert.Equal("shutdown|HOST|True", other.Next());
            Assert.Null(own.Next(300));
        }
    }
}
