using obdaLor.Model.Common.Enums;

namespace obdaLor.Model.Documents
{
    /// <summary>
    /// A page number read as its section and its page within the section. The lettered books
    /// (EL Base Price, Green Book, Water Book and Cook Mold) number their pages with the
    /// section's letter first, e.g. "B12": section "B", page "12". Any other book's page numbers
    /// name no section: the page is the whole number.
    /// </summary>
    public class PageNumber
    {
        public PageNumber(Service service, string page)
        {
            bool lettered = service == Service.ELBasePrice || service == Service.ELGreenBook
                || service == Service.ELWaterBook || service == Service.ELCookMold;
            if (lettered && page.Length > 1 && char.IsLetter(page[0]))
            {
                Section = page.Substring(0, 1);
                Page = page.Substring(1);
            }
            else
            {
                Section = string.Empty;
                Page = page;
            }
        }

        public string Section { get; private set; }

        public string Page { get; private set; }

        /// <summary>
        /// The section before the page's: the letter before its letter, "A" giving "A". A page
        /// of no section, or of a first section, gives its own section.
        /// </summary>
        public string GetPriorPageSection()
        {
            if (Section.Length == 0 || char.ToUpperInvariant(Section[0]) == 'A')
                return Section;
            return ((char)(Section[0] - 1)).ToString();
        }
    }
}
