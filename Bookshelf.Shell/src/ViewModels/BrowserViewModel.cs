/*
 * Wraps a pluggable IBrowser control as a bindable view model with navigation, zoom, refresh, stop
 * and home commands, a page title, a navigating flag and a favicon. A browser is attached once
 * through the Browser setter, which hooks its PageRequest, PageLoading and PageReady events. Those
 * handlers update state and then call protected virtual hooks that subclasses can override. When a
 * page is ready, a script run inside the page yields the favicon URL; the image is downloaded on a
 * worker task and assigned back on the caller's synchronization context. FreeResources detaches
 * the handlers and disposes the browser.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Bookshelf.Shell.Browser;
using Caliburn.Micro;
using JalreRio.Core;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace Bookshelf.Shell.ViewModels
{
    public class BrowserViewModel: PropertyChangedBase
    {
        private IBrowser fBrowser;
        private bool fIsNavigating;
        private bool fIsSelected;
        private string fTitle;
        /// <summary>
        /// Script run in the loaded page: it starts from /favicon.ico on the page's protocol and
        /// host, then takes the href of the last link element whose rel contains "icon", so with
        /// both "icon" and "apple-touch-icon" links the later one wins.
        /// </summary>
        private const string JsFavIcon = "(function(){links = document.getElementsByTagName('link'); wHref=window.location.protocol + '//' + window.location.hostname + '/favicon.ico'; for(i=0; i<links.length; i++){s=links[i].rel; if(s.indexOf('icon') != -1){ wHref = links[i].href }; }; return wHref; })();";
        private ImageSource fFavicon;
        private ICommand fBrowseBackCommand;
        private ICommand fBrowseForwardCommand;
        private ICommand fZoomInCommand;
        private ICommand fZoomOutCommand;
        private ICommand fRefreshCommand;
        private ICommand fStopNavigatingCommand;
        private ICommand fHomeCommand;

        public BrowserViewModel()
        {
            IsBookView = false;
        }

        public string HomeURL {get; set; }

        public bool IsBookView { get; protected set; }

        public string CurrentAddress {get; set; }

        public bool? IsWpfBrowser
        {
            // Null while no browser is attached, so bindings can tell "unknown" apart from either
            // engine; otherwise the negation of Browser.IsAwesomium.
            get { return Browser != null ? !Browser.IsAwesomium : (bool?)null; }
        }

        public virtual IBrowser Browser
        {
            get { return fBrowser; }
            set
            {
                // Write-once: a null value, or any assignment while a browser is already held, is
                // ignored, so the page events are never hooked twice. Once FreeResources clears
                // the field, a new browser can be assigned.
                if (fBrowser != null || value == null)
                    return;
                fBrowser = value;

                // IsWpfBrowser is derived from Browser, so it is raised here as well.
                NotifyOfPropertyChange(() => IsWpfBrowser);
                NotifyOfPropertyChange(() => Browser);

                OnBrowserSet();
            }
        }

        public bool IsNavigating
        {
            get { return fIsNavigating; }
            set
            {
                if(fIsNavigating == value)
                    return;
                fIsNavigating = value;
                NotifyOfPropertyChange(() => IsNavigating);
            }
        }

        public bool IsSelected
        {
            get { return fIsSelected; }
            set
            {
                if (fIsSelected == value)
                    return;
                fIsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public string Title
        {
            get { return fTitle; }
            protected set
            {
                fTitle = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public ImageSource Favicon
        {
            get { return fFavicon; }
            set
            {
                // Reference comparison, so a freshly downloaded image of the same icon still
                // counts as a change.
                if (fFavicon != value)
                {
                    fFavicon = value;
                    NotifyOfPropertyChange(() => Favicon);
                }
            }
        }

        #region Commands

        public ICommand BrowseBackCommand
        {
            // Each command is created on first access and cached, so the same instance is always
            // returned; OnPageReady relies on this when it casts these back to RelayCommand.
            get { return fBrowseBackCommand ?? (fBrowseBackCommand = new RelayCommand(param => BrowseBack(),
                param => CanGoBack)); }
        }

        public bool CanGoBack
        {
            // False while no browser is attached; CanGoForward, CanZoomIn and CanZoomOut follow
            // the same pattern.
            get { return fBrowser != null && fBrowser.CanGoBack; }
        }

        public void BrowseBack()
        {
            if (fBrowser != null && fBrowser.CanGoBack)
            {
                fBrowser.GoBack();
            }
        }

        public ICommand BrowseForwardCommand
        {
            get { return fBrowseForwardCommand ?? (fBrowseForwardCommand = new RelayCommand(param => BrowseForward(),
                param => CanGoForward)); }
        }

        public bool CanGoForward
        {
            get { return fBrowser != null && fBrowser.CanGoForward; }
        }

        public void BrowseForward()
        {
            if (fBrowser != null && fBrowser.CanGoForward)
            {
                fBrowser.GoForward();
            }
        }

        public ICommand ZoomInCommand
        {
            get
            {
                return fZoomInCommand ?? (fZoomInCommand = new RelayCommand(param => ZoomIn(),
                                                                                  param => CanZoomIn));
            }
        }

        public bool CanZoomIn
        {
            get { return fBrowser != null && fBrowser.CanZoomIn; }
        }

        public void ZoomIn()
        {
            if (fBrowser != null && fBrowser.CanZoomIn)
            {
                fBrowser.ZoomIn();
            }
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                return fZoomOutCommand ?? (fZoomOutCommand = new RelayCommand(param => ZoomOut(),
                                                                                   param => CanZoomOut));
            }
        }

        public bool CanZoomOut
        {
            get { return fBrowser != null && fBrowser.CanZoomOut; }
        }

        public void ZoomOut()
        {
            if (fBrowser != null && fBrowser.CanZoomOut)
            {
                fBrowser.ZoomOut();
            }
        }

        public ICommand RefreshCommand
        {
            get { return fRefreshCommand ?? (fRefreshCommand = new RelayCommand(param => BrowserRefresh())); }
        }

        public void BrowserRefresh()
        {
            if (fBrowser != null)
                fBrowser.Refresh();
        }

        public ICommand StopNavigatingCommand
        {
            get { return fStopNavigatingCommand ?? (fStopNavigatingCommand = new RelayCommand(param => StopNavigating())); }
        }

        public void StopNavigating()
        {
            if (fBrowser != null)
                fBrowser.Stop();
        }

        public ICommand HomeCommand
        {
            get { return fHomeCommand ?? (fHomeCommand = new RelayCommand(param => BrowserHome())); }
        }

        public void BrowserHome()
        {
            if (fBrowser != null && !string.IsNullOrWhiteSpace(HomeURL))
                fBrowser.Navigate(HomeURL);
        }

        public string TargetUrl
        {
            get { return fBrowser != null ? fBrowser.TargetUrl : string.Empty; }
        }

        public Uri Source
        {
            get { return fBrowser != null ? fBrowser.Source : new Uri("about:blank"); }
        }

        #endregion

        public void GoToCurrentAddress()
        {
            if (! string.IsNullOrWhiteSpace(CurrentAddress))
            {
                var lUriStr = CurrentAddress.Trim();
                if (!lUriStr.Contains("://"))
                {
                    lUriStr = "http://" + lUriStr;
                }

                if (fBrowser != null)
                {
                    fBrowser.Navigate(lUriStr);
                    fBrowser.Focus();
                }
            }
        }

        /// <summary>
        /// Subclasses overriding this need the base call, or title, favicon and navigating state
        /// stop updating.
        /// </summary>
        protected virtual void OnBrowserSet()
        {
            if (fBrowser == null)
                return;
            fBrowser.PageRequest += OnPageRequest;
            fBrowser.PageLoading += OnPageLoading;
            fBrowser.PageReady += OnPageReady;
        }

        /// <summary>
        /// Undoes OnBrowserSet: handlers are detached before Dispose, and the field is nulled so
        /// later calls return early and the Browser setter accepts a new browser.
        /// </summary>
        public virtual void FreeResources()
        {
            if (fBrowser == null)
                return;

            fBrowser.PageRequest -= OnPageRequest;
            fBrowser.PageLoading -= OnPageLoading;
            fBrowser.PageReady -= OnPageReady;
            fBrowser.Dispose();
            fBrowser = null;
        }

        private void OnPageLoading(object sender, EventArgs e)
        {
            // A new page clears the old favicon and the navigating flag that OnPageRequest set,
            // before the subclass hook runs.
            Favicon = null;
            IsNavigating = false;
            PageLoading();
        }

        protected virtual void PageLoading()
        {
        }

        /// <summary>
        /// Back and forward availability changes with history, so both commands re-query CanExecute
        /// before the page-ready hook runs.
        /// </summary>
        private void OnPageReady(object sender, EventArgs e)
        {
            ((RelayCommand)BrowseBackCommand).RaiseCanExecuteChanged();
            ((RelayCommand)BrowseForwardCommand).RaiseCanExecuteChanged();
            PageReady();
        }

        protected virtual void PageReady()
        {
            UpdateFavicon();
            if(fBrowser != null)
                Title = fBrowser.DocumentTitle;
        }

        private void OnPageRequest(object sender, PageRequestEventArgs e)
        {
            // The subclass hook runs first and may set e.Cancel; only requests left uncancelled
            // mark the view as navigating.
            PageRequest(sender, e);
            if (!e.Cancel)
            {
                IsNavigating = true;
            }
        }

        protected virtual void PageRequest(object sender, PageRequestEventArgs e)
        {
        }

        private void UpdateFavicon()
        {
            if (IsBookView || fBrowser == null)
            {
                return;
            }

            try
            {
                var lJsResult = fBrowser.EvalScriptWithStringResult(JsFavIcon);
                if (!string.IsNullOrEmpty(lJsResult))
                {
                    // GetFavicon blocks on the network, so it runs on a worker task. The
                    // continuation is scheduled on the synchronization context current at this
                    // call, so Favicon is set on that context's thread. A faulted task leaves the
                    // favicon untouched, while a null result clears it.
                    Task.Factory.StartNew(GetFavicon, lJsResult)
                        .ContinueWith(t =>
                            {
                                if (t.Exception == null)
                                {
                                    Favicon = t.Result;
                                }
                            },
                                      TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception)
            {
                // A failure is only traced; the favicon stays as OnPageLoading left it.
                Trace.WriteLine("No fav icon for site: " + fBrowser.TargetUrl);
            }
        }

        /// <summary>
        /// Returns null when the download throws a WebException or yields no bytes; otherwise
        /// decodes the image from an in-memory stream over the downloaded data.
        /// </summary>
        private static BitmapImage GetFavicon(object href)
        {
            using (var lWc = new WebClient())
            {
                try
                {
                    var lFaviconBytes = lWc.DownloadData(href.ToString());
                    if (lFaviconBytes != null && lFaviconBytes.Length > 0)
                    {
                        var lFavMemStream = new MemoryStream(lFaviconBytes);
                        var lFavImage = new BitmapImage();
                        lFavImage.BeginInit();
                        lFavImage.StreamSource = lFavMemStream;
                        lFavImage.EndInit();
                        lFavImage.Freeze(); // make this object cross thread safe
                        return lFavImage;
                    }
                }
                catch (WebException)
                {
                }
            }
            return null;
        }
    }
}
