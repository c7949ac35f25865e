// Stand-in for ClickOnce's System.Deployment.Application, which Mono does not implement. Only
// the members that obdaLor.DeploymentManager uses: the hosting manager reads the manifest at its
// URI (file:// and http:// through WebRequest) and raises GetManifestCompleted. The tests copy
// this assembly beside their own; Windows keeps the framework's.
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace System.Deployment.Application
{
    public class InPlaceHostingManager
    {
        private readonly Uri _deploymentManifest;

        public event EventHandler<GetManifestCompletedEventArgs> GetManifestCompleted;

        public InPlaceHostingManager(Uri deploymentManifest, bool launchInHostProcess)
        {
            if (deploymentManifest == null)
                throw new ArgumentNullException("deploymentManifest");
            _deploymentManifest = deploymentManifest;
        }

        /// <summary>
        /// Downloads the manifest on a pool thread; the outcome, manifest or error, arrives through
        /// GetManifestCompleted.
        /// </summary>
        public void GetManifestAsync()
        {
            Task.Run(() =>
            {
                string text = null;
                Exception error = null;
                try
                {
                    using (WebResponse response = WebRequest.Create(_deploymentManifest).GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        text = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                EventHandler<GetManifestCompletedEventArgs> handler = GetManifestCompleted;
                if (handler != null)
                    handler(this, new GetManifestCompletedEventArgs(text, error));
            });
        }
    }

    public class GetManifestCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly string _manifest;

        internal GetManifestCompletedEventArgs(string manifest, Exception error)
            : base(error, false, null)
        {
            _manifest = manifest;
        }

        /// <summary>
        /// A new reader over the downloaded manifest; throws the download error when there is one.
        /// </summary>
        public XmlReader ApplicationManifest
        {
            get
            {
                RaiseExceptionIfNecessary();
                return XmlReader.Create(new StringReader(_manifest));
            }
        }
    }

    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DeploymentProgressChangedEventArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }
    }

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CheckForUpdateCompletedEventArgs(Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
        }

        public bool UpdateAvailable { get; internal set; }

        public Version AvailableVersion { get; internal set; }
    }
}
