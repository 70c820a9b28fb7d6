namespace Bookshelf.Base
{
    /// <summary>A reference work (a book with a glossary) that selected words can be looked up in.</summary>
    public class WReferenceInfo
    {
        private readonly string fTitle;
        private readonly string fKind;
        private readonly string fURI;

        internal WReferenceInfo(string inTitle, string inKind, string inURI)
        {
            fTitle = inTitle;
            fKind = inKind;
            fURI = inURI;
        }

        public string Title
        {
            get { return fTitle; }
        }

        public string Kind
        {
            get { return fKind; }
        }

        public string URI
        {
            get { return fURI; }
        }
    }
}
