/*
 * Forwards highlighter (marker) and highlight notices from a MarkersObserver onto the
 * Caliburn.Micro event aggregator as HighlighterEvent, HighlightEvent or HighlighterSelectedEvent.
 * It also registers itself as the static WAnnotation.StatsNotifier, so stats sent through
 * IHighlightNotify.Publish reach the same aggregator. The constructor attaches seven handlers and
 * Cleanup detaches them, so the two lists must change together.
 */
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using System;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// HighlighterMonitor - Centralizes the handling of Highlighter model events published by the Bookshelf.Base.MarkersObserver object.
	/// <seealso cref="Bookshelf.Base.WAnnotation"/>
	/// <seealso cref="Bookshelf.Shell.Shell"/>
	/// </summary>
	public class HighlighterMonitor : IMonitor, IHighlightNotify
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly MarkersObserver fMarkersObserver;

		public HighlighterMonitor(IEventAggregator eventAggregator, MarkersObserver markersObserver)
		{
			fEventAggregator = eventAggregator;
			fMarkersObserver = markersObserver;
			fMarkersObserver.MarkerSelected += OnHighlighterSelected;
			fMarkersObserver.MarkerAdded += OnHighlighterAdded;
			fMarkersObserver.MarkerRemoved += OnHighlighterRemoved;
			fMarkersObserver.MarkerChanged += OnHighlighterChanged;
			fMarkersObserver.HighlightAdded += OnHighlightAdded;
			fMarkersObserver.HighlightRemoved += OnHighlightRemoved;
			fMarkersObserver.HighlightChanged += OnHighlightChanged;
			// StatsNotifier is a single static slot, so the most recently built monitor replaces
			// any earlier one.
			WAnnotation.StatsNotifier = this;
		}

		/// <summary>
		/// Reached through the IHighlightNotify registration above; the stats event is passed on
		/// unchanged rather than wrapped.
		/// </summary>
		public void Publish(HighlightStatsEvent e)
		{
			fEventAggregator.Publish(e);
		}

		#region Event Handlers

		private void OnHighlighterSelected(object sender, EventArgs e)
		{
			fEventAggregator.Publish(new HighlighterSelectedEvent());
		}

		private void OnHighlightChanged(object sender, HighlightEventArgs e)
		{
			// Highlight events carry the highlight and its RowID; the status value is the only
			// thing that differs among the three handlers.
			fEventAggregator.Publish(new HighlightEvent(HighlightStatus.Changed, e.Highlight, e.RowID));
		}

		private void OnHighlightAdded(object sender, HighlightEventArgs e)
		{
			fEventAggregator.Publish(new HighlightEvent(HighlightStatus.Added, e.Highlight, e.RowID));
		}


		private void OnHighlightRemoved(object sender, HighlightEventArgs e)
		{
			fEventAggregator.Publish(new HighlightEvent(HighlightStatus.Removed, e.Highlight, e.RowID));
		}

		private void OnHighlighterChanged(object sender, MarkerEventArgs e)
		{
			// Marker events are published as HighlighterEvent with the marker and its ID, in the
			// same way as the highlight handlers.
			fEventAggregator.Publish(new HighlighterEvent(HighlighterStatus.Changed, e.Marker, e.ID));
		}

		private void OnHighlighterAdded(object sender, MarkerEventArgs e)
		{
			fEventAggregator.Publish(new HighlighterEvent(HighlighterStatus.Added, e.Marker, e.ID));
		}


		private void OnHighlighterRemoved(object sender, MarkerEventArgs e)
		{
			fEventAggregator.Publish(new HighlighterEvent(HighlighterStatus.Removed, e.Marker, e.ID));
		}
		#endregion

		#region IMonitor Member functions

		public void Cleanup()
		{
			// Clearing the static registration releases the reference WAnnotation holds to this
			// monitor; it is set to null whichever instance registered last.
			WAnnotation.StatsNotifier = null;
			fMarkersObserver.MarkerSelected -= OnHighlighterSelected;
			fMarkersObserver.MarkerAdded -= OnHighlighterAdded;
			fMarkersObserver.MarkerRemoved -= OnHighlighterRemoved;
			fMarkersObserver.MarkerChanged -= OnHighlighterChanged;
			fMarkersObserver.HighlightAdded -= OnHighlightAdded;
			fMarkersObserver.HighlightRemoved -= OnHighlightRemoved;
			fMarkersObserver.HighlightChanged -= OnHighlightChanged;
		}
		#endregion

	}
}
