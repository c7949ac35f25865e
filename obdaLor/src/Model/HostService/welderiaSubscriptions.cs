using System;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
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

        /// <summary>
        /// The position of the order's subscription; -1 when it is not in the list.
        /// </summary>
        public int FindSubscriptionIndex(int orderNumber)
        {
            return IndexOf(s => s.OrderNumber == orderNumber);
        }

        /// <summary>
        /// The position of the first subscription to the service and region; -1 when none is.
        /// </summary>
        public int FindSubscriptionIndex(Service service, PriceRegion priceRegion)
        {
            return IndexOf(s => s.eService == service && s.eRegion == priceRegion);
        }

        public welderiaSubscription FindSubscription(int orderNumber)
        {
            int index = FindSubscriptionIndex(orderNumber);
            return (index > -1) ? this[index] : null;
        }

        public welderiaSubscription FindSubscription(Service service, PriceRegion priceRegion)
        {
            int index = FindSubscriptionIndex(service, priceRegion);
            return (index > -1) ? this[index] : null;
        }

        /// <summary>
        /// Makes the views of the list show the subscription as it is now: it takes the place of
        /// the entry of its order when it is another object, and every one of its properties is
        /// told changed. A subscription of an order not in the list changes nothing.
        /// </summary>
        public void RefreshSubscriptionViewModel(welderiaSubscription subscription)
        {
            int index = FindSubscriptionIndex(subscription.OrderNumber);
            if (index < 0)
                return;
            if (!ReferenceEquals(this[index], subscription))
                this[index] = subscription;
            subscription.RaisePropertyChanged(string.Empty);
        }

        private int IndexOf(Func<welderiaSubscription, bool> match)
        {
            for (int i = 0; i < Count; i++)
            {
                if (match(this[i]))
                    return i;
            }
            return -1;
        }

        #endregion
    }
}
