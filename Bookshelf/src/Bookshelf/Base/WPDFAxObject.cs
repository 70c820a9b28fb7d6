using System.Windows;

namespace Bookshelf.Base
{
    /// <summary>A link or picture of the shown page, as a screen reader reaches it.</summary>
    public class WPDFAxObject
    {
        private readonly AxObjType fType;
        private readonly string fText;
        private readonly string fURL;
        private readonly BookLocation fLocation;
        private readonly Rect fBounds;

        internal WPDFAxObject(AxObjType inType, string inText, string inURL, BookLocation inLocation, Rect inBounds)
        {
            fType = inType;
            fText = inText ?? string.Empty;
            fURL = inURL ?? string.Empty;
            fLocation = inLocation;
            fBounds = inBounds;
        }

        public AxObjType Type
        {
            get { return fType; }
        }

        public string Text
        {
            get { return fText; }
        }

        public string URL
        {
            get { return fURL; }
        }

        public BookLocation Location
        {
            get { return fLocation; }
        }

        public Rect GetBoundsRect()
        {
            return fBounds;
        }
    }
}
