/*
 * Checks that data cores shipped in the data directory are installed into an empty data core
 * folder, and that a shipped core replaces the installed one only when its LastUpdate is later.
 * Both folders point into the ContentServer's temporary root. The open cores are closed before the
 * test and in finally, so that cores opened by other tests take no part and none are left open
 * afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using alveTra.Tests.Support;
using obdaLor.Model.Common;
using obdaLor.Model.HostService;
using Xunit;
using DataAccessFileManager = obdaLor.Model.Common.Helpers.DataAccessFileManager;

namespace alveTra.Tests.Common
{
    public class DataAccessFileManagerTests
    {
        [Fact]
        public async Task ShippedDataCoresAreInstalledAndANewerOneReplacesTheInstalled()
        {
            var shipped = new ContentServer();
            shipped.Core.LastUpdate = new DateTime(2026, 1, 1);
            ApplicationPaths.DataDirectory = Path.Combine(shipped.Root, "cores");
            ApplicationPaths.DataCoreFolder = Path.Combine(shipped.Root, "installed");
            DocumentDataCores.CloseDataCores();
            try
            {
                // Nothing has been installed yet, so the check is false. The install then reports
                // one core, and after that the check is true.
                Assert.False(await DataAccessFileManager.ConfigDatabaseExists());
                Assert.Equal(1, DataAccessFileManager.InstallLocalDatabaseFromDataDirectory());
                Assert.True(await DataAccessFileManager.ConfigDatabaseExists());
                // The dates are equal, so nothing is upgraded. Moving the shipped date one month
                // later makes the upgrade count 1, and the core of order 7 then reads the new
                // date.
                Assert.Equal(0, DataAccessFileManager.UpgradeLocalDatabaseFromDataDirectory());

                shipped.Core.LastUpdate = new DateTime(2026, 2, 1);
                Assert.Equal(1, DataAccessFileManager.UpgradeLocalDatabaseFromDataDirectory());
                Assert.Equal(new DateTime(2026, 2, 1), DocumentDataCores.GetDataCore(7).LastUpdate);
            }
            finally
            {
                DocumentDataCores.CloseDataCores();
            }
        }
    }
}
