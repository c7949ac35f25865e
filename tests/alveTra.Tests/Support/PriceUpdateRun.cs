using System;
using System.Collections.Generic;
using System.Threading;
using obdaLor.Model.HostService;
using Xunit;

namespace alveTra.Tests.Support
{
    /// <summary>
    /// A price update of the document services, heard through their events.
    /// </summary>
    internal static class PriceUpdateRun
    {
        /// <summary>
        /// Starts the run, and returns the ends the services told, each as "completed" or
        /// "aborted" with its args, once a second end has been waited for as long as a late one
        /// could take; onProgress hears each progress event meanwhile.
        /// </summary>
        internal static List<KeyValuePair<string, DocumentServices.PriceUpdateProgressEventArgs>> Ends(Action start, DocumentServices.PriceUpdateProgressEventHandler onProgress = null)
        {
            var ends = new List<KeyValuePair<string, DocumentServices.PriceUpdateProgressEventArgs>>();
            var ended = new SemaphoreSlim(0);
            Func<string, DocumentServices.PriceUpdateProgressEventHandler> onEnd = how => e => { lock (ends) ends.Add(new KeyValuePair<string, DocumentServices.PriceUpdateProgressEventArgs>(how, e)); ended.Release(); };
            DocumentServices.PriceUpdateProgressEventHandler onCompleted = onEnd("completed"), onAborted = onEnd("aborted");
            DocumentServices.OnPriceUpdateProgress += onProgress;
            DocumentServices.OnPriceUpdateCompleted += onCompleted;
            DocumentServices.OnPriceUpdateAborted += onAborted;
            try
            {
                start();
                Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "no end was told");
                ended.Wait(TimeSpan.FromSeconds(5));
            }
            finally
            {
                DocumentServices.OnPriceUpdateProgress -= onProgress;
                DocumentServices.OnPriceUpdateCompleted -= onCompleted;
                DocumentServices.OnPriceUpdateAborted -= onAborted;
            }
            return ends;
        }
    }
}
