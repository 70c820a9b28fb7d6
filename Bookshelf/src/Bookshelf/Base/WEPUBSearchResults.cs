using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bookshelf.Base
{
    /// <summary>Where the terms occur in an EPUB's text: one hit per occurrence, in book order or by weight.</summary>
    public class WEPUBSearchResults
    {
        private const int kContext = 40;
        private readonly WEPUBBook fBook;
        private readonly string fTerms;
        private readonly List<Hit> fHits = new List<Hit>();
        private bool fSortedByWeight;

        /// <summary>An occurrence: its document, CFI range and the text around it.</summary>
        internal class Hit
        {
            public WEPUBSpineItem Section;
            public string CFI;
            public string EndCFI;
            public string Snippet;
            public int Start;
            public int Length;
        }

        public WEPUBSearchResults(WEPUBBook inBook, string inTerms)
        {
            fBook = inBook;
            fTerms = inTerms ?? string.Empty;
            Regex pattern = WSearchTerms.Pattern(WSearchTerms.Split(fTerms));
            if (pattern == null)
            {
                return;
            }
            foreach (WEPUBSpineItem section in inBook.Spine)
            {
                string text = section.Text;
                foreach (WEPUBSpineItem.TextRun run in section.Runs)
                {
                    foreach (Match match in pattern.Matches(run.Text))
                    {
                        int at = run.Start + match.Index;
                        int from = System.Math.Max(0, at - kContext);
                        int to = System.Math.Min(text.Length, at + match.Length + kContext);
                        fHits.Add(new Hit
                        {
                            Section = section,
                            CFI = section.CFIForRun(run, match.Index),
                            EndCFI = section.CFIForRun(run, match.Index + match.Length),
                            Snippet = Regex.Replace(text.Substring(from, to - from), @"\s+", " ").Trim(),
                            Start = at,
                            Length = match.Length
                        });
                    }
                }
            }
        }

        internal WEPUBBook Book
        {
            get { return fBook; }
        }

        internal string Terms
        {
            get { return fTerms; }
        }

        internal List<Hit> Hits
        {
            get { return fHits; }
        }

        public int CountResults()
        {
            return fHits.Count;
        }

        public bool IsSortedByWeight()
        {
            return fSortedByWeight;
        }

        /// <summary>Documents with the most hits first; book order inside a document.</summary>
        public void SortByWeight()
        {
            List<Hit> sorted = fHits.GroupBy(h => h.Section).OrderByDescending(g => g.Count()).ThenBy(g => g.Key.Index)
                .SelectMany(g => g).ToList();
            fHits.Clear();
            fHits.AddRange(sorted);
            fSortedByWeight = true;
        }

        public void SortByBookOrder()
        {
            List<Hit> sorted = fHits.OrderBy(h => h.Section.Index).ToList();
            fHits.Clear();
            fHits.AddRange(sorted);
            fSortedByWeight = false;
        }

        /// <summary>The hits in one document as a JSON list of {start, end} CFIs inside that document.</summary>
        public string CFIRangesOfResultsForPage(string inSectionCFI)
        {
            return "[" + string.Join(",", fHits.Where(h => h.Section.CFI == inSectionCFI).Select(h => string.Format(
                "{{\"start\":\"{0}\",\"end\":\"{1}\"}}", h.CFI.Substring(h.CFI.IndexOf('!') + 1), h.EndCFI.Substring(h.EndCFI.IndexOf('!') + 1)))) + "]";
        }
    }
}
