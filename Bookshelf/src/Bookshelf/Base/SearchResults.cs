namespace Bookshelf.Base
{
    /// <summary>The search results a book viewer shows, whichever kind of book they came from.</summary>
    public class SearchResults
    {
        private readonly WEPUBSearchResults fEPUBResults;
        private readonly WPictureBookSearchResults fPictureBookResults;

        private SearchResults(WEPUBSearchResults inEPUBResults, WPictureBookSearchResults inPictureBookResults)
        {
            fEPUBResults = inEPUBResults;
            fPictureBookResults = inPictureBookResults;
        }

        public static SearchResults FromEPUBSearchResults(WEPUBSearchResults inResults)
        {
            return inResults != null ? new SearchResults(inResults, null) : null;
        }

        public static SearchResults FromPictureBookSearchResults(WPictureBookSearchResults inResults)
        {
            return inResults != null ? new SearchResults(null, inResults) : null;
        }

        /// <summary>The results for an EPUB: these, or the same terms searched in that book.</summary>
        public WEPUBSearchResults ToEPUBSearchResults(WEPUBBook inBook)
        {
            if (fEPUBResults != null && (inBook == null || fEPUBResults.Book == inBook))
            {
                return fEPUBResults;
            }
            string terms = fEPUBResults != null ? fEPUBResults.Terms : fPictureBookResults.Results.Terms;
            return inBook != null ? new WEPUBSearchResults(inBook, terms) : null;
        }

        public WPictureBookSearchResults ToPictureBookSearchResults()
        {
            return fPictureBookResults;
        }
    }
}
