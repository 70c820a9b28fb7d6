using System.Xml.Linq;

namespace Bookshelf.Base
{
    /// <summary>A bookmark the user made in a book: an EPUB CFI, a page or a Dash place, with its label.</summary>
    public class WUserBookmark
    {
        private readonly WMarkerDatabase fDatabase;
        private readonly string fISBN;
        private string fEpubCFI = string.Empty;
        private string fEpubLabel = string.Empty;
        private WPDFLocation fPDFLocation;
        private string fPDFLabel = string.Empty;
        private WDashBookmark fDashBookmark;
        private string fDashLabel = string.Empty;

        public WUserBookmark(string inISBN)
            : this(WMarkerDatabase.Current, inISBN)
        {
        }

        internal WUserBookmark(WMarkerDatabase inDatabase, string inISBN)
        {
            fDatabase = inDatabase;
            fISBN = inISBN;
        }

        internal string ISBN
        {
            get { return fISBN; }
        }

        public string URL
        {
            get { return "vbk:" + fISBN; }
        }

        internal string EpubCFI
        {
            get { return fEpubCFI; }
        }

        public string EpubLabel
        {
            get { return fEpubLabel; }
        }

        internal WPDFLocation PDFLocation
        {
            get { return fPDFLocation; }
        }

        public string PDFLabel
        {
            get { return fPDFLabel; }
        }

        internal WDashBookmark DashBookmark
        {
            get { return fDashBookmark; }
        }

        public string DashLabel
        {
            get { return fDashLabel; }
        }

        public void SetEpubLocation(string inCFI, string inLabel)
        {
            fEpubCFI = inCFI ?? string.Empty;
            fEpubLabel = inLabel ?? string.Empty;
        }

        internal void SetPDFLocation(WPDFLocation inLocation, string inLabel)
        {
            fPDFLocation = inLocation;
            fPDFLabel = inLabel ?? string.Empty;
        }

        internal void SetDashLocation(WDashBookmark inBookmark, string inLabel)
        {
            fDashBookmark = inBookmark;
            fDashLabel = inLabel ?? string.Empty;
        }

        public void Save()
        {
            fDatabase.SaveBookmark(this);
        }

        public void Delete()
        {
            fDatabase.DeleteBookmark(this);
        }

        internal XElement ToXml()
        {
            return new XElement("bookmark", new XAttribute("isbn", fISBN), new XAttribute("cfi", fEpubCFI),
                new XAttribute("epubLabel", fEpubLabel), new XAttribute("page", fPDFLocation != null ? fPDFLocation.Page : -1),
                new XAttribute("pdfLabel", fPDFLabel),
                new XAttribute("section", fDashBookmark != null ? fDashBookmark.SectionElementID : 0),
                new XAttribute("item", fDashBookmark != null ? fDashBookmark.ItemElementID : 0), new XAttribute("dashLabel", fDashLabel));
        }

        internal static WUserBookmark FromXml(WMarkerDatabase inDatabase, XElement inElement)
        {
            WUserBookmark bookmark = new WUserBookmark(inDatabase, (string)inElement.Attribute("isbn"));
            bookmark.SetEpubLocation((string)inElement.Attribute("cfi"), (string)inElement.Attribute("epubLabel"));
            int page = (int?)inElement.Attribute("page") ?? -1;
            bookmark.SetPDFLocation(page >= 0 ? new WPDFLocation(page) : null, (string)inElement.Attribute("pdfLabel"));
            WDashBookmark dash = new WDashBookmark((int?)inElement.Attribute("section") ?? 0, (int?)inElement.Attribute("item") ?? 0);
            bookmark.SetDashLocation(dash.IsXMLBookmark() ? dash : null, (string)inElement.Attribute("dashLabel"));
            return bookmark;
        }
    }
}
