using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;

namespace obdaLor.Model.Documents
{
    /// <summary>
    /// One page of the pricebook: an XPS package held in memory, its phrases, and the document
    /// that a viewer shows.
    /// </summary>
    /// <remarks>
    /// The WPF objects are built only when XpsDocumentPaginatorSource or BitmapImageBytes is read,
    /// and are kept in fields of non-WPF types, so that the rest of the class runs where WPF does
    /// not (Mono).
    /// </remarks>
    public class xpsPage
    {
        #region Fields

        private MemoryStream _stream;
        private Package _package;
        private Uri _packageUri;
        private IDisposable _xpsDocument;
        private object _documentSequence;
        private string[] _highlightWords;

        /// <summary>
        /// The documents and pages that hold highlights. A PageContent keeps its loaded page only
        /// through a weak reference, so these keep the highlighted pages alive.
        /// </summary>
        private readonly List<object> _highlightedParts = new List<object>();

        #endregion

        #region Construction

        /// <summary>
        /// Opens the page from the bytes of its package and reads its phrases. Bytes that are not
        /// a readable XPS page throw.
        /// </summary>
        public xpsPage(string pageNumber, byte[] data)
        {
            PackageBytes = data;
            try
            {
                _stream = new MemoryStream(data, false);
                _package = Package.Open(_stream, FileMode.Open, FileAccess.Read);
                Phrases = Extensions.FixedPagePhrases(_package, pageNumber);
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>
        /// Opens the page from the package that the URI points at (file:// or http://).
        /// </summary>
        public xpsPage(string pageNumber, Uri uri)
            : this(pageNumber, Download(uri))
        {
        }

        private static byte[] Download(Uri uri)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadData(uri);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The bytes of the package the page was built from.
        /// </summary>
        public byte[] PackageBytes { get; private set; }

        /// <summary>
        /// The phrases of the page, in document order.
        /// </summary>
        public List<xpsPagePhrase> Phrases { get; private set; }

        /// <summary>
        /// The page's document, for a DocumentViewer: built when first read, with the highlights
        /// of HighlightPhrase drawn over it. The package stays in the PackageStore until Close.
        /// </summary>
        public IDocumentPaginatorSource XpsDocumentPaginatorSource
        {
            get
            {
                if (_documentSequence == null)
                {
                    _packageUri = new Uri("pack://" + Guid.NewGuid().ToString("N") + ".xps");
                    PackageStore.AddPackage(_packageUri, _package);
                    XpsDocument document = new XpsDocument(_package, CompressionOption.Maximum, _packageUri.AbsoluteUri);
                    _xpsDocument = document;

                    FixedDocumentSequence sequence = document.GetFixedDocumentSequence();
                    ApplyHighlights(sequence);
                    _documentSequence = sequence;
                }
                return (IDocumentPaginatorSource)_documentSequence;
            }
        }

        /// <summary>
        /// The first page of the document rendered at 96 dpi, as PNG bytes.
        /// </summary>
        public byte[] BitmapImageBytes
        {
            get
            {
                DocumentPage page = XpsDocumentPaginatorSource.DocumentPaginator.GetPage(0);
                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    (int)Math.Ceiling(page.Size.Width), (int)Math.Ceiling(page.Size.Height), 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(page.Visual);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }
        }

        #endregion

        #region Highlights

        /// <summary>
        /// Remembers the words: the phrases that contain any of them, whatever the case, are
        /// highlighted in the document that XpsDocumentPaginatorSource builds.
        /// </summary>
        public void HighlightPhrase(string[] words)
        {
            _highlightWords = words;
        }

        private bool IsHighlighted(xpsPagePhrase phrase)
        {
            return _highlightWords.Any(w => w.Length > 0 && phrase.Content.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Lays a semi-transparent yellow rectangle over each Glyphs of a highlighted phrase.
        /// </summary>
        private void ApplyHighlights(FixedDocumentSequence sequence)
        {
            if (_highlightWords == null)
                return;

            List<xpsPagePhrase> highlighted = Phrases.Where(IsHighlighted).ToList();
            if (highlighted.Count == 0)
                return;

            foreach (DocumentReference reference in sequence.References)
            {
                FixedDocument document = reference.GetDocument(false);
                _highlightedParts.Add(document);
                foreach (PageContent content in document.Pages)
                {
                    FixedPage page = content.GetPageRoot(false);
                    _highlightedParts.Add(page);
                    foreach (Glyphs glyphs in FindGlyphs(page).ToList())
                    {
                        if (highlighted.Any(p => p.Content == glyphs.UnicodeString && p.OriginX.Equals(glyphs.OriginX) && p.OriginY.Equals(glyphs.OriginY)))
                            AddHighlight(glyphs);
                    }
                }
            }
        }

        private static IEnumerable<Glyphs> FindGlyphs(DependencyObject element)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is Glyphs)
                {
                    yield return (Glyphs)child;
                }
                else if (child is DependencyObject)
                {
                    foreach (Glyphs glyphs in FindGlyphs((DependencyObject)child))
                    {
                        yield return glyphs;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the rectangle beside the Glyphs, over its alignment box and under its transform.
        /// </summary>
        private static void AddHighlight(Glyphs glyphs)
        {
            GlyphRun run = glyphs.ToGlyphRun();
            if (run == null)
                return;

            Rect box = run.ComputeAlignmentBox();
            box.Offset(run.BaselineOrigin.X, run.BaselineOrigin.Y);

            TransformGroup transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(box.X, box.Y));
            transform.Children.Add(glyphs.RenderTransform);

            Rectangle rectangle = new Rectangle()
            {
                Width = box.Width,
                Height = box.Height,
                Fill = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xFF, 0x00)),
                RenderTransform = transform
            };

            if (glyphs.Parent is FixedPage)
                ((FixedPage)glyphs.Parent).Children.Add(rectangle);
            else
                ((System.Windows.Controls.Panel)glyphs.Parent).Children.Add(rectangle);
        }

        #endregion

        /// <summary>
        /// Closes the document and the package, and takes the package out of the PackageStore.
        /// A second call does nothing.
        /// </summary>
        public void Close()
        {
            if (_xpsDocument != null)
            {
                _xpsDocument.Dispose();
                _xpsDocument = null;
            }
            _documentSequence = null;
            _highlightedParts.Clear();
            if (_packageUri != null)
            {
                RemoveFromPackageStore(_packageUri);
                _packageUri = null;
            }
            if (_package != null)
            {
                _package.Close();
                _package = null;
            }
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        /// <summary>
        /// PackageStore is in PresentationCore: it is named only here, reached only when the
        /// document was built, so that Close runs where WPF does not.
        /// </summary>
        private static void RemoveFromPackageStore(Uri packageUri)
        {
            PackageStore.RemovePackage(packageUri);
        }

        /// <summary>
        /// A run of text on the page: the UnicodeString of one Glyphs element, and where it
        /// starts.
        /// </summary>
        public class xpsPagePhrase
        {
            public string Content { get; set; }
            public double OriginX { get; set; }
            public double OriginY { get; set; }
        }
    }
}
