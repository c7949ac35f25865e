using obdaLor.Model.Common;
using obdaLor.Models;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The subscriptions installed on one content machine, with the endpoint they were read
    /// from. Each order number is held once.
    /// </summary>
    public class welderiaSubscriptions : ExObservableCollection<welderiaSubscription>
    {
        #region Constructors

        /// <summary>
        /// An empty list tied to no machine, e.g. when the machine could not be asked.
        /// </summary>
        public welderiaSubscriptions()
        {
        }

        public welderiaSubscriptions(welderiaEndpoint endpoint)
        {
            _endpoint = endpoint;
        }

        #endregion

        #region Properties

        private welderiaEndpoint _endpoint;
        /// <summary>
        /// The machine the subscriptions are installed on; null when none is known.
        /// </summary>
        public welderiaEndpoint Endpoint
        {
            get { return _endpoint; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the subscription the machine reported. One with the same order number already in
        /// the list is replaced by the new one, so the list holds the latest report.
        /// </summary>
        public welderiaSubscription AddSubscription(SubscriptionContract subscription)
        {
            welderiaSubscription item = new welderiaSubscription(subscription);
            int index = IndexOf(item);
            if (index > -1)
                this[index] = item;
            else
                Add(item);

            return item;
        }

        #endregion
    }
}
