namespace Bookshelf.Base
{
    public enum WBibliographicFormatEnum
    {
        APA,
        MLA
    }
}
