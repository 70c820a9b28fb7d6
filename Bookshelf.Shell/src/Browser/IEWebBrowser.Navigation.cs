using System;
using System.Windows.Navigation;
using mshtml;

namespace Bookshelf.Shell.Browser
{
    public partial class IEWebBrowser
    {
        private bool fEventsHooked;

        #region Dispose
        public void Dispose()
        {
            fBrowser.Navigating -= OnPageRequest;
            fBrowser.Navigated -= OnPageLoading;
            fBrowser.LoadCompleted -= OnLoadCompleted;
            fBrowser.SizeChanged -= OnSizeChanged;
            fBrowser.KeyDown -= OnBrowserKeyDown;
            KbHook.KeyDown -= KbHookKeyDown;
            if (fBrowserEvents != null)
            {
                fBrowserEvents.NewWindow -= WbEventsNewWindow;
                fBrowserEvents = null;
            }
            if (fBrowserEvents2 != null)
            {
                fBrowserEvents2.NewWindow2 -= WbEvents2NewWindow2;
                fBrowserEvents2 = null;
            }
            fIWebBrowser2 = null;
            fBrowser.Dispose();
        }
        #endregion

        #region IsDocumentReady
        /// <summary>True when the page and every frame in it have finished loading.</summary>
        private bool IsDocumentReady()
        {
            var document = fBrowser.Document as HTMLDocument;
            if (document == null)
            {
                return false;
            }
            try
            {
                for (int i = 0; i < document.frames.length; i++)
                {
                    object frameIndex = i;
                    var frame = document.frames.item(ref frameIndex) as IHTMLWindow2;
                    if (frame != null && frame.document != null && frame.document.readyState != "complete")
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // a frame of another site cannot be asked; it does not hold the page back
                fLog.Verbose("IsDocumentReady: {0}", e.Message);
            }
            return true;
        }
        #endregion

        #region OnPageRequest
        private void OnPageRequest(object sender, NavigatingCancelEventArgs e)
        {
            fIsDocumentComplete = false;
            if (e.Uri == null || e.Uri.ToString() == InitializationURL || PageRequest == null)
            {
                return;
            }
            var args = new PageRequestEventArgs(e.Uri.ToString()) { IsNavigation = true };
            PageRequest(this, args);
            e.Cancel = args.Cancel;
        }
        #endregion

        #region OnPageLoading
        private void OnPageLoading(object sender, NavigationEventArgs e)
        {
            if (!fEventsHooked && WebBrowser2 != null)
            {
                fEventsHooked = true;
                fBrowserEvents = WebBrowser2 as SHDocVw.DWebBrowserEvents_Event;
                if (fBrowserEvents != null)
                {
                    fBrowserEvents.NewWindow += WbEventsNewWindow;
                }
                fBrowserEvents2 = WebBrowser2 as SHDocVw.DWebBrowserEvents2_Event;
                if (fBrowserEvents2 != null)
                {
                    fBrowserEvents2.NewWindow2 += WbEvents2NewWindow2;
                }
                fBrowser.LoadCompleted += OnLoadCompleted;
            }

            if (e.Uri != null && e.Uri.ToString() != InitializationURL && PageLoading != null)
            {
                PageLoading(this, EventArgs.Empty);
            }
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            OnDocumentStateChange(null);
        }
        #endregion
    }
}
