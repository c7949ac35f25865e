/*
 * Defines the view-model types for alert notifications. There is an observable list of alert
 * items, and each item carries service, price region, machine and order identity, an optional tag
 * with an alert ID and an exception, and a nested list of page-numbered messages. Each item
 * watches its own message list and sets IsAlertMessagesVisible whenever that list changes, so
 * bindings see the flag follow the message count. Items and messages define equality through
 * IEquatable, so list lookups such as Contains or IndexOf treat separately built objects as the
 * same alert.
 */
using obdaLor.Model.Common;
using Enums = obdaLor.Model.Common.Enums;
using System;

namespace alveTra.ViewModels.Collections
{
    public class AlertNotificationItems : ExObservableCollection<AlertNotificationItem>
    {
        public AlertNotificationItems()
        {
        }
    }



    /// <summary>
    /// Represents a item contained of alert notification collection
    /// </summary>
    public class AlertNotificationItem : NotificationEntity, IEquatable<AlertNotificationItem>
    {
        private Enums.Language _eLanguage;

        /// <summary>
        /// Raises change notification only when the language actually differs. The plain
        /// auto-properties below raise none when set.
        /// </summary>
        public Enums.Language eLanguage
        {
            get { return _eLanguage; }
            set
            {
                if (_eLanguage != value)
                {
                    _eLanguage = value;
                    RaisePropertyChanged("eLanguage");
                }
            }
        }

        public Enums.Service eService { get; set; }
        public Enums.PriceRegion ePriceRegion { get; set; }

        public int OrderNum { get; set; }
        public string Message { get; set; }
        private bool _IsAlertMessagesVisible;

        public bool IsAlertMessagesVisible
        {
            get { return _IsAlertMessagesVisible; }
            set
            {
                if (_IsAlertMessagesVisible != value)
                {
                    _IsAlertMessagesVisible = value;
                    RaisePropertyChanged("IsAlertMessagesVisible");
                }
            }
        }
        
        public bool IsRunUpdateButtonVisible { get; set; }
        public string MachineName { get; set; }
        public int PriceUpdateDocumentsAvailable { get; set; }

        /// <summary>
        /// May be null; Equals then skips the AlertID check.
        /// </summary>
        public AlertTag Tag { get; set; }

        public ExObservableCollection<AlertMessage> AlertMessages { get; set; }


     
        /// <summary>
        /// Represents the tag of an alert
        /// </summary>
        public class AlertTag : NotificationEntity
        {
            public enum eAlertID
            {
                Empty = 0,
                UpdateAvailable = 1,
                RunUpdateException = 2,
                ExpiredOrder = 3
            }

            private eAlertID _AlertID;

            public eAlertID AlertID
            {
                get { return _AlertID; }
                set
                {
                    if (_AlertID != value)
                    {
                        _AlertID = value;
                        RaisePropertyChanged("AlertID");
                    }
                }
            }

            /// <summary>
            /// Typed as object, so any value can be stored. The setter compares by reference before
            /// notifying.
            /// </summary>
            private object _Exception;

            public object Exception
            {
                get { return _Exception; }
                set
                {
                    if (_Exception != value)
                    {
                        _Exception = value;
                        RaisePropertyChanged("Exception");
                    }
                }
            }

            public AlertTag()
            { }
        }

        /// <summary>
        /// Represents a alert message
        /// </summary>
        public class AlertMessage : NotificationEntity, IEquatable<AlertMessage>
        {
            public String PageNumber { get; set; }
            public String Message { get; set; }

            public AlertMessage()
            {
                PageNumber = String.Empty;
                Message = String.Empty;
            }

            public AlertMessage(String pageNumber, String message)
            {
                PageNumber = pageNumber;
                Message = message;
            }

            #region IEquatable<AlertMessage> Members

            /// <summary>
            /// Only PageNumber decides equality, so two messages on the same page with different
            /// text count as equal.
            /// </summary>
            public bool Equals(AlertMessage other)
            {
                return string.Equals(PageNumber, other.PageNumber);
            }

            #endregion
        }

        public enum eAlert
        {
            Empty = 0,
            UpdateAvailable = 1,
            RunUpdateException = 2,
            ExpiredOrder = 3
        };

        public AlertNotificationItem()
        {
            OrderNum = 0;
            Message = "";
            PriceUpdateDocumentsAvailable = 0;
            AlertMessages = new ExObservableCollection<AlertMessage>();
            // The handler is attached only to the collection created here. If a different
            // collection is assigned to AlertMessages later, IsAlertMessagesVisible no longer
            // follows it.
            AlertMessages.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AlertMessages_CollectionChanged);
        }

        void AlertMessages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            // Runs after every add, remove, replace or reset, so the flag becomes true on the
            // first message and false once the list is emptied. Because the setter ignores
            // unchanged values, repeated adds raise only one notification.
            if (AlertMessages.Count > 0)
            {
                this.IsAlertMessagesVisible = true;
            }
            else
            {
                this.IsAlertMessagesVisible = false;
            }
        }

        #region IEquatable<AlertNotificationItem> Members

        /// <summary>
        /// Compares service, price region, machine name and order number in that order, and returns
        /// false at the first mismatch.
        /// </summary>
        public bool Equals(AlertNotificationItem other)
        {
            if (this.eService != other.eService) return false;
            if (this.ePriceRegion != other.ePriceRegion) return false;
            // Names that differ only in case (current culture) are treated as the same machine; an
            // alert with no machine name matches only another without one.
            if (string.Compare(this.MachineName, other.MachineName, StringComparison.CurrentCultureIgnoreCase) != 0) return false;
            if (this.OrderNum != other.OrderNum) return false;
            // AlertID is compared only when both items carry a tag. If either tag is null, the
            // fields above decide alone: two items with the same service, region, machine and
            // order, one tagged ExpiredOrder and one untagged, are equal.
            if (this.Tag != null && other.Tag != null)
            {
                if (this.Tag.AlertID != other.Tag.AlertID) return false;
                return true;
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
