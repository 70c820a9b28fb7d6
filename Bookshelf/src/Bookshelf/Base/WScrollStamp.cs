namespace Bookshelf.Base
{
    public enum WScrollStamp
    {
        ScrollStampNone,
        ScrollStampVertical,
        ScrollStampHorizontal,
        ScrollStampAll
    }
}
