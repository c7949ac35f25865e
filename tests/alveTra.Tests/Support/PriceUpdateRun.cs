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
        /// Starts the run, and returns the ends the services told, completed or aborted, a second
        /// after the first; onProgress hears each progress event meanwhile.
        /// </summary>
        internal static List<DocumentServices.PriceUpdateProgressEventArgs> Ends(Action start, DocumentServices.PriceUpdateProgressEventHandler onProgress = null)
        {
            var ends = new List<DocumentServices.PriceUpdateProgressEventArgs>();
            var ended = new ManualResetEventSlim();
            DocumentServices.PriceUpdateProgressEventHandler onEnd = e => { lock (ends) ends.Add(e); ended.Set(); };
            DocumentServices.OnPriceUpdateProgress += onProgress;
            DocumentServices.OnPriceUpdateCompleted += onEnd;
            DocumentServices.OnPriceUpdateAborted += onEnd;
            try
            {
                start();
                Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "no end was told");
                Thread.Sleep(1000);
            }
            finally
            {
                DocumentServices.OnPriceUpdateProgress -= onProgress;
                DocumentServices.OnPriceUpdateCompleted -= onEnd;
                DocumentServices.OnPriceUpdateAborted -= onEnd;
            }
            return ends;
        }
    }
}
