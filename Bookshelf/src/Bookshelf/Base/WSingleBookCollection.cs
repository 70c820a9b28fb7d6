using System;
using System.Collections.Generic;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>The highlights and notes of one book, filtered by search terms and sorted; tells of their changes.</summary>
    public class WSingleBookCollection
    {
        private readonly string fISBN;
        private readonly MarkersObserver fObserver = new MarkersObserver();
        private WSearchTerms fTerms;
        private NotesSort fOrder = NotesSort.kBookSequence;

        public WSingleBookCollection(string inISBN)
        {
            fISBN = inISBN;
            fObserver.HighlightAdded += (sender, e) => Raise(HighlightAdded, e);
            fObserver.HighlightChanged += (sender, e) => Raise(HighlightChanged, e);
            fObserver.HighlightRemoved += (sender, e) => Raise(HighlightRemoved, e);
        }

        public event EventHandler<HighlightEventArgs> HighlightAdded;
        public event EventHandler<HighlightEventArgs> HighlightChanged;
        public event EventHandler<HighlightEventArgs> HighlightRemoved;

        public IEnumerable<WAnnotation> Annotations
        {
            get { return WMarkerDatabase.Current.GetAnnotations(fISBN, fOrder).Where(a => a.Matches(fTerms)).ToList(); }
        }

        public void Filter(WSearchTerms inTerms)
        {
            fTerms = inTerms;
        }

        public void Sort(NotesSort inOrder)
        {
            fOrder = inOrder;
        }

        private void Raise(EventHandler<HighlightEventArgs> inHandler, HighlightEventArgs inArgs)
        {
            if (inHandler != null && inArgs.Highlight.ISBN == fISBN)
            {
                inHandler(this, inArgs);
            }
        }
    }
}
