using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// AssetVersionCheckMonitor - Centralizes the handling of AssetVersionCheckEvents.
	///  2 kind of check may occur - one initiated from the user RunCheck and one run in background to silently
	///  cache the update.
	/// </summary>
	/// <remarks>
	///	The constructor takes a reference to the Caliburn.Micro.IEventAggregator object.  Both this and the
	///  AssetVersionCheckViewModel are provided by the IOC container (Autofac)
	///  <para/>
	///  The fundamental idea is that the user could start the background check and decide to manually initiate a new check, to be 
	///  arbitrated by the main version check signalled for any single asset
	/// </remarks>
	/// <seealso cref="Bookshelf.Base.WAssetDownload"/>
	/// <seealso cref="Bookshelf.Shell.ViewModels.AssetVersionCheckViewModel"/>
	/// <seealso cref="Bookshelf.Shell.Monitors.NetworkMonitor"/>
	/// <seealso cref="Bookshelf.Shell.Shell"/>
	public class AssetVersionCheckMonitor : IMonitor, IHandle<AssetVersionCheckEvent>
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly NetworkMonitor fNetMon;
		private readonly WAssetDownload fAssetDownload;

		/// <summary>
		/// Keyed by asset URL. It holds only background checks still in progress, so there is at
		/// most one silent check per URL. Entries leave on completion or in Cleanup.
		/// </summary>
		private readonly Dictionary<string, AssetVersionCheckViewModel> fMap;

		/// <summary>
		/// Creates the monitor and hooks up the event subscriptions.
		/// </summary>
		/// <param name="eventAggregator">required as a service provided by the IOC container</param>
		/// <param name="netMon">required as a service provided by the IOC container</param>
		/// <param name="assetDownload">required as a service provided by the IOC container</param>
		public AssetVersionCheckMonitor(IEventAggregator eventAggregator, NetworkMonitor netMon, WAssetDownload assetDownload)
		{
			fEventAggregator = eventAggregator;
			fNetMon = netMon;
			fAssetDownload = assetDownload;
			fMap = new Dictionary<string, AssetVersionCheckViewModel>();
			fEventAggregator.Subscribe(this);
		}

		#region IMonitor Member functions

		public void Cleanup()
		{
			// Iterates a copy of the busy entries, so fMap is never enumerated while it may
			// change.
			List<AssetVersionCheckViewModel> list = new List<AssetVersionCheckViewModel>(fMap.Values).Where(vm => vm.IsBusy).ToList();
			foreach (AssetVersionCheckViewModel vm in list)
			{
				// The handler is detached before cancelling. If cancelling raises CheckComplete,
				// no update dialog is then shown during cleanup.
				vm.CheckComplete -= OnBackgroundAssetVersionCheckComplete;
				vm.CancelCheck();
			}
			fMap.Clear();
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Handle(AssetVersionCheckEvent) - performs the check for the latest available asset update either in the background or by launching the 
		///  AssetVersionCheck dialog.
		/// </summary>
		/// <param name="message"></param>
		public void Handle(AssetVersionCheckEvent message)
		{
			// if offline, don't run this
			if (!fNetMon.IsOnline(message.ShowMessage))
			{
				return;
			}

			// url that needs validating
			string assetUrl = message.AssetUrl;
			string redirectorUrl = message.RedirectUrl;
			bool useBuildServer = message.UseBuildServer;

			// silently check for updates (in background)
			if (!message.ShowMessage)
			{
				// A silent check is skipped while a download of this URL is pending or active, or
				// while a background check for it is already mapped. This also keeps fMap.Add from
				// throwing on a duplicate key.
				if (fAssetDownload.IsPendingOrActive(assetUrl) || fMap.ContainsKey(assetUrl))
				{
					return;
				}

				var bgvm = IoC.Get<AssetVersionCheckViewModel>();
				if (bgvm.CanBackgroundCheck(assetUrl))
				{
					bgvm.CancelText = Properties.Resources.DownloadLater;
					// The handler and the map entry are in place before RunCheck, so a check that
					// completes at once still removes its own entry.
					bgvm.CheckComplete += OnBackgroundAssetVersionCheckComplete;
					fMap.Add(assetUrl, bgvm);
					bgvm.RunCheck(assetUrl, redirectorUrl, useBuildServer);
				}
			}
			else // show UI for update / version check
			{
				// The user-initiated check runs on the UI thread with a new view model. It is not
				// recorded in fMap, so it can run alongside a background check for the same URL.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
				() =>
				{
					var vm = IoC.Get<AssetVersionCheckViewModel>();
					vm.RunCheck(assetUrl, redirectorUrl, useBuildServer);

					var manager = IoC.Get<IWindowManager>();
					if (manager != null)
					{
						manager.ShowDialog(vm);
					}
				}));
			}
		}

		/// <summary>
		/// Event listener function that gets called when the background asset version check has completed
		/// </summary>
		/// <param name="sender">the AssetVersionCheckViewModel that completed the check</param>
		/// <param name="e">event args</param>
		private void OnBackgroundAssetVersionCheckComplete(object sender, EventArgs e)
		{
			var vm = sender as AssetVersionCheckViewModel;
			if (vm == null)
			{
				return;
			}
			// The entry is removed before any dialog, so a later background check for this URL can
			// start. The completed view model itself becomes the dialog's model.
			fMap.Remove(vm.AssetUrl);
			if (vm.HasNewVersion)
			{
				// run on main thread
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				new Action<AssetVersionCheckViewModel>(
				param =>
				{
					var manager = IoC.Get<IWindowManager>();
					if (manager != null)
					{
						manager.ShowDialog(param);
					}
				}), vm);
			}
		}
		#endregion
	}
}
