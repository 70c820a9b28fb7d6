// Stand-in for Awesomium 1.7 (Awesomium.Windows.Controls): the members this product calls.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Awesomium.Core;

namespace Awesomium.Windows.Controls
{
    /// <summary>
    /// A web view without a renderer: it holds the page address and its history, raises the load events of a page
    /// (frame loading, document ready, frame loaded) on the dispatcher after each navigation the web core's resource
    /// interceptor lets through, and reports the right button as a context-menu request. Scripts return undefined and
    /// printing fails.
    /// </summary>
    public class WebControl : Control, IDisposable
    {
        #region Fields

        private readonly List<Uri> fHistory = new List<Uri>();
        private int fHistoryIndex = -1;
        private Uri fLoading;
        private Error fLastError = Error.None;
        private bool fDisposed;

        #endregion

        #region Events

        public event EventHandler<LoadingFrameEventArgs> LoadingFrame;
        public event EventHandler<UrlEventArgs> DocumentReady;
        public event EventHandler<FrameEventArgs> LoadingFrameComplete;
        public event EventHandler<Awesomium.Core.ContextMenuEventArgs> ShowContextMenu;
        public event EventHandler<ShowCreatedWebViewEventArgs> ShowCreatedWebView;
        public event EventHandler<PrintOperationEventArgs> PrintFailed;
        public event EventHandler<PrintCompleteEventArgs> PrintComplete;

        #endregion

        #region Construction

        public WebControl()
        {
            Zoom = 100;
        }

        #endregion

        #region Properties

        public Uri Source
        {
            get { return fHistoryIndex >= 0 ? fHistory[fHistoryIndex] : null; }
            set
            {
                IResourceInterceptor interceptor = WebCore.ResourceInterceptor;
                if (interceptor != null && interceptor.OnFilterNavigation(new NavigationRequest(value)))
                {
                    return;   // the interceptor stopped the navigation
                }
                fHistory.RemoveRange(fHistoryIndex + 1, fHistory.Count - fHistoryIndex - 1);
                fHistory.Add(value);
                fHistoryIndex = fHistory.Count - 1;
                Load();
            }
        }

        public bool IsLive
        {
            get { return !fDisposed; }
        }

        public bool IsLoading
        {
            get { return fLoading != null; }
        }

        /// <summary>Nothing is rendered, so no page title is known.</summary>
        public string Title
        {
            get { return string.Empty; }
        }

        public bool HasTitle
        {
            get { return false; }
        }

        /// <summary>The link under the mouse; nothing is rendered, so there is none.</summary>
        public Uri TargetURL
        {
            get { return new Uri("about:blank"); }
        }

        public bool HasTargetURL
        {
            get { return false; }
        }

        public int Zoom { get; set; }

        #endregion

        #region Navigation

        public bool CanGoBack()
        {
            return fHistoryIndex > 0;
        }

        public bool CanGoForward()
        {
            return fHistoryIndex < fHistory.Count - 1;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                fHistoryIndex--;
                Load();
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                fHistoryIndex++;
                Load();
            }
        }

        public void Reload(bool ignoreCache)
        {
            if (Source != null)
            {
                Load();
            }
        }

        public void Stop()
        {
            fLoading = null;
        }

        private void Load()
        {
            Uri page = Source;
            ResourceRequest request = new ResourceRequest(page);
            if (WebCore.ResourceInterceptor != null)
            {
                WebCore.ResourceInterceptor.OnRequest(request);
            }
            fLoading = request.IsCanceled ? null : page;
            if (fLoading == null)
            {
                return;   // the interceptor cancelled the page
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (fDisposed || !ReferenceEquals(fLoading, page))
                {
                    return;   // stopped, or another page was asked for since
                }
                if (LoadingFrame != null)
                {
                    LoadingFrame(this, new LoadingFrameEventArgs(true));
                }
                fLoading = null;
                if (DocumentReady != null)
                {
                    DocumentReady(this, new UrlEventArgs());
                }
                if (LoadingFrameComplete != null)
                {
                    LoadingFrameComplete(this, new FrameEventArgs(true));
                }
            }));
        }

        #endregion

        #region Scripts, Clipboard and Printing

        public void ExecuteJavascript(string script)
        {
            fLastError = Error.Generic;
        }

        public void ExecuteJavascript(string script, string frameXPath)
        {
            fLastError = Error.Generic;
        }

        public JSValue ExecuteJavascriptWithResult(string script)
        {
            fLastError = Error.Generic;
            return JSValue.Undefined;
        }

        public JSValue ExecuteJavascriptWithResult(string script, string frameXPath)
        {
            fLastError = Error.Generic;
            return JSValue.Undefined;
        }

        public JSValue CreateGlobalJavascriptObject(string name)
        {
            fLastError = Error.Generic;
            return JSValue.Undefined;
        }

        public Error GetLastError()
        {
            return fLastError;
        }

        /// <summary>Nothing is rendered, so nothing is selected to copy.</summary>
        public void Copy()
        {
        }

        /// <summary>Nothing is rendered to print: the request fails.</summary>
        public void PrintToFile(string outputDirectory, PrintConfig config)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (PrintFailed != null)
                {
                    PrintFailed(this, new PrintOperationEventArgs());
                }
            }));
        }

        #endregion

        #region Input

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (ShowContextMenu != null && !e.Handled)
            {
                // Reported in the page's zoomed pixels, as a renderer would.
                System.Windows.Point position = e.GetPosition(this);
                var args = new Awesomium.Core.ContextMenuEventArgs(new WebContextMenuInfo(
                    (int)(position.X * Zoom / 100.0), (int)(position.Y * Zoom / 100.0)));
                ShowContextMenu(this, args);
                e.Handled = args.Handled;
            }
        }

        #endregion

        public void Dispose()
        {
            fDisposed = true;
            fLoading = null;
        }
    }
}
