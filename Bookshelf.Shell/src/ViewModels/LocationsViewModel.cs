namespace Bookshelf.Shell.ViewModels
{
	using System;
	using System.Net;
	using Bookshelf.Base;
	using Bookshelf.Core.Interfaces;
	using Bookshelf.Shell.Events;
	using Bookshelf.Shell.Monitors;
	using Caliburn.Micro;

	/// <summary>
	/// ViewModel to supply WebLocations.
	/// </summary>
	public class LocationsViewModel : PropertyChangedBase, IHandle<NetworkAvailabilityEvent>, IHandle<UserAccessTokenEvent>
	{
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly IResources fRes;
		private readonly WBookshelfServices fServices;
		private readonly MalwareMonitor fMalwareMonitor;
		private readonly WViewerPrefs fPrefs;

		/// <summary>
		/// Initializes a new instance of the LocationsViewModel class.
		/// </summary>
		/// <param name="log">Logging service.</param>
		/// <param name="eventAggregator">The event aggregator.</param>
		/// <param name="res">Resource service.</param>
		/// <param name="prefs">Preferences service.</param>
		/// <param name="services">Bookshelf services.</param>
		/// <param name="malwareMonitor">MalwareMonitor service.</param>
		public LocationsViewModel(ILogEx log, IEventAggregator eventAggregator, IResources res, WViewerPrefs prefs, WBookshelfServices services, MalwareMonitor malwareMonitor)
		{
			this.fLog = log;
			this.fEventAggregator = eventAggregator;
			this.fRes = res;
			this.fPrefs = prefs;
			this.fServices = services;
			this.fMalwareMonitor = malwareMonitor;

			this.fEventAggregator.Subscribe(this);

			LoadWebLocations();
		}

		/// <summary>
		/// Handle a UserAccessToken event.
		/// </summary>
		/// <param name="e">The event.</param>
		public void Handle(UserAccessTokenEvent e)
		{
			if (!this.fServices.HasLocations() && this.fServices.HasAccessToken() && this.fServices.AccessTokenValidated())
			{
				LoadWebLocations();
			}
		}

		/// <summary>
		/// Handle a NetworkAvailability event.
		/// </summary>
		/// <param name="e">The event.</param>
		public void Handle(NetworkAvailabilityEvent e)
		{
			if (!this.fServices.HasLocations() && e.IsAvailable && e.HasNetAddress)
			{
				LoadWebLocations();
			}
		}

		/// <summary>
		/// Gets the webLocations, either all or generic depending on login status.
		/// </summary>
		private void LoadWebLocations()
		{
			if (SystemProfile.HasNetworkIP)
			{
				if (this.fServices.HasAccessToken() && this.fServices.AccessTokenValidated() && !this.fServices.HasLocations())
				{
					this.fServices.FetchLocationsComplete += new WBookshelfServices.LocationsCompleteHandler(OnLocationsInitialized);
					this.fServices.FetchLocationsAsync();
				}
				else
				{
					this.fServices.FetchLocationsComplete += new WBookshelfServices.LocationsCompleteHandler(OnGenericLocationsInitialized);
					this.fServices.FetchGenericLocationsAsync();
				}
			}
		}

		/// <summary>
		/// Event handler to set up web locations.
		/// </summary>
		/// <param name="inLocations">A WebLocations object containing the web addresses for services and activites.</param>
		/// <param name="inErrorCode">The error code status for a requested operation on a backend service.</param>
		/// <param name="inErrorMessage">The error message provided for a failed operation on a backend service.</param>
		private void OnLocationsInitialized(WebLocations inLocations, string inErrorCode, string inErrorMessage)
		{
			this.fServices.FetchLocationsComplete -= OnLocationsInitialized;

			if (!inErrorCode.Equals("0") || !string.IsNullOrEmpty(inErrorMessage))
			{
				fLog.Error(string.Format("OnlocationsInitialized failed with {0}: {1}", inErrorCode, inErrorMessage));
				return;
			}

			if (inLocations == null)
			{
				fLog.Error("OnLocationsInitialized did not receive valid WebLocations.");
				return;
			}

			fLog.Verbose("Locations Initialized");

			// Set web addresses
			if (!string.IsNullOrEmpty(inLocations.LandingUrl))
			{
				WebAddress.Landing = inLocations.LandingUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.HelpUrl))
			{
				WebAddress.Help = inLocations.HelpUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.OnlineUrl))
			{
				WebAddress.Online = inLocations.OnlineUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.NotesUrl))
			{
				WebAddress.NotesBase = inLocations.NotesUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.StoreUrl))
			{
				WebAddress.StoreBase = inLocations.StoreUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.CrashUrl))
			{
				WebAddress.CrashReport = inLocations.CrashUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.SupportUrl))
			{
				WebAddress.Support = inLocations.SupportUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.UserUrl))
			{
				WebAddress.Account = inLocations.UserUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ForgotUrl))
			{
				WebAddress.Forgot = inLocations.ForgotUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.PrivacyUrl))
			{
				WebAddress.PrivacyPolicy = inLocations.PrivacyUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.FeedbackUrl))
			{
				WebAddress.Feedback = inLocations.FeedbackUrl;
			}
			
			if (!string.IsNullOrEmpty(inLocations.BuyBookUrl))
			{
				WebAddress.BuyBook = inLocations.BuyBookUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ActivationHelpUrl))
			{
				WebAddress.ActivationHelp = inLocations.ActivationHelpUrl + "?brand=native&locale=" + WebUtility.UrlEncode(this.fPrefs.PreferredLanguage);
			}
			
			if (!string.IsNullOrEmpty(inLocations.EventsUrl))
			{
				WebAddress.Events = inLocations.EventsUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ScoresUrl))
			{
				WebAddress.Scores = inLocations.ScoresUrl;
			}
			
			if (!string.IsNullOrEmpty(inLocations.LicenseAgreementUrl))
			{
				WebAddress.LicenseAgreement = inLocations.LicenseAgreementUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.RegistrationUrl))
			{
				WebAddress.Registration = inLocations.RegistrationUrl.Replace("{url-to-redirect-to}", WebUtility.UrlEncode("vbk://bookshelf"));
			}

			// Set blocklist
			if (!string.IsNullOrEmpty(inLocations.VerificationKey))
			{
				fMalwareMonitor.SetBlockList(inLocations);
			}

			// Set Covers Address
			WebAddress.Covers = !string.IsNullOrEmpty(inLocations.CoversUrl) ? inLocations.CoversUrl : "http://covers.example/vbid/";

			// Notify other viewmodels, views that the weblocations have changed
			this.fEventAggregator.Publish(new LocationsChangedEvent());
		}

		/// <summary>
		/// Event handler to set up generic web locations.
		/// </summary>
		/// <param name="inLocations">A WebLocations object containing the web addresses for services and activites.</param>
		/// <param name="inErrorCode">The error code status for a requested operation on a backend service.</param>
		/// <param name="inErrorMessage">The error message provided for a failed operation on a backend service.</param>
		private void OnGenericLocationsInitialized(WebLocations inLocations, string inErrorCode, string inErrorMessage)
		{
			this.fServices.FetchLocationsComplete -= OnGenericLocationsInitialized;

			if (!inErrorCode.Equals("0") || !string.IsNullOrEmpty(inErrorMessage))
			{
				fLog.Error(string.Format("OnGenericLocationsInitialized failed with {0}: {1}", inErrorCode, inErrorMessage));
				return;
			}

			if (inLocations == null)
			{
				fLog.Error("OnLocationsInitialized did not receive valid WebLocations.");
				return;
			}

			fLog.Verbose("Locations Initialized");

			// Set generic web addresses
			if (!string.IsNullOrEmpty(inLocations.LandingUrl))
			{
				WebAddress.Landing = inLocations.LandingUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.HelpUrl))
			{
				WebAddress.Help = inLocations.HelpUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.OnlineUrl))
			{
				WebAddress.Online = inLocations.OnlineUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.NotesUrl))
			{
				WebAddress.NotesBase = inLocations.NotesUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.StoreUrl))
			{
				WebAddress.StoreBase = inLocations.StoreUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.CrashUrl))
			{
				WebAddress.CrashReport = inLocations.CrashUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.SupportUrl))
			{
				WebAddress.Support = inLocations.SupportUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.UserUrl))
			{
				WebAddress.Account = inLocations.UserUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ForgotUrl))
			{
				WebAddress.Forgot = inLocations.ForgotUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.PrivacyUrl))
			{
				WebAddress.PrivacyPolicy = inLocations.PrivacyUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.FeedbackUrl))
			{
				WebAddress.Feedback = inLocations.FeedbackUrl;
			}
			
			if (!string.IsNullOrEmpty(inLocations.BuyBookUrl))
			{
				WebAddress.BuyBook = inLocations.BuyBookUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ActivationHelpUrl))
			{
				WebAddress.ActivationHelp = inLocations.ActivationHelpUrl + "?brand=native&locale=" + WebUtility.UrlEncode(this.fPrefs.PreferredLanguage);
			}
			
			if (!string.IsNullOrEmpty(inLocations.EventsUrl))
			{
				WebAddress.Events = inLocations.EventsUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.ScoresUrl))
			{
				WebAddress.Scores = inLocations.ScoresUrl;
			}
			
			if (!string.IsNullOrEmpty(inLocations.LicenseAgreementUrl))
			{
				WebAddress.LicenseAgreement = inLocations.LicenseAgreementUrl;
			}

			if (!string.IsNullOrEmpty(inLocations.RegistrationUrl))
			{
				WebAddress.Registration = inLocations.RegistrationUrl.Replace("{url-to-redirect-to}", WebUtility.UrlEncode("vbk://bookshelf"));
			}

			// Set blocklist
			if (!string.IsNullOrEmpty(inLocations.VerificationKey))
			{
				fMalwareMonitor.SetBlockList(inLocations);
			}

			// Set Covers Address
			WebAddress.Covers = !string.IsNullOrEmpty(inLocations.CoversUrl) ? inLocations.CoversUrl : "http://covers.example/vbid/";

			// Notify other viewmodels, views that the weblocations have changed
			this.fEventAggregator.Publish(new LocationsChangedEvent());
		}
	}
}
