using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace obdaLor.Model.Documents
{
    /// <summary>
    /// Reading of the XPS page packages through System.IO.Packaging and the parts' XML alone, so
    /// that it needs no WPF.
    /// </summary>
    public static class Extensions
    {
        #region XPS names

        private const string FixedRepresentationRelationship = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";
        private static readonly XNamespace XpsNamespace = "http://schemas.microsoft.com/xps/2005/06";

        #endregion

        /// <summary>
        /// The phrases of the package's fixed pages, in document order: one for each Glyphs
        /// element whose UnicodeString is not empty. The package is followed from its root
        /// relationship to the FixedDocumentSequence, its FixedDocuments and their FixedPages; a
        /// package without that relationship is no page, and throws.
        /// </summary>
        public static List<xpsPage.xpsPagePhrase> FixedPagePhrases(Package package, string pageNumber)
        {
            List<xpsPage.xpsPagePhrase> phrases = new List<xpsPage.xpsPagePhrase>();
            PackageRelationship root = package.GetRelationshipsByType(FixedRepresentationRelationship).First();
            Uri sequenceUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), root.TargetUri);

            foreach (Uri documentUri in ReferencedParts(package, sequenceUri, "DocumentReference"))
            {
                foreach (Uri pageUri in ReferencedParts(package, documentUri, "PageContent"))
                {
                    foreach (XElement glyphs in ReadPart(package, pageUri).Descendants(XpsNamespace + "Glyphs"))
                    {
                        string content = (string)glyphs.Attribute("UnicodeString");
                        if (string.IsNullOrEmpty(content))
                            continue;

                        phrases.Add(new xpsPage.xpsPagePhrase()
                        {
                            Content = content,
                            OriginX = ReadDouble(glyphs, "OriginX"),
                            OriginY = ReadDouble(glyphs, "OriginY")
                        });
                    }
                }
            }
            return phrases;
        }

        #region Parts

        /// <summary>
        /// The parts that the elements of that name in the part point at through their Source
        /// attribute, in their order.
        /// </summary>
        private static IEnumerable<Uri> ReferencedParts(Package package, Uri partUri, string elementName)
        {
            return ReadPart(package, partUri)
                .Descendants(XpsNamespace + elementName)
                .Select(e => PackUriHelper.ResolvePartUri(partUri, new Uri((string)e.Attribute("Source"), UriKind.Relative)))
                .ToList();
        }

        private static XDocument ReadPart(Package package, Uri partUri)
        {
            using (var stream = package.GetPart(partUri).GetStream())
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// The number in the attribute; NaN, as WPF's Glyphs has it, when the attribute is missing.
        /// </summary>
        private static double ReadDouble(XElement element, string attributeName)
        {
            string value = (string)element.Attribute(attributeName);
            return string.IsNullOrEmpty(value) ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
