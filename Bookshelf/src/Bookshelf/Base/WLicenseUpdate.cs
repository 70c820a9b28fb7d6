namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// The licence update: it finds the licence service in the service locations, fetches the user's book list
    /// (its titles join the library) and asks the licence service for the licence, posting the credentials
    /// ("&amp;mc=..&amp;email=..&amp;password=..") with the user's access token. A licence is installed only when the
    /// engine can verify it; this build has no verifier for a granted licence, so a refusal and a grant both end in
    /// Error and nothing is installed.
    /// </summary>
    public class WLicenseUpdate : IDisposable
    {
        public delegate void ProgressHandler(LicenseUpdateProgressEventArgs inArgs);
        public delegate void ErrorHandler(LicenseUpdateErrorEventArgs inArgs);

        public event EventHandler Started;
        public event ProgressHandler Progress;
        public event ErrorHandler Error;
        public event EventHandler Finished;
        public event EventHandler Canceled;

        #region private variables

        private const int Steps = 3;

        private readonly string fCredentials;
        private readonly WAssetManager fAssets;
        private readonly List<string> fNewAssets = new List<string>();
        private WHttpRequest fRequest;
        private bool fCancelled;

        #endregion

        public WLicenseUpdate(string inCredentials) : this(inCredentials, WAssetManager.Shared)
        {
        }

        internal WLicenseUpdate(string inCredentials, WAssetManager inAssets)
        {
            fCredentials = (inCredentials ?? string.Empty).TrimStart('&');
            fAssets = inAssets;
        }

        /// <summary>The titles of the book list that are not in the library yet.</summary>
        public int NewAssetCount
        {
            get { return fNewAssets.Count; }
        }

        public void AddNewAssetsToDownloadQueue()
        {
            foreach (string url in fNewAssets)
            {
                WAssetDownload.Shared.AddDownload(url, false);
            }
        }

        public void Start(string inLocationsURL, string inMetadataBase)
        {
            fCancelled = false;
            Raise(Started);
            OnProgress("LicenseUpdateLocations", "Finding the licence service", 0);
            Call(new WHttpRequest(inLocationsURL ?? string.Empty), false, locations =>
            {
                string licenseURL = WBookshelfServices.Text(locations, "/response/locations/LicenseUrl");
                if (licenseURL.Length == 0)
                {
                    OnError("The service locations name no licence service");
                    return;
                }

                OnProgress("LicenseUpdateBookList", "Fetching the book list", 1);
                Call(new WHttpRequest(inMetadataBase ?? string.Empty), true, bookList =>
                {
                    SaveBookList(bookList);
                    OnProgress("LicenseUpdateLicense", "Requesting the licence", 2);
                    Call(new WHttpRequest(licenseURL), true, license =>
                    {
                        OnError(WLocalizeStringRequest.Localize("LicenseNotVerified", "The licence could not be verified, so it was not installed"));
                    });
                });
            });
        }

        public void Cancel()
        {
            fCancelled = true;
            if (fRequest != null && fRequest.RequestState == WHttpRequestState.Running)
            {
                fRequest.RequestState = WHttpRequestState.Cancelled;
            }
            else
            {
                Raise(Canceled);
            }
        }

        public void Dispose()
        {
            fCancelled = true;
            Started = null;
            Progress = null;
            Error = null;
            Finished = null;
            Canceled = null;
            if (fRequest != null && fRequest.IsPendingOrActive())
            {
                fRequest.RequestState = WHttpRequestState.Cancelled;
            }
        }

        #region steps

        /// <summary>Raises the request (posting the credentials if asked) and goes on with its answer when its code is "0".</summary>
        private void Call(WHttpRequest inRequest, bool inPostCredentials, Action<XmlDocument> inNext)
        {
            if (fCancelled)
            {
                return;
            }
            if (inRequest.URL.Length == 0)
            {
                OnError("No address for the licence update");
                return;
            }
            if (inPostCredentials)
            {
                inRequest.SetPostData(fCredentials, "application/x-www-form-urlencoded");
                new WBookshelfServices(fAssets.Prefs).AddAccessToken(inRequest);
            }

            fRequest = inRequest;
            EventHandler changed = null;
            changed = (sender, e) =>
            {
                WHttpRequestState state = inRequest.RequestState;
                if (state == WHttpRequestState.Cancelled)
                {
                    inRequest.StateChanged -= changed;
                    Raise(Canceled);
                    return;
                }
                if (state != WHttpRequestState.Ended && state != WHttpRequestState.HasError && state != WHttpRequestState.Failed)
                {
                    return;
                }
                inRequest.StateChanged -= changed;

                XmlDocument answer;
                string code;
                string text;
                WBookshelfServices.ReadAnswer(inRequest, out answer, out code, out text);
                if (code != "0")
                {
                    OnError(text);
                }
                else if (!fCancelled)
                {
                    inNext(answer);
                }
            };
            inRequest.StateChanged += changed;
            WHttpRequestObserver.Execute(inRequest);
        }

        /// <summary>Keeps the &lt;books&gt; of the answer for the library and notes the titles it does not hold yet.</summary>
        private void SaveBookList(XmlDocument inAnswer)
        {
            XmlNode books = inAnswer.SelectSingleNode("/response/books");
            if (books == null)
            {
                return;
            }
            var doc = new XmlDocument();
            doc.AppendChild(doc.ImportNode(books, true));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fAssets.BookListFile)));
            doc.Save(fAssets.BookListFile);
            fAssets.Refresh();

            fNewAssets.Clear();
            fNewAssets.AddRange(fAssets.ReadBookList().Select(b => b.Key).Where(url => !fAssets.AssetExists(url)));
        }

        private void OnProgress(string inName, string inText, int inStep)
        {
            var handler = Progress;
            if (handler != null)
            {
                handler(new LicenseUpdateProgressEventArgs(WLocalizeStringRequest.Localize(inName, inText), Steps, inStep));
            }
        }

        private void OnError(string inMessage)
        {
            var handler = Error;
            if (handler != null)
            {
                handler(new LicenseUpdateErrorEventArgs(inMessage));
            }
        }

        private void Raise(EventHandler inHandler)
        {
            if (inHandler != null)
            {
                inHandler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
