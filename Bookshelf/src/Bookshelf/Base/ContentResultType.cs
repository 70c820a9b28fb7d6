namespace Bookshelf.Base
{
    public enum ContentResultType
    {
        BookTitle,
        Title,
        Text,
        TitleMatch,
        TextMatch
    }
}
