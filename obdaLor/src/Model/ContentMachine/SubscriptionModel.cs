using System;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;

namespace obdaLor.Model.ContentMachine
{
    /// <summary>
    /// A subscription as the service list shows it: its order, pricebook and data core folder,
    /// with an identity of its own for the list.
    /// </summary>
    public class SubscriptionModel
    {
        #region Events

        public class ActivationEventArgs
        {
        }
        public delegate void OnEndActivationEventHandler(ActivationEventArgs e);

        /// <summary>
        /// Raised when an activation of the order ends.
        /// </summary>
        public event OnEndActivationEventHandler OnEndActivation;

        #endregion

        public Guid GuidID { get; private set; }
        public int OrderNumber { get; private set; }
        public Service eService { get; private set; }
        public PriceRegion ePriceRegion { get; private set; }
        public ServiceOrder ServiceOrder { get; private set; }

        /// <summary>
        /// The folder of the order's data core.
        /// </summary>
        public string RootPath { get; private set; }
    }
}
