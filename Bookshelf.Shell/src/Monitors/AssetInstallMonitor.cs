using System.Linq;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// AssetInstallMonitor - follows the installs of copied (CopyFileController) and downloaded (WAssetDownload) assets.
	///  Before a file is replaced the asset is released (ReleaseBookEvent; its open book windows close); after the
	///  install a notification says so when the user wants download notifications.
	/// </summary>
	public class AssetInstallMonitor : IMonitor
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly CopyFileController fCopyFileController;
		private readonly WAssetDownload fAssetDownload;
		private readonly WAssetManager fAssetManager;
		private readonly WViewerPrefs fPrefs;
		private readonly NotificationManager fNotifications;

		public AssetInstallMonitor(IEventAggregator eventAggregator, CopyFileController copyFileController, WAssetDownload assetDownload, WAssetManager assetManager, WViewerPrefs prefs)
		{
			fEventAggregator = eventAggregator;
			fCopyFileController = copyFileController;
			fAssetDownload = assetDownload;
			fAssetManager = assetManager;
			fPrefs = prefs;
			fNotifications = new NotificationManager();

			fCopyFileController.AssetWillBeInstalled += OnAssetWillBeInstalled;
			fCopyFileController.AssetInstallFinished += OnAssetInstalled;
			fAssetDownload.AssetWillBeInstalled += OnAssetWillBeInstalled;
			fAssetDownload.AssetInstalled += OnAssetInstalled;
		}

		private void OnAssetWillBeInstalled(object sender, AssetInstallEventArgs e)
		{
			Execute.OnUIThread(() =>
			{
				fEventAggregator.Publish(new ReleaseBookEvent(e.AssetURL));
				if (Application.Current == null)
				{
					return;
				}
				foreach (Window window in Application.Current.Windows.Cast<Window>().ToList())
				{
					var book = window.DataContext as BookViewModel;
					if (book != null && e.AssetURL.Equals(book.Url))
					{
						window.Close();
					}
				}
			});
		}

		private void OnAssetInstalled(object sender, AssetInstallEventArgs e)
		{
			if (!fPrefs.DownloadNotifications || Application.Current == null)
			{
				return;
			}
			string title = fAssetManager.GetTitle(e.AssetURL);
			Execute.OnUIThread(() => fNotifications.Show(new NotificationWindow
			{
				AssetUrl = e.AssetURL,
				CaptionText = string.IsNullOrEmpty(title) ? e.AssetURL : title,
				MessageText = Properties.Resources.DownloadComplete
			}));
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fCopyFileController.AssetWillBeInstalled -= OnAssetWillBeInstalled;
			fCopyFileController.AssetInstallFinished -= OnAssetInstalled;
			fAssetDownload.AssetWillBeInstalled -= OnAssetWillBeInstalled;
			fAssetDownload.AssetInstalled -= OnAssetInstalled;
		}
		#endregion
	}
}
