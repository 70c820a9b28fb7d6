namespace Bookshelf.Base
{
    using System;

    /// <summary>A book's file cannot be read.</summary>
    public class BookCorruptedException : Exception
    {
        public BookCorruptedException(string inMessage) : base(inMessage)
        {
        }
    }
}
