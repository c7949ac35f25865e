using System;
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
        /// Runs the update check against the manifest file and returns the version it announced,
        /// or null when it announced none within three seconds.
        /// </summary>
        private static Version CheckForUpdate(string manifestPath)
        {
            var manager = new DeploymentManager(new Uri(manifestPath).AbsoluteUri, "http://localhost/alveTra/");
            Version available = null;
            var announced = new ManualResetEventSlim();
            manager.OnUpdateAvailable += (s, e) => { available = e.Version; announced.Set(); };
            manager.UpdateCheckAsync();
            announced.Wait(TimeSpan.FromSeconds(3));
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

            Version available = CheckForUpdate(WriteManifest(newer));

            Assert.Equal(newer, available);
        }

        [Fact]
        public void OlderManifestVersionAnnouncesNothing()
        {
            Version current = Assembly.GetEntryAssembly().GetName().Version;

            Version available = CheckForUpdate(WriteManifest(new Version(current.Major - 1, 0)));

            Assert.Null(available);
        }

        [Fact]
        public void UnreadableManifestAnnouncesNothing()
        {
            Version available = CheckForUpdate(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".manifest"));

            Assert.Null(available);
        }
    }
}
