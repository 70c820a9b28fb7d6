using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VersOne.Epub;

namespace Bookshelf.Base
{
    /// <summary>
    /// The epub:// protocol of the embedded browser: the documents of the open books, XHTML and HTML documents with the
    /// reader script (bookshelfReader.js) in their head. Internet Explorer is served through an asynchronous pluggable
    /// protocol registered in this process (Windows only); the Awesomium browser asks GetDocument from its resource
    /// interceptor. A fixed-layout document shown on its own is laid out in frames (first-frame, and second-frame for
    /// its partner of a spread), so that each page has its own reader script.
    /// </summary>
    public static class WEPUBHttpAPP
    {
        private const string kProtocol = "epub";
        private const string kFrameQuery = "?frame";
        private static string fPrintHeader = string.Empty;
        private static string fReaderScript;
        private static WEPUBProtocol.Factory fFactory;

        internal static string PrintHeader
        {
            get { return fPrintHeader; }
        }

        public static void Register()
        {
            if (fFactory == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                fFactory = new WEPUBProtocol.Factory();
                fFactory.Register(kProtocol);
            }
        }

        public static void Unregister()
        {
            if (fFactory != null)
            {
                fFactory.Unregister(kProtocol);
                fFactory = null;
            }
        }

        public static void SetPrintHeader(string inHeader)
        {
            fPrintHeader = inHeader ?? string.Empty;
        }

        /// <summary>The bytes and media type of the document an epub:// URL names in an open book; null when there is none.</summary>
        public static byte[] GetDocument(string inURL, out string outMediaType)
        {
            outMediaType = "text/html";
            WEPUBBook book = WEPUBBook.BookForURL(inURL);
            string path = WEPUBBook.PathForURL(inURL);
            EpubLocalContentFile file = book != null ? book.Epub.Content.AllFiles.Local.FirstOrDefault(f => f.FilePath == path) : null;
            if (file == null)
            {
                return null;
            }
            WEPUBSpineItem item = book.SpineItemForPath(path);
            if (item != null && item.IsFixedLayout && !new Uri(inURL).Query.StartsWith(kFrameQuery))
            {
                return Encoding.UTF8.GetBytes(Frames(book, item, inURL));
            }
            outMediaType = file.ContentMimeType;
            EpubLocalTextContentFile text = file as EpubLocalTextContentFile;
            if (text == null)
            {
                return ((EpubLocalByteContentFile)file).Content;
            }
            return Encoding.UTF8.GetBytes(outMediaType.Contains("html") ? WithReaderScript(text.Content) : text.Content);
        }

        /// <summary>A document with the reader script added to its head.</summary>
        private static string WithReaderScript(string inHtml)
        {
            if (fReaderScript == null)
            {
                using (StreamReader reader = new StreamReader(typeof(WEPUBHttpAPP).Assembly.GetManifestResourceStream("Bookshelf.Base.bookshelfReader.js")))
                {
                    fReaderScript = "<script type=\"text/javascript\">//<![CDATA[\n" + reader.ReadToEnd() + "\n//]]></script>";
                }
            }
            Match head = Regex.Match(inHtml, @"<head(\s[^>]*)?>", RegexOptions.IgnoreCase);
            Match at = head.Success ? head : Regex.Match(inHtml, @"<html(\s[^>]*)?>", RegexOptions.IgnoreCase);
            return at.Success ? inHtml.Insert(at.Index + at.Length, head.Success ? fReaderScript : "<head>" + fReaderScript + "</head>") : inHtml;
        }

        /// <summary>The page that shows a fixed-layout document in the frame first-frame, and its spread's partner (?spread=path) in second-frame.</summary>
        private static string Frames(WEPUBBook inBook, WEPUBSpineItem inItem, string inURL)
        {
            Match spread = Regex.Match(new Uri(inURL).Query, @"[?&]spread=([^&]*)");
            WEPUBSpineItem partner = spread.Success ? inBook.SpineItemForPath(Uri.UnescapeDataString(spread.Groups[1].Value)) : null;
            string frame = "<iframe name=\"{0}\" src=\"{1}" + kFrameQuery + "\" style=\"float:" + (inBook.IsRightToLeft ? "right" : "left") +
                ";border:0;height:100%;width:" + (partner != null ? "50%" : "100%") + "\"></iframe>";
            return "<!DOCTYPE html><html><head><style>html,body{margin:0;height:100%;overflow:hidden}</style></head><body>" +
                string.Format(frame, "first-frame", inItem.Url) + (partner != null ? string.Format(frame, "second-frame", partner.Url) : string.Empty) +
                "</body></html>";
        }
    }
}
