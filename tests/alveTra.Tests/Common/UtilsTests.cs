using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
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
            Process sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            try
            {
                Assert.True(Helpers.IsProcessRunning("sleep"));
                Assert.False(Helpers.IsProcessRunning(Process.GetCurrentProcess().ProcessName + "-none"));

                Helpers.CloseProcess("sleep");

                Assert.True(sleeper.HasExited);
                Assert.False(Helpers.IsProcessRunning("sleep"));
            }
            finally
            {
                if (!sleeper.HasExited)
                    sleeper.Kill();
            }
        }
    }
}
