using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bookshelf.Base
{
    /// <summary>
    /// A link the program follows: vbk:ISBN[/path][?query][#place] into a book, vbk:?cmd=... commands,
    /// vbk://bookshelf, web links and file paths. The place is a CFI (epubcfi(...)), element(N), page(label),
    /// pageid(N), outline(text) or an id.
    /// </summary>
    public class WVSTILink : IDisposable
    {
        private readonly string fHREF;
        private readonly string fProtocol;
        private readonly string fISBN;
        private readonly string fPath;
        private readonly string fQuery;
        private readonly string fPage;
        private readonly int fPageID = -1;
        private readonly string fOutline;
        private string fID;
        private string fCFI;
        private int fElementID = -1;
        private WAnnotation fAnnotation;

        public WVSTILink(string inURL)
        {
            fHREF = inURL ?? string.Empty;
            Match protocol = Regex.Match(fHREF, @"^([A-Za-z][A-Za-z0-9+.-]+):");
            fProtocol = protocol.Success ? protocol.Groups[1].Value.ToLowerInvariant() : string.Empty;
            string rest = fHREF.Substring(protocol.Length);
            string fragment = string.Empty;
            int hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                fragment = Uri.UnescapeDataString(rest.Substring(hash + 1));
                rest = rest.Substring(0, hash);
            }
            int question = rest.IndexOf('?');
            fQuery = question >= 0 ? rest.Substring(question + 1) : string.Empty;
            rest = question >= 0 ? rest.Substring(0, question) : rest;
            if (fProtocol == "vbk")
            {
                rest = rest.TrimStart('/');
                int slash = rest.IndexOf('/');
                string first = slash >= 0 ? rest.Substring(0, slash) : rest;
                bool isBook = first.Length > 0 && first.IndexOf('.') < 0 && !first.Equals("bookshelf", StringComparison.OrdinalIgnoreCase);
                fISBN = isBook ? first : string.Empty;
                fPath = Uri.UnescapeDataString(isBook ? (slash >= 0 ? rest.Substring(slash) : string.Empty) : rest);
            }
            else
            {
                fPath = fProtocol.Length == 0 ? fHREF.Split('?', '#')[0] : string.Empty;
                // the library's own URL of a book: /ISBN.vbk
                Match library = Regex.Match(fPath, @"^/([^/.]+)\.vbk$", RegexOptions.IgnoreCase);
                fISBN = library.Success ? library.Groups[1].Value : string.Empty;
            }
            Match place = Regex.Match(fragment, @"^(epubcfi|element|pageid|page|outline|pointer)\((.*)\)$");
            string kind = place.Success ? place.Groups[1].Value : string.Empty;
            string value = place.Success ? place.Groups[2].Value : fragment;
            fCFI = kind == "epubcfi" ? value : string.Empty;
            fPage = kind == "page" ? value : string.Empty;
            fOutline = kind == "outline" ? value : string.Empty;
            fID = kind == "pointer" || (kind.Length == 0 && fragment.Length > 0) ? value : string.Empty;
            if (kind == "element")
            {
                int.TryParse(value, out fElementID);
            }
            if (kind == "pageid" && !int.TryParse(value, out fPageID))
            {
                fPageID = -1;
            }
            HasPointerFragment = kind == "pointer";
        }

        /// <summary>The local vbk: link a web link to a book (http(s)://.../books/ISBN/...) stands for, or empty.</summary>
        public static string ConvertUniversalURIToLocal(string inURL)
        {
            Match match = Regex.Match(inURL ?? string.Empty, @"^https?://[^/]+/books/([^/?#]+)(.*)$", RegexOptions.IgnoreCase);
            return match.Success ? "vbk:" + match.Groups[1].Value + match.Groups[2].Value : string.Empty;
        }

        #region parts

        public string HREF
        {
            get { return fHREF; }
        }

        public string EncodedURL
        {
            get { return Uri.EscapeUriString(Uri.UnescapeDataString(fHREF)); }
        }

        public string Protocol
        {
            get { return fProtocol; }
        }

        public string ISBN
        {
            get { return fISBN; }
        }

        public string Path
        {
            get { return fPath; }
        }

        public string Extension
        {
            get { return System.IO.Path.GetExtension(fPath).TrimStart('.'); }
        }

        /// <summary>The book's own URL (vbk:ISBN), or the link without query and place.</summary>
        public string BaseURL
        {
            get { return fProtocol == "vbk" && fISBN.Length > 0 ? "vbk:" + fISBN : fHREF.Split('?', '#')[0]; }
        }

        public string GetSearchValue(string inName)
        {
            foreach (string pair in fQuery.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && pair.Substring(0, equals).Equals(inName, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Substring(equals + 1);
                }
            }
            return string.Empty;
        }

        #endregion

        #region place in a book

        public string CFI
        {
            get { return fCFI; }
            set { fCFI = value ?? string.Empty; }
        }

        public string ID
        {
            get { return fID; }
            set { fID = value ?? string.Empty; }
        }

        public int ElementID
        {
            get { return fElementID; }
            set { fElementID = value; }
        }

        public string Page
        {
            get { return fPage; }
        }

        public int PageID
        {
            get { return fPageID; }
        }

        public string Outline
        {
            get { return fOutline; }
        }

        public bool HasPointerFragment { get; private set; }

        public WAnnotation Annotation
        {
            get { return fAnnotation; }
            set { fAnnotation = value; }
        }

        public bool SearchHit { get; set; }

        #endregion

        #region commands

        private string Command
        {
            get { return GetSearchValue("cmd").ToLowerInvariant(); }
        }

        public bool HasSSOToken
        {
            get { return SSOToken.Length > 0; }
        }

        public string SSOToken
        {
            get { return GetSearchValue("sso"); }
        }

        public bool IsSearchRequest()
        {
            return GetSearchValue("q").Length > 0;
        }

        public bool IsBookshelfRequest()
        {
            return fProtocol == "vbk" && (Command == "bookshelf" || fPath.Equals("bookshelf", StringComparison.OrdinalIgnoreCase));
        }

        public bool IsHelpRequest()
        {
            return Command == "help";
        }

        public bool IsEStoreRequest()
        {
            return Command == "estore";
        }

        public bool IsFeedbackRequest()
        {
            return Command == "feedback";
        }

        public bool IsSubscribeRequest()
        {
            return Command == "subscribe" || GetSearchValue("subscribe").Length > 0;
        }

        public bool IsRefreshSubscriptions()
        {
            return Command == "refreshsubscriptions";
        }

        public bool IsUpdateLicenseRequest()
        {
            return Command == "updatelicense";
        }

        public bool IsDownloadContent()
        {
            return Command == "downloadcontent" || GetSearchValue("content_href").Length > 0 || GetSearchValue("new_books").Length > 0;
        }

        #endregion

        public void Dispose()
        {
            fAnnotation = null;
        }
    }
}
