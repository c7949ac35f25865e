using System;
using System.Collections.Generic;
using System.Linq;
using alveTra.ViewModels.Collections;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.DataContract;
using Xunit;

namespace alveTra.Tests.Common
{
    public class CollectionsTests
    {
        [Fact]
        public void MailingsAreGroupedByYearAndSetupNumbersRewritten()
        {
            var mailings = new List<Mailing>
            {
                new Mailing { Number = "Setup 12-3", Date = new DateTime(2023, 2, 1) },
                new Mailing { Number = "2401", Date = new DateTime(2024, 1, 15) },
                new Mailing { Number = "2307", Date = new DateTime(2023, 7, 1) }
            };

            var collection = new MailingsCollection(Service.Contents, PriceRegion.LondonCommon, mailings);

            Assert.Equal(new[] { 2023, 2024 }, collection.Select(i => i.Year));
            Assert.Equal(new[] { 2, 1 }, collection.Select(i => i.MailingsCount));
            Assert.Equal(new[] { "RX123", "2307" }, collection[0].Mailings.Select(m => m.Description));
            Assert.Equal("2401", collection[1].Mailings[0].Description);
        }
    }
}
