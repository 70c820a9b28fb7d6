namespace Bookshelf.Base
{
    public enum WTextEndpoint
    {
        Start,
        End
    }
}
