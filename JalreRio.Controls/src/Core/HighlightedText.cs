using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;

[assembly: InternalsVisibleTo("Bookshelf.Tests")]

namespace JalreRio.Core
{
    /// <summary>
    /// A text with the places where search terms occur (case-insensitive) marked; its iterator hands out the text
    /// as runs, the marked ones in the highlight weight.
    /// </summary>
    public class HighlightedText
    {
        #region Fields

        private readonly string fText;
        private readonly bool[] fMarked;
        private int fHighlightWeight = 700;   // OpenType weight, kept as a number so that no WPF type is held

        #endregion

        #region Construction

        public HighlightedText(string text)
        {
            fText = text ?? string.Empty;
            fMarked = new bool[fText.Length];
        }

        #endregion

        #region Properties

        public FontWeight HighlightWeight
        {
            get { return FontWeight.FromOpenTypeWeight(fHighlightWeight); }
            set { fHighlightWeight = value.ToOpenTypeWeight(); }
        }

        #endregion

        #region Public Methods

        /// <summary>Marks every occurrence of each term; earlier marks are cleared.</summary>
        public void Highlight(IEnumerable<string> terms)
        {
            ClearHighlights();
            if (terms == null)
            {
                return;
            }
            foreach (string term in terms)
            {
                if (string.IsNullOrEmpty(term))
                {
                    continue;
                }
                int at = -1;
                while ((at = fText.IndexOf(term, at + 1, StringComparison.CurrentCultureIgnoreCase)) >= 0)
                {
                    for (int i = at; i < at + term.Length && i < fMarked.Length; i++)
                    {
                        fMarked[i] = true;
                    }
                }
            }
        }

        public void ClearHighlights()
        {
            Array.Clear(fMarked, 0, fMarked.Length);
        }

        public HighlightedTextIterator GetIterator()
        {
            return new HighlightedTextIterator(this);
        }

        #endregion

        #region HighlightedTextIterator

        /// <summary>Walks the text run by run: each run is all marked or all unmarked.</summary>
        public class HighlightedTextIterator
        {
            private readonly HighlightedText fOwner;
            private int fStart;
            private int fEnd;

            internal HighlightedTextIterator(HighlightedText owner)
            {
                fOwner = owner;
            }

            public bool MoveNext()
            {
                bool[] marked = fOwner.fMarked;
                fStart = fEnd;
                if (fStart >= marked.Length)
                {
                    return false;
                }
                fEnd = fStart + 1;
                while (fEnd < marked.Length && marked[fEnd] == marked[fStart])
                {
                    fEnd++;
                }
                return true;
            }

            public Run CurrentText
            {
                get
                {
                    var run = new Run(CurrentString);
                    if (IsHighlighted)
                    {
                        run.FontWeight = fOwner.HighlightWeight;
                    }
                    return run;
                }
            }

            internal string CurrentString
            {
                get { return fOwner.fText.Substring(fStart, fEnd - fStart); }
            }

            internal bool IsHighlighted
            {
                get { return fOwner.fMarked[fStart]; }
            }
        }

        #endregion
    }
}
