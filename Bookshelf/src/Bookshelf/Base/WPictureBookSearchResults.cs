namespace Bookshelf.Base
{
    /// <summary>Where the terms occur on a picture book's pages.</summary>
    public class WPictureBookSearchResults
    {
        private readonly WVBKPictureBook fBook;
        private readonly WEPUBSearchResults fResults;

        internal WPictureBookSearchResults(WVBKPictureBook inBook, string inTerms)
        {
            fBook = inBook;
            fResults = new WEPUBSearchResults(inBook.Pages, inTerms);
        }

        internal WVBKPictureBook Book
        {
            get { return fBook; }
        }

        internal WEPUBSearchResults Results
        {
            get { return fResults; }
        }

        public int CountResults()
        {
            return fResults.CountResults();
        }
    }
}
