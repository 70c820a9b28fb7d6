using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bookshelf.Base
{
    /// <summary>In-book search results as rows: titles of the outline that match, then documents or pages with hits.</summary>
    public class WContentSearchResults
    {
        internal const int kChapterIcon = 0x63686170;
        internal const int kPageIcon = 0x70616765;
        private readonly List<WContentSearchResultRow> fResults = new List<WContentSearchResultRow>();

        private WContentSearchResults()
        {
        }

        public IEnumerable<WContentSearchResultRow> Results
        {
            get { return fResults; }
        }

        public void ShowOutline(bool inShow)
        {
            foreach (WContentSearchResultRow row in fResults)
            {
                row.ShowOutline(inShow);
            }
        }

        public static WContentSearchResults Create(WEPUBSearchResults inResults)
        {
            if (inResults == null)
            {
                return null;
            }
            WEPUBBook book = inResults.Book;
            WVBKLinkConstructor links = new WVBKLinkConstructor(book.URL);
            WContentSearchResults results = new WContentSearchResults();
            Regex pattern = WSearchTerms.Pattern(WSearchTerms.Split(inResults.Terms));
            AddTitleMatches(results, book, links, pattern, book.TOCRoot.Children);
            foreach (IGrouping<WEPUBSpineItem, WEPUBSearchResults.Hit> section in inResults.Hits.GroupBy(h => h.Section))
            {
                WEPUBSearchResults.Hit first = section.First();
                WContentSearchResultRow row = new WContentSearchResultRow(ContentResultType.TextMatch, section.Key.Description,
                    string.Empty, book.GetPageLabelForCFI(first.CFI), BookLocation.FromCFI(first.CFI, null), (string)links.CreateCFILink(first.CFI), kChapterIcon);
                foreach (WEPUBSearchResults.Hit hit in section)
                {
                    row.Children.Add(new WContentSearchResultRow(ContentResultType.Text, section.Key.Description, hit.Snippet,
                        book.GetPageLabelForCFI(hit.CFI), BookLocation.FromCFI(hit.CFI, null), (string)links.CreateCFILink(hit.CFI), kPageIcon));
                }
                results.fResults.Add(row);
            }
            return results;
        }

        private static void AddTitleMatches(WContentSearchResults inResults, WEPUBBook inBook, WVBKLinkConstructor inLinks,
            Regex inPattern, IEnumerable<WEPUBTOCNode> inNodes)
        {
            foreach (WEPUBTOCNode node in inNodes)
            {
                if (inPattern != null && node.CFI.Length > 0 && inPattern.IsMatch(node.Title))
                {
                    inResults.fResults.Add(new WContentSearchResultRow(ContentResultType.TitleMatch, node.Title, string.Empty,
                        inBook.GetPageLabelForCFI(node.CFI), BookLocation.FromCFI(node.CFI, node.SyncAdjustedCFI),
                        (string)inLinks.CreateCFILink(node.CFI), kChapterIcon));
                }
                AddTitleMatches(inResults, inBook, inLinks, inPattern, node.Children);
            }
        }

        public static WContentSearchResults Create(WVBKPictureBook inBook, WSearchTerms inTerms, WPictureBookSearchResults inResults)
        {
            if (inBook == null || inResults == null)
            {
                return null;
            }
            WContentSearchResults results = new WContentSearchResults();
            Regex pattern = WSearchTerms.Pattern(inTerms != null ? inTerms.TermsList : new List<string>());
            AddTitleMatches(results, inBook, pattern, inBook.GetOutlineRoot().Children);
            foreach (IGrouping<WEPUBSpineItem, WEPUBSearchResults.Hit> page in inResults.Results.Hits.GroupBy(h => h.Section))
            {
                WPDFLocation location = new WPDFLocation(page.Key.Index);
                string label = inBook.GetPageLabel(location);
                WContentSearchResultRow row = new WContentSearchResultRow(ContentResultType.Text, inBook.OutlineTextForPage(page.Key.Index),
                    page.First().Snippet, label, BookLocation.FromPDFLocation(location), inBook.LinkForPage(label), kPageIcon);
                foreach (WEPUBSearchResults.Hit hit in page.Skip(1))
                {
                    row.Children.Add(new WContentSearchResultRow(ContentResultType.Text, row.URLDescription, hit.Snippet, label,
                        BookLocation.FromPDFLocation(location), row.URL, kPageIcon));
                }
                results.fResults.Add(row);
            }
            return results;
        }

        private static void AddTitleMatches(WContentSearchResults inResults, WVBKPictureBook inBook, Regex inPattern,
            IEnumerable<WPDFOutlineNode> inNodes)
        {
            foreach (WPDFOutlineNode node in inNodes)
            {
                if (inPattern != null && inPattern.IsMatch(node.GetOutlineText()))
                {
                    inResults.fResults.Add(new WContentSearchResultRow(ContentResultType.Title, node.GetOutlineText(), string.Empty,
                        node.GetPageLabel(), node.GetLocation(), node.GetURL(), kChapterIcon));
                }
                AddTitleMatches(inResults, inBook, inPattern, node.Children);
            }
        }
    }
}
