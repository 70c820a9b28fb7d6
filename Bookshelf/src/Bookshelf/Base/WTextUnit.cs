namespace Bookshelf.Base
{
    public enum WTextUnit
    {
        Character,
        Word,
        Line,
        Paragraph,
        Page,
        Section,
        Book
    }
}
