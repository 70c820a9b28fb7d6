namespace Bookshelf.Base
{
    public class WBookshelfServices
    {
    }
}
