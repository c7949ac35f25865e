// Stand-in for the vendor's online web service: a console program that hosts WebService at the
// WebServiceAddress setting of obdaLor (by default on this machine). It answers ping and refuses
// every licence, order and registration call. It runs until Ctrl+C.
using System;
using System.ServiceModel;
using System.Threading;

namespace welderiaWebService
{
    public static class Program
    {
        public static void Main()
        {
            string address = obdaLor.Properties.Settings.Default.WebServiceAddress;
            ServiceHost host = WebService.Open(address);
            Console.WriteLine("welderia web service stand-in at {0}: it answers ping and refuses every licence, order and registration call; Ctrl+C ends it.", address);

            ManualResetEvent end = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                end.Set();
            };
            end.WaitOne();

            host.Close();
        }
    }
}
