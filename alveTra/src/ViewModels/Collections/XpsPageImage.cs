namespace alveTra.ViewModels.Collections
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using obdaLor.Model.Documents;

    /// <summary>
    /// A pricebook page made ready to print from the bytes of its package. Its visual is a
    /// picture of the page that no longer reads the package, so Close may come before the
    /// printing.
    /// </summary>
    public class XpsPageImage
    {
        /// <summary>
        /// The resolution the page is drawn at for the printer.
        /// </summary>
        private const double PrintDpi = 200;

        private readonly xpsPage _page;

        /// <summary>
        /// Bytes that are not a readable XPS page throw.
        /// </summary>
        public XpsPageImage(string page, byte[] package)
        {
            _page = new xpsPage(page, package);
        }

        /// <summary>
        /// The page of a keyword search hit, the hit's table and dictionary entries highlighted
        /// on it wherever their text stands. The entries' IDs, the rows of the search they come
        /// from, are not needed to find them on the page.
        /// </summary>
        public XpsPageImage(string page, byte[] package, string table, int tableID, string dictionary, int dictionaryID)
            : this(page, package)
        {
            _page.HighlightPhrase(new[] { table, dictionary }.Where(w => !string.IsNullOrEmpty(w)).ToArray());
        }

        /// <summary>
        /// The page drawn at PrintDpi, the size of the page in WPF units.
        /// </summary>
        public Visual PageVisual
        {
            get
            {
                DocumentPage page = _page.XpsDocumentPaginatorSource.DocumentPaginator.GetPage(0);
                Size size = page.Size;
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * PrintDpi / 96),
                    (int)Math.Ceiling(size.Height * PrintDpi / 96), PrintDpi, PrintDpi, PixelFormats.Pbgra32);
                bitmap.Render(page.Visual);
                bitmap.Freeze();

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawImage(bitmap, new Rect(size));
                }
                return visual;
            }
        }

        /// <summary>
        /// Closes the page's package; a second call does nothing.
        /// </summary>
        public void Close()
        {
            _page.Close();
        }
    }
}
