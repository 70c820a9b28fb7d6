namespace Bookshelf.Base
{
    /// <summary>Records the pages viewed in a book with the analytics recorder.</summary>
    public class WBookPageViewRecorder
    {
        private readonly string fISBN;
        private string fPageURL = string.Empty;
        private string fLastViewed;
        private int fViewCount;

        public WBookPageViewRecorder(string inISBN)
        {
            fISBN = inISBN;
        }

        /// <summary>The page now loaded (its address).</summary>
        public void LoadPage(string inURL)
        {
            fPageURL = inURL ?? string.Empty;
        }

        /// <summary>The loaded page is shown under its label; showing the same page again is not counted.</summary>
        public void ViewPage(string inLabel)
        {
            string page = fPageURL + "#" + inLabel;
            if (page == fLastViewed)
            {
                return;
            }
            fLastViewed = page;
            fViewCount++;
            Module1.RecordAnalyticsEvent(string.Format("PageView {0} {1} {2}", fISBN, inLabel, fPageURL));
        }

        public void CloseBook()
        {
            Module1.RecordAnalyticsEvent(string.Format("PageViews {0} {1}", fISBN, fViewCount));
            fViewCount = 0;
            fLastViewed = null;
        }
    }
}
