namespace Bookshelf.Base
{
    public enum TOCNodeKind
    {
        Root,
        Section,
        Text,
        Image
    }
}
