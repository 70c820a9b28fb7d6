/*
 * Backs a debug options dialog whose controls write straight through to shared settings. The
 * constructor runs Initialize, which reads the current server selection, the browser choice and
 * five flags. The selections go through their setters, while the flags are copied into fields
 * directly. Later changes go to WViewerPrefs, to the static WebAddress.ServerSelection, or out as
 * a NoteSyncChangedEvent. Three feature flags refuse to turn on when the asset manager has no
 * InternalRedirectorURL and queue a warning dialog instead. The dialog's persisted window state is
 * hooked up when the view attaches.
 */
using System;
using System.Collections.Generic;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Browser;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	public class DebugOptionsViewModel : Screen
	{
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly WViewerPrefs fPrefs;

		/// <summary>
		/// Created lazily by the PersistState getter, under the "DebugOptionsDialog" key.
		/// </summary>
		private PersistState fPersistState;
		private OptionViewModel<string> fServiceBaseSelection;
		private System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> fServiceBaseOptions;
		private bool fSyncingEnabled;
		private bool fSilentBrowser;
		private bool fBrowserDebug;
		private bool fEPUBPreferFacing;
		private bool fCoverViewEnabled;

		private OptionViewModel<string> fBrowserSelection;
		private System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> fBrowserSelectionOptions;

		public DebugOptionsViewModel(ILogEx log, IEventAggregator eventAggregator, WViewerPrefs prefs)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fPrefs = prefs;

			// Initialize runs before the view exists, so its setter calls only raise notifications
			// and write settings; they do not touch the UI.
			Initialize();

			ViewAttached += OnViewAttached;
		}

		private void OnViewAttached(Object sender, ViewAttachedEventArgs e)
		{
			PersistState.AttachView(e.View);
			DisplayName = "Debug Options";
		}

		public PersistState PersistState
		{
			get
			{
				return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "DebugOptionsDialog"));
			}
		}

		/// <summary>
		/// A NotSupportedException from TryClose is swallowed, so Accept does nothing rather than
		/// throwing when the screen cannot be closed that way.
		/// </summary>
		public void OnAccept()
		{
			try
			{
				TryClose(true);
			}
			catch (NotSupportedException)
			{
			}
		}

		/// <summary>
		/// Always throws, so the exception travels to whatever handles unhandled exceptions for
		/// this action.
		/// </summary>
		public void OnTestCrash()
		{
			throw new NotImplementedException("Crash test.");
		}

		public OptionViewModel<string> ServiceBaseSelection
		{
			get
			{
				return fServiceBaseSelection;
			}
			set
			{
				// A null value or the same option is ignored. A new choice is pushed into the
				// static WebAddress.ServerSelection, so it takes effect outside this dialog at
				// once.
				if(value == null || value == fServiceBaseSelection)
				{
					return;
				}
				fServiceBaseSelection = value;
                NotifyOfPropertyChange(() => ServiceBaseSelection);
				WebAddress.ServerSelection = value.GetValue();
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> ServiceBaseOptions
		{
			get
			{
				if(fServiceBaseOptions == null)
				{
					CreateServiceBaseOptions();
				}
				return fServiceBaseOptions;
			}
		}

		/// <summary>
		/// Builds four fixed display-name/token pairs. Initialize matches these tokens against
		/// WebAddress.ServerSelection to pick the starting entry.
		/// </summary>
		private void CreateServiceBaseOptions()
		{
			var op = new List<OptionViewModel<string>>
			{
				new OptionViewModel<string>("Local Host", "USE_LOCALHOST"),
				new OptionViewModel<string>("Development", "USE_DEVELOPMENT"),
				new OptionViewModel<string>("Staging", "USE_STAGING"),
				new OptionViewModel<string>("Production", "USE_PRODUCTION")
			};

			fServiceBaseOptions = new System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>>(op);
		}

		/// <summary>
		/// Uses the same check that decides whether BrowserSelection writes the UseWebkit
		/// preference.
		/// </summary>
		public bool CanSelectBrowser
		{
			get
			{
				return IEWebBrowser.HasIE10OrNewer;
			}
		}

		/// <summary>
		/// The setter raises no property-change notification. It saves the preference and publishes
		/// NoteSyncChangedEvent so subscribers can react to the new sync state.
		/// </summary>
		public bool SyncingEnabled
		{
			get
			{
				return fSyncingEnabled;
			}
			set
			{
				if(value == fSyncingEnabled)
				{
					return;
				}
				fSyncingEnabled = value;
				fPrefs.SyncingEnabled = fSyncingEnabled;
				fEventAggregator.Publish(new NoteSyncChangedEvent());
			}
		}

		public bool SilentBrowser
		{
			get
			{
				return fSilentBrowser;
			}
			set
			{
				if(value == fSilentBrowser)
				{
					return;
				}
				fSilentBrowser = value;
				fPrefs.SilentBrowser = fSilentBrowser;
			}
		}

		public bool BrowserDebug
		{
			get
			{
				return fBrowserDebug;
			}
			set
			{
				if(value == fBrowserDebug)
				{
					return;
				}

				// The refusal applies only to turning the flag on; turning it off skips this
				// check. On refusal, the warning dialog is queued on the UI dispatcher rather than
				// shown inside the setter. The return then leaves both the field and the
				// preference unchanged.
				if(value && string.IsNullOrWhiteSpace(IoC.Get<WAssetManager>().InternalRedirectorURL))
				{
					System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
					{
						var brand = IoC.Get<IBrand>();
						var imgResource = IoC.Get<ImageResource>();
						var mvm = IoC.Get<MessageViewModel>();

						mvm.DisplayName = brand.BrandName;
						mvm.Instruction = "Can't enable feature.";
						mvm.Description = "The EPUB debug tools feature requires a license that includes support for a reviews server.";
						mvm.AcceptText = string.Empty;
						mvm.CancelText = Resources.OK;
						mvm.Image = imgResource.WarningImage;
						mvm.ImageAltText = Resources.WarningIcon;
						IoC.Get<IWindowManager>().ShowDialog(mvm);
					})); 

					return;
				}

				fBrowserDebug = value;
				fPrefs.BrowserDebug = fBrowserDebug;
			}
		}

		public bool EPUBPreferFacing
		{
			get
			{
				return fEPUBPreferFacing;
			}
			set
			{
				if(value == fEPUBPreferFacing)
				{
					return;
				}

				// Same license gate and queued warning as BrowserDebug; only the message text
				// differs.
				if(value && string.IsNullOrWhiteSpace(IoC.Get<WAssetManager>().InternalRedirectorURL))
				{
					System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
					{
						var brand = IoC.Get<IBrand>();
						var imgResource = IoC.Get<ImageResource>();
						var mvm = IoC.Get<MessageViewModel>();
						
						mvm.DisplayName = brand.BrandName;
						mvm.Instruction = "Can't enable feature.";
						mvm.Description = "The beta epub synthetic spread feature requires a license that includes support for a reviews server.";
						mvm.AcceptText = string.Empty;
						mvm.CancelText = Resources.OK;
						mvm.Image = imgResource.WarningImage;
						mvm.ImageAltText = Resources.WarningIcon;
						IoC.Get<IWindowManager>().ShowDialog(mvm);
					})); 

					return;
				}

				fEPUBPreferFacing = value;
				fPrefs.EPUBPreferFacing = fEPUBPreferFacing;
			}
		}

		public bool CoverViewEnabled
		{
			get
			{
				return fCoverViewEnabled;
			}
			set
			{
				if(value == fCoverViewEnabled)
				{
					return;
				}

				// Same license gate and queued warning as BrowserDebug, here for the cover view
				// flag.
				if(value && string.IsNullOrWhiteSpace(IoC.Get<WAssetManager>().InternalRedirectorURL))
				{                  
					System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
					{
						var brand = IoC.Get<IBrand>();
						var imgResource = IoC.Get<ImageResource>();
						var mvm = IoC.Get<MessageViewModel>();

						mvm.DisplayName = brand.BrandName;
						mvm.Instruction = "Can't enable feature.";
						mvm.Description = "The beta cover view feature requires a license that includes support for a reviews server.";
						mvm.AcceptText = string.Empty;
						mvm.CancelText = Resources.OK;
						mvm.Image = imgResource.WarningImage;
						mvm.ImageAltText = Resources.WarningIcon;
						IoC.Get<IWindowManager>().ShowDialog(mvm);
					})); 

					return;
				}

				fCoverViewEnabled = value;
				fPrefs.CoverViewEnabled = fCoverViewEnabled;
			}
		}

		public OptionViewModel<string> BrowserSelection
		{
			get
			{
				return fBrowserSelection;
			}
			set
			{
				if(value == null || value == fBrowserSelection)
				{
					return;
				}
				fBrowserSelection = value;
                NotifyOfPropertyChange(() => BrowserSelection);

				// The option's value, "YES" or "NO", is saved as UseWebkit only when IE10 or newer
				// is present. Otherwise the choice is shown in the dialog but not persisted.
				if(IEWebBrowser.HasIE10OrNewer)
				{
					fPrefs.SetValue("UseWebkit", value.GetValue());
				}
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> BrowserSelectionOptions
		{
			get
			{
				if(fBrowserSelectionOptions == null)
				{
					CreateBrowserSelectionOptions();
				}
				return fBrowserSelectionOptions;
			}
		}

		/// <summary>
		/// Order matters: Initialize picks index 1 for IE and index 0 for Webkit.
		/// </summary>
		private void CreateBrowserSelectionOptions()
		{
			var op = new List<OptionViewModel<string>>
			{
				new OptionViewModel<string>("Webkit", "YES"),
				new OptionViewModel<string>("IE10 or later", "NO")
			};

			fBrowserSelectionOptions = new System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>>(op);
		}

		private void Initialize()
		{
			// Each option's token is compared with Equals, so the match is case-sensitive. If no
			// token matches, ServiceBaseSelection stays null.
			var serverSelection = WebAddress.ServerSelection;
			
			foreach(var op in ServiceBaseOptions)
			{
				if(serverSelection.Equals(op.GetValue()))
				{
					ServiceBaseSelection = op;
				}
			}

			// IE is chosen only when it is the default browser and the UseWebkit preference,
			// defaulting to "NO", is not "yes" in any letter case. Example: a stored "Yes"
			// lowercases to "yes", so Webkit is chosen.
			if(IEWebBrowser.IsDefaultBrowser && !(fPrefs.GetStringValue("UseWebkit", "NO").ToLower().Equals("yes")))
			{
				// Default to IE.
				BrowserSelection = BrowserSelectionOptions[1];
			}
			else
			{
				// Default to Webkit
				BrowserSelection = BrowserSelectionOptions[0];
			}

			// These fields are set directly rather than through their setters. That avoids writing
			// preferences back, publishing the sync event and running the license check while the
			// dialog is being built.
			fSyncingEnabled = fPrefs.SyncingEnabled;
			fSilentBrowser = fPrefs.SilentBrowser;
			fBrowserDebug = fPrefs.BrowserDebug;
			fEPUBPreferFacing = fPrefs.EPUBPreferFacing;
			fCoverViewEnabled = fPrefs.CoverViewEnabled;
		}
	}
}
