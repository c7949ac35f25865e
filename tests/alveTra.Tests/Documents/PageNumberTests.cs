/*
 * Checks that PageNumber splits a leading section letter off the page only for ELGreenBook. "B12"
 * gives section "B", page "12" and prior section "A", and "A3" also gives "A". For eRSR the whole
 * text is the page, and the section and prior section are empty.
 */
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Documents;
using Xunit;

namespace alveTra.Tests.Documents
{
    public class PageNumberTests
    {
        [Fact]
        public void LetteredBooksNameTheSectionBeforeThePage()
        {
            var page = new PageNumber(Service.ELGreenBook, "B12");
            Assert.Equal("B", page.Section);
            Assert.Equal("12", page.Page);
            Assert.Equal("A", page.GetPriorPageSection());
            Assert.Equal("A", new PageNumber(Service.ELGreenBook, "A3").GetPriorPageSection());

            var plain = new PageNumber(Service.eRSR, "B12");
            Assert.Equal(string.Empty, plain.Section);
            Assert.Equal("B12", plain.Page);
            Assert.Equal(string.Empty, plain.GetPriorPageSection());
        }
    }
}
