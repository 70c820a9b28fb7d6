using Bookshelf.Shell.Events;
using Caliburn.Micro;
using Bookshelf.Base;
using System;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// AssetManagerMonitor - centralizes the handling of events published by the Bookshelf.Base.WAssetManager object.
	/// </summary>
	/// <remarks>
	///	The constructor takes a reference to the Caliburn.Micro.IEventAggregator object for the purpose of relaying events
	///  to subscribers in a loosely coupled fashion.  The constructor also takes a reference to the
	///  Bookshelf.Base.WAssetManager object.  Both of these
	///  are provided by the IOC container (Autofac).
	/// </remarks>
	/// <seealso cref="Bookshelf.Base.WAssetManager"/>
	/// <seealso cref="Bookshelf.Shell.Shell"/>
	internal class AssetManagerMonitor : IMonitor
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly WAssetManager fAssetManager;

		public AssetManagerMonitor(IEventAggregator eventAggregator, WAssetManager assetManager)
		{
			fEventAggregator = eventAggregator;
			fAssetManager = assetManager;
			// Subscribing here ties this monitor to the asset manager. Cleanup must detach these
			// same three handlers, or the manager keeps this instance alive and keeps relaying
			// events.
			fAssetManager.LibraryFolderAdded += OnLibraryFolderAdded;
			fAssetManager.LibraryFolderRemoved += OnLibraryFolderRemoved;
			fAssetManager.LicenseCleared += OnLicenseCleared;
		}

		#region IMonitor Member functions

		public void Cleanup()
		{
			fAssetManager.LibraryFolderAdded -= OnLibraryFolderAdded;
			fAssetManager.LibraryFolderRemoved -= OnLibraryFolderRemoved;
			fAssetManager.LicenseCleared -= OnLicenseCleared;
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Translates the base-layer event into a LibraryFolderEvent, so shell subscribers never
		/// reference WAssetManager. The folder path passes through unchanged.
		/// </summary>
		private void OnLibraryFolderAdded(object sender, LibraryFolderEventArgs e)
		{
			fEventAggregator.Publish(new LibraryFolderEvent(LibraryFolderState.Added, e.FolderPath));
		}

		private void OnLibraryFolderRemoved(object sender, LibraryFolderEventArgs e)
		{
			fEventAggregator.Publish(new LibraryFolderEvent(LibraryFolderState.Removed, e.FolderPath));
		}

		private void OnLicenseCleared(object sender, EventArgs e)
		{
			fEventAggregator.Publish(new LicenseClearedEvent());
		}
		#endregion
	}
}
