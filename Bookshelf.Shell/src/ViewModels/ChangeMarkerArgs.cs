/*
 * Bundles a highlight with its marker, both set once at construction and read-only afterwards.
 */
using Bookshelf.Base;

namespace Bookshelf.Shell.ViewModels
{
	public class ChangeMarkerArgs
	{
		public ChangeMarkerArgs(WEPUBHighlight highlight, WEPUBMarker marker)
		{
			this.Highlight = highlight;
			this.Marker = marker;
		}

		public WEPUBHighlight Highlight { get; private set; }
		public WEPUBMarker Marker { get; private set; }
	}
}
