using System;
using obdaLor.Model.Common;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Models
{
    /// <summary>
    /// A subscription order bought for a machine and not installed there yet. Two items are the
    /// same when their orders have the same number.
    /// </summary>
    public class PurchasedOrdersCollectionItem : NotificationEntity, IEquatable<PurchasedOrdersCollectionItem>
    {
        private ServiceOrder _order;
        public ServiceOrder Order
        {
            get { return _order; }
            set
            {
                if (_order != value)
                {
                    _order = value;
                    RaisePropertyChanged("Order");
                }
            }
        }

        #region IEquatable<PurchasedOrdersCollectionItem> Members

        public bool Equals(PurchasedOrdersCollectionItem other)
        {
            if (other == null || other.Order == null || Order == null)
                return false;

            return Order.iNumber == other.Order.iNumber;
        }

        #endregion
    }
}
