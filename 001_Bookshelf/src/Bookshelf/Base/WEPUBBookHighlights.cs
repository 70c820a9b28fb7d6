using System;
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
