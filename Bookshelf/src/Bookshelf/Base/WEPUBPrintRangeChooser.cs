using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Base
{
    /// <summary>The print range of an EPUB book; the chosen pages are shown in a web view from a print document.</summary>
    public class WEPUBPrintRangeChooser : WPrintRangeChooser
    {
        private readonly string fISBN;
        private readonly string fDocUrl;

        public WEPUBPrintRangeChooser(WPrintInfo inInfo, IBook inBook, string inDocUrl)
            : base(inBook.ISBN, inInfo.PageLabels, inInfo.PrintLimit, inInfo.HasSelection, WOFileRef.UserDataFolder)
        {
            fISBN = inBook.ISBN;
            fDocUrl = inDocUrl;
        }

        public bool RequireAdditionalScreening
        {
            get { return RequiresAdditionalScreening; }
        }

        public bool WebViewNeedsRefresh()
        {
            return fRangeChanged;
        }

        public void ClearWebViewRefreshFlag()
        {
            fRangeChanged = false;
        }

        /// <summary>
        /// Writes the print document (XHTML of the chosen pages, each headed by the print header that WEPUBHttpAPP holds) where
        /// the web view can load it, pages resolved against the book's document; returns its URL.
        /// </summary>
        public string LoadXML(string inXML)
        {
            XDocument doc = XDocument.Parse(inXML);
            XNamespace xhtml = doc.Root.Name.Namespace;
            if (!string.IsNullOrEmpty(fDocUrl))
            {
                doc.Root.AddFirst(new XElement(xhtml + "head", new XElement(xhtml + "base", new XAttribute("href", fDocUrl))));
            }
            if (WEPUBHttpAPP.PrintHeader.Length > 0)
            {
                foreach (XElement page in doc.Root.Descendants(xhtml + "div").ToList())
                {
                    page.AddFirst(new XElement(xhtml + "p", WebUtility.HtmlDecode(WEPUBHttpAPP.PrintHeader)));
                }
            }
            string path = Path.Combine(Path.GetTempPath(), "Bookshelf print " + fISBN + ".xhtml");
            doc.Save(path);
            return new Uri(path).AbsoluteUri;
        }
    }
}
