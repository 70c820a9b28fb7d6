using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>
    /// What lies inside a book of the bookshelf, a row each: its highlights and notes (of the chosen highlighters only,
    /// when some are chosen), then its chapters, figures and glossary terms. With search results, only the highlights,
    /// figures and terms that have the words and the chapters the book's text has them in.
    /// </summary>
    public class WBookItemsManager
    {
        private class Row
        {
            public BookItemType Type;
            public string Text;
            public string CFI = string.Empty;
            public string ID;
            public WAnnotation Annotation;
            public IFigure Figure;
            public bool IsTable;
        }

        private readonly string fISBN;
        private readonly WEPUBBook fContent;
        private readonly MarkersObserver fObserver = new MarkersObserver();
        private readonly List<string> fMarkerIDs = new List<string>();
        private List<Row> fRows;
        private NotesSort fOrder = NotesSort.kBookSequence;
        private WSearchTerms fSearchTerms;
        private WEPUBSearchResults fSearchResults;

        public WBookItemsManager(string inURL)
        {
            fISBN = WVBKFileInfo.ISBNForURL(inURL);
            fContent = new WVBKFileInfo(inURL).ReadContent();
            fObserver.HighlightAdded += OnHighlightAdded;
            fObserver.HighlightChanged += OnHighlightChanged;
            fObserver.HighlightRemoved += OnHighlightRemoved;
        }

        public event EventHandler<HighlightEventArgs> HighlightAdded;
        public event EventHandler<HighlightEventArgs> HighlightChanged;
        public event EventHandler<HighlightEventArgs> HighlightRemoved;

        #region rows

        private List<Row> Rows
        {
            get { return fRows ?? (fRows = Build()); }
        }

        private Row At(uint inRow)
        {
            return inRow < Rows.Count ? Rows[(int)inRow] : null;
        }

        private bool Searching
        {
            get { return fSearchTerms != null && !fSearchTerms.IsEmpty(); }
        }

        private List<Row> Build()
        {
            List<Row> rows = WMarkerDatabase.Current.GetAnnotations(fISBN, fOrder)
                .Where(a => (fMarkerIDs.Count == 0 || (a.MarkerValid && fMarkerIDs.Contains(a.Marker.ID))) && (!Searching || a.Matches(fSearchTerms)))
                .Select(a => new Row { Type = BookItemType.Highlight, Text = a.SelectedText, CFI = a.BookmarkCFI, ID = "h:" + a.Data.Guid, Annotation = a })
                .ToList();
            if (fContent == null || fMarkerIDs.Count > 0)
            {
                return rows;
            }

            string words = Searching ? fSearchTerms.Content : string.Empty;
            if (!Searching)
            {
                rows.AddRange(fContent.TOCRoot.Children.Where(n => n.Kind != TOCNodeKind.Root)
                    .Select(n => new Row { Type = BookItemType.HeadingLevel1, Text = n.Title, CFI = n.CFI }));
            }
            else if (fSearchResults != null)
            {
                rows.AddRange(fSearchResults.Hits.GroupBy(h => h.Section.Index).Select(g => new Row
                {
                    Type = BookItemType.HeadingLevel1, Text = g.First().Section.Description, CFI = g.First().CFI
                }));
            }
            if (!Searching || words.Length > 0)
            {
                WEPUBFigureManager figures = new WEPUBFigureManager(fContent);
                figures.Filter(words);
                for (uint i = 1; i <= figures.FigureCount; i++)
                {
                    IFigure figure = figures.MakeFigure(i);
                    rows.Add(new Row
                    {
                        Type = BookItemType.Figure, Text = figure.HasCaption() ? figure.Caption : figure.Title,
                        CFI = figure.Location.CFI, Figure = figure, IsTable = figures.IsTable(i)
                    });
                }
                WTermsManager terms = new WTermsManager(fContent);
                terms.SearchTermsAndDefinitions(words);
                for (uint i = 0; i < terms.TermsCount; i++)
                {
                    rows.Add(new Row { Type = BookItemType.GlossaryTerm, Text = terms.GetTextDescription(i), CFI = new WVSTILink(terms.GetBookURL(i)).CFI });
                }
            }
            foreach (Row row in rows.Where(r => r.ID == null))
            {
                row.ID = row.Type + ":" + row.CFI + ":" + row.Text;
            }
            return rows;
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public bool HasNoteResults
        {
            get { return Rows.Any(r => r.Type == BookItemType.Highlight); }
        }

        /// <summary>Highlights are copied only from a book whose licence lets text be copied.</summary>
        public bool AllowHighlightCopying
        {
            get { return fContent != null && fContent.CopyDRMLimit != 0; }
        }

        public string StatusText
        {
            get
            {
                var counts = new[]
                {
                    new KeyValuePair<string, int>("highlight", Rows.Count(r => r.Type == BookItemType.Highlight && r.Annotation.Visible)),
                    new KeyValuePair<string, int>("chapter", Rows.Count(r => r.Type == BookItemType.HeadingLevel1)),
                    new KeyValuePair<string, int>("figure", Rows.Count(r => r.Type == BookItemType.Figure)),
                    new KeyValuePair<string, int>("term", Rows.Count(r => r.Type == BookItemType.GlossaryTerm))
                };
                return string.Join(", ", counts.Where(c => c.Value > 0).Select(c => c.Value + " " + c.Key + (c.Value == 1 ? string.Empty : "s")));
            }
        }

        public BookItemType GetItemType(uint inRow)
        {
            return At(inRow).Type;
        }

        public WAnnotation GetAnnotation(uint inRow)
        {
            Row row = At(inRow);
            return row != null ? row.Annotation : null;
        }

        public IFigure GetFigure(uint inRow)
        {
            return At(inRow).Figure;
        }

        public string GetItemText(uint inRow)
        {
            return At(inRow).Text;
        }

        public string GetCFI(uint inRow)
        {
            return At(inRow).CFI;
        }

        public int GetElementID(uint inRow)
        {
            Row row = At(inRow);
            return row.Annotation != null && row.Annotation.ElementID > 0 ? row.Annotation.ElementID : -1;
        }

        /// <summary>The row's icon: a note, the highlighter's colour, a chapter, figure, table or term.</summary>
        public Bitmap GetIcon(uint inRow)
        {
            Row row = At(inRow);
            switch (row.Type)
            {
                case BookItemType.Highlight:
                    if (row.Annotation.HasNote)
                    {
                        return WIcons.GetImage(0x6e6f7465) as Bitmap;
                    }
                    return row.Annotation.MarkerValid ? row.Annotation.Marker.GetColorBox(16, 16, 1) : null;
                case BookItemType.HeadingLevel1:
                    return WIcons.GetImage(WContentSearchResults.kChapterIcon) as Bitmap;
                case BookItemType.Figure:
                    return WIcons.GetImage(row.IsTable ? 0x7374626c : 0x73666967) as Bitmap;
                default:
                    return WIcons.GetImage(0x7465726d) as Bitmap;
            }
        }

        public int CompareIcon(uint inRow, uint inOther)
        {
            int result = At(inRow).Type.CompareTo(At(inOther).Type);
            return result != 0 ? result : CompareResult(inRow, inOther);
        }

        public int CompareResult(uint inRow, uint inOther)
        {
            return string.Compare(At(inRow).Text, At(inOther).Text, StringComparison.CurrentCultureIgnoreCase);
        }

        public string GetUniqueIDForRow(uint inRow)
        {
            Row row = At(inRow);
            return row != null ? row.ID : string.Empty;
        }

        public int FindRowWithUniqueID(string inID)
        {
            return Rows.FindIndex(r => r.ID == inID);
        }

        #endregion

        #region settings

        /// <summary>Only the highlights of the highlighters (or highlighter groups) among the categories are listed.</summary>
        public void FilterHighlights(ArrayList inCategories)
        {
            fMarkerIDs.Clear();
            foreach (WNavTreeItem item in inCategories.OfType<WNavTreeItem>())
            {
                fMarkerIDs.AddRange(new[] { item }.Concat(item.Items).Where(i => i.Marker != null).Select(i => i.Marker.ID));
            }
            Reset();
        }

        public void SetSearchResults(WSearchTerms inTerms, WEPUBSearchResults inResults)
        {
            fSearchTerms = inTerms;
            fSearchResults = inResults;
            Reset();
        }

        public NotesSort GetNotesOrderBy()
        {
            return fOrder;
        }

        public void SetNotesOrderBy(NotesSort inOrder)
        {
            fOrder = inOrder;
            Reset();
        }

        public void Reset()
        {
            fRows = null;
        }

        public void Dispose()
        {
            fObserver.HighlightAdded -= OnHighlightAdded;
            fObserver.HighlightChanged -= OnHighlightChanged;
            fObserver.HighlightRemoved -= OnHighlightRemoved;
            if (fRows != null)
            {
                fRows.Where(r => r.Figure != null).ToList().ForEach(r => r.Figure.Dispose());
            }
            fRows = null;
        }

        #endregion

        #region highlight events

        private void OnHighlightAdded(object sender, HighlightEventArgs e)
        {
            Raise(HighlightAdded, e);
        }

        private void OnHighlightChanged(object sender, HighlightEventArgs e)
        {
            Raise(HighlightChanged, e);
        }

        private void OnHighlightRemoved(object sender, HighlightEventArgs e)
        {
            Raise(HighlightRemoved, e);
        }

        private void Raise(EventHandler<HighlightEventArgs> inHandler, HighlightEventArgs inArgs)
        {
            if (inHandler != null && inArgs.Highlight.ISBN == fISBN)
            {
                inHandler(this, inArgs);
            }
        }

        #endregion
    }
}
