/*
 * Checks three view-model collections with input built in memory. MailingsCollection is expected
 * to group mailings by the year of their date and to rewrite a setup-style number into a
 * description. AlertNotificationItems is expected to match alerts by order and machine name, with
 * case ignored. SourceRibbonGroupViewModel is expected to keep one Machines entry per machine name
 * for as long as any data core source with that name remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alveTra.ViewModels;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataContract;
using obdaLor.Model.HostService;
using Xunit;

namespace alveTra.Tests.Common
{
    public class CollectionsTests
    {
        [Fact]
        public void MailingsAreGroupedByYearAndSetupNumbersRewritten()
        {
            // The mailings are given out of year order, with 2024 between two 2023 ones, so the
            // first assert shows that the groups come out sorted by year whatever the input order
            // is.
            var mailings = new List<Mailing>
            {
                new Mailing { Number = "Setup 12-3", Date = new DateTime(2023, 2, 1) },
                new Mailing { Number = "2401", Date = new DateTime(2024, 1, 15) },
                new Mailing { Number = "2307", Date = new DateTime(2023, 7, 1) }
            };

            var collection = new MailingsCollection(Service.Contents, PriceRegion.LondonCommon, mailings);

            Assert.Equal(new[] { 2023, 2024 }, collection.Select(i => i.Year));
            Assert.Equal(new[] { 2, 1 }, collection.Select(i => i.MailingsCount));
            // The asserts expect "Setup 12-3" to be described as "RX123", with the prefix replaced
            // and the dash dropped, while a plain number such as "2307" keeps its text.
            Assert.Equal(new[] { "RX123", "2307" }, collection[0].Mailings.Select(m => m.Description));
            Assert.Equal("2401", collection[1].Mailings[0].Description);
        }

        /// <summary>
        /// The window finds an alert it has already listed by order and machine, case aside.
        /// </summary>
        [Fact]
        public void AnAlertWithNoMachineNameMatchesOnlyAnotherWithout()
        {
            // This alert leaves MachineName unset, so the first Contains checks that an unset name
            // does not match "pc1" for the same order 7.
            var alerts = new AlertNotificationItems { new AlertNotificationItem { OrderNum = 7 } };
            var named = new AlertNotificationItem { OrderNum = 7, MachineName = "pc1" };

            Assert.False(alerts.Contains(named));
            Assert.True(alerts.Contains(new AlertNotificationItem { OrderNum = 7 }));
            alerts.Add(named);
            // After Add the named alert sits at index 1, and a lookup with "PC1" still finds it,
            // so machine names compare without case.
            Assert.Equal(1, alerts.IndexOf(new AlertNotificationItem { OrderNum = 7, MachineName = "PC1" }));
        }

        /// <summary>
        /// The locations list holds one entry per machine of the data core sources.
        /// </summary>
        [Fact]
        public void AMachineStaysListedWhileAnyOfItsSourcesRemains()
        {
            var model = new SourceRibbonGroupViewModel();
            // The two sources differ in order and only in the case of their machine name, so they
            // share one Machines entry.
            DataCoreSource first = new DataCoreSource { MachineName = "PC1", OrderNum = 3 }, second = new DataCoreSource { MachineName = "pc1", OrderNum = 4 };
            model.DataCoreSources.Add(first);
            model.DataCoreSources.Add(second);

            model.DataCoreSources.Remove(first);
            // The remaining entry still reads "PC1", the spelling of the source that was added
            // first, even though that source is gone.
            Assert.Equal("PC1", Assert.Single(model.Machines).MachineName);
            model.DataCoreSources.Remove(second);
            // Removing the machine's last source removes its entry as well.
            Assert.Empty(model.Machines);
        }
    }
}
