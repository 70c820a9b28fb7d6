namespace Bookshelf.Base
{
    public enum XREFType
    {
        INTERNAL,
        URL
    }
}
