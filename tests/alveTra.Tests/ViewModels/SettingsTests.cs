using System.Linq;
using alveTra.Settings;
using alveTra.ViewModels;
using obdaLor.Model.Common.Enums;
using Xunit;

namespace alveTra.Tests.ViewModels
{
    public class SettingsTests
    {
        /// <summary>
        /// The program settings window's reset: every settings class reset, then saved, and the
        /// window's rows shown anew.
        /// </summary>
        [Fact]
        public void ResetBringsChangedSettingsBackToTheirDefaults()
        {
            General.Default.DocumentViewerCount = 2;
            General.Default.Language = Language.French;
            Pricebooks.Default.Machine = "OTHER-PC";
            Pricebooks.Default.Service = Service.eRSR;
            General.Default.Save();
            Pricebooks.Default.Save();

            General.Default.Reset();
            Pricebooks.Default.Reset();
            Search.Default.Reset();
            General.Default.Save();
            Pricebooks.Default.Save();
            Search.Default.Save();

            var rows = new ProgramSettingsWindowViewModel().ProgramSettings;
            Assert.Equal(1, rows.Single(r => r.Description == "DocumentViewerCount").Value);
            Assert.Equal(1, General.Default.DocumentViewerCount);
            Assert.Equal(Language.NotSet, General.Default.Language);
            Assert.Equal(string.Empty, Pricebooks.Default.Machine);
            Assert.Equal(Service.none, Pricebooks.Default.Service);
        }
    }
}
