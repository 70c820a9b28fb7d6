namespace Bookshelf.Base
{
    /// <summary>The places a defined term occurs in its book.</summary>
    public class WSearchResults
    {
        private WEPUBSearchResults fResults;

        internal WSearchResults(WEPUBSearchResults inResults)
        {
            fResults = inResults;
        }

        internal WEPUBSearchResults Results
        {
            get { return fResults; }
        }

        public void Dispose()
        {
            fResults = null;
        }
    }
}
