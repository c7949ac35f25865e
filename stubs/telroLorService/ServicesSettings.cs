// Stand-in for the settings part of the telroLor Windows service: hosts IServicesSettingsContract
// on ServiceSettingsHostCore's net.tcp address of this machine and keeps the values in a file of
// "name=value" lines. The licence calls are refused: the stand-in keeps no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using telroLor;

namespace telroLorService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class ServicesSettings : IServicesSettingsContract
    {
        private readonly string _valuesFile;

        public ServicesSettings(string valuesFile)
        {
            _valuesFile = valuesFile;
        }

        /// <summary>
        /// Opens the settings of the values file on ServiceSettingsHostCore.TcpServiceHostPort.
        /// </summary>
        public static ServiceHost Open(string valuesFile)
        {
            ServiceHost host = new ServiceHost(new ServicesSettings(valuesFile));
            host.AddServiceEndpoint(typeof(IServicesSettingsContract), ServiceSettingsHostCore.NetTcpServiceBinding,
                ServiceSettingsHostCore.NetTcpServiceAddress("localhost", ServiceSettingsHostCore.TcpServiceHostPort));
            host.Open();
            return host;
        }

        private Dictionary<string, string> Values()
        {
            if (!File.Exists(_valuesFile))
                return new Dictionary<string, string>();
            return File.ReadAllLines(_valuesFile).Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        private string Get(string name, string none)
        {
            string value;
            return Values().TryGetValue(name, out value) ? value : none;
        }

        private void Set(string name, object value)
        {
            Dictionary<string, string> values = Values();
            values[name] = value.ToString();
            File.WriteAllLines(_valuesFile, values.Select(v => v.Key + "=" + v.Value));
        }

        public bool PingHost()
        {
            return true;
        }

        public string GetLicense()
        {
            throw new FaultException("The telroLor stand-in keeps no licence.");
        }

        public bool SetLicense(string _value)
        {
            throw new FaultException("The telroLor stand-in keeps no licence.");
        }

        public bool GetAutoRunUpdate()
        {
            return bool.Parse(Get("AutoRunUpdate", "False"));
        }

        public bool SetAutoRunUpdate(bool _value)
        {
            Set("AutoRunUpdate", _value);
            return true;
        }

        public string GetProxyAddress()
        {
            return Get("ProxyAddress", string.Empty);
        }

        public void SetProxyAddress(string _value)
        {
            Set("ProxyAddress", _value);
        }

        public bool GetRemoteClientsCanRunUpdates()
        {
            return bool.Parse(Get("RemoteClientsCanRunUpdates", "False"));
        }

        public void SetRemoteClientsCanRunUpdates(bool _value)
        {
            Set("RemoteClientsCanRunUpdates", _value);
        }

        public bool GetRemoteClientsNotifiedOfUpdates()
        {
            return bool.Parse(Get("RemoteClientsNotifiedOfUpdates", "False"));
        }

        public void SetRemoteClientsNotifiedOfUpdates(bool _value)
        {
            Set("RemoteClientsNotifiedOfUpdates", _value);
        }
    }
}
