namespace obdaLor.Model.welderiaWCFService.Client
{
    /// <summary>
    /// The client of the vendor's online web service.
    /// </summary>
    public class welderiaWCFServiceClient
    {
        /// <summary>
        /// The program name and version the client sends with its calls, e.g. "alveTra - 1.0.0.0".
        /// </summary>
        public static string Version { get; set; }
    }
}
