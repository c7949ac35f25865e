using System;
using obdaLor.Model.Common;

namespace obdaLor.Models
{
    /// <summary>
    /// The content machines the Reader has connected to in this session.
    /// </summary>
    public class welderiaEndpoints : ExObservableCollection<welderiaEndpoint>
    {
        /// <summary>
        /// The endpoint whose document services have that address, whatever its case; null when
        /// none has.
        /// </summary>
        public welderiaEndpoint EndpointByURL(string url)
        {
            foreach (welderiaEndpoint endpoint in this)
            {
                if (string.Equals(endpoint.EndpointUrl, url, StringComparison.OrdinalIgnoreCase))
                    return endpoint;
            }
            return null;
        }
    }
}
