/*
 * Models one remote machine in a connection list, with a change-notifying name, connection state,
 * status message and description, plus address and port settings. TestConnection pings the machine
 * by name and writes progress, success or failure details into Message. The Message setter keeps
 * IsMessageActive in step, so a view can show or hide the text. Equality, used by list lookups
 * through IEquatable, treats machine names that differ only in case as the same machine.
 */
using obdaLor.Model.Common;
using Enums = obdaLor.Model.Common.Enums;
using obdaLor.Models;
using System;
using System.Collections.Generic;

namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// Represents connection item
    /// </summary>
    [Serializable]
    public class ConnectionMachineCollectionItem : NotificationEntity, IEquatable<ConnectionMachineCollectionItem>
    {
        private bool _IsConnected;

        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    RaisePropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// Read from ResourceStrings on every access; this property never raises change
        /// notification itself.
        /// </summary>
        public Enums.Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }

        private string _MachineName;

        public string MachineName
        {
            get { return _MachineName; }
            set
            {
                if (_MachineName != value)
                {
                    _MachineName = value;
                    RaisePropertyChanged("MachineName");
                }
            }
        }

        private string _Message;

        public string Message
        {
            get { return _Message; }
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    // IsMessageActive is updated before the Message notification, so listeners
                    // reacting to Message already see the matching flag. An empty or null message
                    // makes it false.
                    IsMessageActive = !string.IsNullOrEmpty(value);
                    RaisePropertyChanged("Message");
                }
            }
        }

        private bool _IsMessageActive;

        public bool IsMessageActive
        {
            get { return _IsMessageActive; }
            set
            {
                if (_IsMessageActive != value)
                {
                    _IsMessageActive = value;
                    RaisePropertyChanged("IsMessageActive");
                }
            }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// The machine's address, when it is reached by address rather than by name.
        /// </summary>
        public string MachineIp { get; set; }

        /// <summary>
        /// The port of the machine's document services.
        /// </summary>
        public int ServicePort { get; set; } = obdaLor.Models.welderiaEndpoint.WindowsServiceDocumentServicesPort;

        public ConnectionMachineCollectionItem()
        {

        }

        public ConnectionMachineCollectionItem(String machineName)
        {
            MachineName = machineName;
        }

        /// <summary>
        /// Test connection to remote machine
        /// </summary>
        public async void TestConnection()
        {
            // Being async void, this method cannot be awaited and its callers see no failure. Any
            // exception, including one from the ping, is caught below and appended to Message.
            try
            {
                // Does nothing when already connected or when no machine name is set. Once a ping
                // succeeds, later calls are ignored until IsConnected is reset.
                if (!IsConnected)
                {
                    if (!String.IsNullOrEmpty(_MachineName))
                    {
                        // The endpoint is built from MachineName alone; MachineIp and ServicePort
                        // are not used here.
                        var endpoint = new welderiaEndpoint(MachineName);
                        // A status text is shown while the ping is awaited and is replaced once
                        // the ping completes.
                        Message = Utils.GetResourceString(444);
                        IsConnected = await endpoint.PingMachine();
                        if (_IsConnected)
                        {
                            Message = String.Empty;
                        }
                        else
                        {
                            // On failure, each expanded exception message follows the failure text
                            // on its own line, each ending with a newline.
                            Message = Utils.GetResourceString(445);
                            if (endpoint.LastException != null)
                            {
                                Message += System.Environment.NewLine;
                                var messages = new List<String>();
                                Utils.ExpandExceptionMsg(ref messages, endpoint.LastException);
                                foreach (var message in messages)
                                {
                                    Message += message + System.Environment.NewLine;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Appends to whatever Message holds at that moment, for example the in-progress
                // text if the ping itself threw.
                Message += System.Environment.NewLine;
                var messages = new List<String>();
                Utils.ExpandExceptionMsg(ref messages, ex);
                foreach (var message in messages)
                {
                    Message += message + System.Environment.NewLine;
                }
            }
        }

        #region IEquatable<ConnectionMachineCollectionItem> Members

        /// <summary>
        /// Explicit implementation, so it is reached through IEquatable, as list lookups do, and
        /// not through a plain call on the class. Two null names compare equal.
        /// </summary>
        bool IEquatable<ConnectionMachineCollectionItem>.Equals(ConnectionMachineCollectionItem other)
        {
            return string.Equals(MachineName, other.MachineName, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion
    }
}
