namespace Bookshelf.Base
{
    /// <summary>Builds vbk: links to places in a book.</summary>
    public class WVBKLinkConstructor
    {
        private readonly string fBookURL;

        public WVBKLinkConstructor(string inBookURL)
        {
            fBookURL = inBookURL ?? string.Empty;
        }

        public object CreateCFILink(string inCFI)
        {
            return fBookURL + "#epubcfi(" + WEPUBBook.Unwrap(inCFI) + ")";
        }
    }
}
