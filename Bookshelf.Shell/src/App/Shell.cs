using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell
{
	/// <summary>
	/// The program's run: starts each monitor once, in order; lets the user in only through the EULA and the terms of
	/// use; shows the bookshelf; does the first jobs once the bookshelf is up; at exit stops the jobs, cleans the
	/// monitors up in reverse order, saves the preferences and shuts the engine down.
	/// </summary>
	public class Shell : IHandle<BookshelfInitializedEvent>
	{
		private const string cAcceptedTermsOfUse = "accepted_tou";

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly IWindowManager fWindowManager;
		private readonly WViewerPrefs fPrefs;
		private readonly List<IMonitor> fMonitors = new List<IMonitor>();
		private bool fInitialized;

		public Shell(ILogEx log, IEventAggregator eventAggregator, IWindowManager windowManager, WViewerPrefs prefs)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fWindowManager = windowManager;
			fPrefs = prefs;
		}

		/// <summary>Starts the program; false when the user did not accept the EULA or the terms of use.</summary>
		public bool Start()
		{
			if (fPrefs.OverrideLanguage)
			{
				var culture = new CultureInfo(fPrefs.PreferredLanguage);
				Thread.CurrentThread.CurrentUICulture = culture;
				IoC.Get<IResources>().SetCulture(culture);
			}

			// first here, so the first jobs come before the command line when the bookshelf is up
			fEventAggregator.Subscribe(this);

			Add<CrashReportMonitor>();

			// the engine's HTTP requests and localized strings, before any engine call
			Add<HttpRequestMonitor>();
			Add<LocalizeStringMonitor>();

			// colours, network, and the relays of the engine's and the system's events
			Add<ColorMonitor>();
			Add<NetworkMonitor>();
			Add<BookshelfServicesMonitor>();
			Add<AssetManagerMonitor>();
			Add<AssetPathMonitor>();
			Add<DeviceMonitor>();
			Add<HighlighterMonitor>();
			Add<PreferencesMonitor>();

			// the services' addresses, the licence, then the malware and licence checks
			IoC.Get<WebAddressBuilder>();
			IoC.Get<LicenseService>();
			Add<MalwareMonitor>();
			Add<LicenseCheckMonitor>();

			// the services' locations, asked for before the gates: the terms of use link to them
			IoC.Get<LocationsViewModel>();

			// the jobs
			Add<AssetInstallMonitor>();
			Add<AssetDownloadMonitor>();
			Add<AssetVersionCheckMonitor>();
			Add<BookshelfVersionCheckMonitor>();
			Add<PickListMonitor>();
			Add<UpdateLicenseMonitor>();
			Add<SignInMonitor>();
			Add<SignOutMonitor>();
			Add<SSORequestMonitor>();
			Add<NoteSharingMonitor>();
			Add<SessionStatsMonitor>();
			Add<ScreenReaderMonitor>();

			// the views, and last what the command line asks of them
			Add<ViewMonitor>();
			Add<CommandLineArgsMonitor>();

			if (!AcceptEula() || !AcceptTermsOfUse())
			{
				return false;
			}
			fEventAggregator.Publish(new ShowViewEvent(ViewKind.Bookshelf));
			return true;
		}

		/// <summary>The bookshelf is up: the silent sign-in, note sharing and the version check (once).</summary>
		public void Handle(BookshelfInitializedEvent message)
		{
			if (fInitialized)
			{
				return;
			}
			fInitialized = true;

			if (IoC.Get<LicenseService>().SignedIn || IoC.Get<WBookshelfServices>().HasAccessToken())
			{
				fEventAggregator.Publish(new SignInRequestEvent(false));
			}
			IoC.Get<NoteSharingMonitor>().CheckSharingTimer();
			fEventAggregator.Publish(new BookshelfVersionCheckEvent(false));
		}

		public void Exit()
		{
			fEventAggregator.Unsubscribe(this);
			fEventAggregator.Publish(new ShutdownEvent());
			IoC.Get<CopyFileController>().OnShutdown();
			for (int i = fMonitors.Count - 1; i >= 0; i--)
			{
				try
				{
					fMonitors[i].Cleanup();
				}
				catch (Exception e)
				{
					fLog.Error(e);
				}
			}
			fMonitors.Clear();
			fPrefs.Save();
			WAnalyticsRecorder.OnShutdown();
			ThreadSpecificStorage.ProcessExit();
		}

		private void Add<T>() where T : IMonitor
		{
			fMonitors.Add((IMonitor)IoC.GetInstance(typeof(T), null));
		}

		private bool AcceptEula()
		{
			EulaViewModel eula = IoC.Get<EulaViewModel>();
			if (eula.EulaAccepted)
			{
				return true;
			}
			if (eula.EulaExists)
			{
				fWindowManager.ShowDialog(eula);
			}
			else
			{
				fLog.Error("The EULA is missing from {0}.", WOFileRef.HelpFolder);
			}
			if (!eula.EulaAccepted)
			{
				fLog.Info("User did not accept the EULA. Quitting application.");
			}
			return eula.EulaAccepted;
		}

		private bool AcceptTermsOfUse()
		{
			if (fPrefs.GetBooleanValue(cAcceptedTermsOfUse, false))
			{
				return true;
			}
			TermsOfUseViewModel terms = IoC.Get<TermsOfUseViewModel>();
			fWindowManager.ShowDialog(terms);
			if (terms.Accepted)
			{
				fPrefs.SetValue(cAcceptedTermsOfUse, true);
			}
			return terms.Accepted;
		}
	}
}
