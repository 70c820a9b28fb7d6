namespace Bookshelf.Base
{
    /// <summary>The orders a book's highlights and notes are listed in.</summary>
    public enum NotesSort
    {
        kBookSequence = 0,
        kLastModified = 1,
        kHighlighter = 2,
        kNote = 3,
    }
}
