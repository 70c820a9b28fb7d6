/*
 * Wraps a WPF WebBrowser control, which runs on the Internet Explorer engine, behind IBrowser.
 * Navigation, history and script calls are forwarded to the control. Zoom, print and copy go
 * through an IWebBrowser2 that is fetched from the document once it exists and then cached.
 * Panning and arrow-key scrolling turn mouse and key input into document scrollBy calls scaled for
 * DPI. A single static keyboard hook, shared by every instance, turns print, new-window, refresh
 * and zoom keys into events, but only for the instance whose window is active and whose browser
 * has focus. The static constructor reads the IE version from the registry, writes this process's
 * per-user browser-emulation value, and registers the protocol handler, which is unregistered when
 * the dispatcher shuts down.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Microsoft.Win32;
using mshtml;
using Bookshelf.Shell.Properties;
using System.Windows.Input;
using System.Windows.Controls;
using Caliburn.Micro;
using System.Windows;
using MouseEventArgs = Bookshelf.Shell.Browser.ScriptMouseEventArgs;

namespace Bookshelf.Shell.Browser
{
    public partial class IEWebBrowser : IBrowser, IDisposable
    {
        #region Fields
        /// <summary>
        /// The blank page loaded at construction; the Source getter returns it when the control has
        /// no source, and OnDocumentStateChange never reports it as ready.
        /// </summary>
        private const string InitializationURL = "about:blank";
        private readonly WebBrowser fBrowser;
        private readonly ILogEx fLog;
        private readonly ImageResource fImageResource;
        /// <summary>
        /// Filled lazily and cached by the WebBrowser2 property; it stays null until a document
        /// that can supply it has loaded.
        /// </summary>
        private IWebBrowser2 fIWebBrowser2;
        /// <summary>
        /// Zoom in percent, kept between cMinZoom and cMaxZoom by the Zoom setter.
        /// </summary>
        private int fZoom;
        private EPUBScriptHelper fScriptHelper;

        private SHDocVw.DWebBrowserEvents_Event fBrowserEvents;
        private SHDocVw.DWebBrowserEvents2_Event fBrowserEvents2;

        /// <summary>
        /// Scroll distance per wheel line, before DPI scaling; it is multiplied by the system
        /// wheel-lines setting.
        /// </summary>
        private const int cScrollLineHeight = 16;

        private const int cDefaultZoom = 100;
        private const int cMinZoom = 40;
        private const int cMaxZoom = 300;
        /// <summary>
        /// Step used by ZoomIn, ZoomOut and the Ctrl+wheel handler; with a range of 40 to 300 there
        /// are thirteen steps from the minimum to the maximum.
        /// </summary>
        private const int cZoomIncrement = 20;
        /// <summary>
        /// Scroll distance for one arrow-key press, before DPI scaling.
        /// </summary>
        private const int PageDownDistance = 45;

        private const string cPrintTemplateURL = "http:\\\\e.pub\\Package.zip\\PrintTemplate.html";
        private const string cCursorPathOpenHand = "http://e.pub/package.zip/OpenHand.cur";
        private const string cCursorPathGrabHand = "http://e.pub/package.zip/GrabHand.cur";

        private const string cProp_UseWebkit = "UseWebkit";
        private const string cYes = "yes";
        private const string cNo = "NO";

        private const string cIEVersionKeyLocalMachine = "SOFTWARE\\Microsoft\\Internet Explorer";
        private const string cIESvcVersionKeyName = "svcVersion";
        private const string cIESvcUpdateVersionKeyName = "svcUpdateVersion";
        private const string cIEFeaturesBrowserEmulationKeyCurUser = "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        private const string cIEFeaturesBrowserEmulationKeyLocalMachine = "SOFTWARE\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        private const string cIEFeaturesBrowserEmulationKeyCurUser64 = "Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        private const string cIEFeaturesBrowserEmulationKeyLocalMachine64 = "SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION";
        private const string cBookshelfProcess = "Bookshelf.exe";
        /// <summary>
        /// Emulation values compared against and written to the FEATURE_BROWSER_EMULATION key under
        /// the process name cBookshelfProcess.
        /// </summary>
        private const int cIE10KeyValue = 10000;
        private const int cIE11KeyValue = 11000;

        /// <summary>
        /// Guards PageReady so it is raised once per load; Refresh clears it so the reloaded page
        /// is reported again.
        /// </summary>
        private bool fIsDocumentComplete;

        private bool fPanMode;
        /// <summary>
        /// Last mouse position seen during a pan drag; it is updated on each move so that every
        /// scroll is the difference from the previous move only.
        /// </summary>
        private Point fDragStartPoint = new Point(0, 0);
        private string fTargetUrl;
        /// <summary>
        /// True while the left button is held in pan mode; OnMouseMove scrolls only while it is
        /// set, and EndPan clears it.
        /// </summary>
        private bool fDragStarted;
        #endregion

        #region Constructor
        public IEWebBrowser(WebBrowser browser, ILogEx log, ImageResource imageResource)
        {
            fBrowser = browser;
            fLog = log;
            fImageResource = imageResource;
            fScriptHelper = new EPUBScriptHelper();
            // The script helper is the window.external object for page scripts; cursor changes and
            // the script bridges added later go through it.
            fBrowser.ObjectForScripting = fScriptHelper;
            fBrowser.Navigating += OnPageRequest;
            fBrowser.Navigated += OnPageLoading;
            fBrowser.SizeChanged += OnSizeChanged;
            fZoom = cDefaultZoom;

            // Loads the blank page at once so that a document exists before the first real
            // navigation.
            fBrowser.Navigate(InitializationURL);

            fBrowser.KeyDown += OnBrowserKeyDown;
            // The hook is static and shared, so each instance adds its own handler; KbHookKeyDown
            // then drops keys that belong to other windows or to other focused elements.
            KbHook.KeyDown += KbHookKeyDown;

            var viewerpref = IoC.Get<WViewerPrefs>();

            Silent = viewerpref.SilentBrowser;
        }

        /// <summary>
        /// Runs once per process, before any instance exists; the version check must come first
        /// because HasIE10OrNewer decides whether the protocol handler is registered.
        /// </summary>
        static IEWebBrowser()
        {
            InitInternetExplorerVersion();

            if (HasIE10OrNewer)
            {
                WEPUBHttpAPP.Register();

                // Uses the dispatcher of the thread that first touches the type, so the handler
                // unregistration is tied to that thread's shutdown.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.ShutdownStarted += OnShutdownStarted;
            }

            KbHook = new KeyboardHook();
            KbHook.SetHook();
        }

        /// <summary>
        /// Undoes the static registrations when the dispatcher shuts down; it is hooked up only in
        /// the IE10-or-newer branch of the static constructor.
        /// </summary>
        static void OnShutdownStarted(object sender, EventArgs e)
        {
            WEPUBHttpAPP.Unregister();

            KbHook.Unhook();
        }

        #endregion

        #region Static Properties
        public static Version IEVersion { get; private set; }

        public static string UpdateVersion { get; private set; }

        public static bool HasIE10OrNewer { get; private set; }

        public static bool IsDefaultBrowser { get; private set; }
        
        private static KeyboardHook KbHook { get; set; }

        /// <summary>
        /// True only when InitInternetExplorerVersion chose IE as default and the viewer preference
        /// UseWebkit, read with "NO" as the fallback, is not "yes" in any letter case.
        /// </summary>
        public static bool IsSelectedBrowser
        {
            get
            {
                // The default option doesn't have the UseWebkit key in the config,
                // and the webkit option would have set UseWebkit == YES
                return IsDefaultBrowser && !IoC.Get<WViewerPrefs>().GetStringValue(cProp_UseWebkit, cNo).ToLower().Equals(cYes);
            }
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Builds the print-header disclaimer from the asset manager's user data. The name is
        /// joined with a space only when both parts are present: first "X" and last "Y" give "X Y",
        /// last only gives "Y", first only gives "X". The formatted text is HTML-encoded before it
        /// is passed on.
        /// </summary>
        public static void SetPrintHeaderDisclaimer()
        {
            var assetManager = IoC.Get<WAssetManager>();
            var fullName = assetManager.FirstName;
            var lastName = assetManager.LastName;
            if (!String.IsNullOrWhiteSpace(lastName))
            {
                if (!String.IsNullOrWhiteSpace(fullName))
                {
                    fullName += " ";
                }
                fullName += lastName;
            }
            WEPUBHttpAPP.SetPrintHeader(WebUtility.HtmlEncode(String.Format(Resources.PrintDisclaimerText, fullName, assetManager.EmailAddress)));
        }
        #endregion

        #region Properties
        public bool Silent { get; set; }
        #endregion

        #region IBrowser Events
        
        public event EventHandler<PageRequestEventArgs> PageRequest;
        public event EventHandler<EventArgs> PageLoading;
        public event EventHandler<EventArgs> PageReady;
        public event EventHandler<ContextMenuEventArgs> ContextMenu;
        public event EventHandler<EventArgs> PrintRequest;
        public event EventHandler<KeyboardHookEventArgs> AcceleratorRequest;
        public event EventHandler<EventArgs> ZoomChanged;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;
        #endregion

        #region IBrowser Properties
        public System.Windows.Controls.WebBrowser Control
        {
            get { return fBrowser; }
        }

        public FrameworkElement ControlElement
        {
            get { return fBrowser; }
        }

        /// <summary>
        /// Switching pan mode on shows the open-hand cursor at once; switching it off restores the
        /// automatic cursor. Setting the current value again does nothing.
        /// </summary>
        public bool PanMode
        {
            get { return fPanMode; }
            set
            {
                if (value == fPanMode)
                {
                    return;
                }
                fPanMode = value;

                if (fPanMode)
                {
                    SetCursor(CursorType.OpenHand);
                }
                else
                {
                    SetCursor(CursorType.Auto);
                }
            }
        }

        /// <summary>
        /// Out-of-range values are clamped, not rejected: 350 becomes 300 and 30 becomes 40. The
        /// engine zoom is applied only when the IWebBrowser2 is already cached; otherwise
        /// OnDocumentStateChange applies fZoom when the page completes. ZoomChanged is raised for
        /// every real change, even before the engine has been updated.
        /// </summary>
        public int Zoom
        {
            get
            {
                return fZoom;
            }
            set
            {
                if (value == fZoom)
                {
                    return;
                }
                if (value < cMinZoom)
                {
                    fZoom = cMinZoom;
                }
                else if (value > cMaxZoom)
                {
                    fZoom = cMaxZoom;
                }
                else
                {
                    fZoom = value;
                }

                // Checks the field rather than the WebBrowser2 property so that no interface
                // lookup is attempted before a document has loaded.
                if (fIWebBrowser2 != null)
                {
                    SetZoom();
                }
                if (ZoomChanged != null)
                {
                    ZoomChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True while one more full step fits: at 280, ZoomIn reaches 300. At 290 this is false,
        /// although ZoomIn would still clamp to 300.
        /// </summary>
        public bool CanZoomIn
        {
            get { return fZoom <= (cMaxZoom - cZoomIncrement); }
        }

        public void ZoomIn()
        {
            Zoom = fZoom + cZoomIncrement;
        }

        public bool CanZoomOut
        {
            // True while fZoom is at least 60, so one full step down stays at or above 40.
            get { return fZoom >= (cMinZoom + cZoomIncrement); }
        }

        public void ZoomOut()
        {
            Zoom = fZoom - cZoomIncrement;
        }

        public bool CanGoBack
        {
            get { return fBrowser.CanGoBack; }
        }

        public void GoBack()
        {
            fBrowser.GoBack();
        }

        public bool CanGoForward
        {
            get { return fBrowser.CanGoForward; }
        }

        public void GoForward()
        {
            fBrowser.GoForward();
        }

        /// <summary>
        /// Returns an empty string, never null, when there is no document or its title is empty.
        /// </summary>
        public string DocumentTitle
        {
            get
            {
                var document = (IHTMLDocument2)fBrowser.Document;
                if (document != null && !String.IsNullOrEmpty(document.title))
                {
                    return document.title;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Prefers fTargetUrl when it is set; otherwise falls back to the control's current source,
        /// or an empty string when there is none.
        /// </summary>
        public string TargetUrl
        {
            get
            {
                if (String.IsNullOrEmpty(fTargetUrl))
                {
                    if (fBrowser.Source != null)
                    {
                        return fBrowser.Source.AbsoluteUri;
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                else
                {
                    return fTargetUrl;
                }
            }
        }

        public Uri Source
        {
            get
            {
                // Never null: before any navigation it returns the blank initialization URI.
                return fBrowser.Source ?? new Uri(InitializationURL);
            }
        }

#pragma warning disable 67
        public bool IsAwesomium
        {
            get { return false; }
        }

#pragma warning restore 67
        #endregion

        #region IBrowser Methods

        public void Print()
        {
            try
            {
               // The print template URL is passed as the command's input argument so that IE uses
               // it as the header and footer template.
               object headerfooter = cPrintTemplateURL;
               if (WebBrowser2 != null)
               {
                object nullObject = IntPtr.Zero;
                // Opens the print dialog; any COM failure is logged, not thrown.
                WebBrowser2.ExecWB(OLECMDID.OLECMDID_PRINT, OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, ref headerfooter, ref nullObject);
               }
            }
            catch (Exception e)
            {
                fLog.Error("Error in Print(): " + e.Message);
            }
        }

        public void Refresh()
        {
            // Reloads only a page that has finished loading; clearing the flag first lets
            // OnDocumentStateChange raise PageReady again for the reloaded page.
            if (fBrowser.IsInitialized && fBrowser.Source != null && fIsDocumentComplete)
            {
                fIsDocumentComplete = false;
                fBrowser.Refresh(true);
            }
        }

        public void Stop()
        {
            if (WebBrowser2 != null)
            {
                WebBrowser2.Stop();
            }
        }

        public void Focus()
        {
            fBrowser.Focus();
        }

        public void Navigate(string source)
        {
            fBrowser.Navigate(source);
        }

        public void EvalScript(string script)
        {
            // Runs the script through the page's global eval in the top-level document.
            fBrowser.InvokeScript("eval", script);
        }

        /// <summary>
        /// Evals a script, in the given frame when a frame identifier is passed.
        /// </summary>
        /// <param name="script">JavaScript to eval</param>
        /// <param name="inFrameXPath">The frame identifier name</param>
        public void EvalScript(string script, string inFrameXPath)
        {
            // An empty or null frame name means the top-level document; anything else goes through
            // EvalFrameScript.
            if (string.IsNullOrEmpty(inFrameXPath))
            {
                EvalScript(script);
            }
            else
            {
                EvalFrameScript(script, inFrameXPath);
            }
        }

        public bool EvalScriptWithBoolResult(string script)
        {
            // Convert.ToBoolean on a null script result gives false.
            return Convert.ToBoolean(fBrowser.InvokeScript("eval", script));
        }

        public bool EvalScriptWithBoolResult(string script, string inFrameXPath)
        {
            if (string.IsNullOrEmpty(inFrameXPath))
            {
                return EvalScriptWithBoolResult(script);
            }
            else
            {
                // EvalFrameScript returns null when the call fails, so a failed call reads as
                // false here.
                var result = false;
                var resultVariant = EvalFrameScript(script, inFrameXPath);
                if (resultVariant != null)
                {
                    result = Convert.ToBoolean(resultVariant);
                }
                return result;
            }
        }

        public string EvalScriptWithStringResult(string script)
        {
            // Convert.ToString on a null script result gives an empty string.
            return Convert.ToString(fBrowser.InvokeScript("eval", script));
        }

        public string EvalScriptWithStringResult(string script, string inFrameXPath)
        {
            if (string.IsNullOrEmpty(inFrameXPath))
            {
                return EvalScriptWithStringResult(script);
            }
            else
            {
                // A failed frame call yields null, which becomes an empty string here.
                string result = string.Empty;
                var resultVariant = EvalFrameScript(script, inFrameXPath);
                if (resultVariant != null)
                {
                    result = Convert.ToString(resultVariant);
                }
                return result;
            }
        }
        #endregion

        #region Events
        #region OnDocumentStateChange
        /// <summary>
        /// Raises PageReady once per load: only after the document is complete, is not the blank
        /// initialization page, and passes IsDocumentReady. The stored zoom is applied first so the
        /// page is scaled before listeners react.
        /// </summary>
        private void OnDocumentStateChange(IHTMLEventObj pEvtObj)
        {
            var document = fBrowser.Document as IHTMLDocument2;
            if (!fIsDocumentComplete && document.readyState == "complete" && document.url != InitializationURL && IsDocumentReady())
            {
                if (WebBrowser2 != null)
                {
                    SetZoom();
                }

                fIsDocumentComplete = true;
                PageReady(this, EventArgs.Empty);
            }
        }
        #endregion

        #region ShowDocumentContextMenu
        /// <summary>
        /// Forwards the document's context-menu request to ContextMenu listeners without changing
        /// the arguments.
        /// </summary>
        public void ShowDocumentContextMenu(object sender, ContextMenuEventArgs ea)
        {
            if (ContextMenu != null)
            {
                ContextMenu(this, ea);
            }
        }
        #endregion

        #region Pan Events
        /// <summary>
        /// A left-button press (button 1) in pan mode starts a drag: the event is consumed so the
        /// page does not act on it, the position is recorded, and the cursor changes to the
        /// grabbing hand.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (PanMode && e.Button == 1)
            {
                e.Handled = true;
                fDragStarted = true;
                fDragStartPoint.X = e.X;
                fDragStartPoint.Y = e.Y;
                SetCursor(CursorType.GrabHand);
            }
        }

        /// <summary>
        /// In pan mode, moving with the left button held also starts a drag, so a press that began
        /// elsewhere still pans. The scroll is the start point minus the current point, so content
        /// follows the hand: moving the mouse 10 down gives yOffset -10 and scrolls the view up by
        /// 10.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (PanMode)
            {
                if (e.Button == 1)
                {
                    fDragStarted = true;
                    SetCursor(CursorType.GrabHand);
                }
                else
                {
                    SetCursor(CursorType.OpenHand);
                }
            }
            
            if (fDragStarted)
            {
                e.Handled = true;
                int xOffset = (int)(fDragStartPoint.X - e.X);
                int yOffset = (int)(fDragStartPoint.Y - e.Y);
                ScrollView(xOffset, yOffset);
                // Resetting the start point makes each move scroll only by the distance since the
                // previous event.
                fDragStartPoint.X = e.X;
                fDragStartPoint.Y = e.Y;
            }
        }

        /// <summary>
        /// Ends the drag only on a left-button release during a drag, and consumes that release.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (fDragStarted && e.Button == 1)
            {
                e.Handled = true;
                EndPan();
            }
        }

        /// <summary>
        /// Leaving the browser ends any drag so that a button released outside does not leave
        /// panning stuck on.
        /// </summary>
        public void OnMouseLeave(object sender, EventArgs e)
        {
            EndPan();
        }
        #endregion

        #region OnSelectionStart
        /// <summary>
        /// Text selection may start only when pan mode is off, so dragging to pan does not select
        /// text.
        /// </summary>
        public bool OnSelectionStart()
        {
            return !PanMode;
        }
        #endregion

        #region OnLinkClicked
        /// <summary>
        /// Null or empty links are ignored; any other href is loaded in this same browser.
        /// </summary>
        public void OnLinkClicked(object sender, string inHREF)
        {
            if (!string.IsNullOrEmpty(inHREF))
            {
                Navigate(inHREF);
            }
        }
        #endregion

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SizeChanged != null)
                SizeChanged(this, e);
        }

        #region KbHookKeyDown
        /// <summary>
        /// Runs for every key the shared global hook sees, so it first drops keys for inactive
        /// windows and keys sent while another element has keyboard focus. A null focused element
        /// still passes.
        /// </summary>
        private void KbHookKeyDown(object sender, KeyboardHookEventArgs e)
        {
            Window window = Window.GetWindow(fBrowser);
            if (window == null || !window.IsActive)
            {
                return;
            }

            if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.Equals(fBrowser))
            {
                return;
            }

            if (e.Key == Key.P && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Ctrl+P is posted to the dispatcher so the hook callback returns before
                // PrintRequest handlers run; the key is marked handled at once.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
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
                // Ctrl+N is posted the same way and is reported as an accelerator, with the hook's
                // key arguments passed on.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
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

            // F5 is reported directly through Execute.OnUIThread, without the extra dispatcher
            // post.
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

            // Ctrl+minus and Ctrl+plus check the physical Ctrl keys and are passed on as
            // accelerators; without Ctrl these keys are not consumed.
            if (e.Key == Key.OemMinus || e.Key == Key.OemPlus)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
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
            }
        }
        #endregion

        #region OnMouseWheel
        /// <summary>
        /// Wheel events without IHTMLEventObj4 are ignored because that interface carries
        /// wheelDelta. A positive delta means zoom in, or scroll up. With Ctrl held, each event
        /// changes zoom by one 20-point step whatever the delta size; otherwise it scrolls 16 times
        /// the system wheel-lines setting, for example 48 for three lines, before DPI scaling.
        /// </summary>
        public void HandleDocumentMouseWheel(object sender, IHTMLEventObj pEvtObj)
        {
            var ie4 = pEvtObj as IHTMLEventObj4;
            if (ie4 == null)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (ie4.wheelDelta > 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }
            }
            else
            {
                if (ie4.wheelDelta > 0)
                {
                    ScrollView(0, -(cScrollLineHeight * SystemParameters.WheelScrollLines));
                }
                else
                {
                    ScrollView(0, cScrollLineHeight * SystemParameters.WheelScrollLines);
                }
            }
        }
        #endregion

        #region WbEvents2NewWindow2
        /// <summary>
        /// Cancels every new-window request not already cancelled and logs it, so pages cannot open
        /// their own IE windows.
        /// </summary>
        private void WbEvents2NewWindow2(ref object ppDisp, ref bool cancel)
        {
            if (cancel)
            {
                return;
            }
            fLog.General("Canceled open in new window", new object[0]);
            cancel = true;
        }
        #endregion

        #region WbEventsNewWindow
        /// <summary>
        /// Opens only absolute http, https or mailto URLs, passing them to Process.Start so the
        /// shell's default handler takes them; any other scheme, a malformed URL or a start failure
        /// is only logged.
        /// </summary>
        private void WbEventsNewWindow(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool processed)
        {
            try
            {
                Uri target;
                if (!Uri.TryCreate(url, UriKind.Absolute, out target) ||
                    (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps && target.Scheme != Uri.UriSchemeMailto))
                {
                    fLog.General("Failed to open new window for: " + url);
                    return;
                }
                System.Diagnostics.Process.Start(target.AbsoluteUri);
            }
            catch (Exception)
            {
                fLog.General("Failed to open new window for: " + url);
            }
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Does nothing unless a drag is active; otherwise ends the drag and shows the open hand
        /// again, since pan mode is still on.
        /// </summary>
        private void EndPan()
        {
            if (fDragStarted)
            {
                fDragStarted = false;
                SetCursor(CursorType.OpenHand);
            }
        }

        /// <summary>
        /// Arrow keys scroll the document by a fixed 45 units per press, before DPI scaling,
        /// instead of using the control's own scrolling. With Alt held the key is still consumed
        /// but does not scroll.
        /// </summary>
        private void OnBrowserKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                //attempt to fix alt-down combination, which is send as a down by itself.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    ScrollView(0, PageDownDistance);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                //attempt to fix alt-up combination, which is send as an up by itself.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    ScrollView(0, -PageDownDistance);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                //attempt to fix alt-left combination, which is send as a left by itself.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    ScrollView(-PageDownDistance, 0);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                //attempt to fix alt-right combination, which is send as a right by itself.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    ScrollView(PageDownDistance, 0);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scales the offset from device-independent units to device pixels before calling scrollBy
        /// on the document's window. At 125% scaling a 45-unit step gives 56.25, rounded to 56.
        /// Without a presentation source the scale stays 1. Without an HTML document or window it
        /// does nothing, and script errors are logged.
        /// </summary>
        private void ScrollView(int x, int y)
        {
            HTMLDocument document = fBrowser.Document as HTMLDocument;
            if (document == null)
            {
                return;
            }

            // Need to take DPI scaling into account, because the doc coords match pixel coords,
            // ignoring the DPI scaling.
            PresentationSource source = PresentationSource.FromVisual(fBrowser);
            double pDpiScaleX = 1.0, pDpiScaleY = 1.0;

            if (source != null && source.CompositionTarget != null)
            {
                pDpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                pDpiScaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            x = (int)Math.Round((pDpiScaleX * x));
            y = (int)Math.Round((pDpiScaleY * y));

            try
            {
                var docWindow = document.parentWindow as HTMLWindow2;
                if (docWindow == null)
                {
                    return;
                }
                docWindow.scrollBy(x, y);
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        #region WebBrowser2
        /// <summary>
        /// Lazily asks the current document's COM service provider for the IWebBrowser2 service and
        /// caches it. Until a document exists it returns null, and callers skip their command.
        /// Lookup failures are logged and also leave it null.
        /// </summary>
        private IWebBrowser2 WebBrowser2
        {
            get
            {
                try
                {
                    if (fIWebBrowser2 == null)
                    {
                        var iid_iwebbroswerapp = IEInterop.IID_WebBrowserApp;
                        var iid_iwebbrowser2 = typeof(IWebBrowser2).GUID;
                        IServiceProvider serviceProvider = (IServiceProvider)fBrowser.Document;
                        if (serviceProvider != null)
                        {
                            fIWebBrowser2 = (IWebBrowser2)serviceProvider.QueryService(ref iid_iwebbroswerapp, ref iid_iwebbrowser2);
                        }
                    }
                }
                catch (Exception e)
                {
                    fLog.Error("Error fetching IWebBrowser2: " + e.Message);
                }
                return fIWebBrowser2;
            }
        }
        #endregion

        #region EvalFrameScript
        /// <summary>
        /// Evals a script with a frame identifier
        /// </summary>
        /// <param name="inScript">The script to eval</param>
        /// <param name="inFrameId">The frame identifier name</param>
        private object EvalFrameScript(string inScript, string inFrameId)
        {
            object result = null;

            HTMLDocument currentDocument = fBrowser.Document as HTMLDocument;
            IHTMLDocument targetDocument = currentDocument as IHTMLDocument;
            if(currentDocument != null)
            {
                for (int i = 0; i < currentDocument.frames.length; i++)
                {
                    object frameIndex = i;
                    var frameWindow = (IHTMLWindow4)currentDocument.frames.item(ref frameIndex);
                    if (frameWindow.frameElement.name == inFrameId)
                    {
                        targetDocument = (frameWindow as IHTMLWindow2).document;
                        break;
                    }
                }
            }

            var script = targetDocument.Script;
            try
            {
                result = script.GetType().InvokeMember("CallJS", BindingFlags.InvokeMethod, null, script, new object[] { inScript });
            }
            catch (Exception e)
            {
                fLog.Warn("Exception Invoking Script \"{0}\" on frame \"{1}\": {2}", inScript, inFrameId, e.Message);
            }
            return result;
        }
        #endregion

        #region SetZoom
        /// <summary>
        /// Sends the zoom to the engine as an optical zoom, multiplied by the horizontal DPI scale
        /// and truncated. At 150% scaling a zoom of 100 is sent as 150. The command does not prompt
        /// the user, and failures are logged.
        /// </summary>
        private void SetZoom()
        {
            try
            {
                if (WebBrowser2 != null)
                {
                    // Need to take DPI scaling into account, because the doc coords match pixel coords,
                    // ignoring the DPI scaling.
                    PresentationSource source = PresentationSource.FromVisual(fBrowser);
                    double pDpiScaleX = 1.0;

                    if (source != null && source.CompositionTarget != null)
                    {
                        pDpiScaleX = source.CompositionTarget.TransformToDevice.M11;
                    }

                    int adjustedCurrentZoom = (int)(fZoom * pDpiScaleX);
                    object currentZoom = adjustedCurrentZoom;
                    object nullObject = IntPtr.Zero;
                    WebBrowser2.ExecWB(OLECMDID.OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref currentZoom, ref nullObject);
                }
            }
            catch (Exception e)
            {
                fLog.Error("Error in SetZoom(): " + e.Message);
            }
        }
        #endregion

        #region AddScriptBridge
        /// <summary>
        /// Page mouse events from the bridge feed the pan handlers; the bridge is then registered
        /// with the script helper under the identifier.
        /// </summary>
        public void AddScriptBridge(string identifier, IEScriptBridge bridge)
        {
            bridge.MouseDown += OnMouseDown;
            bridge.MouseMove += OnMouseMove;
            bridge.MouseUp += OnMouseUp;

            fScriptHelper.AddBridge(identifier, bridge);
        }
        #endregion

        #region Copy
        /// <summary>
        /// Copies the current selection with the engine's default copy command; it does nothing
        /// before a document has loaded, and failures are logged.
        /// </summary>
        public void Copy()
        {
            try
            {
                if (WebBrowser2 != null)
                {
                    object nullIn = IntPtr.Zero;
                    object nullOut = IntPtr.Zero;
                    WebBrowser2.ExecWB(OLECMDID.OLECMDID_COPY, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref nullIn, ref nullOut);
                }
            }
            catch (Exception e)
            {
                fLog.Error("Error in Copy(): " + e.Message);
            }
        }
        #endregion

        #region CreateResponseFromError
        /// <summary>
        /// Builds a UTF-8 text body from the exception's message and stack trace. Only one level of
        /// inner exception is added; deeper ones are left out.
        /// </summary>
        public static byte[] CreateResponseFromError(Exception ex)
        {
            var resultText = new StringBuilder();
            resultText.Append("Failed to load epub data.\n");
            resultText.Append(ex.Message);
            resultText.Append("\n");
            resultText.Append(ex.StackTrace);

            if (ex.InnerException != null)
            {
                resultText.Append("\n\n");
                resultText.Append("Inner Exception.\n");
                resultText.Append(ex.InnerException.Message);
                resultText.Append("\n");
                resultText.Append(ex.InnerException.StackTrace);
            }

            var encoding = new UTF8Encoding();

            return encoding.GetBytes(resultText.ToString());
        }
        #endregion

        #region InitInternetExplorerVersion
        /// <summary>
        /// Reads the installed IE version, sets the browser emulation mode
        /// and initializes the IE 10 support flag
        /// </summary>
        static void InitInternetExplorerVersion()
        {
            HasIE10OrNewer = false;

            try
            {
                //Must check registry instead of version in mshtml.dll because IE 10 keeps mshtml.dll at IE 8 version
                RegistryKey ieVersionKey = Registry.LocalMachine.OpenSubKey(cIEVersionKeyLocalMachine);
                if (ieVersionKey != null)
                {
                    string versionString = (string)ieVersionKey.GetValue(cIESvcVersionKeyName, string.Empty);
                    UpdateVersion = (string)ieVersionKey.GetValue(cIESvcUpdateVersionKeyName, string.Empty);
                    ieVersionKey.Close();
                    if (string.IsNullOrWhiteSpace(versionString))
                    {
                        IoC.Get<ILogEx>().Error("Unable to find IE registry version value");
                        return;
                    }

                    // Throws for a version string System.Version cannot parse; the outer catch
                    // logs it and the method ends without setting IsDefaultBrowser.
                    IEVersion = new System.Version(versionString);
                    if (IEVersion.Major < 10)
                    {
                        return;
                    }
                }
                else
                {
                    IoC.Get<ILogEx>().Error("Unable to find IE registry key");
                    return;
                }

                string keyStringCurUser = cIEFeaturesBrowserEmulationKeyCurUser;
                string keyStringLocalMachine = cIEFeaturesBrowserEmulationKeyLocalMachine;
                // On a 64-bit OS both emulation keys are switched to their Wow6432Node paths.
                if (Environment.Is64BitOperatingSystem)
                {
                    keyStringCurUser = cIEFeaturesBrowserEmulationKeyCurUser64;
                    keyStringLocalMachine = cIEFeaturesBrowserEmulationKeyLocalMachine64;
                }

                int ieEmulatedVersion = -1;

                RegistryKey ieFeaturesKey = Registry.CurrentUser.OpenSubKey(keyStringCurUser);
                if (ieFeaturesKey != null)
                {
                    // An existing per-user value of at least 10000 already counts as IE10-or-newer
                    // support.
                    ieEmulatedVersion = (int)ieFeaturesKey.GetValue(cBookshelfProcess, -1);
                    if (ieEmulatedVersion >= cIE10KeyValue)
                    {
                        HasIE10OrNewer = true;
                    }
                    ieFeaturesKey.Close();
                }

                try
                {
                    // Picks 11000 on IE 11 or later and 10000 on IE 10. For example, a stored
                    // 10000 on IE 11 is rewritten as 11000, while a stored 11000 on IE 11 is left
                    // alone.
                    int finalVersionToUse = cIE10KeyValue;
                    if (IEVersion.Major >= 11)
                    {
                        finalVersionToUse = cIE11KeyValue;
                    }

                    if (ieEmulatedVersion != finalVersionToUse)
                    {
                        // Reopens the key writable, creating it when absent; a successful write
                        // also sets HasIE10OrNewer.
                        ieFeaturesKey = Registry.CurrentUser.OpenSubKey(keyStringCurUser, true);

                        if (ieFeaturesKey == null)
                        {
                            ieFeaturesKey = Registry.CurrentUser.CreateSubKey(keyStringCurUser, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        }

                        if (ieFeaturesKey != null)
                        {
                            ieFeaturesKey.SetValue(cBookshelfProcess, finalVersionToUse, RegistryValueKind.DWord);
                            ieFeaturesKey.Close();
                            HasIE10OrNewer = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    IoC.Get<ILogEx>().Error("Error setting current user key for IE10+: " + e.Message);
                }

                // Only when the per-user key gave no support is the machine-wide value read. It is
                // never written.
                if (!HasIE10OrNewer)
                {
                    RegistryKey ieFeaturesKeyLocalMachine = Registry.LocalMachine.OpenSubKey(keyStringLocalMachine);
                    if (ieFeaturesKeyLocalMachine != null)
                    {
                        ieEmulatedVersion = (int)ieFeaturesKeyLocalMachine.GetValue(cBookshelfProcess, -1);
                        if (ieEmulatedVersion >= cIE10KeyValue)
                        {
                            HasIE10OrNewer = true;
                        }
                        ieFeaturesKeyLocalMachine.Close();
                    }
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogEx>().Error("Error checking ie version: " + e.Message);
            }

            try
            {
                // IE is the default browser when IE10-or-newer support was found, unless the app
                // settings contain UseWebkit equal to "yes" in any letter case.
                IsDefaultBrowser = HasIE10OrNewer;
                System.Collections.Specialized.NameValueCollection appSettings = null;
                appSettings = System.Configuration.ConfigurationManager.AppSettings;
                string useWebkit = null;

                if (appSettings.Count > 0)
                {
                    useWebkit = appSettings[cProp_UseWebkit];
                }

                if (useWebkit != null && useWebkit.ToLower().Equals(cYes))
                {
                    IsDefaultBrowser = false;
                }
            }
            catch (ConfigurationErrorsException e)
            {
                IoC.Get<ILogEx>().Error(e);
            }
        }
        #endregion

        #region SetCursor
        /// <summary>
        /// The two hand cursors are loaded through the script helper as custom cursor files; None
        /// uses a built-in cursor, and Auto or any other value falls back to the automatic cursor.
        /// </summary>
        private void SetCursor(CursorType type)
        {
            switch (type)
            {
                case CursorType.None:
                    fScriptHelper.SetCursor(CursorType.None);
                    break;
                case CursorType.OpenHand:
                    fScriptHelper.SetCustomCursor(cCursorPathOpenHand);
                    break;
                case CursorType.GrabHand:
                    fScriptHelper.SetCustomCursor(cCursorPathGrabHand);
                    break;
                case CursorType.Auto:
                default:
                    fScriptHelper.SetCursor(CursorType.Auto);
                    break;
            }
        }
        #endregion

        #endregion
    }
}
