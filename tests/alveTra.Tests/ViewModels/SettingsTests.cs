using alveTra.Settings;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using Xunit;

namespace alveTra.Tests.ViewModels
{
    public class SettingsTests
    {
        /// <summary>
        /// The saved content machines: AddEndpointWindow adds the machine to the locations list
        /// and merges its data cores into the discovered sources, MainWindow.DeleteEndpoint takes
        /// it out of the list; each is read back from the saved settings.
        /// </summary>
        [Fact]
        public void AMachineAddedWithItsDataCoresAndThenDeletedIsReadBackSo()
        {
            Pricebooks.Default.DiscoveredDataCoreSources = new DataCoreSources().Serialize();
            Pricebooks.Default.ConnectionMachines = new ConnectionMachineCollection();
            var source = new DataCoreSource { MachineName = "OTHER-PC", OrderNum = 3, eService = Service.eRSR, ePriceRegion = PriceRegion.ECA, RootPath = @"D:\welderia" };
            var sources = new DataCoreSources(Pricebooks.Default.DiscoveredDataCoreSources);
            sources.Add(source);
            Pricebooks.Default.ConnectionMachines.Add(new ConnectionMachineCollectionItem() { MachineName = "OTHER-PC" });
            Pricebooks.Default.DiscoveredDataCoreSources = sources.Serialize();
            Pricebooks.Default.Save();
            Pricebooks.Default.Reload();

            DataCoreSource saved = Assert.Single(new DataCoreSources(Pricebooks.Default.DiscoveredDataCoreSources));
            Assert.Equal(source, saved);
            Assert.Equal(@"D:\welderia", saved.RootPath);
            ConnectionMachineCollection machines = Pricebooks.Default.ConnectionMachines;
            Assert.Equal("OTHER-PC", Assert.Single(machines).MachineName);

            machines.Remove(machines[0]);
            Pricebooks.Default.ConnectionMachines = machines;
            Pricebooks.Default.Save();
            Pricebooks.Default.Reload();

            Assert.Empty(Pricebooks.Default.ConnectionMachines);
        }
    }
}
