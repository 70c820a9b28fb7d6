/*
 * Represents one row of a figure list. The constructor asks the shared figure manager for the
 * figure at its index and wraps the title and caption in HighlightedText. Both are highlighted
 * once with the search terms. The figure is disposable: ReleaseFigure disposes it and clears the
 * field, and the Figure getter recreates it from the manager on demand.
 */
using Bookshelf.Base;
using Bookshelf.Core;
using JalreRio.Core;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	public class FigureItemViewModel : DragDropViewModel
	{
		private readonly IFigureManager fMgr;
		private readonly int fIdx;
		private readonly WSearchTerms fTerms;
		private HighlightedText fTitle;
		private HighlightedText fCaption;
		private IFigure fFigure;
		private bool fIsSelected;

		public FigureItemViewModel(IFigureManager fm, int idx, WSearchTerms terms)
		{
			AllowDrag = true;
			fMgr = fm;
			fIdx = idx;
			fTerms = terms;

			// ItemIndex returns fIdx, so fIdx must already be assigned above before this call.
			fFigure = fMgr.MakeFigure((uint)ItemIndex);
			fTitle = new HighlightedText(fFigure.Title);
			fCaption = new HighlightedText(fFigure.Caption);
			// Highlighting happens only here, so new search terms need new items; the list view
			// model rebuilds every item when terms change.
			fTitle.Highlight(fTerms.TermsList);
			fCaption.Highlight(fTerms.TermsList);
		}

		public IFigureManager Manager
		{
			get
			{
				return fMgr;
			}
		}

		public IFigure Figure
		{
			get
			{
				// Rebuilds the figure from the manager if ReleaseFigure has cleared it.
				return fFigure ?? (fFigure = fMgr.MakeFigure((uint)fIdx));
			}
		}

		public HighlightedText Title
		{
			get
			{
				return fTitle;
			}
		}

		public HighlightedText Caption
		{
			get
			{
				return fCaption;
			}
		}

		public System.Windows.Media.ImageSource Thumbnail
		{
			get
			{
				// Converted afresh on every read, and the thumbnail is cast to
				// System.Drawing.Bitmap before conversion.
				return ImageConvert.BitmapToBitmapSource((System.Drawing.Bitmap)fFigure.Thumbnail);
			}
		}

		public int ItemIndex
		{
			get
			{
				return fIdx;
			}
		}

		public WSearchTerms Terms
		{
			get
			{
				return fTerms;
			}
		}

		public bool IsSelected
		{
			get
			{
				return fIsSelected;
			}
			set
			{
				if(fIsSelected != value)
				{
					fIsSelected = value;
					NotifyOfPropertyChange(() => IsSelected);
				}
			}
		}

		/// <summary>
		/// Disposes the figure and nulls the field, so a second call does nothing.
		/// </summary>
		public void ReleaseFigure()
		{
			if(fFigure != null)
			{
				fFigure.Dispose();
				fFigure = null;
			}
		}

		/// <summary>
		/// Goes through the Figure getter, so calling this after ReleaseFigure recreates the
		/// figure.
		/// </summary>
		public override string ToString()
		{
			if(Figure == null)
			{
				return base.ToString();
			}
			return Figure.AccessibilityText;
		}
	}
}
