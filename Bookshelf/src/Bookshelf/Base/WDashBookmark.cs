namespace Bookshelf.Base
{
    /// <summary>A place in a Dash book, given by the XML elements of its section and item.</summary>
    public class WDashBookmark
    {
        private readonly int fSectionElementID;
        private readonly int fItemElementID;

        public WDashBookmark(int inSectionElementID, int inItemElementID)
        {
            fSectionElementID = inSectionElementID;
            fItemElementID = inItemElementID;
        }

        public int SectionElementID
        {
            get { return fSectionElementID; }
        }

        public int ItemElementID
        {
            get { return fItemElementID; }
        }

        public bool IsXMLBookmark()
        {
            return fSectionElementID > 0 || fItemElementID > 0;
        }

        public bool Equals(WDashBookmark other)
        {
            return !ReferenceEquals(null, other) && other.fSectionElementID == fSectionElementID &&
                other.fItemElementID == fItemElementID;
        }
    }
}
