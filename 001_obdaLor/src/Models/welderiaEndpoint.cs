using System;
using System.ServiceModel;
using System.Threading.Tasks;
using obdaLor.Model.Common;
using obdaLor.Model.HostService;

namespace obdaLor.Models
{
    /// <summary>
    /// A content machine the Reader connects to: the machine whose document services host the
    /// data cores of its subscriptions.
    /// </summary>
    public class welderiaEndpoint : NotificationEntity
    {
        #region Class Data

        /// <summary>
        /// The port the telroLor Windows service (or a Reader hosting them itself) serves the
        /// document services on.
        /// </summary>
        public static int WindowsServiceDocumentServicesPort = 9500;

        #endregion

        #region Constructors

        public welderiaEndpoint(string machineName)
        {
            _machineName = machineName;
        }

        #endregion

        #region Properties

        private string _machineName;
        /// <summary>
        /// The name (or address) of the content machine.
        /// </summary>
        public string MachineName
        {
            get { return _machineName; }
            set
            {
                if (_machineName != value)
                {
                    _machineName = value;
                    RaisePropertyChanged("MachineName");
                }
            }
        }

        private Exception _lastException;
        /// <summary>
        /// Why the last call to the machine failed; null after one that succeeded.
        /// </summary>
        public Exception LastException
        {
            get { return _lastException; }
            set
            {
                if (_lastException != value)
                {
                    _lastException = value;
                    RaisePropertyChanged("LastException");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Pings the machine's document services on a pool thread. True when they answer; false,
        /// with LastException telling why, when they cannot be reached.
        /// </summary>
        public Task<bool> PingMachine()
        {
            string machineName = MachineName;
            return TaskEx.Run(() =>
            {
                IDocumentServicesContract contentService = null;
                try
                {
                    contentService = HostServiceFactory.TcpDocumentServiceClient(machineName, WindowsServiceDocumentServicesPort);
                    contentService.PingHost();
                    LastException = null;
                    return true;
                }
                catch (Exception e)
                {
                    LastException = e;
                    return false;
                }
                finally
                {
                    CloseChannel(contentService);
                }
            });
        }

        /// <summary>
        /// Closes an open channel, and aborts one that faulted; errors while closing are ignored
        /// so that they never hide the result of the call.
        /// </summary>
        private static void CloseChannel(IDocumentServicesContract contentService)
        {
            ICommunicationObject contractObject = contentService as ICommunicationObject;
            if (contractObject == null)
                return;

            try
            {
                if (contractObject.State == CommunicationState.Opened)
                    contractObject.Close();
                else if (contractObject.State == CommunicationState.Faulted)
                    contractObject.Abort();
            }
            catch
            {
                contractObject.Abort();
            }
        }

        #endregion
    }
}
