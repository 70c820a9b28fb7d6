/*
 * Checks with a web service whether a newer application build exists and shows the outcome in a
 * dialog. The constructor immediately posts the form parameters for a single HTTP call. The
 * completion handler decodes the XML reply into a numeric code, a message, and optionally a
 * version and download URL. Code 240 leads to the up-to-date path, 250 to the new-version path,
 * and anything else to an error. CanVersionCheck gates repeat checks with dates stored in
 * preferences. Both success paths refresh that stored date and set a flag that blocks further
 * checks on this instance.
 */
namespace Bookshelf.Shell.ViewModels {
    using System;
    using System.Globalization;
    using System.Net;
    using System.Xml;
    using System.Xml.XPath;

    using Bookshelf.Base;
    using Caliburn.Micro;
    using Bookshelf.Core.Interfaces;
    using Bookshelf.Shell;
    using Bookshelf.Shell.ClassExtensions;
    using Bookshelf.Shell.Tasks;


    public class BookshelfVersionCheckViewModel : Screen {
        private readonly ILogEx fLog;
        private readonly IBrand fBrand;
        private readonly WViewerPrefs fPrefs;
        /// <summary>
        /// One call object serves the whole lifetime. It is created and started in the constructor
        /// and detached in FreeResources.
        /// </summary>
        private readonly HttpServiceCall fWebCall;
        /// <summary>
        /// Zero means no code was read or parsing failed; that value falls into the error branch.
        /// </summary>
        private int fCode;
        private string fMessage;
        private string fCurrentVersion;

        public event EventHandler CheckCompleted;

        private PersistState fPersistState;

        private string fDisplayMessage;
        private string fCancelText;
        private bool fIsBusy;
        private bool fHasNewVersion;
        private bool fHasError;
        /// <summary>
        /// Cleared by Checked after a 240 or 250 reply, so CanVersionCheck then returns false for
        /// this instance.
        /// </summary>
        private bool fRunCheck = true;

        public BookshelfVersionCheckViewModel(ILogEx log, IBrand brand, WViewerPrefs prefs) {
            fLog = log;
            fBrand = brand;
            fPrefs = prefs;

            fWebCall = new HttpServiceCall(WebAddress.BookshelfVersionCheck);
            fWebCall.AsyncTaskEnd += AsyncCallComplete;
            CancelText = Properties.Resources.Cancel;
            // The request goes out while the object is being built, before any view is attached,
            // and IsBusy is already true at that point.
            CheckAppVersion();

            ViewAttached += OnViewAttached;
        }

        private void OnViewAttached(object sender, ViewAttachedEventArgs e) {
            PersistState.AttachView(e.View, false);
            DisplayName = Properties.Resources.CheckForSofwareUpdateTitle;
        }

        public PersistState PersistState {
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "BookshelfVersionCheckDialog")); }
        }

        public string DownloadUrl { get; private set; }

        public bool Accepted { get; private set; }

        public string DisplayMessage {
            get { return fDisplayMessage; }
            private set {
                if (value == null || value.Equals(fDisplayMessage))
                    return;
                fDisplayMessage = value;
                NotifyOfPropertyChange(() => DisplayMessage);
            }
        }

        public string CancelText {
            get { return fCancelText; }
            private set {
                if (value == null || value.Equals(fCancelText))
                    return;
                fCancelText = value;
                NotifyOfPropertyChange(() => CancelText);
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

        public bool HasNewVersion {
            get { return fHasNewVersion; }
            private set {
                if (fHasNewVersion == value)
                    return;
                fHasNewVersion = value;
                NotifyOfPropertyChange(() => HasNewVersion);
                // CancelIsDefault is computed from HasNewVersion, so it is raised together with
                // it.
                NotifyOfPropertyChange(() => CancelIsDefault);
            }
        }

        public bool CancelIsDefault {
            get { return !HasNewVersion; }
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

        public void DownloadNow() {
            // Accepted records which button closed the dialog; DownloadUrl holds the address taken
            // from the reply.
            Accepted = true;
            try {
                TryClose();
            } catch (NotSupportedException) { }
        }

        public void CancelVersionCheck() {
            // Cancelling a running call makes the completion handler return early, so
            // CheckCompleted is not raised.
            if (fWebCall.Busy)
                fWebCall.CancelAsyncTask();

            Accepted = false;
            try {
                TryClose();
            } catch (NotSupportedException) { }
        }

        public bool CanVersionCheck() {
            bool check = fRunCheck && SystemProfile.HasNetworkIP;
            if (!check)
                return false;

            // Without a stored date, the method stores today and returns false, so the first run
            // only starts the clock.
            if (fPrefs.ValueExists("LastSoftwareVersionCheck")) {
                try {
                    string lastCheckDate = fPrefs.GetStringValue("LastSoftwareVersionCheck", string.Empty);
                    string postponeCheck = fPrefs.GetStringValue("PostponeSoftwareVersionCheck", string.Empty);
                    DateTime nextCheckDate;
                    // A postponed check waits 14 days, debug mode allows a new check any time
                    // after midnight of the last check day, and the normal wait is one day. For
                    // example, a check stored on the 5th is next allowed after midnight starting
                    // the 6th.
                    if (postponeCheck.Equals("YES"))
                        nextCheckDate = DateTime.Parse(lastCheckDate).AddDays(14);
                    else if (fPrefs.BookshelfDebug)
                        nextCheckDate = DateTime.Parse(lastCheckDate);
                    else
                        nextCheckDate = DateTime.Parse(lastCheckDate).AddDays(1);
                    if (DateTime.Now.CompareTo(nextCheckDate) <= 0) {
                        check = false;
                    } else if (postponeCheck.Equals("YES")) {
                        // The postponement applies to one interval only and is reset once that
                        // interval has passed.
                        fPrefs.SetValue("PostponeSoftwareVersionCheck", "NO");
                    }
                } catch (Exception fail) {
                    // A parse failure is logged and leaves check true, so the check goes ahead.
                    fLog.Error(fail);
                }
            } else {
                check = false;
                string nowDateString = DateTime.Now.ToShortDateString();
                fPrefs.SetValue("LastSoftwareVersionCheck", nowDateString);
            }

            return check;
        }

        private void Checked() {
            // Called only from the two success paths, never from the error path.
            fRunCheck = false;
        }

        private void AsyncCallComplete(object sender, AsyncTaskEndEventArgs e) {
            // Busy is cleared first so that every outcome, including cancellation, leaves the
            // dialog idle.
            IsBusy = false;

            if (e.Cancelled)
                return;

            // A transport error shows a message and returns without raising CheckCompleted; only a
            // decoded reply raises it.
            if (e.Error != null) {
                WebException webFail = e.Error as WebException;
                if (webFail != null) {
                    string msg = webFail.FormatMessage();
                    NotifyError(msg);
                    return;
                }
                NotifyError(e.Error.Message);
                return;
            }

            Decode(fWebCall.HttpRequest.ResponseString);

            // For example, a reply whose header code is 250 sets the new-version state, while a
            // code of 0 from a parse failure shows the error message that Decode prepared.
            if (fCode == 240) {
                NotifyVersionCurrent();
            } else if (fCode == 250) {
                NotifyNewVersion();
            } else {
                NotifyError(fMessage);
            }

            if (CheckCompleted != null)
                CheckCompleted(this, EventArgs.Empty);
        }

        private void CheckAppVersion() {
            IsBusy = true;
            // The code is reset before the call so that no earlier value can survive into this
            // reply.
            fCode = 0;
            fWebCall.HttpRequest.SetParam("Form_Name", "VersionCheck");
            // The same literal is sent as both keyVersion and appVersion, so the two parameters
            // must stay in step.
            fWebCall.HttpRequest.SetParam("keyVersion", "7.6.5");
            fWebCall.HttpRequest.SetParam("osVersion", SystemProfile.OperatingSystemName + " - " + Environment.OSVersion.Version);
            fWebCall.HttpRequest.SetParam("os", "Windows");
            fWebCall.HttpRequest.SetParam("appName", fBrand.ProductName);
            fWebCall.HttpRequest.SetParam("appVersion", "7.6.5");
            fWebCall.Exec();
        }

        private void NotifyVersionCurrent() {
            Checked();
            fLog.Light("VersionCheck: App version is current.");
            HasNewVersion = false;
            DisplayMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.HasLatestVersion, fBrand.BrandName);
            CancelText = Properties.Resources.OK;
            // The timestamp is written only for 240 or 250 replies, so errors leave the last check
            // date unchanged.
            VersionCheckTimestamp();
        }

        private void NotifyNewVersion() {
            Checked();
            fLog.Light("VersionCheck: Newest version of {0} is {1}.", fBrand.BrandName, fCurrentVersion);
            HasNewVersion = true;
            DisplayMessage = string.Format(CultureInfo.CurrentCulture
                                           , Properties.Resources.LatestVersionMessage
                                           , fBrand.BrandName
                                           , fCurrentVersion
                                        );
            CancelText = Properties.Resources.UpdateLater;
            VersionCheckTimestamp();
        }

        private void NotifyError(string msg) {
            HasError = true;
            DisplayMessage = msg;
        }

        private void VersionCheckTimestamp() {
            string dateString = DateTime.Now.ToShortDateString();
            fPrefs.SetValue("LastSoftwareVersionCheck", dateString);
        }

        private void Decode(string inXml) {
            // The raw reply is logged before parsing, so malformed replies still appear in the
            // log.
            fLog.Light("Software version check response:\n{0}", inXml);

            try {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inXml);
                if (doc.DocumentElement != null) {
                    // The paths are absolute, so the document root has to be response. A missing
                    // code node leaves fCode at 0, which leads to the error path.
                    XmlNode node = doc.DocumentElement.SelectSingleNode("/response/header/code");
                    if (node != null) {
                        fCode = int.Parse(node.InnerText);
                    }

                    node = doc.DocumentElement.SelectSingleNode("/response/header/text");
                    // The message, version and URL are read only when a text node exists, and the
                    // version and URL only for code 250.
                    if (node != null) {
                        fMessage = node.InnerText;

                        if (fCode == 250) {
                            node = doc.DocumentElement.SelectSingleNode("/response/version/currentVersion");
                            if (node != null) {
                                fCurrentVersion = node.InnerText;
                            }

                            node = doc.DocumentElement.SelectSingleNode("/response/version/url");
                            if (node != null) {
                                DownloadUrl = node.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception fail) {
                fLog.Error(fail);
                // On any parse failure the code is forced to 0 and a branded error message
                // replaces the server text, so the error branch shows it.
                fCode = 0;
                fMessage = string.Format(CultureInfo.CurrentCulture, Properties.Resources.AppVersionError, fBrand.BrandName);
            }
        }

        public void FreeResources() {
            // The handler is detached before cancelling, so a cancelled call no longer reaches
            // AsyncCallComplete.
            fWebCall.AsyncTaskEnd -= AsyncCallComplete;
            if (fWebCall.Busy)
                fWebCall.CancelAsyncTask();
        }
    }
}
