/*
 * Declares the WCF service contract that clients call to check the settings host is reachable and
 * to read or change its licence text, automatic update flag, proxy address and the two
 * remote-client update permissions.
 */
using System.ServiceModel;

namespace telroLor
{
    [ServiceContract()]
    public interface IServicesSettingsContract
    {
        [OperationContract]
        bool PingHost();

#region WELDERIA.license
        [OperationContract]
        string GetLicense();
#endregion

#region Software Update
        [OperationContract]
        bool GetAutoRunUpdate();

        [OperationContract]
        bool SetAutoRunUpdate(bool _value);

        /// <summary>
        /// Returns a bool, unlike the void proxy and remote-client setters, so callers get a result
        /// back from storing the licence.
        /// </summary>
        [OperationContract]
        bool SetLicense(string _value);

        [OperationContract]
        string GetProxyAddress();

        [OperationContract]
        void SetProxyAddress(string _value);

        [OperationContract]
        bool GetRemoteClientsCanRunUpdates();

        [OperationContract]
        void SetRemoteClientsCanRunUpdates(bool _value);

        [OperationContract]
        bool GetRemoteClientsNotifiedOfUpdates();

        [OperationContract]
        void SetRemoteClientsNotifiedOfUpdates(bool _value);

#endregion

    }
}
