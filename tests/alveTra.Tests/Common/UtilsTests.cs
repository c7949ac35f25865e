/*
 * Checks Helpers.IsProcessRunning and Helpers.CloseProcess against a real child process. That
 * process is started from a copy of /bin/sleep, so the test needs a system that has that program.
 */
using System;
using System.Diagnostics;
using System.IO;
using obdaLor.Model.Common;
using Xunit;

namespace alveTra.Tests.Common
{
    public class UtilsTests
    {
        [Fact]
        public void ProcessCheckSeesAndClosesAnotherProcess()
        {
            // A copy of sleep under a name no other process has, so only the test's process is closed.
            string name = "alvs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string program = Path.Combine(Path.GetTempPath(), name);
            // The copy carries a random eight-character suffix, so its process name matches no
            // other process on the machine.
            File.Copy("/bin/sleep", program);
            Process sleeper = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
            try
            {
                Assert.True(Helpers.IsProcessRunning(name));
                // A name one letter longer must not match the running process.
                Assert.False(Helpers.IsProcessRunning(name + "x"));

                Helpers.CloseProcess(name);

                // The process is expected to have exited by the time CloseProcess returns.
                Assert.True(sleeper.HasExited);
                Assert.False(Helpers.IsProcessRunning(name));
            }
            finally
            {
                // This runs even when an assert fails, so the sleeper is never left running for
                // its 60 seconds and the copied program is always deleted.
                if (!sleeper.HasExited)
                    sleeper.Kill();
                File.Delete(program);
            }
        }
    }
}
