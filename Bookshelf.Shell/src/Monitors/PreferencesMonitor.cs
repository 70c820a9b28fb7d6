using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// PreferencesMonitor - relays the preference changes others follow: the cover view, the default content folder
	///  and the syncing of the last page read (automatic bookmarks).
	/// </summary>
	public class PreferencesMonitor : IMonitor
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly WViewerPrefs fPrefs;

		public PreferencesMonitor(IEventAggregator eventAggregator, WViewerPrefs prefs)
		{
			fEventAggregator = eventAggregator;
			fPrefs = prefs;
			fPrefs.PreferenceChanged += OnPreferenceChanged;
		}

		private void OnPreferenceChanged(object sender, PreferenceEventArgs e)
		{
			switch (e.Name)
			{
				case "CoverViewEnabled":
					fEventAggregator.Publish(new CoverViewEnabledChangedEvent());
					break;
				case "DefaultContentFolderPath":
					fEventAggregator.Publish(new DefaultContentFolderChangedEvent());
					break;
				case "BookmarkSync":
					fEventAggregator.Publish(new PageSyncChangedEvent());
					break;
			}
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fPrefs.PreferenceChanged -= OnPreferenceChanged;
		}
		#endregion
	}
}
