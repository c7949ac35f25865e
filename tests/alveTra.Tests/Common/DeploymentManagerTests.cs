using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using obdaLor;
using Xunit;

namespace alveTra.Tests.Common
{
    public class DeploymentManagerTests
    {
        private const string Manifest =
            "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" xmlns:asmv2=\"urn:schemas-microsoft-com:asm.v2\">" +
            "<asmv2:entryPoint><asmv2:assemblyIdentity name=\"alveTra.exe\" version=\"{0}\" /></asmv2:entryPoint></assembly>";

        /// <summary>
        /// Runs the update check against the manifest file and returns the version it announced:
        /// waited for when one is expected, else looked for once the manifest's outcome was told
        /// (OnGetManifest comes first); error is the download error that outcome carried.
        /// </summary>
        private static Version CheckForUpdate(string manifestPath, bool announces, out Exception error)
        {
            var manager = new DeploymentManager(new Uri(manifestPath).AbsoluteUri, "http://localhost/alveTra/");
            Version available = null;
            Exception manifestError = null;
            var told = new ManualResetEventSlim();
            var announced = new ManualResetEventSlim();
            // The args of OnGetManifest are of System.Deployment, which the tests only load (the
            // stand-in under Mono), so the handler is bound as one of their base type.
            EventInfo onGetManifest = typeof(DeploymentManager).GetEvent("OnGetManifest");
            Action<object, AsyncCompletedEventArgs> onTold = (s, e) => { manifestError = e.Error; told.Set(); };
            onGetManifest.AddEventHandler(manager, Delegate.CreateDelegate(onGetManifest.EventHandlerType, onTold.Target, onTold.Method));
            manager.OnUpdateAvailable += (s, e) => { available = e.Version; announced.Set(); };
            manager.UpdateCheckAsync();
            Assert.True(told.Wait(TimeSpan.FromSeconds(60)), "the manifest's outcome was not told");
            announced.Wait(TimeSpan.FromSeconds(announces ? 60 : 1));
            error = manifestError;
            return available;
        }

        private static string WriteManifest(Version version)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".manifest");
            File.WriteAllText(path, string.Format(Manifest, version));
            return path;
        }

        [Fact]
        public void NewerManifestVersionAnnouncesAnUpdate()
        {
            Version current = Assembly.GetEntryAssembly().GetName().Version;
            var newer = new Version(current.Major, current.Minor, current.Build, current.Revision + 1);

            Exception error;
            Version available = CheckForUpdate(WriteManifest(newer), true, out error);

            Assert.Equal(newer, available);
        }

        [Fact]
        public void OlderManifestVersionAnnouncesNothing()
        {
            Version current = Assembly.GetEntryAssembly().GetName().Version;

            Exception error;
            Version available = CheckForUpdate(WriteManifest(new Version(current.Major - 1, 0)), false, out error);

            Assert.Null(error);
            Assert.Null(available);
        }

        [Fact]
        public void AnUnreadableManifestIsToldWithItsErrorAndAnnouncesNothing()
        {
            Exception error;
            Version available = CheckForUpdate(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".manifest"), false, out error);

            Assert.NotNull(error);
            Assert.Null(available);
        }
    }
}
