using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// LicenseCheckMonitor - checks the licence (LicenseCheck) when the bookshelf is up and when the engine clears the
	///  licence. A failed check leaves the machine unlicensed for the engine. At start, a licence that is installed
	///  but does not hold for this computer is updated when the user can be signed in.
	/// </summary>
	public class LicenseCheckMonitor : IMonitor, IHandle<BookshelfInitializedEvent>, IHandle<LicenseClearedEvent>
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly LicenseService fLicenseService;
		private readonly WBookshelfServices fServices;
		private readonly NetworkMonitor fNetMon;

		public LicenseCheckMonitor(ILogEx log, IEventAggregator eventAggregator, LicenseService licenseService, WAssetManager assetManager, WViewerPrefs prefs, WBookshelfServices services, NetworkMonitor netMon)
		{
			fEventAggregator = eventAggregator;
			fLicenseService = licenseService;
			fServices = services;
			fNetMon = netMon;
			fEventAggregator.Subscribe(this);
		}

		public void Handle(BookshelfInitializedEvent message)
		{
			Check(true);
		}

		public void Handle(LicenseClearedEvent message)
		{
			Check(false);
		}

		private void Check(bool updateIfInstalled)
		{
			var check = IoC.Get<LicenseCheck>();
			if (check.Check())
			{
				return;
			}

			bool canSignIn = fLicenseService.SignedIn || fServices.HasAccessToken();
			if (updateIfInstalled && fLicenseService.LicenseExists && canSignIn && fNetMon.IsOnline(false))
			{
				fEventAggregator.Publish(new PickListCheckEvent(new UpdateLicenseEvent(false)));
			}
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fEventAggregator.Unsubscribe(this);
		}
		#endregion
	}
}
