/*
 * Builds XPS page packages in memory from lines of text and writes byte arrays to files;
 * ContentServer uses Page both for the packages it stores in the data core and for the .xps files
 * it publishes. Page lays the package out as a chain of parts: the package root relationship
 * points to the sequence, the sequence's DocumentReference to the document, the document's
 * PageContent to the page, and the page's Glyphs and required-resource relationship to the font
 * part.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security;
using System.Text;

namespace alveTra.Tests.Support
{
    /// <summary>
    /// XPS page packages made in memory: one FixedDocumentSequence, one FixedDocument, one
    /// FixedPage with one Glyphs per line of text.
    /// </summary>
    internal static class XpsPages
    {
        private const string Xps = "http://schemas.microsoft.com/xps/2005/06";
        /// <summary>
        /// Used both as each Glyphs FontUri and as the font part's name, so the page's font
        /// reference resolves to the part created below.
        /// </summary>
        private const string Font = "/Resources/4C5D6E7F-0000-1111-2222-333344445555.odttf";

        public static byte[] Page(params string[] lines)
        {
            var glyphs = lines.Select((line, i) => string.Format(
                "<Glyphs OriginX=\"10\" OriginY=\"{0}\" FontRenderingEmSize=\"12\" FontUri=\"{1}\" UnicodeString=\"{2}\" Fill=\"#FF000000\" />",
                20 + 16 * i, Font, SecurityElement.Escape(line)));

            using (var stream = new MemoryStream())
            {
                // The package has to be disposed before ToArray below, because the parts and the
                // content types are written into the stream when the package closes.
                using (Package package = Package.Open(stream, FileMode.Create))
                {
                    // The relative Source resolves against the sequence's location at the package
                    // root, giving the document part name created next.
                    PackagePart sequence = AddPart(package, "/FixedDocumentSequence.fdseq", "fixeddocumentsequence",
                        "<FixedDocumentSequence xmlns=\"" + Xps + "\"><DocumentReference Source=\"Documents/1/FixedDocument.fdoc\" /></FixedDocumentSequence>");
                    AddPart(package, "/Documents/1/FixedDocument.fdoc", "fixeddocument",
                        "<FixedDocument xmlns=\"" + Xps + "\"><PageContent Source=\"Pages/1.fpage\" /></FixedDocument>");
                    PackagePart page = AddPart(package, "/Documents/1/Pages/1.fpage", "fixedpage",
                        "<FixedPage Width=\"816\" Height=\"1056\" xmlns=\"" + Xps + "\" xml:lang=\"en-US\">" + string.Concat(glyphs) + "</FixedPage>");
                    // Gives the font part content so that it is a real part the Glyphs can refer
                    // to.
                    PackagePart font = package.CreatePart(new Uri(Font, UriKind.Relative), "application/vnd.ms-package.obfuscated-opentype");
                    using (Stream fontStream = font.GetStream())
                    {
                        fontStream.Write(new byte[64], 0, 64);
                    }

                    package.CreateRelationship(sequence.Uri, TargetMode.Internal, Xps + "/fixedrepresentation");
                    // Marks the font as a resource the page needs; the package-level relationship
                    // above is the one readers follow to find the sequence.
                    page.CreateRelationship(font.Uri, TargetMode.Internal, Xps + "/required-resource");
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Creates the folder if needed, overwrites any file of the same name, and returns the full
        /// path written.
        /// </summary>
        public static string WriteFile(string folder, string name, byte[] bytes)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static PackagePart AddPart(Package package, string name, string kind, string xml)
        {
            // The content type comes from the kind: fixedpage gives
            // application/vnd.ms-package.xps-fixedpage+xml.
            PackagePart part = package.CreatePart(new Uri(name, UriKind.Relative), "application/vnd.ms-package.xps-" + kind + "+xml");
            using (Stream partStream = part.GetStream())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                partStream.Write(bytes, 0, bytes.Length);
            }
            return part;
        }
    }
}
