/*
 * Runs a single server check that decides whether one content asset should be downloaded or
 * updated, and exposes the result as bindable properties for a dialog. RunCheck stores the asset
 * and redirect URLs and starts one HTTP call; its completion handler parses the XML reply for a
 * server build date and compares it with the local copy through the asset manager. Every path ends
 * in OnVersionCheckComplete, which clears the busy flag and raises CheckComplete at most once per
 * instance. After a successful check it also saves the next allowed check date under a per-asset
 * preference key, which CanBackgroundCheck reads later.
 */
namespace Bookshelf.Shell.ViewModels {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Net;
    using System.Xml;

    using Caliburn.Micro;
    
    using Bookshelf.Base;
    using Bookshelf.Core.Interfaces;
    using Bookshelf.Shell;
    using Bookshelf.Shell.ClassExtensions;
    using Bookshelf.Shell.Tasks;
    using Bookshelf.Shell.Monitors;

    internal class AssetVersionCheckViewModel : Screen {
        public event EventHandler CheckComplete;

        private readonly ILogEx fLog;
        private readonly IBrand fBrand;
        private readonly LicenseService fLicenseService;
        private readonly WBookshelfServices fServices;
        private readonly WAssetManager fAssetManager;
        private readonly WAssetDownload fAssetDownload;
        private readonly NetworkMonitor fNetMon;
        private readonly WViewerPrefs fPrefs;
        private bool fUseBuildServer;
        /// <summary>
        /// Holds the in-flight request so that the completion handler can read its response and
        /// Cancel or OnViewClosed can stop or detach it; it stays null until RunCheck has run.
        /// </summary>
        private HttpServiceCall fRedirectorCall;
        private string fRedirectUrl;
        /// <summary>
        /// Holds the built value from the server's file header. It stays empty unless the reply
        /// carried one, and ProcessResponse compares it against the local copy.
        /// </summary>
        private string fServerDateTime;
        /// <summary>
        /// Set only by ProcessResponse when it finishes without throwing; it decides whether
        /// OnVersionCheckComplete writes the next check date.
        /// </summary>
        private bool fCheckSuccessful;
        /// <summary>
        /// Makes OnVersionCheckComplete idempotent, because completion, CancelCheck and
        /// OnViewClosed can each reach it.
        /// </summary>
        private bool fCheckComplete;
        private PersistState fPersistState;

        private string fDisplayDetail;
        private string fDisplayMessage;
        private bool fIsBusy;
        private bool fHasError;
        private bool fHasNewVersion;
        private string fCancelText;
        private bool fRunOnce = false;

        public AssetVersionCheckViewModel(ILogEx log, IBrand brand, LicenseService licenseService, WBookshelfServices services, 
                                                    NetworkMonitor netMon, WAssetManager assetManager, WAssetDownload assetDownload, WViewerPrefs prefs) {
            fLog = log;
            fBrand = brand;
            fLicenseService = licenseService;
            fServices = services;
            fNetMon = netMon;
            fAssetManager = assetManager;
            fAssetDownload = assetDownload;
            fPrefs = prefs;
            fCheckSuccessful = false;
            fCheckComplete = false;
            fUseBuildServer = false;
            fServerDateTime = string.Empty;

            // The title and the saved window state are applied only once a view exists, not when
            // the model is built.
            ViewAttached += OnViewAttached;
        }

        private void OnViewAttached(object sender, ViewAttachedEventArgs e) {
            PersistState.AttachView(e.View, false);
            DisplayName = Properties.Resources.CheckForContentUpdateTitle;
        }

        public PersistState PersistState {
            // Created on first use, so the preferences are touched only when a view actually
            // attaches.
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "AssetVersionCheck")); }
        }

        public string AssetUrl { get; private set; }

        public bool HasDisplayDetail {
            get { return !string.IsNullOrEmpty(fDisplayDetail); }
        }

        public string DisplayDetail {
            get { return fDisplayDetail; }
            private set {
                // A null value is ignored, so once the detail text is set it cannot be cleared
                // back to null through this setter.
                if (value == null || value.Equals(fDisplayDetail))
                    return;
                fDisplayDetail = value;
                NotifyOfPropertyChange(() => DisplayDetail);
                // HasDisplayDetail is derived from the same field, so it has to be raised together
                // with DisplayDetail for bindings to refresh.
                NotifyOfPropertyChange(() => HasDisplayDetail);
            }
        }

        public string DisplayMessage {
            get { return fDisplayMessage; }
            private set {
                if (value == null || value.Equals(fDisplayMessage))
                    return;
                fDisplayMessage = value;
                NotifyOfPropertyChange(() => DisplayMessage);
            }
        }

        public bool IsBusy {
            get { return fIsBusy; }
            private set {
                if (fIsBusy == value)
                    return;
                fIsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool HasError {
            get { return fHasError; }
            private set {
                if (fHasError == value)
                    return;
                fHasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }

        public bool HasNewVersion {
            get { return fHasNewVersion; }
            private set {
                if (fHasNewVersion == value)
                    return;
                fHasNewVersion = value;
                NotifyOfPropertyChange(() => HasNewVersion);
            }
        }

        public string CancelText {
            // An unset or empty value reads back as the UpdateLater text. DecodeRedirectorResponse
            // and ProcessResponse switch it to OK when there is nothing to download.
            get { return string.IsNullOrEmpty(fCancelText) ? Properties.Resources.UpdateLater : fCancelText; }
            set {
                if (value == null || value.Equals(fCancelText))
                    return;
                fCancelText = value;
                NotifyOfPropertyChange(() => CancelText);
            }
        }

        public void DownloadAsset() {
            // When the monitor reports offline, nothing is queued and the dialog stays open.
            if (!fNetMon.IsOnline(true))
                return;

            fAssetDownload.AddDownload(AssetUrl, fUseBuildServer);

            try {
                // The NotSupportedException is swallowed so that closing is best effort when the
                // screen has no means of closing itself.
                TryClose(true);
            } catch (NotSupportedException) { }
        }

        public void CancelCheck() {
            // Cancel runs before closing, so CheckComplete is raised even when the user abandons a
            // request that is still running.
            Cancel();
            try {
                TryClose(false);
            } catch (NotSupportedException) { }
        }

        public bool CanBackgroundCheck(string inAssetUrl) {
            // A background check needs both a network address and a license registered with an
            // auth token. Without either, the answer is false no matter what is stored.
            if (!SystemProfile.HasNetworkIP || !fLicenseService.RegisteredWithAuthToken)
                return false;

            try {
                // The key is per asset and has the same format that OnVersionCheckComplete writes,
                // so the two must change together.
                string dateKey = string.Format(CultureInfo.InvariantCulture, "{0}.nextversioncheck", inAssetUrl);
                if (!fPrefs.ValueExists(dateKey))
                    return true;

                string dateString = fPrefs.GetStringValue(dateKey, string.Empty);
                if (string.IsNullOrEmpty(dateString))
                    return true;

                // The stored value is a short date with no time part, so it parses to midnight.
                // For example, a successful check on the 10th stores the 12th, and any time after
                // midnight starting the 12th returns true.
                DateTime nextCheckDate = DateTime.Parse(dateString);
                if (DateTime.Now.CompareTo(nextCheckDate) > 0)
                    return true;
            } catch (Exception fail) {
                fLog.Error(fail);
            }

            return false;
        }

        public void RunCheck(string assetUrl, string redirectUrl, bool useBuildServer) {

            // This method can be called by coroutine multiple times, run only once.
            if (fRunOnce)
                return;

            // The fields are assigned before StartRedirectorCall because that method builds the
            // request URL from them.
            AssetUrl = assetUrl;
            fUseBuildServer = useBuildServer;
            fRedirectUrl = redirectUrl;

            IsBusy = true;
            DisplayMessage = Properties.Resources.ContactingServer;
            fRunOnce = true;

            StartRedirectorCall();
        }

        private void RedirectCallComplete(object sender, AsyncTaskEndEventArgs e) {
            // A cancelled call returns here without completing, because the Cancel path already
            // called OnVersionCheckComplete itself.
            if (e.Cancelled)
                return;

            if (e.Error != null) {
                fLog.Error(e.Error);

                WebException webFail = e.Error as WebException;
                if (webFail != null) {
                    string msg = webFail.FormatMessage();
                    NotifyError(msg);
                } else {
                    NotifyError(e.Error.Message);
                }

                // Failure still completes the check, but fCheckSuccessful stays false, so no next
                // check date is saved.
                OnVersionCheckComplete();
                return;
            }

            // ProcessResponse runs only when the reply held a file header with a built attribute.
            if (DecodeRedirectorResponse(fRedirectorCall.HttpRequest.ResponseString))
                ProcessResponse();

            OnVersionCheckComplete();
        }

        private void StartRedirectorCall() {
            string url;

            // Every isbn/ segment is replaced. For example, a base ending isbn/ with asset /a
            // gives a base ending url/a, and with asset a it gives url/a as well, because the
            // slash is added only when the asset lacks one.
            if (fRedirectUrl.EndsWith("isbn/")) {
                if (AssetUrl.StartsWith("/")) {  // Dash URL
                    url = fRedirectUrl.Replace("isbn/", "url") + AssetUrl;
                } else {
                    url = fRedirectUrl.Replace("isbn/", "url/") + AssetUrl;
                }

            } else {
                url = fRedirectUrl + AssetUrl;
            }

            string myAccessToken = fServices.GetAccessToken();
            // License version 3 or higher adds version and variant parameters; a non-empty access
            // token is URL-encoded and added as token. With neither, the URL is left without a
            // query.
            if (fAssetManager.LicenseVersion >= 3 && !string.IsNullOrEmpty(myAccessToken)) {
                url = url + "?version=3&token=" + WebUtility.UrlEncode(myAccessToken) + "&variant=DASHPUB";
            } else if (fAssetManager.LicenseVersion >= 3) {
                url += "?version=3&variant=DASHPUB";
            } else if (!string.IsNullOrEmpty(myAccessToken)) {
                url = url + "?token=" + WebUtility.UrlEncode(myAccessToken);
            }

            // A URL starting http: gets an s inserted after index 4, so the request always goes
            // out as https.
            if ("http:".Equals(url.Substring(0, 5))) {
                url = url.Insert(4, "s");
            }

            fRedirectorCall = new HttpServiceCall(url);
            // The handler is attached before Exec so that a completion cannot be missed.
            fRedirectorCall.AsyncTaskEnd += RedirectCallComplete;

            fRedirectorCall.Exec();
        }

        private void NotifyError(string msg) {
            HasError = true;
            IsBusy = false;
            DisplayMessage = msg;
        }

        private void Cancel() {
            // An idle or never-started call is not cancelled, but completion still runs either
            // way.
            if (fRedirectorCall != null && fRedirectorCall.Busy)
                fRedirectorCall.CancelAsyncTask();

            OnVersionCheckComplete();
        }

        private bool DecodeRedirectorResponse(string inXml) {
            bool check = false;
            try {
                XmlDocument doc = new XmlDocument();
                // With a null resolver, LoadXml does not fetch external DTDs or entities
                // referenced by the reply.
                doc.XmlResolver = null;
                doc.LoadXml(inXml);

                // Only grandchildren of the first node are inspected. The first file_header with
                // an attribute-bearing first child supplies the date, and later ones overwrite it.
                foreach (XmlNode node in doc.FirstChild.ChildNodes) {
                    foreach (XmlNode childNode in node.ChildNodes) {
                        if (childNode.Name.Equals("download"))
                            continue;

                        if (childNode.Name.Equals("file_header") && childNode.HasChildNodes) {
                            XmlNode csNode = childNode.FirstChild;
                            if (csNode.Attributes != null) {
                                XmlAttribute builtAttr = csNode.Attributes["built"];
                                fServerDateTime = builtAttr.Value;
                                check = true;
                            }
                        } else if (childNode.Name.Equals("file_header_placeholder")) {//Can't access server content
                            // The break leaves only the inner loop; the remaining children of the
                            // outer loop are still scanned.
                            break;
                        }
                    }
                }
            }
            catch (Exception fail) {
                fLog.Error(fail);
                NotifyError(string.Format(CultureInfo.CurrentCulture, Properties.Resources.AssetVersionError, fBrand.BrandName));
            }

            // Without a usable header, the dialog shows that no download is available and the
            // dismiss button reads OK. The false result then skips ProcessResponse.
            if (!check) {
                DisplayMessage = Properties.Resources.DownloadNotAvailable;
                CancelText = Properties.Resources.OK;
            }

            return check;
        }

        private void OnVersionCheckComplete() {
            // Busy is cleared before the guard, so even repeat calls leave the dialog idle.
            IsBusy = false;
            if (fCheckComplete)
                return;

            fCheckComplete = true;

            if (fCheckSuccessful) {
                string dlKey = string.Format(CultureInfo.InvariantCulture, "{0}.nextversioncheck", AssetUrl);
                DateTime nextCheckDate = DateTime.Now.AddDays(2);
                // The date is written as a short date two days ahead, which CanBackgroundCheck
                // later parses at midnight of that day.
                fPrefs.SetValue(dlKey, nextCheckDate.ToShortDateString());
            }

            // Subscribers are notified only on the first completion because of the fCheckComplete
            // guard above.
            if (CheckComplete != null)
                CheckComplete(this, EventArgs.Empty);
        }

        private void ProcessResponse() {
            try {
                // An asset not present locally always counts as new, and its wording depends on
                // whether the asset manager treats it as a vital book.
                if (!fAssetManager.AssetExists(AssetUrl)) {
                    HasNewVersion = true;
                    DisplayMessage = fAssetManager.IsVitalBook(AssetUrl) ? Properties.Resources.DownloadBookLine1 : Properties.Resources.DownloadAssetLine1;
                    DisplayDetail = Properties.Resources.DownloadAssetLine2;
                } else {
                    // There is a newer version of the content on the server - this doesn't necessary mean the server content is 
                    // newer, could be older.
                    HasNewVersion = fAssetManager.IsNewerDate(AssetUrl, fServerDateTime);
                    string title = fAssetManager.GetTitle(AssetUrl);
                    if (HasNewVersion) {
                        DisplayMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.VersionCheckNewVersionAvailiable, title);
                    } else {
                        DisplayMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.VersionCheckCurrentText, title);
                        CancelText = Properties.Resources.OK;
                    }
                }

                fLog.Light(HasNewVersion ? "AssetVersionCheck: There is a newer version of {0}" : "AssetVersionCheck: {0} is up to date", AssetUrl);
                // Set last, so any exception above leaves the check unsuccessful and stops the
                // next check date from being saved.
                fCheckSuccessful = true; // Check was successful
            } catch (Exception fail) {
                // Errors here go to the dialog but are not logged, unlike the failures in the
                // other handlers.
                NotifyError(fail.Message);
            }
        }

        protected void OnViewClosed() {
            if (fRedirectorCall != null) {
                // Detaching first means a cancellation finishing later cannot reach
                // RedirectCallComplete after the view is gone. Cancel then completes the check.
                fRedirectorCall.AsyncTaskEnd -= RedirectCallComplete;
            }
            Cancel();
        }

    } // class
} // namespace
