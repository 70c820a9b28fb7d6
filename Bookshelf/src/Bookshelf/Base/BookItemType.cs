namespace Bookshelf.Base
{
    /// <summary>The kind of an item found inside a book; the code names headings and terms two ways.</summary>
    public enum BookItemType
    {
        Highlight,
        HeadingLevel1,
        Figure,
        GlossaryTerm,
        Level = HeadingLevel1,
        Term = GlossaryTerm
    }
}
