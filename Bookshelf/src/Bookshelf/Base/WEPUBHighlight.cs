namespace Bookshelf.Base
{
    /// <summary>A highlight in an EPUB book, found by the GUID its page carries.</summary>
    public class WEPUBHighlight
    {
        private readonly WAnnotation fAnnotation;

        internal WEPUBHighlight(WAnnotation inAnnotation)
        {
            fAnnotation = inAnnotation;
        }

        public static WEPUBHighlight FindHighlightWithGUID(string inGuid)
        {
            WAnnotation annotation = WMarkerDatabase.Current.FindHighlight(inGuid);
            return annotation != null ? new WEPUBHighlight(annotation) : null;
        }

        public WEPUBMarker Marker
        {
            get { return new WEPUBMarker(fAnnotation.Marker); }
            set { fAnnotation.Marker = value.Marker; }
        }

        public WAnnotation ToAnnotation()
        {
            return new WAnnotation(fAnnotation);
        }

        public void DeleteHighlight()
        {
            fAnnotation.Delete();
        }
    }
}
