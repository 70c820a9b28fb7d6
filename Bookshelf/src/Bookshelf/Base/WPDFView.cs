namespace Bookshelf.Base
{
    public class WPDFView
    {
    }
}
