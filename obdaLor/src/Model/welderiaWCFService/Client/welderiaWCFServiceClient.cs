using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using obdaLor.Model.Common;
using obdaLor.Models;

namespace obdaLor.Model.welderiaWCFService.Client
{
    /// <summary>
    /// The client of the vendor's online web service, at the WebServiceAddress setting. Each
    /// call opens its own channel; a refusal or a service out of reach is thrown to the caller.
    /// </summary>
    public class welderiaWCFServiceClient
    {
        /// <summary>
        /// The program name and version the client sends with its calls, e.g. "alveTra - 1.0.0.0".
        /// </summary>
        public static string Version { get; set; }

        public static BasicHttpBinding Binding
        {
            get { return new BasicHttpBinding(); }
        }

        /// <summary>
        /// Pings the web service: an empty string when it answers, else the messages of the
        /// error, one line each.
        /// </summary>
        public static string PingWithExceptionMessage()
        {
            try
            {
                Call(s => s.Ping());
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.ExpandExceptionToParagraphString();
            }
        }

        /// <summary>
        /// The orders bought under the licence.
        /// </summary>
        public static List<ServiceOrder> AllOrders(string license)
        {
            return Call(s => s.AllOrders(license));
        }

        public static ServiceOrder RegisterMachineID(string license, int orderNumber, string machineID)
        {
            return Call(s => s.RegisterMachineID(license, orderNumber, machineID));
        }

        public static ServiceOrder RefreshOrder(string license, int orderNumber, string machineID)
        {
            return Call(s => s.RefreshOrder(license, orderNumber, machineID));
        }

        /// <summary>
        /// Makes one call, with Version as its user agent, and closes the channel.
        /// </summary>
        private static T Call<T>(Func<IwelderiaWCFService, T> call)
        {
            IwelderiaWCFService channel = null;
            try
            {
                channel = new ChannelFactory<IwelderiaWCFService>(Binding, obdaLor.Properties.Settings.Default.WebServiceAddress).CreateChannel();
                using (new OperationContextScope((IContextChannel)channel))
                {
                    HttpRequestMessageProperty request = new HttpRequestMessageProperty();
                    if (Version != null)
                        request.Headers[HttpRequestHeader.UserAgent] = Version;
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = request;
                    return call(channel);
                }
            }
            finally
            {
                welderiaEndpoint.CloseChannel(channel);
            }
        }
    }
}
