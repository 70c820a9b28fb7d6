namespace Bookshelf.Base
{
    public class WBookListManager
    {
    }
}
