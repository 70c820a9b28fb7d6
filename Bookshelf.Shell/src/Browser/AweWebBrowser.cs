/*
 * Wraps an Awesomium WebControl as an IBrowser, turning its load, context-menu, popup, print and
 * size events into this class's own events, and adding zoom, drag-to-pan, script evaluation and
 * print-to-PDF. Page readiness is a two-step path: DocumentReady starts a 50 ms timer that re-arms
 * while the control is still loading, then applies zoom, may show the accessibility warning, sets
 * fPageLoaded and raises PageReady. NotifyPageRequest starts a 1.5 s timer that re-navigates to
 * the last URL given to Navigate until the control's source matches it or a document arrives. One
 * static keyboard hook, installed by the static constructor and removed at dispatcher shutdown,
 * feeds Ctrl+P, Ctrl+N, F5 and Return to every instance. Printing renders a PDF into the temp
 * folder and hands it to a PDFPrintJob, and a pending job blocks a second Print.
 */
namespace Bookshelf.Shell.Browser
{
	using Awesomium.Core;
	using Awesomium.Windows.Controls;
	using Base;
	using Bookshelf.Core;
	using Bookshelf.Core.Interfaces;
	using Bookshelf.Shell.Events;
	using Bookshelf.Shell.Forms;
	using Bookshelf.Shell.ViewModels;
	using Caliburn.Micro;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Threading;

	/// <summary>
	/// Screen-reader status reaches this class through the event aggregator. Dispose disposes the
	/// WebControl passed to the constructor, so the instance owns that control from construction
	/// on.
	/// </summary>
	public class AweWebBrowser : IHandle<ScreenReaderStatusEvent>, IBrowser, IDisposable
	{
		/// <summary>
		/// Raised only from NotifyPageRequest, after the retry timer has been started.
		/// </summary>
		public event EventHandler<PageRequestEventArgs> PageRequest;
		/// <summary>
		/// Raised when a main-frame load begins. Subframe loads do not raise it.
		/// </summary>
		public event EventHandler<EventArgs> PageLoading;
		/// <summary>
		/// Raised once the load timer finds the control no longer loading, after zoom has been
		/// reapplied.
		/// </summary>
		public event EventHandler<EventArgs> PageReady;
		/// <summary>
		/// Carries mouse coordinates converted back from zoomed to unzoomed page pixels.
		/// </summary>
		public event EventHandler<ContextMenuEventArgs> ContextMenu;
		public event EventHandler<EventArgs> PrintRequest;
		/// <summary>
		/// Raised for Ctrl+N and F5, passing on the hook's own key arguments.
		/// </summary>
		public event EventHandler<KeyboardHookEventArgs> AcceleratorRequest;
		public event EventHandler<EventArgs> ZoomChanged;
		public event EventHandler<SizeChangedEventArgs> SizeChanged;

		/// <summary>
		/// Source reported when the control has none, and the first value of fRequestedURL.
		/// </summary>
		private const string InitializationURL = "about:blank";
		private readonly WebControl fBrowser;
		private readonly ILogEx fLog;
		private readonly ImageResource fImageResource;
		private readonly IEventAggregator fEventAggregator;
		private readonly WViewerPrefs fPrefs;
		/// <summary>
		/// Updated by every ScreenReaderStatusEvent, so the latest message wins.
		/// </summary>
		private bool fScreenReaderPresent;
		/// <summary>
		/// True from page-ready until the next main-frame load starts. Handle reads it to decide
		/// whether to warn at once.
		/// </summary>
		private bool fPageLoaded;
		/// <summary>
		/// Zoom percentage kept in 40..400 before any DPI scaling is applied.
		/// </summary>
		private int fZoom;
		/// <summary>
		/// Polls the control's IsLoading every 50 ms after DocumentReady.
		/// </summary>
		private readonly DispatcherTimer fLoadedTimer;
		/// <summary>
		/// Every 1.5 s compares TargetUrl with fRequestedURL and re-navigates on a mismatch.
		/// </summary>
		private readonly DispatcherTimer fRequestTimer;
		/// <summary>
		/// Last URL passed to Navigate, as the caller wrote it, not normalized.
		/// </summary>
		private string fRequestedURL;

		/// <summary>
		/// Non-null from a confirmed print dialog until the job ends or fails. Print refuses to
		/// start while it is set.
		/// </summary>
		private PDFPrintJob fPrintJob;

		private bool fPanMode;
		private Point fDragStartPoint = new Point(0, 0);
		/// <summary>
		/// fDragStartPoint holds the last mouse position, not the press position, so each move
		/// scrolls only by its own delta.
		/// </summary>
		private bool fDragStarted = false;

		/// <summary>
		/// Runs once for the type, so there is one hook and one shutdown handler however many
		/// browsers exist. The handler attaches to the dispatcher of whichever thread first touches
		/// the type.
		/// </summary>
		static AweWebBrowser()
		{
			Dispatcher.CurrentDispatcher.ShutdownStarted += OnShutdownStarted;

			AccessibilityWarningDisplayed = false;

			KbHook = new KeyboardHook();
			KbHook.SetHook();
		}

		private static void OnShutdownStarted(object sender, EventArgs e)
		{
			// WebCore may never have been started if InitializeCore was not called, so shut it
			// down only when running.
			if (WebCore.IsRunning)
			{
				WebCore.Shutdown();
			}

			KbHook.Unhook();
		}

		/// <summary>
		/// Static so the accessibility warning appears at most once per process, across all browser
		/// instances.
		/// </summary>
		private static bool AccessibilityWarningDisplayed {get;set;}
		private static KeyboardHook KbHook {get;set;}


		public AweWebBrowser(WebControl browser,
		                     ILogEx log,
		                     IEventAggregator eventAggregator,
		                     WViewerPrefs prefs,
		                     ImageResource imageResource)
		{
			fBrowser = browser;
			fLog = log;
			fImageResource = imageResource;
			fEventAggregator = eventAggregator;
			fPrefs = prefs;
			fZoom = 100;
			fScreenReaderPresent = false;
			fPageLoaded = false;

			// Subscribing before publishing the status request lets this instance receive the
			// reply in Handle.
			fEventAggregator.Subscribe(this);
			fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());

			fBrowser.LoadingFrame += OnLoadingFrame;
			fBrowser.DocumentReady += OnDocumentReady;
			fBrowser.LoadingFrameComplete += OnLoadingFrameComplete;
			fBrowser.ShowContextMenu += OnShowContextMenu;
			fBrowser.ShowCreatedWebView += OnShowCreatedWebView;
			fBrowser.PrintFailed += OnPrintFailed;
			fBrowser.PrintComplete += OnPrintComplete;

			// Preview events let pan handling see the mouse before page content or a hosted popup
			// does.
			fBrowser.PreviewMouseMove += OnMouseMove;
			fBrowser.PreviewMouseLeftButtonUp += OnMouseUp;
			fBrowser.MouseLeave += OnMouseLeave;
			fBrowser.PreviewMouseLeftButtonDown += OnMouseDown;

			fBrowser.SizeChanged += OnSizeChanged;

			// Force the browser to update its cursor when performing a pan operation
			// This is a temporary fix. When Awesomium 2 is utilized, this should no longer
			// be necessary as they have implemented this themselves.
			fBrowser.ForceCursor = true;

			// Keyboard Hook to enable ctrl-p
			KbHook.KeyDown += KbHookKeyDown;

			// Neither timer is started here. OnDocumentReady starts fLoadedTimer and
			// NotifyPageRequest starts fRequestTimer.
			fLoadedTimer = new DispatcherTimer();
			fLoadedTimer.Interval = TimeSpan.FromMilliseconds(50);
			fLoadedTimer.Tick += OnLoadedTimerTick;

			fRequestTimer = new DispatcherTimer();
			fRequestTimer.Interval = TimeSpan.FromMilliseconds(1500);
			fRequestTimer.Tick += OnRequestTimerTick;
			fRequestedURL = InitializationURL;
		}

		// General properties
		public WebControl Control
		{
			get
			{
				return fBrowser;
			}
		}

		public FrameworkElement ControlElement
		{
			get
			{
				return fBrowser;
			}
		}

		/// <summary>
		/// Listens for ctrl-p
		/// </summary>
		private void KbHookKeyDown(object sender, KeyboardHookEventArgs e)
		{
			 // The hook reports keys regardless of which window has focus, so it ignores them
			 // unless the window hosting this browser is active.
			 Window window = Window.GetWindow(fBrowser);
			if (window == null || !window.IsActive)
				return;

			// Is our browser focused? Take into account the document (in case our browser is being hosted like we do).
			if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.Equals(fBrowser) && (!fBrowser.IsAncestorOf((DependencyObject)Keyboard.FocusedElement)))
				return;

			// Queued with BeginInvoke, so PrintRequest runs after the hook callback has returned
			// rather than inside it.
			if (e.Key == Key.P && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
				  (ThreadStart)(() =>
				  {
					  Execute.OnUIThread(() =>
					  {
						  if (PrintRequest != null)
						  {
							  PrintRequest(this, EventArgs.Empty);
						  }
					  });
				  }));

				e.Handled = true;
			}

			if (e.Key == Key.N && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
				  (ThreadStart)(() =>
				  {
					  Execute.OnUIThread(() =>
					  {
						  if (AcceleratorRequest != null)
						  {
							  AcceleratorRequest(this, e);
						  }
					  });
				  }));

				e.Handled = true;
			}

			// No modifier check, and unlike Ctrl+N it is not queued through BeginInvoke first.
			if (e.Key == Key.F5)
			{
				Execute.OnUIThread(() =>
				{
					if (AcceleratorRequest != null)
					{
						AcceleratorRequest(this, e);
					}
				});

				e.Handled = true;
			}

			// Goes through Navigate so fRequestedURL follows the URL actually opened.
			if (e.Key == Key.Return && fBrowser.HasTargetURL)
			{
				Navigate(fBrowser.TargetURL.ToString());
				e.Handled = true;
			}
		}


		/// <summary>
		/// Assigning the current value does nothing. Otherwise the cursor switches between the open
		/// hand and the arrow.
		/// </summary>
		public bool PanMode
		{
			get
			{
				return fPanMode;
			}
			set
			{
				if (value == fPanMode)
					return;

				fPanMode = value;

				if (fPanMode)
				{
					fBrowser.Cursor = fImageResource.OpenHandCursor;
				}
				else
				{
					fBrowser.Cursor = Cursors.Arrow;
				}
			}
		}

		public int Zoom
		{
			get
			{
				return fZoom;
			}
			set
			{
				// The equality test runs before clamping. With fZoom at 400, setting 450 still
				// clamps to 400, reapplies zoom and raises ZoomChanged.
				if (value == fZoom)
					return;

				if (value < 40)
				{
					fZoom = 40;
				}
				else if (value > 400)
				{
					fZoom = 400;
				}
				else
				{
					fZoom = value;
				}

				SetZoom();

				if (ZoomChanged != null)
				{
					ZoomChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool CanZoomIn
		{
			get
			{
				// 380 is the highest value from which one 20-point step stays within 400.
				return (fZoom <= 380);
			}

		}

		public void ZoomIn()
		{
			// Steps by 20 through the setter, so the result is clamped.
			Zoom += 20;
		}

		public bool CanZoomOut
		{
			get
			{
				// 60 is the lowest value from which one 20-point step stays at or above 40.
				return (fZoom >= 60);
			}
		}

		public void ZoomOut()
		{
			Zoom -= 20;
		}


		public bool CanGoBack
		{
			get
			{
				// IsLive is checked first, and short-circuiting keeps CanGoBack from being called
				// on a view that is not live.
				return fBrowser.IsLive && fBrowser.CanGoBack();
			}
		}

		public void GoBack()
		{
			fBrowser.GoBack();
		}


		public bool CanGoForward
		{
			get
			{
				return fBrowser.IsLive && fBrowser.CanGoForward();
			}
		}

		public void GoForward()
		{
			fBrowser.GoForward();
		}

		public string DocumentTitle
		{
			get 
			{
				if (!fBrowser.HasTitle)
					return string.Empty;

				return fBrowser.Title; 
			}
		}

		public string TargetUrl
		{
			get
			{
				// This is the control's current source, which can differ from the last requested
				// URL while a load is pending.
				if (fBrowser.Source != null)
				{
					return fBrowser.Source.AbsoluteUri;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public Uri Source
		{
			get
			{
				string url = this.TargetUrl;

				if (string.IsNullOrEmpty(url))
				{
					// Falls back to about:blank, so callers never get null.
					return new Uri(InitializationURL);
				}
				else
				{
					return new Uri(url);
				}
				
			}
		}

		public bool IsAwesomium
		{
			get
			{
				// Lets callers tell this IBrowser implementation apart from others.
				return true;
			}

		}

		public void Print(int inPageWidth, int inPageHeight)
		{
			// Does nothing when the view is not live or a job is already pending. There is no
			// queueing.
			if (!fBrowser.IsLive || fPrintJob != null)
				return;

			fPrintJob = new PDFPrintJob();

			if (fPrintJob.ShowDialog())
			{
				// The c# Drawing.Printing.PrintDocument class does NOT permit PageSize's with a width OR height
				// greater than 3780 units. 3780 units translates to a standard 8.5x11 inch page.
				// This effectively limits the maximum printed output to be no more than 8.5x11.
				// Therefore, in order to avoid obvious clipping of the output, we are reducing our constructed
				// page size from the page size passed from the view by 33.3%. This scales the output so that it
				// most likely can be printed within ther 8.5x11 page size limit of .NET printing.

				AweRect pageSize;
				if (inPageWidth > 0 && inPageHeight > 0)
				{
					// Example: 1200x1600 gives (int)800.4 = 800 by (int)1067.2 = 1067.
					int PageWidth = (int)((double)inPageWidth * 0.667);
					int PageHeight = (int)((double)inPageHeight * 0.667);

					pageSize = new AweRect(0, 0, PageWidth, PageHeight);
				}
				else
				{
					// A zero or negative dimension selects the library's default page size
					// instead.
					pageSize = PrintConfig.Default.PageSize;
				}

				var config = new PrintConfig()
				{
					Dpi = 300,
					PageSize = pageSize,
					PrintSelectionOnly = false,
					SplitPagesIntoMultipleFiles = false
				};

				// Completes asynchronously in OnPrintComplete or OnPrintFailed, which take over
				// fPrintJob.
				fBrowser.PrintToFile(Path.GetTempPath(), config);
			}
			else
			{
				// The dialog was cancelled, so the slot is cleared and a later Print can start.
				fPrintJob = null;
			}
		}

		public void Print()
		{
			// Zeros select the default page size.
			Print(0, 0);
		}


		public void Refresh()
		{
			// Reloads only after the control is initialized and has a source.
			if (fBrowser.IsInitialized && fBrowser.Source != null)
			{
				fBrowser.Reload(true);
			}
		}


		public void Stop()
		{
			fBrowser.Stop();
		}


		public void Focus()
		{
			 fBrowser.Focus();
		}


		public void Navigate(string source)
		{
			// Recorded before setting the source so the retry timer compares against this URL. new
			// Uri throws for a relative or malformed string.
			fRequestedURL = source;
			fBrowser.Source = new Uri(source);
		}


		public void EvalScript(string script)
		{
			// Fire-and-forget. On a dead view the script is logged instead of run.
			if (fBrowser.IsLive)
			{
				fBrowser.ExecuteJavascript(script);
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
			}
		}


		public void EvalScript(string script, string inFrameXPath)
		{
			// A null or empty XPath runs the script in the main frame.
			if (string.IsNullOrEmpty(inFrameXPath))
			{
				EvalScript(script);
			}
			else if (fBrowser.IsLive)
			{
				fBrowser.ExecuteJavascript(script, inFrameXPath);
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
			}
		}


		/// <summary>
		/// Returns the script's boolean. A dead view, an undefined result (logged with the
		/// control's last error) or any other type all log the script and return false, so false
		/// cannot be told apart from failure.
		/// </summary>
		public bool EvalScriptWithBoolResult(string script)
		{
			if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script);

				if (jsVal.IsBoolean)
				{
					return (bool)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithBoolResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithBoolResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return false;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return false;
			}
		}


		public bool EvalScriptWithBoolResult(string script, string inFrameXPath)
		{
			// Same result rules as the main-frame overload, but run in the frame the XPath
			// selects.
			if (string.IsNullOrEmpty(inFrameXPath))
			{
				return EvalScriptWithBoolResult(script);
			}
			else if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script, inFrameXPath);

				if (jsVal.IsBoolean)
				{
					return (bool)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithBoolResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithBoolResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return false;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return false;
			}
		}


		/// <summary>
		/// Returns the string result, or an empty string on any failure, after logging the script.
		/// </summary>
		public string EvalScriptWithStringResult(string script)
		{
			if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script);

				if (jsVal.IsString)
				{
					return (string)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithStringResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithStringResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return string.Empty;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return string.Empty;
			}
		}


		/// <summary>
		/// Frame-targeted variant with the same empty-string-on-failure rule.
		/// </summary>
		public string EvalScriptWithStringResult(string script, string inFrameXPath)
		{
			if (string.IsNullOrEmpty(inFrameXPath))
			{
				return EvalScriptWithStringResult(script);
			}
			else if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script, inFrameXPath);

				if (jsVal.IsString)
				{
					return (string)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithStringResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithStringResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return string.Empty;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return string.Empty;
			}
		}


		/// <summary>
		/// Returns the object result, or null on any failure, after logging the script.
		/// </summary>
		public JSObject EvalScriptWithObjectResult(string script)
		{
			if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script);

				if (jsVal.IsObject)
				{
					return (JSObject)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithObjectResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithObjectResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return null;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return null;
			}
		}


		/// <summary>
		/// Frame-targeted variant with the same null-on-failure rule.
		/// </summary>
		public JSObject EvalScriptWithObjectResult(string script, string inFrameXPath)
		{
			if (string.IsNullOrEmpty(inFrameXPath))
			{
				return EvalScriptWithObjectResult(script);
			}
			else if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.ExecuteJavascriptWithResult(script, inFrameXPath);

				if (jsVal.IsObject)
				{
					return (JSObject)jsVal;
				}
				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					fLog.Warn("EvalScriptWithObjectResult failed: {0}", GetErrorDesc(err));
				}
				else
				{
					fLog.Warn("EvalScriptWithObjectResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

				fLog.Warn(script);
				return null;
			}
			else
			{
				fLog.Warn("The following script was not evaluated. Web view is not live.");
				fLog.Warn(script);
				return null;
			}
		}

		/// <summary>
		/// Unlike the Eval methods, every failure path ends by throwing an Exception that carries
		/// the message, rather than returning a default.
		/// </summary>
		public JSObject CreateGlobalJavascriptObject(string objName)
		{
			string errMsg;
			if (fBrowser.IsLive)
			{
				JSValue jsVal = fBrowser.CreateGlobalJavascriptObject(objName);

				if (jsVal.IsObject)
				{
					return (JSObject)jsVal;
				}

				else if (jsVal.IsUndefined)
				{
					Error err = fBrowser.GetLastError();
					errMsg = string.Format("CreateGlobalJavascriptObject failed: {0}", GetErrorDesc(err));
				}

				else
				{
					errMsg = string.Format("EvalScriptWithObjectResult unexpected type {0}", GetReturnTypeDesc(jsVal));
				}

			}
			else
			{
				errMsg = "CreateGlobalJavascriptObject failed. Web view is not live.";
			}

			throw new Exception(errMsg);
		}

		/// <summary>
		/// Turns an Awesomium error code into text for the logs. Any unlisted value falls through
		/// to the generic text.
		/// </summary>
		private static string GetErrorDesc(Error err)
		{
			switch (err)
			{
				case Error.None:            return "No error";
				case Error.BadParameters:   return "Bad Parameters were supplied";
				case Error.ObjectGone:      return "The object no longer exists";
				case Error.IPCError:        return "The IPC connection no longer exists";
				case Error.TimedOut:        return "The operation timed out";
				case Error.WebViewGone:     return "The web view no longer exists";
				case Error.Generic:         return "A generic error was encountered";
			}

			return "Unknown error type";
		}


		/// <summary>
		/// Tests run in a fixed order and the first match wins, so a value passing IsDouble or
		/// IsInteger is never reported as Number.
		/// </summary>
		private static string GetReturnTypeDesc(JSValue val)
		{
			if (val.IsArray)   return "Array";
			if (val.IsBoolean) return "Boolean";
			if (val.IsDouble)  return "Double";
			if (val.IsInteger) return "Integer";
			if (val.IsNull)    return "Null";
			if (val.IsNumber)  return "Number";
			if (val.IsObject)  return "Object";
			if (val.IsString)  return "String";
			if (val.IsUndefined) return "Undefined";

			return "Unknown";
		}


		public void Copy()
		{
			fBrowser.Copy();
		}

		/// <summary>
		/// Removing the handler from the static hook matters because the hook outlives this
		/// instance and would otherwise keep calling into a disposed control.
		/// </summary>
		public void Dispose()
		{
			fBrowser.LoadingFrame -= OnLoadingFrame;
			fBrowser.DocumentReady -= OnDocumentReady;
			fBrowser.LoadingFrameComplete -= OnLoadingFrameComplete;
			fBrowser.ShowContextMenu -= OnShowContextMenu;
			fBrowser.ShowCreatedWebView -= OnShowCreatedWebView;

			fBrowser.SizeChanged -= OnSizeChanged;

			// Keyboard hook for ctrl-p
			KbHook.KeyDown -= KbHookKeyDown;

			fBrowser.Dispose();
		}


		public void Handle(ScreenReaderStatusEvent message)
		{
			// If the page is already loaded, warn now. Otherwise OnLoadedTimerTick warns once
			// loading ends.
			fScreenReaderPresent = message.IsEnabled;
			if (fPageLoaded && fScreenReaderPresent)
			{
				this.ShowAccessibilityWarning();
			}
		}


		private void OnLoadingFrame(object sender, LoadingFrameEventArgs e)
		{
			// Only main-frame loads reset readiness, so an iframe loading later does not raise
			// PageLoading.
			if (e.IsMainFrame)
			{
				fPageLoaded = false;
				if (PageLoading != null)
				{
					PageLoading(this, EventArgs.Empty);
				}
			}
		}


		private void OnDocumentReady(object sender, UrlEventArgs e)
		{
			fLog.General("DOM and window object ready.");

			// A document arrived, so re-navigation attempts stop.
			fRequestTimer.Stop();

			// Starts polling only if it is not already running, so repeated DocumentReady events
			// do not stack ticks.
			if (!fLoadedTimer.IsEnabled)
			{
				fLoadedTimer.Start();
			}
		}


		private void OnLoadingFrameComplete(object sender, FrameEventArgs e)
		{
			if (e.IsMainFrame)
			{
				fLog.General("Main frame loaded.");
			}
		}


		private void OnRequestTimerTick(object sender, EventArgs e)
		{
			string curURL = this.TargetUrl;
			if (curURL == this.fRequestedURL)
			{
				fRequestTimer.Stop();
			}
			else
			{
				Navigate(fRequestedURL);
			}
		}


		private void OnLoadedTimerTick(object sender, EventArgs e)
		{
			// Stop-then-restart turns the timer into a poll that keeps going only while the
			// control reports loading.
			fLoadedTimer.Stop();

			if (fBrowser.IsLoading)
			{
				fLoadedTimer.Start();
			}
			else
			{
				if (fScreenReaderPresent)
				{
					this.ShowAccessibilityWarning();
				}

				// Initial zoom setting makes sure the fixed layout action works properly
				SetZoom();

				// Set before PageReady so handlers, and a later Handle call, see the page as
				// loaded.
				fPageLoaded = true;
				if (PageReady != null)
				{
					PageReady(this, EventArgs.Empty);
				}
			}
		}


		private void OnShowContextMenu(object sender, Awesomium.Core.ContextMenuEventArgs e)
		{
			if (ContextMenu != null)
			{
				//
				// Compensate for situations when the web content has zoom applied.
				//
				double zoomDouble = (double)fBrowser.Zoom / 100.0;
				// Undoes the content zoom and rounds to nearest. At Zoom 150, MouseX 300 gives 300
				// / 1.5 + 0.5 = 200.5, which truncates to 200.
				int mouseX = (int)(((double)e.Info.MouseX / zoomDouble) + 0.5);
				int mouseY = (int)(((double)e.Info.MouseY / zoomDouble) + 0.5);

				var newEventArgs = new ContextMenuEventArgs(mouseX, mouseY);
				ContextMenu(this, newEventArgs);
			}

			// Marked handled whether or not anyone subscribed.
			e.Handled = true;
		}


		private void OnShowCreatedWebView(object sender, ShowCreatedWebViewEventArgs e)
		{
			try
			{
				// The new view is always cancelled. http, https and mailto targets go to the shell
				// through Process.Start, and other schemes are only logged.
				e.Cancel = true;	// Cancel popups

				Uri target = e.TargetURL;
				if (target.Scheme == Uri.UriSchemeHttp ||
				    target.Scheme == Uri.UriSchemeHttps ||
				    target.Scheme == Uri.UriSchemeMailto)
				{
					Process.Start(target.AbsoluteUri);
				}
				else
				{
					fLog.General("Failed to open new window for: " + target.AbsoluteUri);
				}
			}
			catch (Exception)
			{
				// Any exception from launching the target is logged rather than propagated to the
				// control.
				fLog.General("Failed to open new window for: " + e.TargetURL.AbsoluteUri);
			}
		}

		/// <summary>
		/// Starts a drag at the current position. The grab-hand cursor is posted through the
		/// control's dispatcher, with the image resource passed as the argument.
		/// </summary>
		private void OnGrab(object sender, MouseEventArgs e)
		{
			if (PanMode)
			{
				e.Handled = true;
				Point curPos = e.GetPosition(fBrowser);
				fDragStarted = true;
				fDragStartPoint.X = curPos.X;
				fDragStartPoint.Y = curPos.Y;

				fBrowser.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action<ImageResource>)((param) =>
					{
						fBrowser.Cursor = param.GrabHandCursor;
					}), fImageResource);
			}
		}

		//
		// Implement this manually so that we can accommodate when a popup is being hosted in the
		// browser and the popup intercepts the mouse events.
		//
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (fDragStarted)
			{
				Point curPos = e.GetPosition(fBrowser);

				// Start minus current, so dragging the mouse 10 px right gives -10 and scrolls
				// left, making the content follow the hand. The cast truncates toward zero.
				int xDisplacement = (int)(fDragStartPoint.X - curPos.X);
				int yDisplacement = (int)(fDragStartPoint.Y - curPos.Y);

				ScrollView(xDisplacement, yDisplacement);

				// Resetting the reference point makes the next move scroll only by its own delta.
				fDragStartPoint.X = curPos.X;
				fDragStartPoint.Y = curPos.Y;

				e.Handled = true;
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			// Only consumes the release when a drag is active, so ordinary clicks still reach the
			// page.
			if (fDragStarted)
			{
				e.Handled = true;
				EndPan();
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			// Ends any drag when the mouse leaves, so scrolling does not resume on re-entry
			// without a new press. EndPan does nothing if no drag is active.
			EndPan();
		}

		//
		// This following event is implemented manually so that we can
		// accommodate the situation in which a popup window is actually taking
		// the mouse clicks.
		//
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			// Logs the control's TargetURL on every left press, whether or not pan mode is on.
			fLog.Any("OnSelectionStart Called. TargetURL: {0}", fBrowser.TargetURL.ToString());

			if (PanMode)
			{
				// In pan mode the press is consumed so the page does not also start a text
				// selection.
				e.Handled = true;
				this.OnGrab(sender, e);
			}
		}

		//
		// Handle the browser size change event and repackage it in a way we can give to our consumers
		//
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (SizeChanged!=null)
			{
				SizeChanged(this, e);
			}
		}

		//
		// ScrollView manually so that we can accommodate when a popup is being
		// hosted in the browser and the popup intercepts the mouse events.
		//
		private void ScrollView(int x, int y)
		{
			// Converts device-independent units to device pixels before scrolling. At a 1.5 scale,
			// a 10-unit move scrolls 15 pixels.
			PresentationSource source = PresentationSource.FromVisual(fBrowser);
			double m11 = 1;
			double m22 = 1;
			if (source != null && source.CompositionTarget!=null)
			{
				m11 = source.CompositionTarget.TransformToDevice.M11;
				m22 = source.CompositionTarget.TransformToDevice.M22;
			}

			x = (int)Math.Round(m11 * x);
			y = (int)Math.Round(m22 * y);

			// Goes through EvalScript, so on a dead view the scroll is logged, not run.
			EvalScript(string.Format("window.scrollBy({0}, {1})", x, y));
		}

		private void OnPrintComplete(object sender, PrintCompleteEventArgs e)
		{
			if (fBrowser.IsLive)
			{
				if (e.Files.Length == 1) // we hacked Awesomium to always print all the pages to a single file
				{
					// The handler is attached just before Start, and OnPrintJobEnd detaches it.
					fPrintJob.PrintJobEnd += this.OnPrintJobEnd;

					string pdfFilename = e.Files[0];

					var am = IoC.Get<WAssetManager>();

					string first = am.FirstName;
					string last = am.LastName;
					
					string name = string.Empty;

					// The name is the first name plus the last name. If the first name is empty,
					// the name stays empty even when a last name exists.
					if (!string.IsNullOrEmpty(first))
					{
						name = first;
						if (!string.IsNullOrEmpty(last))
						{
							name += " ";
							name += last;
						}
					}

					// The disclaimer template receives the name as argument 0 and the email
					// address as argument 1.
					string printDisclaimer = string.Format(Properties.Resources.PrintDisclaimerText, name, am.EmailAddress);

					fPrintJob.Start(pdfFilename, this.fBrowser.Title, printDisclaimer, string.Empty);
				}
				else
				{
					// Any file count other than one, or a dead view, abandons the job so Print can
					// run again.
					fPrintJob = null;
				}

			}
			else
			{
				fPrintJob = null;
			}
		}

		/// <summary>
		/// Unsubscribes before clearing, because fPrintJob is the object that holds the handler.
		/// </summary>
		private void OnPrintJobEnd(object sender, PrintJobEventArgs e)
		{
			this.fPrintJob.PrintJobEnd -= this.OnPrintJobEnd;
			fPrintJob = null;
		}

		private void OnPrintFailed(object sender, PrintOperationEventArgs e)
		{
			// Cleared at once so a retry is possible, then the error dialog is posted to the
			// application dispatcher.
			fPrintJob = null;

			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
				{
					var brand = IoC.Get<IBrand>();
					var msgVM = IoC.Get<MessageViewModel>();
					var imgs = IoC.Get<ImageResource>();

					msgVM.DisplayName = Properties.Resources.PrintErrorTitle;
					msgVM.Description = string.Format(Properties.Resources.PrintErrorMessage1, brand.BrandName);
					msgVM.Instruction = string.Empty;
					msgVM.AcceptText = Properties.Resources.OK;
					msgVM.CancelText = string.Empty;
					msgVM.Image = imgs.WarningImage;
					msgVM.ImageAltText = Properties.Resources.WarningIcon;

					IoC.Get<IWindowManager>().ShowDialog(msgVM);
				}));
		}

		/// <summary>
		/// Static and idempotent: it does nothing if WebCore is already running, because the core
		/// and its interceptor are shared by every WebControl.
		/// </summary>
		public static void InitializeCore()
		{
			if (!WebCore.IsRunning)
			{
				var ver = new StringBuilder();
				ver.Append("Mozilla/5.0");
				ver.Append(" (Windows NT ");
				try	{
					// Takes the first three characters of the OS info. If that throws, the agent
					// keeps "(Windows NT " with no version.
					ver.Append(SystemProfile.OperatingSystemInfo.Substring(0, 3));
				}
				catch (Exception)		// For misc VBox, like Citrix, where SystemProfile works
				{
				}

				if (WOSVersion.Is64Bit)
				{
					// WOW64 is added when WOSVersion reports a 64-bit system.
					ver.Append("; WOW64");
				}

				ver.Append(") ");
				ver.Append("AppleWebKit/535.19 (KHTML, like Gecko) Chrome/18.0.1003.1 Safari/535.19 Awesomium/1.7.2.2");
				var config = new WebConfig()
				{
					LogLevel = Awesomium.Core.LogLevel.None,
					UserAgent = ver.ToString()
				};

				// Awesomium allows us to set up an "inspector", which is an interface that the debugger can
				// use to query the web core to get debug info. This is useful for VS integration. This is 
				// only done if the prefs directive for awesomium debug is present in the bookshelf.config.
				var prefs = IoC.Get<WViewerPrefs>();
				// Debug mode binds remote debugging to the loopback address only and writes a
				// verbose log into the user data folder.
				if (prefs.BrowserDebug)
				{
					config.RemoteDebuggingHost = "127.0.0.1";
					config.RemoteDebuggingPort = 21337;
					config.LogPath = WOFileRef.UserDataFolder + @"\webkit.log";
					config.LogLevel = Awesomium.Core.LogLevel.Verbose;
				}

				// ResourceInterceptor allows us to intercept all requests made
				// by the Awesomium WebCore and cancel requests to external resources.
				// In Awesomium, this applies to all WebView instances since the resource
				// interceptor is a global resource.
				WebCore.Initialize(config, true);
				// Assigned after Initialize, once the core exists.
				WebCore.ResourceInterceptor = new AweResourceInterceptor(IoC.Get<ILogEx>(), IoC.Get<IEventAggregator>());
			}
		}

		public void NotifyPageRequest(PageRequestEventArgs ea)
		{
			// The timer starts before subscribers run, so a Navigate they trigger is already
			// covered by retries.
			fRequestTimer.Start();

			if (this.PageRequest!=null)
			{
				this.PageRequest(this, ea);
			}
		}

		#region Private helpers
		//=============================================================================================================
		// Private helpers
		//=============================================================================================================


		private void EndPan()
		{
			// Restores the open hand only when a drag was active.
			if (fDragStarted)
			{
				fDragStarted = false;
				fBrowser.Cursor = fImageResource.OpenHandCursor;
			}
		}


		/// <summary>
		/// Apply zoom to the browser. Allow zoom to be a value other than 100 for high dpi systems.
		/// </summary>
		private void SetZoom()
		{
			// Applies fZoom scaled by the horizontal DPI factor. Before the control is in a visual
			// tree there is no PresentationSource, so the factor stays 1.
			if (fBrowser != null)
			{
				PresentationSource source = PresentationSource.FromVisual(fBrowser);
				double dpiScaleFactor = 1;
				if (source != null && source.CompositionTarget!=null)
				{
					dpiScaleFactor = source.CompositionTarget.TransformToDevice.M11;
				}

				// Fixed-layout pages zoom through their own fixed_zoom script. At fZoom 100 on a
				// 1.25 display this calls fixed_zoom(1.25), formatted with the invariant culture
				// so the decimal separator is always a dot.
				if (fBrowser.Source != null && WEPUBBook.IsFixedLayoutURL(fBrowser.Source.ToString()))
				{
					// Fixed layout content: Get Awesomium zoom from js, call js directly
					this.EvalScript("fixed_zoom(" + (fZoom * dpiScaleFactor / 100.0).ToString(CultureInfo.InvariantCulture) + ");");
				}
				else
				{
					// Other content uses control zoom. The same example sets Zoom to (int)125.0 =
					// 125.
					fBrowser.Zoom = (int)(fZoom * dpiScaleFactor);
				}
			}
		}


		private void ShowAccessibilityWarning()
		{
			// Shows at most once per process and only while the preference, which defaults to
			// true, has not been turned off.
			if (!AccessibilityWarningDisplayed && fPrefs.GetBooleanValue("WarnAweAccessibility", true))
			{
				AccessibilityWarningDisplayed = true;

				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
					{
						var brand = IoC.Get<IBrand>();
						var imgs = IoC.Get<ImageResource>();
						var msgVM = IoC.Get<MessageViewModel>();

						msgVM.DisplayName = Properties.Resources.AweAccessibilityWarningTitle;
						msgVM.Instruction = Properties.Resources.AweAccessibilityWarningLine1;
						msgVM.Description = string.Format(Properties.Resources.AweAccessibilityWarningLine2, brand.BrandName);
						msgVM.AcceptText = Properties.Resources.AweGetIELabel;
						msgVM.CancelText = Properties.Resources.Cancel;
						msgVM.Image = imgs.WarningImage;
						msgVM.ImageAltText = Properties.Resources.WarningIcon;
						msgVM.CheckboxText = Properties.Resources.DoNotAsk;

						bool? dlgResult = IoC.Get<IWindowManager>().ShowDialog(msgVM);
						
						// Accepting publishes an ActivateLinkEvent for the resource URL.
						if (dlgResult == true)
						{
							// re-direct user to get access to Internet Explorer
							fEventAggregator.Publish(new ActivateLinkEvent(Properties.Resources.AweGetIEUrl));
						}

						// The checkbox is read even when the dialog was cancelled, so "do not ask"
						// is persisted either way.
						dlgResult = msgVM.CheckboxValue;
						if (dlgResult == true)
						{
							// turn off future warnings
							fPrefs.SetValue("WarnAweAccessibility", false);
						}

					}));
			}
		}
		#endregion
	}
}
