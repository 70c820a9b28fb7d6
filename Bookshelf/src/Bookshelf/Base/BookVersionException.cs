namespace Bookshelf.Base
{
    using System;

    /// <summary>A book needs a newer version of the program.</summary>
    public class BookVersionException : Exception
    {
        public BookVersionException(string inMessage) : base(inMessage)
        {
        }
    }
}
