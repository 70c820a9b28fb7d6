using System;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// AssetDownloadMonitor - relays the download queue's reports (WAssetDownload) to the message bus: each state of a
	///  download, its progress, the queue's busy state, and a changed download history when a download ends.
	/// </summary>
	public class AssetDownloadMonitor : IMonitor
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly WAssetDownload fDownload;

		public AssetDownloadMonitor(IEventAggregator eventAggregator, WAssetDownload download)
		{
			fEventAggregator = eventAggregator;
			fDownload = download;
			fDownload.DownloadAdded += OnAdded;
			fDownload.DownloadStarted += OnStarted;
			fDownload.DownloadProgress += OnProgress;
			fDownload.DownloadSucceeded += OnSucceeded;
			fDownload.DownloadFailed += OnFailed;
			fDownload.DownloadCanceled += OnCanceled;
			fDownload.DownloadEnded += OnEnded;
			fDownload.BusyChanged += OnBusyChanged;
		}

		private void Publish(DownloadFileState state, DownloadEventArgs e)
		{
			fEventAggregator.Publish(new DownloadFileEvent(state, e.AssetURL, e.Message));
		}

		private void OnAdded(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Added, e);
		}

		private void OnStarted(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Started, e);
		}

		private void OnProgress(object sender, DownloadProgressEventArgs e)
		{
			fEventAggregator.Publish(new DownloadFileProgressEvent(e.AssetURL, e.Max, e.Pos));
		}

		private void OnSucceeded(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Success, e);
		}

		private void OnFailed(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Failed, e);
		}

		private void OnCanceled(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Canceled, e);
		}

		private void OnEnded(object sender, DownloadEventArgs e)
		{
			Publish(DownloadFileState.Ended, e);
			fEventAggregator.Publish(new DownloadFileHistoryChangedEvent());
		}

		private void OnBusyChanged(object sender, EventArgs e)
		{
			fEventAggregator.Publish(new DownloadFileBusyChangedEvent(fDownload.Busy));
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fDownload.DownloadAdded -= OnAdded;
			fDownload.DownloadStarted -= OnStarted;
			fDownload.DownloadProgress -= OnProgress;
			fDownload.DownloadSucceeded -= OnSucceeded;
			fDownload.DownloadFailed -= OnFailed;
			fDownload.DownloadCanceled -= OnCanceled;
			fDownload.DownloadEnded -= OnEnded;
			fDownload.BusyChanged -= OnBusyChanged;
		}
		#endregion
	}
}
