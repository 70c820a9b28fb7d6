/*
 * Wraps one marker for display in a list, with a label, a small color swatch and a
 * change-notifying selection flag.
 */
using Bookshelf.Base;
using Bookshelf.Core;
using JalreRio.Core;
using Caliburn.Micro;
using System.Windows.Media.Imaging;

namespace Bookshelf.Shell.ViewModels
{
	#region HighlighterViewModel
	public class HighlighterViewModel : PropertyChangedBase
	{
		#region Construction
		//----------------------------------
		public HighlighterViewModel(WMarker marker)
		{
			Highlighter = marker;
			// The swatch is converted to a BitmapSource only when the marker returns a
			// System.Drawing.Bitmap; otherwise Image stays null.
			System.Drawing.Bitmap bitmap = marker.GetColorBox(20, 10, 2) as System.Drawing.Bitmap;
			if (bitmap != null)
				Image = ImageConvert.BitmapToBitmapSource(bitmap);

			// Copied once, so later label changes on the marker do not show here, while ToString
			// reads the marker directly.
			Label = marker.Label;
		}
		#endregion

		#region Properties
		//----------------------------------
		public BitmapSource Image { get; set; }
		//----------------------------------
		public string Label { get; set; }
		//----------------------------------
		public WMarker Highlighter { get; set; }

		private bool fIsSelected;
		public bool IsSelected
		{
			get { return fIsSelected; }
			set
			{
				// Notifies only on a real change.
				if (value == fIsSelected) return;
				fIsSelected = value;
				NotifyOfPropertyChange(() => IsSelected);
			}
		}
		//----------------------------------
		public override string ToString()
		{
			if (Highlighter != null)
				return Highlighter.Label;
			return base.ToString();
		}
		#endregion
	}
	#endregion
}
