namespace Bookshelf.Base
{
    public class WHttpRequest
    {
    }
}
