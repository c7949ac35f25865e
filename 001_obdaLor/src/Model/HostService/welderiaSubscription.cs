using System;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// A subscription order installed on a content machine, as the Reader lists it. Two
    /// subscriptions are the same when their order numbers are.
    /// </summary>
    public class welderiaSubscription : NotificationEntity, IEquatable<welderiaSubscription>
    {
        #region Constructors

        /// <summary>
        /// Takes the order, its service, region and service order from what the machine's
        /// document services report.
        /// </summary>
        public welderiaSubscription(SubscriptionContract subscription)
        {
            _orderNumber = subscription.OrderNumber;
            _eService = subscription.eService;
            _eRegion = subscription.eRegion;
            _serviceOrder = subscription.ServiceOrder;
        }

        #endregion

        #region Properties

        private int _orderNumber;
        public int OrderNumber
        {
            get { return _orderNumber; }
            set
            {
                if (_orderNumber != value)
                {
                    _orderNumber = value;
                    RaisePropertyChanged("OrderNumber");
                }
            }
        }

        private Service _eService;
        public Service eService
        {
            get { return _eService; }
            set
            {
                if (_eService != value)
                {
                    _eService = value;
                    RaisePropertyChanged("eService");
                }
            }
        }

        private PriceRegion _eRegion;
        public PriceRegion eRegion
        {
            get { return _eRegion; }
            set
            {
                if (_eRegion != value)
                {
                    _eRegion = value;
                    RaisePropertyChanged("eRegion");
                }
            }
        }

        private ServiceOrder _serviceOrder;
        /// <summary>
        /// The order as the vendor's web service describes it (term, status, machine).
        /// </summary>
        public ServiceOrder ServiceOrder
        {
            get { return _serviceOrder; }
            set
            {
                if (_serviceOrder != value)
                {
                    _serviceOrder = value;
                    RaisePropertyChanged("ServiceOrder");
                }
            }
        }

        #endregion

        #region IEquatable<welderiaSubscription> Members

        /// <summary>
        /// Compares the order numbers only; null is unequal.
        /// </summary>
        public bool Equals(welderiaSubscription other)
        {
            if (other == null)
                return false;

            return OrderNumber == other.OrderNumber;
        }

        #endregion
    }
}
