using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Bookshelf.Core.Interfaces;
using VersOne.Epub;
using VersOne.Epub.Schema;

namespace Bookshelf.Base
{
    /// <summary>
    /// An EPUB book (a .vbk container or a plain .epub), read through VersOne.Epub: its metadata, reading order,
    /// table of contents, page breaks and text. Its documents are served to the browser as epub://host/path URLs.
    /// </summary>
    public class WEPUBBook : IBook
    {
        private const string kScheme = "epub://";
        private static readonly List<WeakReference> fOpenBooks = new List<WeakReference>();

        private readonly EpubBook fEpub;
        private readonly string fPath;
        private readonly string fURL;
        private readonly string fISBN;
        private readonly string fHost;
        private readonly bool fIsProtected;
        private readonly List<WEPUBSpineItem> fSpine = new List<WEPUBSpineItem>();
        private readonly Dictionary<string, string> fTitlesByPath = new Dictionary<string, string>();
        private readonly WEPUBTOCNode fTOCRoot;
        private Image fCoverImage;
        private Dictionary<string, int> fWords;
        private int fCopyDRMLimit;
        private int fPrintDRMLimit;

        public event EventHandler BookRefReleasing;

        #region open

        internal WEPUBBook(string inPath)
        {
            fPath = inPath;
            fEpub = EpubReader.ReadBook(inPath);
            fIsProtected = string.Equals(Path.GetExtension(inPath), ".vbk", StringComparison.OrdinalIgnoreCase);
            fISBN = fIsProtected ? Path.GetFileNameWithoutExtension(inPath) : ReadISBN();
            fURL = fIsProtected ? "vbk:" + fISBN : new Uri(Path.GetFullPath(inPath)).AbsoluteUri;
            fHost = "book-" + Regex.Replace(fISBN.ToLowerInvariant(), "[^a-z0-9-]", "-");
            ReadSpine();
            fTOCRoot = new WEPUBTOCNode(Title, TOCNodeKind.Section, string.Empty);
            if (fSpine.Count > 0)
            {
                fTOCRoot.Children.Add(new WEPUBTOCNode(Title, TOCNodeKind.Root, fSpine[0].CFI));
            }
            AddTOCNodes(fTOCRoot, fEpub.Navigation);
            lock (fOpenBooks)
            {
                fOpenBooks.RemoveAll(w => !w.IsAlive);
                fOpenBooks.Add(new WeakReference(this));
            }
        }

        public static WEPUBBook GetBook(WOFileRef inFile)
        {
            if (inFile == null || !inFile.Exists)
            {
                throw new FileNotFoundException(inFile != null ? inFile.FullPath : string.Empty);
            }
            return new WEPUBBook(inFile.FullPath);
        }

        /// <summary>Opens the book a vbk: URL names, from the library's content folders.</summary>
        public static WEPUBBook GetBook(string inURL)
        {
            string path = WAssetManager.Shared.GetVBKPath(inURL);
            return path.Length > 0 ? new WEPUBBook(path) : null;
        }

        /// <summary>Sets the copy and print limits the book's licence grants (-1 = no limit).</summary>
        internal void SetDRMLimits(int inCopyLimit, int inPrintLimit)
        {
            fCopyDRMLimit = inCopyLimit;
            fPrintDRMLimit = inPrintLimit;
        }

        /// <summary>The books open from a file (a book viewer's, the bookshelf's, ...).</summary>
        internal static List<WEPUBBook> OpenBooks(string inPath)
        {
            lock (fOpenBooks)
            {
                return fOpenBooks.Select(w => w.Target as WEPUBBook)
                    .Where(b => b != null && string.Equals(Path.GetFullPath(b.fPath), Path.GetFullPath(inPath), StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        /// <summary>The open book (a viewer's, a picture book's pages) with an ISBN; null when none is open.</summary>
        public static WEPUBBook GetOpenBook(string inISBN)
        {
            return LastOpenBook(b => b.fISBN == inISBN);
        }

        private static WEPUBBook LastOpenBook(Func<WEPUBBook, bool> inMatch)
        {
            lock (fOpenBooks)
            {
                return fOpenBooks.Select(w => w.Target as WEPUBBook).LastOrDefault(b => b != null && inMatch(b));
            }
        }

        /// <summary>Tells the book's users that it is being released (its file is replaced or removed).</summary>
        internal void Release()
        {
            lock (fOpenBooks)
            {
                fOpenBooks.RemoveAll(w => w.Target == this);
            }
            EventHandler handler = BookRefReleasing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private string ReadISBN()
        {
            EpubPackage package = fEpub.Schema.Package;
            foreach (EpubMetadataIdentifier identifier in package.Metadata.Identifiers)
            {
                string value = identifier.Identifier ?? string.Empty;
                if (string.Equals(identifier.Scheme, "ISBN", StringComparison.OrdinalIgnoreCase) ||
                    value.StartsWith("urn:isbn:", StringComparison.OrdinalIgnoreCase))
                {
                    return Regex.Replace(value, "^urn:isbn:", string.Empty, RegexOptions.IgnoreCase);
                }
            }
            EpubMetadataIdentifier unique = package.Metadata.Identifiers.FirstOrDefault(i => i.Id == package.UniqueIdentifier) ??
                package.Metadata.Identifiers.FirstOrDefault();
            return unique != null ? unique.Identifier : Path.GetFileNameWithoutExtension(fPath);
        }

        private void ReadSpine()
        {
            EpubPackage package = fEpub.Schema.Package;
            bool bookFixed = package.Metadata.MetaItems.Any(m => m.Property == "rendition:layout" && m.Content == "pre-paginated");
            foreach (EpubSpineItemRef itemRef in package.Spine.Items)
            {
                EpubManifestItem item = package.Manifest.Items.FirstOrDefault(m => m.Id == itemRef.IdRef);
                EpubLocalTextContentFile file;
                if (item == null || !fEpub.Content.Html.TryGetLocalFileByKey(item.Href, out file))
                {
                    continue;
                }
                bool isFixed = bookFixed;
                if (itemRef.Properties != null && itemRef.Properties.Contains(EpubSpineProperty.LAYOUT_PRE_PAGINATED))
                {
                    isFixed = true;
                }
                else if (itemRef.Properties != null && itemRef.Properties.Contains(EpubSpineProperty.LAYOUT_REFLOWABLE))
                {
                    isFixed = false;
                }
                fSpine.Add(new WEPUBSpineItem(this, fSpine.Count, itemRef.IdRef, file.FilePath, file.Content, isFixed));
            }
        }

        private void AddTOCNodes(WEPUBTOCNode inParent, List<EpubNavigationItem> inItems)
        {
            foreach (EpubNavigationItem item in inItems)
            {
                TOCNodeKind kind = TOCNodeKind.Section;
                string cfi = string.Empty;
                if (item.Link != null)
                {
                    WEPUBSpineItem spine = SpineItemForPath(item.Link.ContentFilePath);
                    cfi = spine != null ? spine.CFIForID(item.Link.Anchor) : string.Empty;
                    kind = Regex.IsMatch(item.Link.ContentFilePath ?? string.Empty, @"\.(png|jpe?g|gif|svg)$", RegexOptions.IgnoreCase)
                        ? TOCNodeKind.Image : TOCNodeKind.Text;
                    if (spine != null && !fTitlesByPath.ContainsKey(spine.Path))
                    {
                        fTitlesByPath.Add(spine.Path, item.Title);
                    }
                }
                WEPUBTOCNode node = new WEPUBTOCNode(item.Title, kind, cfi);
                inParent.Children.Add(node);
                AddTOCNodes(node, item.NestedItems);
            }
        }

        #endregion

        #region IBook

        public string Title
        {
            get { return fEpub.Title ?? string.Empty; }
        }

        public string Authors
        {
            get { return string.Join(", ", fEpub.AuthorList); }
        }

        public string URL
        {
            get { return fURL; }
        }

        public string ISBN
        {
            get { return fISBN; }
        }

        public Image CoverImage
        {
            get
            {
                if (fCoverImage == null && fEpub.CoverImage != null)
                {
                    fCoverImage = Image.FromStream(new MemoryStream(fEpub.CoverImage));
                }
                return fCoverImage;
            }
        }

        public bool IsDashBook
        {
            get { return false; }
        }

        public bool IsPictureBook
        {
            get { return false; }
        }

        public bool IsEpubBook
        {
            get { return true; }
        }

        public bool HasPageNumbers
        {
            get { return fSpine.Any(s => s.PageBreaks.Count > 0); }
        }

        #endregion

        #region properties

        public string BookID
        {
            get { return fEpub.Schema.Package.UniqueIdentifier + ":" + fISBN; }
        }

        /// <summary>Pages the licence lets the reader copy: -1 without limit; a protected book has none until its licence grants them.</summary>
        public int CopyDRMLimit
        {
            get { return fIsProtected ? fCopyDRMLimit : -1; }
        }

        public int PrintDRMLimit
        {
            get { return fIsProtected ? fPrintDRMLimit : -1; }
        }

        public bool HasFixedLayoutContent
        {
            get { return fSpine.Any(s => s.IsFixedLayout); }
        }

        public bool HasReflowableContent
        {
            get { return fSpine.Any(s => !s.IsFixedLayout); }
        }

        /// <summary>Whether fixed-layout pages are shown side by side (rendition:spread other than none).</summary>
        internal bool HasSpreads
        {
            get
            {
                return HasFixedLayoutContent &&
                    !fEpub.Schema.Package.Metadata.MetaItems.Any(m => m.Property == "rendition:spread" && m.Content == "none");
            }
        }

        public bool IsRightToLeft
        {
            get { return fEpub.Schema.Package.Spine.PageProgressionDirection == EpubPageProgressionDirection.RIGHT_TO_LEFT; }
        }

        public WEPUBSpineItem Home
        {
            get { return SpineItemAt(0); }
        }

        public WEPUBTOCNode TOCRoot
        {
            get { return fTOCRoot; }
        }

        internal string FilePath
        {
            get { return fPath; }
        }

        internal List<WEPUBSpineItem> Spine
        {
            get { return fSpine; }
        }

        internal EpubBook Epub
        {
            get { return fEpub; }
        }

        #endregion

        #region URLs

        public static bool IsEPUBURL(string inURL)
        {
            return inURL != null && inURL.StartsWith(kScheme, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFixedLayoutURL(string inURL)
        {
            WEPUBBook book = BookForURL(inURL);
            WEPUBSpineItem item = book != null ? book.SpineItemForPath(PathForURL(inURL)) : null;
            return item != null && item.IsFixedLayout;
        }

        /// <summary>The path inside the container that an epub:// URL names.</summary>
        public static string PathForURL(string inURL)
        {
            if (!IsEPUBURL(inURL))
            {
                return string.Empty;
            }
            return Uri.UnescapeDataString(new Uri(inURL).AbsolutePath.TrimStart('/'));
        }

        /// <summary>The CFI (inside the document) that an epub:// URL's fragment carries.</summary>
        public static string FindCFIPathInURI(string inURI)
        {
            Match match = Regex.Match(inURI ?? string.Empty, @"#epubcfi\((.*)\)$");
            return match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : string.Empty;
        }

        internal static WEPUBBook BookForURL(string inURL)
        {
            if (!IsEPUBURL(inURL))
            {
                return null;
            }
            string host = new Uri(inURL).Host;
            return LastOpenBook(b => b.fHost == host);
        }

        internal string URLForPath(string inPath)
        {
            return kScheme + fHost + "/" + string.Join("/", inPath.Split('/').Select(Uri.EscapeDataString));
        }

        internal string TitleForPath(string inPath)
        {
            string title;
            return fTitlesByPath.TryGetValue(inPath, out title) ? title : null;
        }

        public WEPUBSpineItem GetSection(string inURL)
        {
            if (!IsEPUBURL(inURL) || !string.IsNullOrEmpty(new Uri(inURL).Fragment))
            {
                return null;
            }
            return SpineItemForPath(PathForURL(inURL));
        }

        public string CreateURLForCFIInBook(string inCFI)
        {
            string documentCFI;
            WEPUBSpineItem item = SpineItemForCFI(inCFI, out documentCFI);
            if (item == null)
            {
                return string.Empty;
            }
            return string.IsNullOrEmpty(documentCFI) ? item.Url : item.Url + "#epubcfi(" + documentCFI + ")";
        }

        /// <summary>Checks a CFI's id assertions: a moved document is found by its id; an unknown one gives an empty CFI.</summary>
        public string CheckCFIAssertions(string inCFI)
        {
            Match match = Regex.Match(Unwrap(inCFI), @"^/6/(\d+)(?:\[([^\]]*)\])?(.*)$");
            if (!match.Success)
            {
                return string.Empty;
            }
            WEPUBSpineItem item = SpineItemAt(int.Parse(match.Groups[1].Value) / 2 - 1);
            string idref = match.Groups[2].Value;
            if (!string.IsNullOrEmpty(idref) && (item == null || !item.CFI.EndsWith("[" + idref + "]")))
            {
                item = fSpine.FirstOrDefault(s => s.CFI.EndsWith("[" + idref + "]"));
            }
            return item != null ? item.CFI + match.Groups[3].Value : string.Empty;
        }

        /// <summary>The CFI a link into this book leads to: its CFI, or its document path and fragment id.</summary>
        internal string CFIForLink(WVSTILink inLink)
        {
            if (!string.IsNullOrEmpty(inLink.CFI))
            {
                return inLink.CFI;
            }
            string path = (inLink.Path ?? string.Empty).TrimStart('/');
            WEPUBSpineItem item = path.Length > 0 ? SpineItemForPath(path) : null;
            if (item == null && inLink.ElementID >= 0)
            {
                item = SpineItemAt(inLink.ElementID);
            }
            if (item == null && !string.IsNullOrEmpty(inLink.ID))
            {
                item = fSpine.FirstOrDefault(s => s.CFIForID(inLink.ID) != s.CFI);
            }
            return item != null ? item.CFIForID(inLink.ID) : string.Empty;
        }

        /// <summary>The bytes of an image a document refers to (src relative to the document), or null.</summary>
        internal byte[] ImageBytes(WEPUBSpineItem inDocument, string inSource)
        {
            if (string.IsNullOrEmpty(inSource))
            {
                return null;
            }
            string path = Uri.UnescapeDataString(new Uri(new Uri("http://book/" + inDocument.Path), inSource).AbsolutePath.TrimStart('/'));
            EpubLocalByteContentFile image = fEpub.Content.Images.Local.FirstOrDefault(i => i.FilePath == path);
            return image != null ? image.Content : null;
        }

        internal WEPUBSpineItem SpineItemAt(int inIndex)
        {
            return inIndex >= 0 && inIndex < fSpine.Count ? fSpine[inIndex] : null;
        }

        /// <summary>The document a path names: a full path in the container or one relative to the package.</summary>
        internal WEPUBSpineItem SpineItemForPath(string inPath)
        {
            if (string.IsNullOrEmpty(inPath))
            {
                return null;
            }
            return fSpine.FirstOrDefault(s => s.Path == inPath) ??
                fSpine.FirstOrDefault(s => s.Path.EndsWith("/" + inPath, StringComparison.Ordinal));
        }

        internal WEPUBSpineItem SpineItemForCFI(string inCFI, out string outDocumentCFI)
        {
            string cfi = CheckCFIAssertions(inCFI);
            int bang = cfi.IndexOf('!');
            outDocumentCFI = bang >= 0 ? cfi.Substring(bang + 1) : string.Empty;
            Match match = Regex.Match(cfi, @"^/6/(\d+)");
            return match.Success ? SpineItemAt(int.Parse(match.Groups[1].Value) / 2 - 1) : null;
        }

        internal static string Unwrap(string inCFI)
        {
            Match match = Regex.Match(inCFI ?? string.Empty, @"^epubcfi\((.*)\)$");
            return match.Success ? match.Groups[1].Value : inCFI ?? string.Empty;
        }

        #endregion

        #region pages

        private IEnumerable<KeyValuePair<string, string>> PageBreaks
        {
            get { return fSpine.SelectMany(s => s.PageBreaks); }
        }

        /// <summary>The printed page a CFI falls on: the last page break at or before it.</summary>
        public string GetPageLabelForCFI(string inCFI)
        {
            string cfi = Unwrap(inCFI);
            string label = string.Empty;
            foreach (KeyValuePair<string, string> pageBreak in PageBreaks)
            {
                if (WCFIUtilities.CompareCFIStrings(pageBreak.Value, cfi) > 0)
                {
                    break;
                }
                label = pageBreak.Key;
            }
            return label;
        }

        internal string CFIForPageLabel(string inLabel)
        {
            return PageBreaks.Where(p => p.Key == inLabel).Select(p => p.Value).FirstOrDefault() ?? string.Empty;
        }

        public string URLForPrintedPageNumber(string inPage)
        {
            string cfi = CFIForPageLabel(inPage);
            return cfi.Length > 0 ? CreateURLForCFIInBook(cfi) : string.Empty;
        }

        /// <summary>
        /// The picture of each fixed-layout document (a picture-book page) from the one a page label falls in to the one
        /// another falls in, written as files into a folder; a document without a picture, or reflowable, gives none,
        /// and a book its licence lets print nothing gives none at all.
        /// </summary>
        public List<string> WritePagePictures(string inFromLabel, string inToLabel, string inFolder)
        {
            List<string> files = new List<string>();
            WEPUBSpineItem from = SpineItemForPageLabel(inFromLabel);
            WEPUBSpineItem to = SpineItemForPageLabel(inToLabel);
            if (PrintDRMLimit == 0 || from == null || to == null)
            {
                return files;
            }
            Directory.CreateDirectory(inFolder);
            for (int i = from.Index; i <= to.Index; i++)
            {
                WEPUBSpineItem.Figure picture = fSpine[i].IsFixedLayout ? fSpine[i].Figures.FirstOrDefault(f => f.Source.Length > 0) : null;
                byte[] bytes = picture != null ? ImageBytes(fSpine[i], picture.Source) : null;
                if (bytes != null)
                {
                    string file = Path.Combine(inFolder, i + Path.GetExtension(picture.Source.Split('?', '#')[0]));
                    File.WriteAllBytes(file, bytes);
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>The document a page label falls in: its page break's, else the page of that number.</summary>
        private WEPUBSpineItem SpineItemForPageLabel(string inLabel)
        {
            string cfi = CFIForPageLabel(inLabel);
            string documentCFI;
            int number;
            if (cfi.Length > 0)
            {
                return SpineItemForCFI(cfi, out documentCFI);
            }
            return int.TryParse(inLabel, out number) ? SpineItemAt(number - 1) : null;
        }

        /// <summary>The page breaks of one document as a JSON list of {label, cfi} (cfi inside the document).</summary>
        public string PageBreaksJSONForSpineNode(WEPUBSpineItem inItem)
        {
            if (inItem == null)
            {
                return "[]";
            }
            return "[" + string.Join(",", inItem.PageBreaks.Select(p => string.Format("{{\"label\":\"{0}\",\"cfi\":\"{1}\"}}",
                JSON(p.Key), JSON(p.Value.Substring(p.Value.IndexOf('!') + 1))))) + "]";
        }

        private static string JSON(string inText)
        {
            return inText.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>The size a fixed-layout document declares in its viewport meta element.</summary>
        public void ViewportForPath(string inPath, ref int ioWidth, ref int ioHeight)
        {
            WEPUBSpineItem item = SpineItemForPath(inPath);
            Match meta = Regex.Match(item != null ? item.Html : string.Empty,
                @"<meta[^>]*name\s*=\s*[""']viewport[""'][^>]*content\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
            Match width = Regex.Match(meta.Groups[1].Value, @"width\s*=\s*(\d+)");
            Match height = Regex.Match(meta.Groups[1].Value, @"height\s*=\s*(\d+)");
            if (width.Success && height.Success)
            {
                ioWidth = int.Parse(width.Groups[1].Value);
                ioHeight = int.Parse(height.Groups[1].Value);
            }
        }

        #endregion

        #region words

        /// <summary>The book's words that begin with a prefix, most frequent first.</summary>
        public IEnumerable<string> SuggestKeywordsBeginningWith(string inPrefix, int inMaxCount)
        {
            if (fWords == null)
            {
                fWords = new Dictionary<string, int>();
                foreach (WEPUBSpineItem item in fSpine)
                {
                    foreach (Match word in Regex.Matches(item.Text, @"\w{3,}"))
                    {
                        string key = word.Value.ToLowerInvariant();
                        int count;
                        fWords.TryGetValue(key, out count);
                        fWords[key] = count + 1;
                    }
                }
            }
            string prefix = (inPrefix ?? string.Empty).Trim().ToLowerInvariant();
            return fWords.Where(w => prefix.Length > 0 && w.Key.StartsWith(prefix) && w.Key != prefix)
                .OrderByDescending(w => w.Value).ThenBy(w => w.Key).Take(inMaxCount).Select(w => w.Key).ToList();
        }

        #endregion
    }
}
