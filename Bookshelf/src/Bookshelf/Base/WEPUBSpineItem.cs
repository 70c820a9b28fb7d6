using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Bookshelf.Base
{
    /// <summary>One document of an EPUB's reading order, with the text runs, ids and page breaks of its body.</summary>
    public class WEPUBSpineItem
    {
        private readonly WEPUBBook fBook;
        private readonly int fIndex;
        private readonly string fIdRef;
        private readonly string fPath;
        private readonly string fHtml;
        private readonly bool fIsFixedLayout;
        private string fTitle;
        private List<TextRun> fRuns;
        private Dictionary<string, string> fIds;
        private List<KeyValuePair<string, string>> fPageBreaks;
        private List<Figure> fFigures;
        private List<KeyValuePair<string, string>> fLinks;

        /// <summary>A piece of text of the document: its CFI path (after "!") and the offset it starts at.</summary>
        internal class TextRun
        {
            public string Path;
            public int Offset;
            public string Text;
            public int Start;
        }

        internal WEPUBSpineItem(WEPUBBook inBook, int inIndex, string inIdRef, string inPath, string inHtml, bool inIsFixedLayout)
        {
            fBook = inBook;
            fIndex = inIndex;
            fIdRef = inIdRef;
            fPath = inPath;
            fHtml = inHtml ?? string.Empty;
            fIsFixedLayout = inIsFixedLayout;
        }

        #region properties

        public string CFI
        {
            get { return string.Format("/6/{0}[{1}]", 2 * (fIndex + 1), fIdRef); }
        }

        public string Url
        {
            get { return fBook.URLForPath(fPath); }
        }

        public string Description
        {
            get
            {
                string title = fBook.TitleForPath(fPath);
                if (string.IsNullOrEmpty(title))
                {
                    Parse();
                    title = string.IsNullOrEmpty(fTitle) ? System.IO.Path.GetFileNameWithoutExtension(fPath) : fTitle;
                }
                return title;
            }
        }

        public bool HasNextItem
        {
            get { return NextItem != null; }
        }

        public WEPUBSpineItem NextItem
        {
            get { return fBook.SpineItemAt(fIndex + 1); }
        }

        internal int Index
        {
            get { return fIndex; }
        }

        internal string Path
        {
            get { return fPath; }
        }

        internal bool IsFixedLayout
        {
            get { return fIsFixedLayout; }
        }

        internal string Html
        {
            get { return fHtml; }
        }

        internal List<TextRun> Runs
        {
            get { Parse(); return fRuns; }
        }

        internal List<KeyValuePair<string, string>> PageBreaks
        {
            get { Parse(); return fPageBreaks; }
        }

        /// <summary>A picture or table of the document: its caption, CFI and image source.</summary>
        internal class Figure
        {
            public string Title;
            public string Caption;
            public string CaptionHTML;
            public string CFI;
            public string Source;
            public bool IsTable;
        }

        internal List<Figure> Figures
        {
            get { Parse(); return fFigures; }
        }

        /// <summary>The document's links: their text and target.</summary>
        internal List<KeyValuePair<string, string>> Links
        {
            get { Parse(); return fLinks; }
        }

        /// <summary>The plain text of the body, runs joined in document order.</summary>
        internal string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                foreach (TextRun run in Runs)
                {
                    text.Append(run.Text);
                }
                return text.ToString();
            }
        }

        #endregion

        /// <summary>The ids of the document's elements, in document order.</summary>
        internal IEnumerable<string> IDs
        {
            get { Parse(); return fIds.Keys; }
        }

        /// <summary>The full CFI of the element with the given id, or of the document when it has none.</summary>
        internal string CFIForID(string inID)
        {
            Parse();
            string path;
            if (!string.IsNullOrEmpty(inID) && fIds.TryGetValue(inID, out path))
            {
                return CFI + "!" + path;
            }
            return CFI;
        }

        internal string CFIForRun(TextRun inRun, int inOffset)
        {
            return string.Format("{0}!{1}:{2}", CFI, inRun.Path, inRun.Offset + inOffset);
        }

        #region parsing

        private void Parse()
        {
            if (fRuns != null)
            {
                return;
            }
            fRuns = new List<TextRun>();
            fIds = new Dictionary<string, string>();
            fPageBreaks = new List<KeyValuePair<string, string>>();
            fFigures = new List<Figure>();
            fLinks = new List<KeyValuePair<string, string>>();
            XmlDocument doc = Load(fHtml);
            if (doc == null || doc.DocumentElement == null)
            {
                return;
            }
            XmlNode title = doc.DocumentElement.SelectSingleNode("//*[local-name()='title']");
            fTitle = title != null ? title.InnerText.Trim() : string.Empty;
            Walk(doc.DocumentElement, string.Empty);
        }

        private void Walk(XmlElement inElement, string inPath)
        {
            int elements = 0;
            int textOffset = 0;
            foreach (XmlNode child in inElement.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null)
                {
                    elements++;
                    textOffset = 0;
                    string id = element.GetAttribute("id");
                    string path = string.Format("{0}/{1}{2}", inPath, 2 * elements,
                        string.IsNullOrEmpty(id) ? string.Empty : "[" + id + "]");
                    if (!string.IsNullOrEmpty(id) && !fIds.ContainsKey(id))
                    {
                        fIds.Add(id, path);
                    }
                    if (IsPageBreak(element))
                    {
                        string label = element.GetAttribute("title");
                        fPageBreaks.Add(new KeyValuePair<string, string>(
                            string.IsNullOrEmpty(label) ? element.InnerText.Trim() : label, CFI + "!" + path));
                    }
                    if (element.LocalName == "figure" || element.LocalName == "table" ||
                        (element.LocalName == "img" && element.SelectSingleNode("ancestor::*[local-name()='figure']") == null))
                    {
                        AddFigure(element, path);
                    }
                    if (element.LocalName == "a" && element.HasAttribute("href"))
                    {
                        fLinks.Add(new KeyValuePair<string, string>(element.InnerText.Trim(), element.GetAttribute("href")));
                    }
                    if (element.LocalName != "head" && element.LocalName != "script" && element.LocalName != "style")
                    {
                        Walk(element, path);
                    }
                }
                else if (child is XmlCharacterData && !(child is XmlComment))
                {
                    TextRun last = fRuns.Count > 0 ? fRuns[fRuns.Count - 1] : null;
                    int start = last != null ? last.Start + last.Text.Length : 0;
                    fRuns.Add(new TextRun
                    {
                        Path = string.Format("{0}/{1}", inPath, 2 * elements + 1),
                        Offset = textOffset,
                        Text = child.Value,
                        Start = start
                    });
                    textOffset += child.Value.Length;
                }
            }
        }

        private void AddFigure(XmlElement inElement, string inPath)
        {
            XmlElement caption = inElement.SelectSingleNode("*[local-name()='figcaption' or local-name()='caption']") as XmlElement;
            XmlElement image = inElement.LocalName == "img" ? inElement : inElement.SelectSingleNode(".//*[local-name()='img']") as XmlElement;
            string alt = image != null ? image.GetAttribute("alt") : string.Empty;
            string text = caption != null ? caption.InnerText.Trim() : string.Empty;
            fFigures.Add(new Figure
            {
                Title = text.Length > 0 ? text : alt,
                Caption = text,
                CaptionHTML = caption != null ? caption.OuterXml : string.Empty,
                CFI = CFI + "!" + inPath,
                Source = image != null ? image.GetAttribute("src") : string.Empty,
                IsTable = inElement.LocalName == "table"
            });
        }

        private static bool IsPageBreak(XmlElement inElement)
        {
            foreach (XmlAttribute attribute in inElement.Attributes)
            {
                if ((attribute.LocalName == "type" && attribute.Value.Contains("pagebreak")) ||
                    (attribute.LocalName == "role" && attribute.Value == "doc-pagebreak"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Reads XHTML as XML; HTML's named entities are turned into characters first.</summary>
        internal static XmlDocument Load(string inHtml)
        {
            string xml = Regex.Replace(inHtml, @"&([A-Za-z][A-Za-z0-9]*);", match =>
            {
                string name = match.Groups[1].Value;
                if (name == "amp" || name == "lt" || name == "gt" || name == "quot" || name == "apos")
                {
                    return match.Value;
                }
                string decoded = WebUtility.HtmlDecode(match.Value);
                return decoded == match.Value ? string.Empty : "&#" + char.ConvertToUtf32(decoded, 0) + ";";
            });
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            try
            {
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml), settings))
                {
                    doc.Load(reader);
                }
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        #endregion
    }
}
