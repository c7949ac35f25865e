using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using alveTra.Tests.Support;
using obdaLor.Model.Documents;
using Xunit;

namespace alveTra.Tests.Documents
{
    public class xpsPageTests
    {
        private static readonly string[] Lines = { "Brake pad", "Disc 280 mm", "Caliper & bracket" };

        [Fact]
        public void PhrasesAreTheGlyphsTextsInOrder()
        {
            using (var stream = new MemoryStream(XpsPages.Page(Lines)))
            using (Package package = Package.Open(stream, FileMode.Open, FileAccess.Read))
            {
                Assert.Equal(Lines, Extensions.FixedPagePhrases(package, "101").Select(p => p.Content));
            }
        }

        [Fact]
        public void BytesThatAreNoPageThrow()
        {
            Exception error = Record.Exception(() => new xpsPage("101", Encoding.ASCII.GetBytes("not a page")));

            Assert.NotNull(error);
            Assert.IsNotType<FileNotFoundException>(error);
        }
    }
}
