namespace Bookshelf.Shell.ViewModels
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows.Media;
	using Bookshelf.Core.Interfaces;
	using Bookshelf.Shell.Events;
	using Bookshelf.Base;
	using Caliburn.Micro;
	using Bookshelf.Shell.Properties;

	/// <summary>
	/// Viewmodel for My Highlighter view.
	/// </summary>
	public class MyHighlighterViewModel : PropertyChangedBase, IHandle<HighlighterEvent>
	{
		#region Private Member Variables

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;

		private WMarker fMarker;

		private SharingScope fSharingScope;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="log">A log object to log notes to.</param>
		/// <param name="eventAggregator">The event aggregator.</param>
		public MyHighlighterViewModel(ILogEx log, IEventAggregator eventAggregator)
		{
			this.fLog = log;
			this.fEventAggregator = eventAggregator;

			// Subscribing here means Handle can run before any marker is loaded; the null-marker
			// check in Handle covers that case.
			this.fEventAggregator.Subscribe(this);
		}

		#region EventHandlers

		/// <summary>
		/// Handle Highlighter event (i.e.: Updated sharing settings)
		/// </summary>
		/// <param name="e">The event</param>
		public void Handle(HighlighterEvent e)
		{
			//If the event isn't a Change or the current marker is null, or the event's highlighter is null, do nothing
			if (e.Status != HighlighterStatus.Changed || this.fMarker == null || e.Highlighter == null)
			{
				return;
			}

			// Only a change to the marker currently shown reloads the view. The event's instance
			// then replaces fMarker.
			if (this.fMarker.ID.Equals(e.Highlighter.ID))
			{
				this.SetHighlighter(e.Highlighter);
			}
		}

		#endregion

		#region Public Views

		/// <summary>
		/// Inits the data.
		/// </summary>
		/// <param name="categories">The categories (should be 1 category only).</param>
		/// <returns>True if we were able to load the data</returns>
		public bool SetCategory(ArrayList categories)
		{
			// Exactly one category is accepted. An empty or multiple selection returns false and
			// leaves the current marker in place.
			if (categories == null || categories.Count != 1)
			{
				return false;
			}
			var item = categories[0] as WNavTreeItem;
			// Only the user's own markers are loaded. Anything else, including a non-WNavTreeItem
			// entry, returns false.
			if (item == null || item.Marker == null || !item.Marker.IsMine)
			{
				return false;
			}

			SetHighlighter(item.Marker);
			return true;
		}

		public enum SharingScope
		{
			/// <summary>
			/// Maps the marker's FriendsOnly flag: false is Anyone, true is FriendsOnly.
			/// </summary>
			Anyone = 0,
			FriendsOnly = 1
		}

		/// <summary>
		/// Set sharing scope for the marker's "shared" state. True turns sharing on, false turns sharing off.
		/// </summary>
		private bool fIsShared;
		public bool IsShared
		{
			get
			{
				return this.fIsShared;
			}
			set
			{
				if (this.fIsShared != value)
				{
					this.fIsShared = value;
					NotifyOfPropertyChange(() => IsShared);
					//If the marker != null and the current "shared" state doesn't equal the requested state, then update the marker
					if (this.fMarker != null && this.fMarker.IsShared != value)
					{
						// A Share or Unshare failure is logged and not rethrown; fIsShared has
						// already taken the new value by then.
						try
						{
							if (value)
							{
								this.fMarker.Share();
							}
							else
							{
								this.fMarker.Unshare();
							}
						}
						catch (Exception ex)
						{
							this.fLog.Error(ex);
						}
					}
				}
			}
		}


		private Color fHighlightColor;

		public Color HighlightColor
		{
			get { return this.fHighlightColor; }
			private set
			{
				this.fHighlightColor = value;
				NotifyOfPropertyChange(() => HighlightColor);
			}
		}

		private ReadOnlyCollection<OptionViewModel<SharingScope>> fSharingScopeOptions;

		public ReadOnlyCollection<OptionViewModel<SharingScope>> SharingScopeOptions
		{
			get { return this.fSharingScopeOptions; }
			private set
			{
				this.fSharingScopeOptions = value;
				NotifyOfPropertyChange(() => SharingScopeOptions);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the highlighter used in the view.
		/// </summary>
		/// <param name="marker">The marker.</param>
		private void SetHighlighter(WMarker marker)
		{
			this.fMarker = marker;
			SetColors();
			// The marker already holds this state, so the setter only updates the view and never
			// calls Share or Unshare here.
			this.IsShared = this.fMarker.IsShared;

			// The scope must be set before the options are built, because building selects the
			// option that matches it.
			this.fSharingScope = this.fMarker.FriendsOnly ? SharingScope.FriendsOnly : SharingScope.Anyone;
			CreateSharingScopeOptions();
		}

		/// <summary>
		/// Sets the colors on the demo marker.
		/// </summary>
		private void SetColors()
		{
			if (this.fMarker != null)
			{
				var color = this.fMarker.HighlightColor;
				// FromRgb drops the source alpha, so the demo color is always fully opaque.
				HighlightColor = Color.FromRgb(color.R, color.G, color.B);
			}
		}

		/// <summary>
		/// Creates the sharing scope options.
		/// </summary>
		private void CreateSharingScopeOptions()
		{
			var options = new List<OptionViewModel<SharingScope>>
			               {
			                   new OptionViewModel<SharingScope>(Resources.Anyone, SharingScope.Anyone),
			                   new OptionViewModel<SharingScope>(Resources.FriendsOnly, SharingScope.FriendsOnly)
			               };

			foreach (var option in options)
			{
				if (option.GetValue() == this.fSharingScope)
				{
					// The selection is set before the handler is attached, so the initial
					// selection does not write FriendsOnly back to the marker.
					option.IsSelected = true;
				}

				option.PropertyChanged += OnSharingScopeChanged;
			}

			SharingScopeOptions = new ReadOnlyCollection<OptionViewModel<SharingScope>>(options);
		}

		/// <summary>
		/// Handle a change to the sharing scope. Update the marker's "FriendsOnly" property.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnSharingScopeChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.fMarker != null)
			{
				var option = sender as OptionViewModel<SharingScope>;
				// The handler sees every property change, including the old option being
				// deselected. Only the newly selected option with a different value writes to the
				// marker.
				if (option != null && option.IsSelected && option.GetValue() != this.fSharingScope)
				{
					this.fSharingScope = option.GetValue();

					switch (this.fSharingScope)
					{
						case SharingScope.Anyone:
							this.fMarker.FriendsOnly = false;
							break;
						case SharingScope.FriendsOnly:
							this.fMarker.FriendsOnly = true;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Opens the edit friends dialog.
		/// </summary>
		public void EditFriends()
		{
			fEventAggregator.Publish(new EditFriendsEvent());
		}

		#endregion
	}
}
