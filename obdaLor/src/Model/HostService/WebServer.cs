using System.Threading.Tasks;
using obdaLor.Models;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// This machine's document services, the server the Readers read its pricebooks from.
    /// </summary>
    public class WebServer
    {
        private static readonly WebServer _current = new WebServer();

        private WebServer()
        {
        }

        public static WebServer Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Whether this machine's document services answer, whoever hosts them: this Reader or
        /// the telroLor service.
        /// </summary>
        public Task<bool> IsRunning()
        {
            return new welderiaEndpoint("localhost").PingMachine();
        }
    }
}
