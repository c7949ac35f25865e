/*
 * Wraps one subscription as a bindable list entry that exposes its service, price region, order
 * details and display text to a view. The subscription constructor copies the service and region,
 * hooks the model's end-of-activation event and, through the Order setter, fills the formatted
 * order number, term and status strings. The image, colour, descriptions and status message are
 * rebuilt on each read from Service, Region, Order and ContentMachineSource. Most setters raise a
 * change notification only when the value changes, but Order raises its notifications on every
 * assignment. Equals decides identity from the subscription's model rather than from the item's
 * own fields.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;
using obdaLor.Model.ContentMachine;
using obdaLor.ViewModels;

namespace alveTra.ViewModels.Collections
{
    public class ServiceCollectionItem : NotificationEntity, IEquatable<ServiceCollectionItem>
    {
        public ServiceCollectionItem()
        {
        }

        /// <summary>
        /// A null subscription leaves every property at its default; otherwise the field is
        /// assigned and the handler hooked directly, so this constructor adds one handler.
        /// </summary>
        public ServiceCollectionItem(SubscriptionViewModel subscription)
        {
            if (subscription == null)
                return;

            Service = subscription.Model.eService;
            Region = subscription.Model.ePriceRegion;
            _subscription = subscription;
            Subscription.Model.OnEndActivation += new SubscriptionModel.OnEndActivationEventHandler(OnEndActivation);

            // Assigning Order runs its setter, which fills the order strings and sets
            // IsActivationRequired from bActivated.
            if (subscription.Model.ServiceOrder != null)
            {
                Order = subscription.Model.ServiceOrder;
                if (!Order.bActivated)
                    IsActivationRequired = true;
            }
            // The ECA region shows the UI in Russian; every other region uses English.
            if (Region == PriceRegion.ECA)
                UILanguage = Language.eRussian;
            else
                UILanguage = Language.eEnglish;
        }

        /// <summary>
        /// Only re-announces TestResultMessage so bindings read it again once activation ends; the
        /// event arguments are not used.
        /// </summary>
        void OnEndActivation(SubscriptionModel.ActivationEventArgs e)
        {
            RaisePropertyChanged("TestResultMessage");
        }

        public ContentMachineSourceCollectionItem ContentMachineSource
        {
            get;
            set;
        }

        public obdaLor.Model.Common.Enums.Language eLanguage
        {
            // Read from ResourceStrings on every access, independent of UILanguage.
            get { return ResourceStrings.eLanguage; }
        }

        public Service Service
        {
            get;
            set;
        }

        public PriceRegion Region
        {
            get;
            set;
        }

        private SubscriptionViewModel _subscription;
        public SubscriptionViewModel Subscription
        {
            get { return _subscription; }
            // Hooks OnEndActivation on the assigned subscription's model, so the value must carry
            // a non-null Model.
            set
            {
                _subscription = value;
                Subscription.Model.OnEndActivation += new SubscriptionModel.OnEndActivationEventHandler(OnEndActivation);
            }
        }

        /// <summary>
        /// Gets the service image as a ImageSource
        /// </summary>
        public BitmapImage ServiceImage
        {
            get
            {
                // A new BitmapImage is built on every read, from /Images/ followed by the
                // service's image name, resolvable as relative or absolute.
                var returnValue = new BitmapImage();
                returnValue.BeginInit();
                returnValue.UriSource = new Uri("/Images/" + Service.ImageName(), UriKind.RelativeOrAbsolute);
                returnValue.EndInit();
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the service colour as a string
        /// </summary>
        public string ServiceColour
        {
            get
            {
                // Color.ToString yields an ARGB hex string, so eRSR gives #FFFF0000 and any
                // unlisted service gives black, #FF000000.
                switch (Service)
                {
                    case Service.eRSR:
                        return System.Windows.Media.Colors.Red.ToString();
                    case Service.eSPC:
                        return System.Windows.Media.Colors.Blue.ToString();
                    case Service.ePEG:
                        return System.Windows.Media.Colors.Gold.ToString();
                    case Service.eTRN:
                        return System.Windows.Media.Colors.Green.ToString();
                    case Service.eSWL:
                        return System.Windows.Media.Colors.Silver.ToString();
                    case Service.eHazard:
                        return System.Windows.Media.Colors.Yellow.ToString();
                    default:
                        return System.Windows.Media.Colors.Black.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the service description
        /// </summary>
        public string ServiceDescription
        {
            get
            {
                return (Service.Description());
            }
        }

        /// <summary>
        /// Gets the service region description
        /// </summary>
        public string RegionDescription
        {
            get
            {
                return (Region.Description());
            }
        }

        /// <summary>
        /// Gets the location description
        /// ie: Root Path or Machine Name
        /// </summary>
        public string LocationDescription
        {
            get
            {
                // Stays empty when there is no content source or its origin is neither directory
                // nor machine; both other cases use resource string 300 as the label.
                string returnValue = "";

                if (ContentMachineSource == null)
                    return returnValue;

                // Directory sources show the subscription's root path, machine sources the
                // source's machine name.
                if (ContentMachineSource.eOrigin == ContentOrigin.eDirectory)
                    returnValue += (string.Format("{0}: {1}", Utils.GetResourceString(300), Subscription.Model.RootPath));
                else if ((ContentMachineSource.eOrigin == ContentOrigin.eMachine) && (ContentMachineSource != null))
                    returnValue += (string.Format("{0}: {1}", Utils.GetResourceString(300), ContentMachineSource.MachineName));

                return returnValue;
            }
        }

        private ServiceOrder _order;
        public ServiceOrder Order
        {
            get
            {
                return _order;
            }
            set
            {
                // A null order only clears the field: the order strings and activation flag keep
                // their earlier values, though both notifications are still raised.
                _order = value;
                if (Order != null)
                {
                    IsActivationRequired = !Order.bActivated;

                    // Dates use MMM dd yyyy, a short month name, two-digit day and four-digit
                    // year, after the resource 127 label.
                    OrderTerm = string.Format("{0}: {1} to {2}", Utils.GetResourceString(127), Order.dStartDate.ToString("MMM dd yyyy"), Order.dExpiryDate.ToString("MMM dd yyyy"));
                    // Casting iStatus to WinSub.Status puts the enum member's name in the text, or
                    // the bare number when no member matches.
                    OrderStatus = string.Format("{0}: {1}", Utils.GetResourceString(119), (WinSub.Status)Order.iStatus);
                    OrderNumber = string.Format("{0} #: {1}", Utils.GetResourceString(128), Order.iNumber);
                }
                RaisePropertyChanged("Order");
                RaisePropertyChanged("TestResultMessage");
            }
        }

        private bool _isActivationRequired;
        public bool IsActivationRequired
        {
            get { return _isActivationRequired; }
            set
            {
                if (_isActivationRequired != value)
                {
                    _isActivationRequired = value;
                    RaisePropertyChanged("IsActivationRequired");
                    RaisePropertyChanged("TestResultMessage");
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                // Checks run in order: no order, not activated, cancelled, then location, so an
                // unactivated order reports resource 337 even if it also has a cancellation date.
                if (Order == null)
                    return Utils.GetResourceString(338);
                if (!Order.bActivated)
                    return Utils.GetResourceString(337);
                // DateTime.MinValue marks an order with no cancellation date.
                if (Order.dCancelledDate != DateTime.MinValue)
                    return Utils.GetResourceString(38);
                return LocationDescription;
            }
        }

        private string _orderNumber;
        public string OrderNumber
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

        private string _orderTerm;
        public string OrderTerm
        {
            get { return _orderTerm; }
            set
            {
                if (_orderTerm != value)
                {
                    _orderTerm = value;
                    RaisePropertyChanged("OrderTerm");
                }
            }
        }

        private string _orderStatus;
        public string OrderStatus
        {
            get { return _orderStatus; }
            set
            {
                if (_orderStatus != value)
                {
                    _orderStatus = value;
                    RaisePropertyChanged("OrderStatus");
                }
            }
        }

        private Language _uiLanguage;
        public Language UILanguage
        {
            get { return _uiLanguage; }
            set
            {
                if (_uiLanguage != value)
                {
                    _uiLanguage = value;
                    RaisePropertyChanged("UILanguage");
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        private object _serviceCollectionEqualsLock = new object();

        /// <summary>
        /// Rules in order: null other or a missing subscription on either side is unequal; the same
        /// GuidID is equal; when both order numbers are positive they alone decide; otherwise
        /// service and region must both match. Example: differing GuidIDs, order numbers 5 and 0,
        /// same service and region gives true.
        /// </summary>
        public bool Equals(ServiceCollectionItem other)
        {
            if (other == null)
                return false;
            // An item made with the parameterless constructor has no subscription, so it never
            // equals any item, itself included.
            if ((_subscription == null) || (other._subscription == null))
                return false;
            if (_subscription.Model.GuidID == other._subscription.Model.GuidID)
                return true;
            if ((_subscription.Model.OrderNumber > 0) && (other._subscription.Model.OrderNumber > 0))
            {
                if (_subscription.Model.OrderNumber == other._subscription.Model.OrderNumber)
                    return true;
                return false;
            }
            if (_subscription.Model.eService != other._subscription.Model.eService)
                return false;
            if (_subscription.Model.ePriceRegion != other._subscription.Model.ePriceRegion)
                return false;
            return true;
        }
    }
}
