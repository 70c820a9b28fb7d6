/*
 * Turns UI events from the event aggregator into windows, modal dialogs and shell launches. The
 * constructor subscribes the instance, so each Handle overload runs when its event is published.
 * Most link-like requests end up in ActivateLink, which sorts them by prefix and protocol into
 * book, file, image, movie, help, store, subscription or license paths; ShowBook adds lockdown,
 * malware and license checks before opening a book window. Three pieces of state are shared:
 * fLockDown, set by the malware event, stops view requests and book opening; fDelayedLinks holds
 * links whose book is being downloaded until a successful DownloadFileEvent replays them;
 * fFullScreenWindows remembers each window's frame and state so a second toggle can restore it.
 * Much of the UI work is queued with Dispatcher.BeginInvoke, so it runs later on the UI thread
 * rather than inside the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// Handles twelve event types; each Handle overload is either the whole response or an entry
	/// point into the private routing helpers below.
	/// </summary>
	public class ViewMonitor : IMonitor, IHandle<ShowViewEvent>, IHandle<ShowNoteEvent>, IHandle<ShowFigureEvent>, IHandle<ActivateLinkEvent>, IHandle<ActivateAnnotationEvent>, IHandle<ActivateElementEvent>, IHandle<ActivatePointerEvent>, IHandle<EditFriendsEvent>, IHandle<OpenLocalFileEvent>, IHandle<DownloadFileEvent>, IHandle<MalwareDetectedEvent>, IHandle<FullScreenToggleEvent>
	{
		#region Constructors
		/// <summary>
		/// Stores the injected services, starts with no pending links and no lockdown, and only
		/// then subscribes, so no event can reach a handler before every field is assigned.
		/// </summary>
		public ViewMonitor(ILogEx log, IBrand brand, IEventAggregator eventAggregator, IWindowManager windowManager, ImageResource imageResource, LicenseService licenseService, NetworkMonitor netMon, WAssetDownload assetDownload, WAssetManager assetManager, WMarkerDatabase markerDatabase, WRecentlyViewed recentlyViewed, WViewerPrefs prefs, IResources res, WBookshelfServices services, MalwareMonitor malwareMonitor)
		{
			fLog = log;
			fBrand = brand;
			fEventAggregator = eventAggregator;
			fWindowManager = windowManager;
			fImageResource = imageResource;
			fLicenseService = licenseService;
			fNetMon = netMon;
			fMalwareMonitor = malwareMonitor;
			fAssetDownload = assetDownload;
			fAssetManager = assetManager;
			fMarkerDatabase = markerDatabase;
			fRecentlyViewed = recentlyViewed;
			fPrefs = prefs;
			fRes = res;
			fServices = services;
			// Pending links, each with the search terms to apply once its book has been
			// downloaded; filled by HandleBookNotFound and drained by the DownloadFileEvent
			// handler.
			fDelayedLinks = new Dictionary<WVSTILink, WSearchTerms>();
			fLockDown = false;

			// Registers every IHandle implementation of this instance with the aggregator in one
			// call.
			fEventAggregator.Subscribe(this);
		}
		#endregion

		#region Methods

		#region IMonitor

		/// <summary>
		/// Drops every pending link, so a download that finishes after this call no longer reopens
		/// the book that asked for it.
		/// </summary>
		public void Cleanup()
		{
			fDelayedLinks.Clear();
		}
		#endregion

		#region IHandle

		/// <summary>
		/// Nothing in this class resets the flag, so after one malware event ShowViewEvent and
		/// ShowBook refuse all later requests for the life of this instance.
		/// </summary>
		public void Handle(MalwareDetectedEvent message)
		{
			fLockDown = true;
		}


		/// <summary>
		/// Maps each ViewKind to a dialog, a single-instance window, a web address or a link; the
		/// lockdown and malware checks come first so no view of any kind opens while either blocks.
		/// </summary>
		public void Handle(ShowViewEvent message)
		{
			if (fLockDown)
				return;

			// A true result means the request is dropped silently; no dialog is shown here.
			if (fMalwareMonitor.CheckMalwareRunning(true))
				return;

			switch(message.ViewKind)
			{
				case ViewKind.AboutDialog:
					ShowDialog<AboutViewModel>();
					break;
				case ViewKind.ActivationHelp:
					ShowActivationHelp();
					break;
				case ViewKind.ActivityList:
					ShowWindow<ActivityListViewModel>();
					break;
				case ViewKind.Bookshelf:
					ShowWindow<BookshelfViewModel>();
					break;
				case ViewKind.DebugDialog:
					ShowDialog<DebugOptionsViewModel>();
					break;
				case ViewKind.ForgotPassword:
					// Web-address kinds go through ShowWebAddress, which checks connectivity and
					// the configured account address before launching.
					ShowWebAddress(WebAddress.Forgot);
					break;
				case ViewKind.MyAccount:
					ShowMyAccount();
					break;
				case ViewKind.PreferencesDialog:
					ShowDialog<PreferencesViewModel>();
					break;
				case ViewKind.PrivacyPolicy:
					ShowWebAddress(WebAddress.PrivacyPolicy);
					break;
				case ViewKind.Registration:
					ShowWebAddress(WebAddress.Registration);
					break;
				case ViewKind.SendFeedback:
					ShowSendFeedback();
					break;
				case ViewKind.Store:
					ShowWebAddress(WebAddress.StoreBase);
					break;
				case ViewKind.SubscribeDialog:
					ShowSubscribeDialog(string.Empty);
					break;
				case ViewKind.Support:
					ShowWebAddress(WebAddress.Support);
					break;
				case ViewKind.WebLink:
					// WebLink bypasses the online and address checks and hands the URL straight to
					// the shell.
					StartWithSystem(message.Url);
					break;
				case ViewKind.Update:
					// 'path' is the Content folder
					ShowUpdate(message.Url, fPrefs.WritableContentFolderPath);
					break;
				// With no URL this is the same as opening the bookshelf; with one, the URL and
				// terms are wrapped in an ActivateLinkEvent and routed through that handler, which
				// queues ActivateLink on the dispatcher.
				case ViewKind.TermsQuickLookup:
					if (string.IsNullOrEmpty(message.Url))
						ShowWindow<BookshelfViewModel>();
					else
						Handle(new ActivateLinkEvent(message.Url, message.Terms));
					break;
				default:
					// Any ViewKind not listed above throws, so a new kind must get a case here
					// before it is published.
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Shows either the subscription dialog with the e-mail filled in, or a warning offering a
		/// license update when the license has no auth token; all of it runs later on the UI
		/// thread.
		/// </summary>
		private void ShowSubscribeDialog(string email)
		{
			// The offline check runs on the calling thread, before anything is queued, so nothing
			// is shown when offline.
			if (!fNetMon.IsOnline(true))
				return;

			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<string>(
					param =>
					{
						if (fLicenseService.RegisteredWithAuthToken)
						{
							try
							{
								var subscribeViewModel = IoC.Get<SubscribeViewModel>();
								subscribeViewModel.Email = param;
								// Failures while resolving or showing the subscription dialog are
								// logged and go no further.
								fWindowManager.ShowDialog(subscribeViewModel);
							}
							catch (Exception e)
							{
								fLog.Error(e);
							}
						}
						else
						{
							var w = IoC.Get<MessageViewModel>();
							w.DisplayName = Properties.Resources.SubscribeWarningTitle;
							w.Instruction = Properties.Resources.SubscribeWarningLine1;
							w.Description = Properties.Resources.SubscribeWarningLine2;
							w.AcceptText = Properties.Resources.UpdateLicense;
							w.CancelText = Properties.Resources.Cancel;
							w.Image = fImageResource.WarningImage;
							w.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;


							// ShowDialog returns a nullable bool, so a closed dialog (null) counts
							// as a refusal like false.
							var result = fWindowManager.ShowDialog(w);
							if (result == true)
							{
								fEventAggregator.Publish(new UpdateLicenseEvent(false));
							}
						}
					}), email);
		}

		/// <summary>
		/// The handler is attached before the request starts so a completion that arrives quickly
		/// is not missed; OnGotAuthenticatedRedirect detaches it again.
		/// </summary>
		private void ShowActivationHelp()
		{
			fServices.RedirectComplete += OnGotAuthenticatedRedirect;
			fServices.RedirectAsync(WebAddress.ActivationHelp);
		}

		/// <summary>
		/// Same pattern as ShowActivationHelp, only for the account page.
		/// </summary>
		private void ShowMyAccount()
		{
			fServices.RedirectComplete += OnGotAuthenticatedRedirect;
			fServices.RedirectAsync(WebAddress.Account);
		}

		/// <summary>
		/// Detaches itself first so one subscription serves one redirect; success needs both error
		/// code "0" and an empty message, e.g. code "0" with message "expired" still fails and
		/// shows "0: expired" in the error dialog.
		/// </summary>
		private void OnGotAuthenticatedRedirect(string inRedirectUrl, string inErrorCode, string inErrorMessage)
		{
			fServices.RedirectComplete -= OnGotAuthenticatedRedirect;
			if (!(inErrorCode.Equals("0") && string.IsNullOrEmpty(inErrorMessage)))
			{
				var errorMsg = String.Format("{0}: {1}", inErrorCode, inErrorMessage);
				NotifyError(errorMsg, Properties.Resources.OpenURLErrorTitle);
				return;
			}
			// The redirect URL still passes the online and account-address checks in
			// ShowWebAddress.
			ShowWebAddress(inRedirectUrl);
		}

		/// <summary>
		/// Queues a one-button warning with the text as its instruction; it can be called from any
		/// thread because the dialog is built and shown inside the queued action.
		/// </summary>
		private void NotifyError(string msg, string caption)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action(() =>
					{
						var vm = IoC.Get<MessageViewModel>();
						vm.DisplayName = caption;
						vm.CancelText = string.Empty;
						vm.Description = string.Empty;
						vm.Instruction = msg;
						vm.Image = fImageResource.WarningIcon32;
						vm.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;
						IoC.Get<IWindowManager>().ShowDialog(vm);
					}));
		}

		/// <summary>
		/// Opens the feedback page in the shell with the ISBNs of all open book windows appended as
		/// a single query parameter, e.g. books 111 and 222 give "?isbn=111,222", or
		/// "&amp;isbn=111,222" when the feedback address already has a query.
		/// </summary>
		private void ShowSendFeedback()
		{
			if (!fNetMon.IsOnline(true))
				return;

			// An empty account address means the web locations are not configured, so a warning is
			// shown instead of a page.
			if (string.Empty.Equals(WebAddress.Account))
			{
				ShowMissingLocationsWarning();
			}
			else
			{
				var isbnBuilder = new StringBuilder();
				isbnBuilder.Append(WebAddress.Feedback.Contains("?") ? "&isbn=" : "?isbn=");
				var firstBookViewModelUrl = true;
				// Application.Current.Windows has to be read on the UI thread; windows whose view
				// model is not a BookViewModel or has no ISBN are skipped.
				foreach (Window window in Application.Current.Windows)
				{
					var bvm = window.DataContext as BookViewModel;
					if (bvm != null && !string.IsNullOrEmpty(bvm.ISBN))
					{
						// The flag puts a comma before every ISBN except the first.
						if (firstBookViewModelUrl)
							firstBookViewModelUrl = false;
						else
							isbnBuilder.Append(",");
						// Each ISBN is percent-escaped on its own, so the separating commas stay
						// literal.
						isbnBuilder.Append(Uri.EscapeDataString(bvm.ISBN));
					}
				}
				var isbnValue = string.Empty;
				// When no ISBN was added the bare "?isbn=" prefix is dropped and the plain
				// feedback address is opened.
				if (!firstBookViewModelUrl)
					isbnValue = isbnBuilder.ToString();
				StartWithSystem(WebAddress.Feedback + isbnValue);
			}
		}

		/// <summary>
		/// Resolves a new view model from the container right away, then opens it as a modal dialog
		/// later on the UI thread; each call gives a fresh dialog.
		/// </summary>
		private void ShowDialog<T>() where T : Screen
		{
			var viewModel = IoC.Get<T>();
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<object>(
					param => fWindowManager.ShowDialog(param)
					), viewModel);
		}

		/// <summary>
		/// Keeps one window per view model type: the first open window whose DataContext is a T is
		/// brought forward, otherwise a new T is resolved and shown non-modally, both on the UI
		/// thread.
		/// </summary>
		private void ShowWindow<T>() where T : Screen
		{
			// The search runs on the calling thread, before anything is queued.
			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as T })
				.Where(a => a.vm != null)
				.Select(a => a.w)
				.FirstOrDefault();
			if (win == null)
			{
				var viewModel = IoC.Get<T>();
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<object>(
						param => fWindowManager.ShowWindow(param))
						, viewModel);
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<Window>(
						param => Activate(win))
						, win);
			}
		}

		/// <summary>
		/// Brings a window forward: null is ignored, a minimized window is restored to Normal
		/// first, and a hidden window is shown rather than activated.
		/// </summary>
		private void Activate(Window w)
		{
			if (w == null)
				return;

			if (w.WindowState == WindowState.Minimized)
				w.WindowState = WindowState.Normal;

			try
			{
				if (w.IsVisible)
					w.Activate();
				else
					w.Show();
			}
			catch (InvalidOperationException ioe)
			{
				fLog.Error(ioe);
			}
		}

		/// <summary>
		/// Web pages open only when online and when the account address is set; otherwise the
		/// missing-locations warning appears instead.
		/// </summary>
		private void ShowWebAddress(string url)
		{
			if (!fNetMon.IsOnline(true))
				return;

			if ("".Equals(WebAddress.Account))
			{
				ShowMissingLocationsWarning();
			}
			else
			{
				StartWithSystem(url);
			}
		}

		/// <summary>
		/// Hands a path or URL to Process.Start so the shell opens it with its associated program;
		/// returns true on success and false after a failure has been shown and logged.
		/// </summary>
		private bool StartWithSystem(string path)
		{
			var result = false;
			fLog.Verbose("StartWithSystem - {0}", path);
			try
			{
				Process.Start(path);
				result = true;
				// Reached only when Process.Start did not throw, so a failed launch leaves the
				// bookshelf window as it was.
				MinimizeBookshelf();
			}
			catch (Exception ex)
			{
				// Built with new rather than from the container and shown modally on the calling
				// thread; the exception text becomes the description.
				var message = new MessageViewModel(fBrand, fRes, fImageResource);
				message.DisplayName = fRes.GetString("Error");
				message.Description = ex.Message;
				message.AcceptText = fRes.GetString("OK");
				message.CancelText = string.Empty;
				IoC.Get<IWindowManager>().ShowDialog(message);
				fLog.Error("Failed to execute: {0}", path);
				fLog.Error(ex);
			}

			return result;
		}

		/// <summary>
		/// Minimizes the first window bound to a BookshelfViewModel; does nothing when there is
		/// none, or it is already minimized or not visible.
		/// </summary>
		private static void MinimizeBookshelf()
		{
			var winBookshelf = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as BookshelfViewModel })
				.Where(a => a.vm != null)
				.Select(a => a.w)
				.FirstOrDefault();
			if (winBookshelf == null || winBookshelf.WindowState == WindowState.Minimized || !winBookshelf.IsVisible)
				return;
			winBookshelf.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Builds the warning at once but shows it later on the UI thread; the brand name is
		/// formatted into the network message.
		/// </summary>
		private void ShowMissingLocationsWarning()
		{
			var vm = IoC.Get<MessageViewModel>();
			vm.DisplayName = fBrand.BrandName;
			vm.Description = String.Format(Bookshelf.Shell.Properties.Resources.NetworkLatencyMessage, fBrand.BrandName);
			vm.Instruction = string.Empty;
			vm.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
			vm.CancelText = string.Empty;
			vm.Image = fImageResource.WarningImage;
			vm.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;


			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<object>(
					param => fWindowManager.ShowDialog(param)
					), vm);
		}
		#endregion

		#region IHandle<ShowNoteEvent>

		/// <summary>
		/// Opens one note window per annotation ID: an open window for the same ID is activated,
		/// otherwise a new AnnotationViewModel is initialised and shown. Unlike ShowWindow&lt;T&gt;
		/// this runs directly on the calling thread.
		/// </summary>
		public void Handle(ShowNoteEvent message)
		{
			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as AnnotationViewModel })
				.Where(a => a.vm != null && a.vm.Annotation.ID.Equals(message.Annotation.ID))
				.Select(a => a.w)
				.FirstOrDefault();
			if (win == null)
			{
				var viewModel = IoC.Get<AnnotationViewModel>();
				viewModel.Init(message.Annotation);
				fWindowManager.ShowWindow(viewModel);
			}
			else
			{
				Activate(win);
			}
		}
		#endregion

		#region IHandle<ShowFigureEvent>

		/// <summary>
		/// Opens the figure in an image window; any exception is logged with the figure's title and
		/// URL and no dialog is shown.
		/// </summary>
		public void Handle(ShowFigureEvent message)
		{
			var fig = message.Figure;
			var book = message.Book;
			try
			{
				ShowImageWindow(book, fig);
			}
			catch (Exception e)
			{
				fLog.Error("Unable to open figure {0} ({1})", fig.Title, fig.URL);
				fLog.Error(e);
			}
		}

		/// <summary>
		/// One image window per figure URL: an open window whose figure has the same URL is reused,
		/// otherwise a new ImageViewModel is set up with the book and figure.
		/// </summary>
		private void ShowImageWindow(IBook book, IFigure fig)
		{
			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as ImageViewModel })
				.Where(a => a.vm != null && a.vm.Figure.URL.Equals(fig.URL))
				.Select(a => a.w)
				.FirstOrDefault();
			if (win == null)
			{
				var viewModel = IoC.Get<ImageViewModel>();
				viewModel.Init(book, fig);
				fWindowManager.ShowWindow(viewModel);
			}
			else
			{
				Activate(win);
			}
		}
		#endregion

		#region IHandle<ActivateLinkEvent>

		/// <summary>
		/// Only queues the work: ActivateLink runs later on the UI thread with the event's link and
		/// search terms.
		/// </summary>
		public void Handle(ActivateLinkEvent message)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<ActivateLinkEvent>(
					param => ActivateLink(param.Link, param.SearchTerms)
					), message);
		}

		/// <summary>
		/// Central link router; the order of the tests below decides which meaning a link gets, so
		/// a link that fits several branches takes the first one. Any exception in the whole chain
		/// ends in one error dialog.
		/// </summary>
		private void ActivateLink(WVSTILink link, WSearchTerms terms)
		{
			try
			{
				if (link.HREF.StartsWith("file:///"))
				{
					OpenFile(link.HREF.Substring(8), terms);
				}
				else if (link.Protocol.Equals("vbk"))
				{
					// The SSO token is tested before any command, so a vbk link that carries one
					// does nothing else here.
					if (link.HasSSOToken)
					{
						fEventAggregator.Publish(new SSOEvent(link.SSOToken));
					}
					else if (link.IsUpdateLicenseRequest())
					{
						// Both update-license and download-content links go to UpdateLicense,
						// which tells them apart by their query values.
						UpdateLicense(link);
					}
					else if (link.IsDownloadContent())
					{
						UpdateLicense(link);
					}
					else if (link.IsSubscribeRequest())
					{
						Subscribe(link);
					}
					else if (link.IsRefreshSubscriptions())
					{
						RefreshSubscriptions();
					}
					else if (link.IsHelpRequest())
					{
						ShowHelp(link.HREF, link);
					}
					else if (link.IsEStoreRequest())
					{
						ShowStore(link.HREF, link);
					}
					else if (link.IsFeedbackRequest())
					{
						// Feedback links open the plain feedback address, without the ISBN list
						// that ShowSendFeedback adds.
						StartWithSystem(WebAddress.Feedback);
					}
					else if (link.IsBookshelfRequest())
					{
						ShowBookshelf(link, terms);
					}
					else if (link.ISBN.Length > 0)
					{
						// A vbk link with an ISBN is a book request and gets the license and file
						// checks in ShowBook.
						ShowBook(link, terms);
					}
					else
					{
						// A vbk link with neither command nor ISBN is treated as a file path; an
						// empty path does nothing.
						var path = link.Path;
						if (path.Length > 0)
						{
							// Relative paths are made rooted, e.g. "images/a.png" becomes
							// "/images/a.png".
							if (path[0]!='/')
								path = "/" + path;
							OpenFile(path, terms);
						}
					}
				}
				else if (link.Protocol.Equals("http") || link.Protocol.Equals("https"))
				{
					// Web links that map to a local resource go through this method again as a new
					// link, so they can land in any branch above; others go to OpenWebLink.
					var localLinkUrl = WVSTILink.ConvertUniversalURIToLocal(link.EncodedURL);
					if (!string.IsNullOrWhiteSpace(localLinkUrl))
						ActivateLink(new WVSTILink(localLinkUrl), terms);
					else
						OpenWebLink(link.EncodedURL);
				}
				else if (!string.IsNullOrEmpty(link.Protocol))
				{
					// Any other named protocol is left to the shell.
					StartWithSystem(link.HREF);
				}
				else if (link.Path.Length > 0)
				{
					// A link with no protocol but a path is resolved through the asset manager;
					// with neither, the raw HREF is tried as a file name.
					OpenPath(link);
				}
				else
				{
					OpenFile(link.HREF, terms);
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = Bookshelf.Shell.Properties.Resources.OpenURLErrorTitle;
				// The inner exception's message is preferred because it is usually the specific
				// cause when a wrapper is thrown.
				message.Description = e.InnerException != null ? e.InnerException.Message : e.Message;
				IoC.Get<IWindowManager>().ShowDialog(message);
			}
		}
		/// <summary>
		/// Asks the marker database for subscriptions; when that returns false a warning offers a
		/// license update, and accepting publishes UpdateLicenseEvent(false). A true result shows
		/// nothing.
		/// </summary>
		private void RefreshSubscriptions()
		{
			if (!fMarkerDatabase.CheckForSubscriptions())
			{
				var vm = IoC.Get<MessageViewModel>();
				vm.DisplayName = Bookshelf.Shell.Properties.Resources.SubscribeWarningTitle;
				vm.Instruction = Bookshelf.Shell.Properties.Resources.SubscribeWarningLine1;
				vm.Description = Bookshelf.Shell.Properties.Resources.SubscribeWarningLine2;
				vm.AcceptText = Bookshelf.Shell.Properties.Resources.UpdateLicense;
				vm.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
				vm.Image = fImageResource.WarningImage;
				vm.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action<object>(
						param =>
						{
							var result = fWindowManager.ShowDialog(param);
							if (result == true)
							{
								fEventAggregator.Publish(new UpdateLicenseEvent(false));
							}
						}
						), vm);
			}
		}

		/// <summary>
		/// Records the URL as recently viewed, then opens .jpg, .png and .gif addresses in an
		/// in-app image window and everything else in the shell; errors are only logged.
		/// </summary>
		private void OpenWebLink(string url)
		{
			if (!fNetMon.IsOnline(true))
				return;

			try
			{
				fRecentlyViewed.AddRecentItem(url);
				// Lowercasing makes the extension test case-insensitive, e.g. "Photo.PNG" matches.
				var testPath = url.ToLower();
				if (testPath.EndsWith(".jpg") || testPath.EndsWith(".png") || testPath.EndsWith(".gif"))
				{
					ShowImageWindow(url, true);
				}
				else
				{
					StartWithSystem(url);
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}
		}

		/// <summary>
		/// Brings up the bookshelf and, when there are search terms, runs a search across all
		/// titles.
		/// </summary>
		private void ShowBookshelf(WVSTILink link, WSearchTerms terms)
		{
			// A search link replaces the incoming terms with new ones built from its "q" value; an
			// empty q leaves them empty, so no search is run.
			if (link.IsSearchRequest())
			{
				terms = new WSearchTerms();
				var query = Uri.UnescapeDataString(link.GetSearchValue("q"));
				if (query.Length > 0)
					terms.Smart = query;
			}
			var window = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as BookshelfViewModel })
				.Where(a => a.vm != null)
				.Select(a => a.w)
				.FirstOrDefault();
			// If the Bookshelf window exists, simply activate it,
			// else show a new window.
			BookshelfViewModel vm;
			if (window != null)
			{
				Activate(window);
				vm = window.DataContext as BookshelfViewModel;
			}
			else
			{
				vm = IoC.Get<BookshelfViewModel>();
				// A newly created bookshelf is shown non-modally and then searched like an
				// existing one.
				fWindowManager.ShowWindow(vm);
			}
			// If search terms are specified, tell the BookshelfViewModel
			// to search.
			if (terms != null && !terms.IsEmpty() && vm != null)
			{
				vm.SearchAllTitles(terms);
			}
		}

		/// <summary>
		/// Adds a local file to the bookshelf's locally added collection and then opens it; without
		/// an open bookshelf window a view model is resolved but not shown.
		/// </summary>
		private void ShowLocalFile(string path)
		{
			fLog.Light("ShowLocalFile = {0}", path);

			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as BookshelfViewModel })
				.Where(a => a.vm != null)
				.Select(a => a.w)
				.FirstOrDefault();

			BookshelfViewModel vm;
			if (win != null)
			{
				Activate(win);
				vm = win.DataContext as BookshelfViewModel;
			}
			else
			{
				vm = IoC.Get<BookshelfViewModel>();
			}

			var cvm = vm.Collections;
			// Without collections the method stops before adding or opening the file.
			if (cvm == null)
				return;
			cvm.SelectLocallyAddedCollection();
			// Assumes SelectLocallyAddedCollection leaves at least one selected item; with an
			// empty selection the index throws.
			cvm.AddFileToGroup(cvm.SelectedItems[0], path);

			OpenFile(path, null);
		}

		/// <summary>
		/// Opens a book link: lockdown, malware and license checks, search terms from the link,
		/// then either an existing window for the same base URL or a new window chosen by the
		/// file's type. Failures end in the matching download, corruption, version or generic
		/// dialog.
		/// </summary>
		private void ShowBook(WVSTILink link, WSearchTerms terms)
		{
			if (fLockDown)
				return;

			if (fMalwareMonitor.CheckMalwareRunning(true))
				return;

			fLog.Verbose("ShowBook = {0}", link.BaseURL);
			// CheckLicense shows its own dialog when it fails, so a false result only needs to
			// stop here.
			if (!CheckLicense(link.BaseURL))
				return;

			// Same search-term rule as ShowBookshelf: the "q" value, unescaped, replaces any terms
			// passed in.
			if (link.IsSearchRequest())
			{
				terms = new WSearchTerms();
				var query = Uri.UnescapeDataString(link.GetSearchValue("q"));
				if (query.Length > 0)
					terms.Smart = query;
			}


			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as BookViewModel })
				.Where(a => a.vm != null && a.vm.Url.Equals(link.BaseURL))
				.Select(a => a.w)
				.FirstOrDefault();
			if (win != null)
			{
				// If the Book.vbk is already open, that window is activated,
				// and the link is sent to the ViewModel via event.
				Activate(win);
				// The open window does the navigation itself; it gets the link and terms through
				// the aggregator rather than a direct call.
				fEventAggregator.Publish(new BookNavigateEvent(link, terms));
				return;
			}

			// The book isn't already open.

			try
			{
				// Resolved before the file checks, so on the early returns below the view model is
				// simply not used.
				var viewmodel = IoC.Get<BookViewModel>();
				var fileInfo = new WVBKFileInfo(link.BaseURL);

				// A missing book offers a download and stores the link so it reopens once the
				// download succeeds.
				if (fileInfo.BookIsMissing())
				{
					HandleBookNotFound(link, terms);
					return;
				}
				else if (fileInfo.BookIsCorrupted())
				{
					// Passing an empty message means the corruption dialog shows only its standard
					// text.
					HandleBookCorrupted(link.BaseURL, "");
					return;
				}
				else if (fileInfo.IsPictureBook())
				{
					var picture = fileInfo.CreateVBKPictureBook();
					// When no picture book can be created the method returns with no dialog.
					if (picture == null)
						return;

					fLog.Verbose("OpenAsBook - Open picture book in new window");
					viewmodel.PictureBook = picture;
				}
				else if (fileInfo.IsEPUBBook())
				{
					var book = fileInfo.CreateEPUBBook();
					if (book == null)
						return;

					fLog.Verbose("OpenAsBook - Open epub book in new window");
					viewmodel.EPUBBook = book;
				}
				else
				{
					// A file that is neither a picture book nor EPUB counts as an unsupported
					// version.
					HandleBookNotSupported();
					return;
				}

				try
				{
					viewmodel.InitialLink = link;
					viewmodel.SearchTerms = terms;
					fWindowManager.ShowWindow(viewmodel);
				}
				catch (Exception)
				{
					// If showing failed after a window was created, that window is closed so no
					// half-built book window stays open; the rethrow then reaches the catch blocks
					// below.
					foreach (Window window in Application.Current.Windows)
					{
						var vm = window.DataContext as BookViewModel;
						if (viewmodel.Equals(vm))
						{
							window.Close();
							break;
						}
					}
					throw;
				}

				// Recorded and version-checked only after the window was shown.
				fRecentlyViewed.AddRecentItem(link.BaseURL);
				fEventAggregator.Publish(new AssetVersionCheckEvent(link.BaseURL, fAssetManager.RedirectorURL, false, false));
			}
			catch (FileNotFoundException)
			{
				fLog.Error("OpenBook - File not found. {0}", link.BaseURL);
				HandleBookNotFound(link, terms);
			}
			catch (BookVersionException)
			{
				fLog.Error("OpenBook - Version not supported. {0}", link.BaseURL);
				HandleBookNotSupported();
			}
			catch (BookCorruptedException e)
			{
				fLog.Error("OpenBook - Book corrupted. {0}", link.BaseURL);
				HandleBookCorrupted(link.BaseURL, e.Message);
			}
			catch (Exception e)
			{
				fLog.Error(e);
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = Bookshelf.Shell.Properties.Resources.OpenBookErrorTitle;
				message.Description = String.Format(Bookshelf.Shell.Properties.Resources.OpenBookErrorMessage, fBrand.BrandName, e.Message);
				message.Instruction = string.Empty;
				message.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
				message.CancelText = string.Empty;
				message.Image = fImageResource.WarningImage;
				message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action<object>(
						param => fWindowManager.ShowDialog(param)
						), message);
			}

		}

		/// <summary>
		/// Runs three checks in order — machine validity, a license for the URL, then expiry — and
		/// returns false at the first failure after queuing its dialog; true only when all pass.
		/// The dialog shows after the caller has already given up.
		/// </summary>
		private bool CheckLicense(string url)
		{
			if (!fAssetManager.MachineValidForLicense)
			{
				fLog.Warn("The license could not be validated");
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = fBrand.BrandName;
				message.Instruction = String.Format(Bookshelf.Shell.Properties.Resources.LicenseNotRegistered, fBrand.BrandName);
				message.Description = string.Empty;
				message.AcceptText = Bookshelf.Shell.Properties.Resources.UpdateLicense;
				message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
				message.Image = fImageResource.WarningImage;
				message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

				// Accepting publishes UpdateLicenseEvent(false), the same request used by the
				// subscription warnings.
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action<object>(
						param =>
						{
							var result = fWindowManager.ShowDialog(param);
							if (result == true)
							{
								fEventAggregator.Publish(new UpdateLicenseEvent(false));
							}
						}
						), message);
				return false;
			}
			else if (!fAssetManager.HaveLicenseFor(url))
			{
				fLog.Warn("No license for asset {0}", url);
				// Without a store address the dialog offers a license update with the argument
				// true; with one it offers the store page for the book instead.
				if (String.Empty.Equals(WebAddress.StoreBase))
				{
					var message = IoC.Get<MessageViewModel>();
					message.DisplayName = Bookshelf.Shell.Properties.Resources.NoBookLicenseTitle;
					message.Instruction = Bookshelf.Shell.Properties.Resources.NoBookLicenseLine1;
					message.Description = Bookshelf.Shell.Properties.Resources.NoBookLicenseLine2;
					message.AcceptText = Bookshelf.Shell.Properties.Resources.NoBookLicenseAcceptText;
					message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
					message.Image = fImageResource.WarningImage;
					message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;


					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<object>(
							param =>
							{
								var result = fWindowManager.ShowDialog(param);
								if (result == true)
								{
									fEventAggregator.Publish(new UpdateLicenseEvent(true));
								}
							}), message);
				}
				else
				{
					var message = IoC.Get<MessageViewModel>();
					message.DisplayName = Bookshelf.Shell.Properties.Resources.NoBookLicenseTitle;
					message.Instruction = Bookshelf.Shell.Properties.Resources.NoBookLicenseLine1;
					message.Description = Bookshelf.Shell.Properties.Resources.NoBookLicenseCheckStoreLabel;
					message.AcceptText = fBrand.NoBookLicenseStoreButtonLabel;
					message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
					message.Image = fImageResource.WarningImage;
					message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<object, string>(
							(dialog, assetUrl) =>
							{
								var result = fWindowManager.ShowDialog(dialog);
								if (result == true)
								{
									// The temporary link is disposed as soon as the address has
									// been built.
									using (var activateLink = new WVSTILink(assetUrl))
									{
										StartWithSystem(WebAddress.StoreBase + "show/" + activateLink.ISBN);
									}
								}
							}), message, url);
				}
				return false;
			}
			else if (fAssetManager.HasExpired(url))
			{
				fLog.Warn("License expired for asset {0}", url);
				if (String.Empty.Equals(WebAddress.StoreBase))
				{
					var message = IoC.Get<MessageViewModel>();
					message.DisplayName = Bookshelf.Shell.Properties.Resources.BookExpiredTitle;
					message.Instruction = Bookshelf.Shell.Properties.Resources.BookExpiredLine1;
					message.Description = Bookshelf.Shell.Properties.Resources.BookExpiredLine2;
					message.AcceptText = Bookshelf.Shell.Properties.Resources.BookExpiredAcceptText;
					message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
					message.Image = fImageResource.WarningImage;
					message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;


					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<object>(
							param =>
							{
								var result = fWindowManager.ShowDialog(param);
								if (result == true)
								{
									fEventAggregator.Publish(new UpdateLicenseEvent(true));
								}
							}), message);
				}
				else
				{
					var message = IoC.Get<MessageViewModel>();
					message.DisplayName = Bookshelf.Shell.Properties.Resources.BookExpiredTitle;
					message.Instruction = Bookshelf.Shell.Properties.Resources.BookExpiredLine1;
					message.Description = Bookshelf.Shell.Properties.Resources.NoBookLicenseCheckStoreLabel;
					message.AcceptText = fBrand.NoBookLicenseStoreButtonLabel;
					message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
					message.Image = fImageResource.WarningImage;
					message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<object, string>(
							(dialog, assetUrl) =>
							{
								var result = fWindowManager.ShowDialog(dialog);
								if (result == true)
								{
									using (var activateLink = new WVSTILink(assetUrl))
									{
										StartWithSystem(WebAddress.StoreBase + "show/" + activateLink.ISBN);
									}
								}
							}), message, url);
				}
				return false;
			}

			return true;

		}

		/// <summary>
		/// Shown modally on the calling thread; accepting publishes
		/// BookshelfVersionCheckEvent(true).
		/// </summary>
		private void HandleBookNotSupported()
		{
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Bookshelf.Shell.Properties.Resources.OpenBookErrorTitle;
			message.Instruction = string.Format(Bookshelf.Shell.Properties.Resources.BookVersionErrorMessage, fBrand.BrandName);
			message.Description = string.Empty;
			message.AcceptText = Bookshelf.Shell.Properties.Resources.CheckForUpdateButton;
			message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
			message.Image = fImageResource.SystemIconsQuestion;
			message.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;


			var result = fWindowManager.ShowDialog(message);
			if (result == true)
			{
				fEventAggregator.Publish(new BookshelfVersionCheckEvent(true));
			}
		}
		/// <summary>
		/// Offers to download the book again; a non-empty message is added to the standard
		/// description after one space, e.g. "... " plus the formatted message text.
		/// </summary>
		private void HandleBookCorrupted(string url, string message)
		{
			var dialog = IoC.Get<MessageViewModel>();
			dialog.DisplayName = Bookshelf.Shell.Properties.Resources.ErrorOpeningBook;
			dialog.Instruction = Bookshelf.Shell.Properties.Resources.ErrorTryDownloadAgain;
			dialog.Description = Bookshelf.Shell.Properties.Resources.CorruptedBookError;
			if (message.Length > 0)
				dialog.Description += " " + string.Format(Bookshelf.Shell.Properties.Resources.CouldNotOpenBookError, message);
			dialog.AcceptText = Bookshelf.Shell.Properties.Resources.Download;
			dialog.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
			dialog.Image = fImageResource.SystemIconsQuestion;
			dialog.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;

			var result = fWindowManager.ShowDialog(dialog);
			if (result == true)
			{
				// DownloadAsset may still stop when offline or when the user declines to replace
				// an existing file.
				DownloadAsset(url);
			}
		}

		/// <summary>
		/// Offers to download a missing book; on acceptance the link and terms are stored before
		/// the download starts, so the DownloadFileEvent handler can reopen the book at the same
		/// place.
		/// </summary>
		private void HandleBookNotFound(WVSTILink inLink, WSearchTerms inTerms)
		{
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Bookshelf.Shell.Properties.Resources.DownloadBookTitle;
			message.Instruction = Bookshelf.Shell.Properties.Resources.DownloadBookLine1;
			message.Description = Bookshelf.Shell.Properties.Resources.DownloadAssetLine2;
			message.AcceptText = Bookshelf.Shell.Properties.Resources.Download;
			message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
			message.Image = fImageResource.SystemIconsQuestion;
			message.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;

			var result = fWindowManager.ShowDialog(message);
			if (result == true)
			{
				// Dictionary.Add throws if an equal link is already pending. The link stays
				// pending even if DownloadAsset returns without starting a download.
				fDelayedLinks.Add(inLink, inTerms);
				DownloadAsset(inLink.BaseURL);
			}
		}

		/// <summary>
		/// Same flow as HandleBookNotSupported, with wording for an asset that needs a newer
		/// application version.
		/// </summary>
		private void HandleAssetNotSupported()
		{
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Bookshelf.Shell.Properties.Resources.AssetRequiresNewVersionTitle;
			message.Instruction = string.Format(Bookshelf.Shell.Properties.Resources.AssetRequiresNewVersionLine1, fBrand.BrandName);
			message.Description = Bookshelf.Shell.Properties.Resources.AssetRequiresNewVersionLine2;
			message.AcceptText = Bookshelf.Shell.Properties.Resources.CheckForUpdateButton;
			message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
			message.Image = fImageResource.SystemIconsQuestion;
			message.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;


			var result = fWindowManager.ShowDialog(message);
			if (result == true)
			{
				fEventAggregator.Publish(new BookshelfVersionCheckEvent(true));
			}
		}

		/// <summary>
		/// Makes sure a download progress window exists, then publishes the update download
		/// request; both happen inside one queued action, in that order.
		/// </summary>
		private void ShowUpdate(string url, string inPath)
		{
			// The event is created on the calling thread with the URL and target folder, and
			// passed to the queued action as its argument.
			var downloadEvent = new DownloadUpdateEvent(url, inPath);

			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<DownloadUpdateEvent>(
					param =>
					{
						var win = Application.Current.Windows.Cast<Window>()
							.Select(w => new { w, vm = w.DataContext as DownloadProgressViewModel })
							.Where(a => a.vm != null)
							.Select(a => a.w)
							.FirstOrDefault();
						if (win == null)
						{
							var downProgViewModel = IoC.Get<DownloadProgressViewModel>();
							downProgViewModel.ActivateText = fRes.GetString("InstallUpdateButton");
							// Only a newly created progress window gets the install handler; an
							// existing one keeps the handler it already has.
							downProgViewModel.DownloadActivated += OnUpdateStarted;
							fWindowManager.ShowWindow(downProgViewModel);
						}
						else
						{
							Activate(win);
						}
					// Published after the window is found or shown, so the request is not sent
					// before the progress view exists.
					fEventAggregator.Publish(param);
					}
					), downloadEvent);
		}

		/// <summary>
		/// Launches the downloaded installer through the shell and then shuts the application down;
		/// a sender that is not a DownloadProgressViewModel is ignored.
		/// </summary>
		private void OnUpdateStarted(object sender, DownloadActivationEventArgs args)
		{
			var downloadProgress = sender as DownloadProgressViewModel;
			if (downloadProgress != null)
			{
				StartWithSystem(downloadProgress.DownloadLocation);
				Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Opens a store link. The "dest" value is read first; if it is empty, everything after the
		/// first "dest=" in the raw HREF is used unchanged, e.g. "...&amp;dest=X&amp;y=1" gives
		/// "X&amp;y=1".
		/// </summary>
		private void ShowStore(string href, WVSTILink link)
		{
			var dest = link.GetSearchValue("dest");
			if (dest.Equals(string.Empty))
			{
				var destIndex = href.IndexOf("dest=", StringComparison.Ordinal);
				// Index 0 is rejected as well, so "dest=" at the very start of the HREF is ignored
				// and nothing opens.
				if (destIndex > 0)
				{
					var body = href.Substring(destIndex + 5);
					StartStoreAddress(body);
				}
			}
			else
			{
				var target = link.GetSearchValue("target");
				// "_blank" passes dest unchanged, "_figure" opens it as an image URL, and any
				// other target unescapes it first.
				if (target.Equals("_blank"))
				{
					StartStoreAddress(dest);
				}
				else if (target.Equals("_figure"))
				{
					ShowImageWindow(dest, true);
				}
				else
				{
					StartStoreAddress(Uri.UnescapeDataString(dest));
				}
			}
		}

		/// <summary>
		/// Only absolute http or https addresses reach the shell, e.g. "mailto:a" or a relative
		/// path is logged as a warning and not launched.
		/// </summary>
		private void StartStoreAddress(string address)
		{
			Uri uri;
			if (Uri.TryCreate(address, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				StartWithSystem(address);
			else
				fLog.Warn("Store link destination is not a web address: {0}", address);
		}

		/// <summary>
		/// Finds the help target in this order: "dest" value, raw text after "dest=", "file" value,
		/// raw text after "file="; query values are unescaped, raw text is not. If none is found
		/// nothing opens.
		/// </summary>
		private void ShowHelp(string href, WVSTILink link)
		{
			var dest = link.GetSearchValue("dest");
			if (dest.Equals(string.Empty))
			{
				var destIndex = href.IndexOf("dest=", StringComparison.Ordinal);
				if (destIndex > 0)
				{
					var body = href.Substring(destIndex + 5);
					// All help targets found here are opened as web help, never as local files.
					ShowHelp(body, false);
				}
				else
				{
					// vbk:?cmd=help&file=help-browse-library.html
					var file = link.GetSearchValue("file");
					if (file.Equals(string.Empty))
					{
						destIndex = href.IndexOf("file=", StringComparison.Ordinal);
						if (destIndex > 0)
						{
							var body = href.Substring(destIndex + 5);
							ShowHelp(body, false);
						}
					}
					else
						ShowHelp(Uri.UnescapeDataString(file), false);
				}
			}
			else
			{
				ShowHelp(Uri.UnescapeDataString(dest), false);
			}
		}

		/// <summary>
		/// Builds a help location and launches it. Local files come from the help folder under the
		/// current UI culture, e.g. culture "fr-FR" and name "a.html" give HelpFolder +
		/// "/fr-FR/a.html", with the "en-US" folder as fallback; web help is the help address, a
		/// full http(s) name, or the help address plus the name.
		/// </summary>
		private void ShowHelp(string name, bool isFile)
		{
			fLog.Verbose("ShowHelp - {0}", name);

			string path;

			if (isFile)
			{
				path = "file:///";
				var loc = WOFileRef.HelpFolder;

				// first check 'en-US' build
				var default_loc = WOFileRef.HelpFolder + "/en-US/";
				var lang = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

				loc += "/";
				loc += lang;
				loc += "/";
				if (name.Equals(string.Empty))
				{
					loc += "index.html";
					default_loc += "index.html";
				}
				else
				{
					loc += name;
					default_loc += name;
				}

				// A warning appears only when neither the localized nor the en-US file exists;
				// otherwise the localized file wins.
				if (!File.Exists(loc) && !File.Exists(default_loc))
				{
					var message = IoC.Get<MessageViewModel>();
					message.DisplayName = Bookshelf.Shell.Properties.Resources.MissingHelpFilesTitle;
					message.Description = String.Format(Bookshelf.Shell.Properties.Resources.MissingHelpFilesMessage, fBrand.BrandName);
					message.Instruction = string.Empty;
					message.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
					message.CancelText = string.Empty;
					message.Image = fImageResource.WarningImage;
					message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;


					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<object>(
							param => fWindowManager.ShowDialog(param)
							), message);
					return;
				}

				if (File.Exists(loc))
				{
					path += loc;
				}
				else {
					path += default_loc;
				}

			}
			else if (name.Equals(string.Empty))
			{
				// An empty name opens the root of the web help.
				path = WebAddress.Help;
			}
			else if (name.StartsWith("http") || name.StartsWith("https"))
			{
				path = name;
			}
			else
			{
				path = WebAddress.Help + name;
			}
			StartWithSystem(path);
		}

		/// <summary>
		/// Opens the subscription dialog with the unescaped "subscribe" value as e-mail; a link
		/// without that value does nothing.
		/// </summary>
		private void Subscribe(WVSTILink link)
		{
			var subscribe = link.GetSearchValue("subscribe");
			if (!subscribe.Equals(string.Empty))
			{
				ShowSubscribeDialog(Uri.UnescapeDataString(subscribe));
			}
		}

		/// <summary>
		/// Opens the file behind a link path; if it is not on disk but its container exists, the
		/// resource is unpacked from the container and looked up again.
		/// </summary>
		private void OpenPath(WVSTILink link)
		{
			var fref = fAssetManager.GetFileReference(link.Path);

			if (fref != null && fref.Exists)
			{
				OpenFile(fref, string.Empty, null);
			}
			else
			{
				var container = fAssetManager.FindVitalBookContainer(link.Path);
				if (container != null && container.Exists)
				{
					fAssetDownload.UnpackContainerResource(link.BaseURL, container.FullPath, false);
					// Retry as we should have extracted the wanted resource.
					fref = fAssetManager.GetFileReference(link.Path);
					// If unpacking did not produce the file, nothing further happens and no dialog
					// is shown.
					if (fref != null && fref.Exists)
					{
						OpenFile(fref, string.Empty, null);
					}
				}
				else
				{
					// The download offer is made only when there is no container at all.
					HandleAssetNotFound(link.Path);
				}
			}
		}

		/// <summary>
		/// Asks whether to download the missing asset; only an explicit acceptance starts
		/// DownloadAsset.
		/// </summary>
		private void HandleAssetNotFound(string url)
		{
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Bookshelf.Shell.Properties.Resources.DownloadAssetTitle;
			message.Instruction = Bookshelf.Shell.Properties.Resources.DownloadAssetLine1;
			message.Description = Bookshelf.Shell.Properties.Resources.DownloadAssetLine2;
			message.AcceptText = Bookshelf.Shell.Properties.Resources.Download;
			message.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
			message.Image = fImageResource.SystemIconsQuestion;
			message.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;


			var result = fWindowManager.ShowDialog(message);
			if (result == true)
			{
				DownloadAsset(url);
			}
		}

		/// <summary>
		/// Queues a download of the asset URL; needs to be online, and asks before replacing a file
		/// that already exists in the default content folder.
		/// </summary>
		private void DownloadAsset(string url)
		{
			if (!fNetMon.IsOnline(true))
				return;

			// The folder and URL are joined by plain string concatenation, with no separator
			// added.
			if (File.Exists(fPrefs.DefaultContentFolderPath + url))
			{
				var name = fAssetManager.GetKind(url);
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = String.Format(Bookshelf.Shell.Properties.Resources.ReplaceAssetTitle, name);
				message.Instruction = String.Format(Bookshelf.Shell.Properties.Resources.ReplaceAssetMessage, name);
				message.AcceptText = Bookshelf.Shell.Properties.Resources.Yes;
				message.CancelText = Bookshelf.Shell.Properties.Resources.No;
				var result = IoC.Get<IWindowManager>().ShowDialog(message);
				// Anything other than an explicit Yes, including closing the dialog, cancels the
				// download.
				if (result != true)
				{
					return;
				}
			}

			try
			{
				// Failures while queuing are logged only; the user sees no dialog.
				fAssetDownload.AddDownload(url, false);
			}
			catch (Exception e)
			{
				fLog.Error("Download operation failed for {0}", url);
				fLog.Error(e);
			}
		}

		/// <summary>
		/// Handles update-license and download-content links: a content list URL is fetched and its
		/// books queued, otherwise a bare update-license request asks for a license update.
		/// </summary>
		private void UpdateLicense(WVSTILink link)
		{
			try
			{
				var downloadContentURL = link.GetSearchValue("content_href");

				// fall back to the older new_books parameter
				if (string.IsNullOrEmpty(downloadContentURL))
					downloadContentURL = link.GetSearchValue("new_books");

				// A download-content link without any content URL and without the update-license
				// command does nothing.
				if (!string.IsNullOrWhiteSpace(downloadContentURL))
				{
					AutoQueueContentDownload(Uri.UnescapeDataString(downloadContentURL));
				}
				else if (link.IsUpdateLicenseRequest())
				{
					fEventAggregator.Publish(new UpdateLicenseEvent(false));
				}
			}
			catch (Exception e)
			{
				// After an error only a real update-license request still publishes the update, so
				// the license refresh is not lost.
				fLog.Error(e);
				// if it is a require upgrade request then really attempt the update
				if (link.IsUpdateLicenseRequest())
				{
					fEventAggregator.Publish(new UpdateLicenseEvent(false));
				}
			}

		}

		/// <summary>
		/// Opens a file by name if it exists on disk; otherwise a queued error dialog is shown.
		/// </summary>
		private void OpenFile(string filename, WSearchTerms terms)
		{
			fLog.Light("=========> OpenFile - {0}", filename);

			if (File.Exists(filename))
			{
				var fref = new WOFileRef(filename);
				OpenFile(fref, string.Empty, terms);
			}
			else
			{
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = Bookshelf.Shell.Properties.Resources.OpenFileErrorTitle;
				message.Description = Bookshelf.Shell.Properties.Resources.OpenFileErrorMessage;
				message.Instruction = string.Empty;
				message.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
				message.CancelText = string.Empty;
				message.Image = fImageResource.WarningImage;
				message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;

				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action<object>(
						param => fWindowManager.ShowDialog(param)
						), message);
			}
		}

		/// <summary>
		/// Chooses the viewer by file type: vbk files re-enter ActivateLink as a "vbk:" link made
		/// from the name without extension, e.g. "9781234.vbk" becomes "vbk:9781234"; EPUB, images
		/// and audio/video open in app windows; anything else goes to the shell.
		/// </summary>
		private void OpenFile(WOFileRef fref, string title, WSearchTerms terms)
		{
			if (fref.Extension.ToLower().Equals("vbk"))
			{
				var url = "vbk:" + fref.FileNameNoExtension;
				ActivateLink(new WVSTILink(url), terms);
			}
			else if (fref.Extension.ToLower().Equals("epub"))
			{
				ShowEPUB(fref, terms);
			}
			else if (fref.FullPath.EndsWith(".jpg") || fref.FullPath.EndsWith(".png") || fref.FullPath.EndsWith(".gif"))
			{
				// The image test uses FullPath as it is, not lowercased.
				ShowImageWindow(fref.FullPath, false);
			}
			else if (IsAudioVideoFile(fref))
			{
				ShowMovieWindow(fref, title);
			}
			else      // other files - PDF...etc
			{
				StartWithSystem(fref.FullPath);
			}
		}
		/// <summary>
		/// Decides by MIME type: true only when it starts with "audio" or "video"; a null or empty
		/// type, or any exception from the lookup, gives false.
		/// </summary>
		private static bool IsAudioVideoFile(WOFileRef fref)
		{
			var isAudioVideo = false;
			try
			{
				var mimeType = MimeTypeParser.GetMimeType(fref.FullPath);

				if (!string.IsNullOrEmpty(mimeType))
				{
					if (mimeType.StartsWith("audio") || mimeType.StartsWith("video"))
						isAudioVideo = true;
				}
			}
			catch (Exception)
			{
				isAudioVideo = false;
			}

			return isAudioVideo;
		}

		/// <summary>
		/// Opens an EPUB file in one window per book ID, activating the open window when there is
		/// one; any failure is logged and reported in a queued dialog.
		/// </summary>
		private void ShowEPUB(WOFileRef fref, WSearchTerms terms)
		{
			try
			{
				var book = WEPUBBook.GetBook(fref);

				var win = Application.Current.Windows.Cast<Window>()
					.Select(w => new { w, bvm = w.DataContext as BookViewModel })
					.Where(a => a.bvm != null && a.bvm.BookId.Equals(book.BookID))
					.Select(a => a.w)
					.FirstOrDefault();
				if (win != null)
				{
					Activate(win);
				}
				else
				{
					var viewmodel = IoC.Get<BookViewModel>();

					fLog.Verbose("OpenAsBook - Open epub book in new window");
					viewmodel.EPUBBook = book;

					// If showing fails, the window already bound to the new view model is closed
					// before the rethrow reaches the outer catch.
					try
					{
						viewmodel.SearchTerms = terms;
						fWindowManager.ShowWindow(viewmodel);
					}
					catch (Exception)
					{
						foreach (Window window in Application.Current.Windows)
						{
							var vm = window.DataContext as BookViewModel;
							if (viewmodel.Equals(vm))
							{
								window.Close();
								break;
							}
						}
						throw;
					}
				}

			}
			catch (Exception e)
			{
				fLog.Error(e);
				var message = IoC.Get<MessageViewModel>();
				message.DisplayName = Bookshelf.Shell.Properties.Resources.OpenBookErrorTitle;
				message.Description = String.Format(Bookshelf.Shell.Properties.Resources.OpenBookErrorMessage, fBrand.BrandName, e.Message);
				message.Instruction = string.Empty;
				message.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
				message.CancelText = string.Empty;
				message.Image = fImageResource.WarningImage;
				message.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
					new Action<object>(
						param => fWindowManager.ShowDialog(param)
						), message);
			}
		}

		/// <summary>
		/// Opens an image in one window per source string. Holding Shift skips the search, so the
		/// same image opens in an additional window.
		/// </summary>
		private void ShowImageWindow(string href, bool isUrl)
		{
			Window win = null;
			if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
			{
				win = Application.Current.Windows.Cast<Window>()
					.Select(w => new { w, vm = w.DataContext as ImageViewModel })
					.Where(a => a.vm != null && a.vm.Source != null && a.vm.Source.Equals(href))
					.Select(a => a.w)
					.FirstOrDefault();
			}
			if (win == null)
			{
				var viewmodel = IoC.Get<ImageViewModel>();
				viewmodel.Init(href, isUrl);
				fWindowManager.ShowWindow(viewmodel);
			}
			else
			{
				Activate(win);
			}
		}

		/// <summary>
		/// One movie window per full path; the title is used only when a new window is created.
		/// </summary>
		private void ShowMovieWindow(WOFileRef fref, string title)
		{
			var win = Application.Current.Windows.Cast<Window>()
				.Select(w => new { w, vm = w.DataContext as MovieViewModel })
				.Where(a => a.vm != null && a.vm.Source != null && a.vm.Source.Equals(fref.FullPath))
				.Select(a => a.w)
				.FirstOrDefault();
			if (win == null)
			{
				var viewmodel = IoC.Get<MovieViewModel>();
				viewmodel.Init(fref, title);
				fWindowManager.ShowWindow(viewmodel);
			}
			else
			{
				Activate(win);
			}
		}

		/// <summary>
		/// One-button prompt; only a true result launches the fixed download page through
		/// StartWithSystem.
		/// </summary>
		private void AskUserToInstallQuickTime()
		{
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Bookshelf.Shell.Properties.Resources.CantOpenFileTitle;
			message.Description = Bookshelf.Shell.Properties.Resources.CantOpenFileMessage;
			message.Instruction = string.Empty;
			message.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
			message.CancelText = string.Empty;
			message.Image = fImageResource.SystemIconsQuestion;
			message.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;


			var result = fWindowManager.ShowDialog(message);
			if (result == true)
			{
				// Open QuickTime Download Link
				StartWithSystem("http://www.apple.com/quicktime/download/");
			}
		}

		/// <summary>
		/// Starts fetching a content list from the given URL. Only one fetch runs at a time: a call
		/// while the previous one is busy is logged and dropped, not queued.
		/// </summary>
		public void AutoQueueContentDownload(string sNewContentHref)
		{
			if (fGetDownloadList != null && fGetDownloadList.Busy)
			{
				fLog.Warn("Attempt to call AutoQueueContentDownload while there was a task in progress.");
				return;
			}
			// The field keeps the call after it ends, so the Busy test and OnGetDownloadListEnd
			// can read it.
			fGetDownloadList = new HttpServiceCall(sNewContentHref) { Tag = sNewContentHref };
			fGetDownloadList.AsyncTaskEnd += OnGetDownloadListEnd;
			fGetDownloadList.Start();
		}
		/// <summary>
		/// Finishes a content list fetch: a cancelled fetch does nothing else; otherwise the
		/// response is queued for download unless there was an error, and a license update is
		/// requested either way.
		/// </summary>
		private void OnGetDownloadListEnd(object sender, AsyncTaskEndEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}
			if (e.Error != null)
			{
				fLog.Error(e.Error);
			}
			else
			{
				fLog.Light("OnGetDownloadListSuccess");

				// Decode list XML and if found, add new ones.
				try
				{
					// Reads the response from the field rather than the sender;
					// AutoQueueContentDownload does not replace the field while a call is busy.
					fAssetDownload.AddDownloadsFromXML(fGetDownloadList.HttpRequest.ResponseString);
				}
				catch (Exception ex)
				{
					fLog.Error(ex);
				}
			}

			// Runs after both errors and successful parsing, but not after cancellation.
			fEventAggregator.Publish(new UpdateLicenseEvent(false));
		}


		#endregion

		#region IHandle<OpenLocalFileEvent>
		/// <summary>
		/// Adds the file to the locally added collection and opens it through ShowLocalFile, on the
		/// calling thread.
		/// </summary>
		public void Handle(OpenLocalFileEvent message)
		{
			fLog.Light("ViewMonitor handling OpenLocalFileEvent: {0}", message.Path);
			ShowLocalFile(message.Path);
		}
		#endregion

		#region IHandle<DownloadFileEvent>

		/// <summary>
		/// After a successful download, reopens every pending link whose base URL matches the
		/// downloaded asset; failed or other states leave the links pending.
		/// </summary>
		public void Handle(DownloadFileEvent message)
		{
			if (message.CopyState == DownloadFileState.Success)
			{
				// Matches are gathered first because removing entries while enumerating Keys would
				// make the enumeration throw.
				var links = new List<WVSTILink>();

				foreach (var link in fDelayedLinks.Keys)
				{
					if (link.BaseURL == message.AssetUrl)
					{
						links.Add(link);
					}
				}

				foreach (var link in links)
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						new Action<WVSTILink, WSearchTerms>(
							(l, t) => ActivateLink(l, t)
							), link, fDelayedLinks[link]);
					fDelayedLinks.Remove(link);
				}

				links.Clear();
			}
		}
		#endregion

		#region IHandle<ActivateAnnotationEvent>
		/// <summary>
		/// Opens the annotation's book as a "vbk:" link carrying the annotation, through the same
		/// checks as any book link; the link is disposed when ShowBook returns.
		/// </summary>
		public void Handle(ActivateAnnotationEvent message)
		{
			var annot = message.Annotation;
			using (var link = new WVSTILink("vbk:" + annot.ISBN))
			{
				link.Annotation = annot;
				ShowBook(link, message.Terms); // ShowBook handles the view model updating for annotation
			}
		}
		#endregion

		#region IHandle<ActivateElementEvent>
		/// <summary>
		/// Opens a book at an element or CFI location; SearchHit is true only when non-empty search
		/// terms came with the event.
		/// </summary>
		public void Handle(ActivateElementEvent message)
		{
			using (var link = new WVSTILink(message.AssetUrl))
			{
				link.ElementID = message.ElementId;
				link.CFI = message.CFI;
				link.SearchHit = message.SearchTerms != null && !message.SearchTerms.IsEmpty();
				ShowBook(link, message.SearchTerms);
			}
		}
		#endregion

		#region IHandle<ActivatePointerEvent>
		/// <summary>
		/// Like ActivateElementEvent but with a pointer ID, and queued on the dispatcher instead of
		/// run at once.
		/// </summary>
		public void Handle(ActivatePointerEvent message)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<ActivatePointerEvent>(
					param =>
					{
						using (var link = new WVSTILink(param.AssetUrl))
						{
							link.ID = param.PointerId;
							ShowBook(link, param.SearchTerms);
						}
					}
					), message);
		}
		#endregion

		#region EditFriendsEvent
		/// <summary>
		/// The page is chosen before the dialog is queued, so the preferences dialog opens on the
		/// friends page.
		/// </summary>
		public void Handle(EditFriendsEvent message)
		{
			var viewModel = IoC.Get<PreferencesViewModel>();
			viewModel.SetToFriendsPage();
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action<object>(
					param => fWindowManager.ShowDialog(param)
					), viewModel);

		}
		#endregion

		#region IHandle<FullScreenToggleEvent>
		/// <summary>
		/// Toggles full screen for the event's window: the first call saves its frame style and
		/// state and maximizes it without a frame; the next call restores both and forgets them.
		/// </summary>
		public void Handle(FullScreenToggleEvent message)
		{
			Window window = message.Window;
			Tuple<WindowStyle, WindowState> previous;
			// Restores style before state, the reverse of the order used when entering full
			// screen.
			if (fFullScreenWindows.TryGetValue(window, out previous))
			{
				fFullScreenWindows.Remove(window);
				window.WindowStyle = previous.Item1;
				window.WindowState = previous.Item2;
				return;
			}

			fFullScreenWindows.Add(window, Tuple.Create(window.WindowStyle, window.WindowState));
			window.WindowState = WindowState.Normal; // maximized anew without its frame, it covers the whole screen
			window.WindowStyle = WindowStyle.None;
			window.WindowState = WindowState.Maximized;
		}
		#endregion
		#endregion

		#region Properties - AutoQueueContentDownload stuff

		/// <summary>
		/// Most recent content list fetch; null until AutoQueueContentDownload first runs.
		/// </summary>
		private HttpServiceCall fGetDownloadList;

		#endregion

		#region Fields

		/// <summary>
		/// Services injected by the constructor; none of them is replaced afterwards.
		/// </summary>
		private readonly ILogEx fLog;
		private readonly IBrand fBrand;
		private readonly IEventAggregator fEventAggregator;
		private readonly IWindowManager fWindowManager;
		private readonly ImageResource fImageResource;
		private readonly LicenseService fLicenseService;
		private readonly NetworkMonitor fNetMon;
		private readonly MalwareMonitor fMalwareMonitor;
		private readonly WAssetDownload fAssetDownload;
		private readonly WAssetManager fAssetManager;
		private readonly WMarkerDatabase fMarkerDatabase;
		private readonly WRecentlyViewed fRecentlyViewed;
		private readonly WViewerPrefs fPrefs;
		private readonly IResources fRes;
		private readonly WBookshelfServices fServices;
		/// <summary>
		/// Only the constructor assigns the dictionary; Cleanup and the download handler remove
		/// entries, and HandleBookNotFound adds them.
		/// </summary>
		private readonly Dictionary<WVSTILink, WSearchTerms> fDelayedLinks;
		/// <summary>
		/// False until a malware event arrives; then true for the rest of this instance's life.
		/// </summary>
		private Boolean fLockDown;
		/// <summary>
		/// Weak keys mean an entry does not keep a closed window alive; a window missing from the
		/// table counts as not in full screen.
		/// </summary>
		private readonly ConditionalWeakTable<Window, Tuple<WindowStyle, WindowState>> fFullScreenWindows = new ConditionalWeakTable<Window, Tuple<WindowStyle, WindowState>>();

		#endregion
	}
}
