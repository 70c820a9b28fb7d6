namespace Bookshelf.Base
{
    /// <summary>A highlight or note in a book.</summary>
    public class WAnnotation
    {
        internal unsafe WAnnotation(void* inHighlight)
        {
        }

        public bool Equals(WAnnotation other)
        {
            return ReferenceEquals(this, other);
        }
    }
}
