/*
 * Keeps a list of the user's own highlighters and tracks which one is active. LoadList rebuilds
 * the list from WMarker.GetMarkers and picks the marker that reports Active, or else the first
 * entry, as ActiveHighlighter. Setting that property calls MakeActive on the marker. Any
 * HighlighterEvent reloads the whole list, and a HighlighterSelectedEvent moves the selection to
 * the entry whose ID matches WMarker.ActiveMarker.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;

namespace Bookshelf.Shell.ViewModels
{
	#region HighlighterListViewModel

	public class HighlighterListViewModel : PropertyChangedBase,
		IHandle<HighlighterEvent>,
		IHandle<HighlighterSelectedEvent>
	{
		#region Members

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private HighlighterViewModel fActiveHighlighter;

		#endregion

		#region Construction
		public HighlighterListViewModel(ILogEx log, IEventAggregator eventAggregator)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			Highlighters = new ObservableCollection<HighlighterViewModel>();
			// The list is loaded before subscribing, so no event-driven reload can run during
			// construction.
			LoadList();
			fEventAggregator.Subscribe(this);
		}
		#endregion

		#region Properties
		public ObservableCollection<HighlighterViewModel> Highlighters { get; private set; }
		//----------------------------------
		public HighlighterViewModel ActiveHighlighter
		{
			get { return fActiveHighlighter; }
			set
			{
				// Null is ignored, so the active entry cannot be cleared here. Each new value
				// makes its marker active.
				if (value != null && fActiveHighlighter != value)
				{
					fActiveHighlighter = value;
					NotifyOfPropertyChange(() => ActiveHighlighter);
					NotifyOfPropertyChange(() => ActiveHighlighterName);
					fActiveHighlighter.Highlighter.MakeActive();
				}
			}
		}
		//----------------------------------
		public string ActiveHighlighterName
		{
			get
			{
				if (fActiveHighlighter != null)
					return fActiveHighlighter.Label;
				return string.Empty;
			}
		}
		#endregion

		#region Methods
		//----------------------------------
		private void LoadList()
		{
			// The list is cleared, but fActiveHighlighter still points at an entry from the old
			// list until it is replaced.
			Highlighters.Clear();
			foreach (WMarker h in WMarker.GetMarkers())
			{
				try
				{
					if (h.IsMine)		// don't show friends stuff for now
					{
						HighlighterViewModel hvm = new HighlighterViewModel(h);
						bool isActive = h.Active;
						Highlighters.Add(hvm);

						if (isActive)
							ActiveHighlighter = hvm;
					}
				}
				catch (Exception e)
				{
					// A marker that throws is logged and skipped, and the rest still load.
					fLog.Error(e);
				}
			}

			// We must have an active one some time - default to first if not done
			if ((ActiveHighlighter == null || !Highlighters.Contains(ActiveHighlighter)) && Highlighters.Count > 0)
			{
				// A reload creates new view models, so an earlier active entry fails the Contains
				// test. When no marker reported Active, the first entry is then chosen.
				ActiveHighlighter = Highlighters[0];
			}
		}
		//------------------------------------------------------
		public void Handle(HighlighterEvent e)
		{
			LoadList();
		}
		//------------------------------------------------------
		public void Handle(HighlighterSelectedEvent message)
		{
			// Nothing changes if the active marker is already the selected entry. An ID not in the
			// list leaves the selection as it was.
			string activeID = WMarker.ActiveMarker.ID;
			if (ActiveHighlighter != null)
			{
				if (ActiveHighlighter.Highlighter.ID.Equals(activeID))
					return;
			}
			foreach (HighlighterViewModel hvm in Highlighters)
			{
				if (hvm.Highlighter.ID.Equals(activeID))
				{
					ActiveHighlighter = hvm;
					return;
				}
			}
		}
		#endregion
	}
	#endregion
}
