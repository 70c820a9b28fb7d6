/*
 * Presents a highlighter owned by someone else for the selected tree item, showing its color,
 * rating and a publisher line. SetCategory accepts one item whose marker is not the user's own,
 * and SetHighlighter copies the marker's values into bindable properties. After that,
 * HighlighterEvent changes for the same marker ID refresh those values. A Rating edited through
 * the view is written back to the held marker.
 */
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using System;
using System.Collections;
using System.Windows.Media;

namespace Bookshelf.Shell.ViewModels
{
	#region GuestHighlighterViewModel

	public class GuestHighlighterViewModel : PropertyChangedBase, IHandle<HighlighterEvent>
	{
		#region Members

		private readonly IEventAggregator fEventAggregator;
		private WMarker fMarker;
		private Color fHighlightColor;
		private int fRating;
		private string fPublishedBy;

		#endregion

		#region Construction

		public GuestHighlighterViewModel(IEventAggregator eventAggregator)
		{
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
		}
		#endregion

		#region Properties

		public Color HighlightColor
		{
			get { return fHighlightColor; }
			private set
			{
				fHighlightColor = value;
				NotifyOfPropertyChange(() => HighlightColor);
			}
		}
		//----------------------------------
		public int Rating
		{
			get { return fRating; }
			set
			{
				// Equal values return early, and the marker is written only when its own value
				// differs. So loading Rating from the marker in SetHighlighter never writes it
				// back.
				if (fRating == value) return;
				fRating = value;
				NotifyOfPropertyChange(() => Rating);
				if (fMarker != null && fMarker.Rating != value)
					fMarker.Rating = value;
			}
		}
		//----------------------------------
		public string PublishedBy
		{
			get { return fPublishedBy; }
			private set
			{
				fPublishedBy = value;
				NotifyOfPropertyChange(() => PublishedBy);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Sets the viewmodel based on the category set
		/// </summary>
		public bool SetCategory(ArrayList categories)
		{
			if (categories == null || categories.Count != 1)
				return false;
			if (categories[0] is WNavTreeItem item)
			{
				// Rejected items leave any previously held marker in place.
				if (item.Marker == null)
					return false;
				if (item.Marker.IsMine)		// don't show tab for my highlights
					return false;

				SetHighlighter(item.Marker);
				return true;
			}
			return false;
		}
		//----------------------------------
		private void SetHighlighter(WMarker marker)
		{
			fMarker = marker;
			Rating = fMarker.Rating;
			// The owner is inserted into a localized format string.
			PublishedBy = string.Format(Properties.Resources.PublishedBy, fMarker.Owner);
			SetColors();
		}

		//----------------------------------
		private void SetColors()
		{
			if (fMarker != null)
			{
				WColor c = fMarker.HighlightColor;
				// Only the RGB channels are copied, so the resulting color is fully opaque.
				HighlightColor = Color.FromRgb(c.R, c.G, c.B);
			}
		}
		//------------------------------------------------------
		public void Handle(HighlighterEvent e)
		{
			// Only Changed events with a marker on both sides are considered, and only a matching
			// ID replaces the held marker.
			if (e.Status != HighlighterStatus.Changed || fMarker == null || e.Highlighter == null)
				return;

			if (fMarker.ID.Equals(e.Highlighter.ID))
				SetHighlighter(e.Highlighter);
		}
		//------------------------------------------------------
		public void Unsubscribe()
		{
			// The held marker is unsubscribed only when it reports being subscribed.
			if (fMarker != null && fMarker.IsSubscribed)
				fMarker.Unsubscribe();
		}
		#endregion
	}
	#endregion
}
