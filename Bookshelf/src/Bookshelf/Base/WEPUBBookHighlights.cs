using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Base
{
    /// <summary>The highlights of one EPUB book: made from a selection, and told of when they or their highlighters change.</summary>
    public class WEPUBBookHighlights
    {
        private readonly string fISBN;
        private readonly MarkersObserver fObserver = new MarkersObserver();

        public WEPUBBookHighlights(IBook inBook)
        {
            fISBN = inBook.ISBN;
            fObserver.HighlightAdded += OnHighlight;
            fObserver.HighlightChanged += OnHighlight;
            fObserver.HighlightRemoved += OnHighlight;
            fObserver.MarkerChanged += OnMarker;
            fObserver.MarkerRemoved += OnMarker;
        }

        public event EventHandler HighlightsChanged;

        /// <summary>Highlights the selected text at a CFI of the book with the active highlighter.</summary>
        public WEPUBHighlight AddHighlight(string inCFI, string inSelectedText)
        {
            return new WEPUBHighlight(WMarkerDatabase.Current.AddHighlight(fISBN, inCFI, -1, 0, inSelectedText));
        }

        /// <summary>The visible highlights of one document as a JSON list of {guid, cfi (inside the document), color}.</summary>
        public string HighlightsForSection(string inSectionCFI)
        {
            string section = Steps(inSectionCFI);
            return "[" + string.Join(",", WMarkerDatabase.Current.GetAnnotations(fISBN, NotesSort.kBookSequence)
                .Select(a => new { Highlight = a, CFI = WEPUBBook.Unwrap(a.BookmarkCFI) })
                .Where(h => h.Highlight.Visible && h.CFI.Contains("!") && Steps(h.CFI.Substring(0, h.CFI.IndexOf('!'))) == section)
                .Select(h => string.Format("{{\"guid\":\"{0}\",\"cfi\":\"{1}\",\"color\":\"#{2:x2}{3:x2}{4:x2}\"}}", h.Highlight.Data.Guid,
                    h.CFI.Substring(h.CFI.IndexOf('!') + 1).Replace("\\", "\\\\").Replace("\"", "\\\""),
                    h.Highlight.HighlightColor.R, h.Highlight.HighlightColor.G, h.Highlight.HighlightColor.B))) + "]";
        }

        /// <summary>A CFI's steps without its id assertions.</summary>
        private static string Steps(string inCFI)
        {
            return Regex.Replace(WEPUBBook.Unwrap(inCFI), @"\[[^\]]*\]", string.Empty);
        }

        private void OnHighlight(object sender, HighlightEventArgs e)
        {
            if (e.Highlight.ISBN == fISBN)
            {
                OnMarker(sender, e);
            }
        }

        private void OnMarker(object sender, EventArgs e)
        {
            EventHandler handler = HighlightsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
