namespace Bookshelf.Base
{
    /// <summary>A book's automatic bookmark: the place where reading stopped, kept in the marker database.</summary>
    public class WBookmark
    {
        private readonly WMarkerDatabase fDatabase;
        private readonly string fISBN;

        public WBookmark(string inISBN)
        {
            fDatabase = WMarkerDatabase.Current;
            fISBN = inISBN;
        }

        public string EpubCFI
        {
            get { return fDatabase.GetPosition(fISBN); }
            set { fDatabase.SetPosition(fISBN, value); }
        }

        public bool IsValid
        {
            get { return EpubCFI.Length > 0; }
        }
    }
}
