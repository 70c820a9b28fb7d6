namespace Bookshelf.Base
{
    /// <summary>A location in a paged book: the page it is on.</summary>
    public class WPDFLocation
    {
        private readonly int fPage;

        public WPDFLocation(int inPage)
        {
            fPage = inPage;
        }

        public int Page
        {
            get { return fPage; }
        }

        public static bool operator <(WPDFLocation left, WPDFLocation right)
        {
            return !ReferenceEquals(null, left) && !ReferenceEquals(null, right) && left.fPage < right.fPage;
        }

        public static bool operator >(WPDFLocation left, WPDFLocation right)
        {
            return !ReferenceEquals(null, left) && !ReferenceEquals(null, right) && left.fPage > right.fPage;
        }

        public static bool operator ==(WPDFLocation left, WPDFLocation right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(WPDFLocation left, WPDFLocation right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            WPDFLocation other = obj as WPDFLocation;
            return !ReferenceEquals(null, other) && other.fPage == fPage;
        }

        public override int GetHashCode()
        {
            return fPage;
        }
    }
}
