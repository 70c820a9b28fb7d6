namespace Bookshelf.Base
{
    public class WQuickLookup
    {
    }
}
