using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using obdaLor.Model.Common;
using Xunit;

namespace alveTra.Tests.Common
{
    public class UtilsTests
    {
        [Fact]
        public void ResourceStringsFollowTheChosenLanguage()
        {
            CultureInfo before = ResourceStrings.CultureInfo;
            try
            {
                ResourceStrings.CultureInfo = new CultureInfo("en-US");
                Assert.Equal("Error", Utils.GetResourceString(194));
                Assert.Equal("Up to date", Utils.GetResourceString(StringResources.Index.Up_to_date));
                Assert.Equal("A price update is available.", Utils.GetResourceString("Msg.PriceUpdateAvailable.Text"));

                ResourceStrings.CultureInfo = new CultureInfo("fr-CA");
                Assert.Equal("Erreur", Utils.GetResourceString(194));
                Assert.Equal("Catalogue chargé", Utils.GetResourceString(Resx.resDataCoreLoaded));
            }
            finally
            {
                ResourceStrings.CultureInfo = before;
            }
        }

        [Fact]
        public void ExceptionTextListsEveryInnerException()
        {
            var error = new InvalidOperationException("outer", new Exception("middle", new Exception("inner")));
            var messages = new List<string> { "first" };

            Utils.ExpandExceptionMsg(ref messages, error);

            Assert.Equal(new[] { "first", "outer", "middle", "inner" }, messages);
            Assert.Equal("outer" + Environment.NewLine + "middle" + Environment.NewLine + "inner", error.ExpandExceptionToParagraphString());
        }

        [Fact]
        public void PercentIsCounterOverCountAndZeroForAnEmptyCount()
        {
            Assert.Equal(25, Utils.Percent(3, 12));
            Assert.Equal(0, Utils.Percent(3, 0));
        }

        [Fact]
        public void ProcessCheckSeesAndClosesAnotherProcess()
        {
            // A copy of sleep under a name no other process has, so only the test's process is closed.
            string name = "alvs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            Process sleeper = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
            try
            {
                Assert.True(Helpers.IsProcessRunning(name));
                Assert.False(Helpers.IsProcessRunning(name + "x"));

                Helpers.CloseProcess(name);

                Assert.True(sleeper.HasExited);
                Assert.False(Helpers.IsProcessRunning(name));
            }
            finally
            {
                if (!sleeper.HasExited)
                    sleeper.Kill();
                File.Delete(program);
            }
        }
    }
}
