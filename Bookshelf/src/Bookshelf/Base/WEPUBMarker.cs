using System.Collections.Generic;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>One of the user's own highlighters, as the EPUB reader offers them for a highlight.</summary>
    public class WEPUBMarker
    {
        private readonly WMarker fMarker;

        internal WEPUBMarker(WMarker inMarker)
        {
            fMarker = inMarker;
        }

        public static IEnumerable<WEPUBMarker> Markers
        {
            get { return WMarker.GetMarkers().Where(m => m.IsMine).Select(m => new WEPUBMarker(m)).ToList(); }
        }

        public string Guid
        {
            get { return fMarker != null ? fMarker.Guid : string.Empty; }
        }

        public string Name
        {
            get { return fMarker != null ? fMarker.Label : string.Empty; }
        }

        internal WMarker Marker
        {
            get { return fMarker; }
        }
    }
}
