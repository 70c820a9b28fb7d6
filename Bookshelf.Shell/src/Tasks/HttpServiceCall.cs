/*
 * Runs one HTTP request described by a WHttpRequest as a background AsyncTask, writing the body to
 * a file through a BinaryWriter or, with no writer, collecting it as text. Exec picks or takes the
 * writer and starts the task, and ExecuteTask builds a fresh HttpWebRequest on each pass. When a
 * pass fails with a 401 or 407 challenge that the user answers, it retries, up to MaxRetry passes.
 * Downloads can resume an existing file through If-Range and a byte range, and can be checked
 * chunk by chunk against a list of MD5 hashes. Credentials the user enters go into static fields,
 * so every later call in the process reuses them. OnNotifyEnd copies the outcome, error text and
 * response string back onto the request, and HttpAuthorization parses a challenge into scheme and
 * realm and holds the credentials.
 */
namespace Bookshelf.Shell.Tasks
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using Base;
    using Core.Interfaces;
    using Bookshelf.Core;
    using Caliburn.Micro;
    using Properties;
    using System.Security.Cryptography;
    using System.Windows.Threading;

    public class HttpServiceCall : AsyncTask
    {
        /// <summary>
        /// Header names used as the challenge header; SetCredentials compares against
        /// WwwAuthenticate to decide whether credentials go to the server or to the proxy.
        /// </summary>
        private const string WwwAuthenticate = "WWW-Authenticate";
        private const string ProxyAuthenticate = "Proxy-Authenticate";

        private readonly ILogEx fLog;
        private readonly WViewerPrefs fPrefs;
        private readonly WHttpRequest fReq;
        private readonly HttpAuthorization fHttpAuth;

        /// <summary>
        /// Text body gathered by ProcessTextStream; OnNotifyEnd moves it onto the request and
        /// resets it to empty.
        /// </summary>
        private string fResponseString;
        /// <summary>
        /// Set by GetWriter when the output file cannot be opened; ExecuteTask throws it at the
        /// start of its first pass, so the task ends with that error.
        /// </summary>
        private Exception fError;
        /// <summary>
        /// A null writer means the response is read as text rather than saved.
        /// </summary>
        private BinaryWriter fWriter;
        /// <summary>
        /// Kept across retries so that a second prompt for the same target first deletes the stored
        /// credential; ConfirmCredentials disposes it and sets it back to null.
        /// </summary>
        private Kerr.PromptForCredential fCredDlg;

        /// <summary>
        /// Static, so credentials set by one call apply to every later request in the process; both
        /// start as the default network credentials.
        /// </summary>
        private static NetworkCredential fProxyCredentials = CredentialCache.DefaultNetworkCredentials;
        private static NetworkCredential fNetworkCredentials = CredentialCache.DefaultNetworkCredentials;

        /// <summary>
        /// Cached only once a User-Agent has been built with no part failing.
        /// </summary>
        private static string fUserAgent;
        private bool fHashValidationFailed;

        /// <summary>
        /// Buffer size for the file streams, the read loops and the lower bound of the hash chunk
        /// buffer.
        /// </summary>
        public static readonly int BufSize = 4096;

        public HttpServiceCall(WHttpRequest req)
        {
            // Logger and preferences are resolved from the IoC container, so both must be
            // registered before a call is built.
            fLog = IoC.Get<ILogEx>();
            fPrefs = IoC.Get<WViewerPrefs>();
            fReq = req;
            fHttpAuth = new HttpAuthorization();
            fResponseString = string.Empty;
            fHashValidationFailed = false;
        }

        public HttpServiceCall(string url) : this(new WHttpRequest(url)) { }

        /// <summary>
        /// Builds a string shaped like "product/version (OS name/OS info; culture; MSIE/version;
        /// platform, build) brand". Each part sits in its own try block, so one failing part only
        /// leaves that part out. Any failure, including a failed brand lookup, clears success, so
        /// the partial string is returned but not cached, and the next read tries again.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                if (!string.IsNullOrEmpty(fUserAgent))
                {
                    return fUserAgent;
                }

                bool success = true;

                IBrand productBrand = null;

                try
                {
                    productBrand = IoC.Get<IBrand>();
                }
                catch (Exception) { success = false; }

                var buf = new StringBuilder();

                buf.Append("JalreRio-Bookshelf/");
                buf.Append("7.6.5");
                buf.Append(" (");

                try
                {
                    buf.Append(SystemProfile.OperatingSystemName);
                    buf.Append("/");
                    buf.Append(SystemProfile.OperatingSystemInfo);
                    buf.Append("; ");
                }
                catch (Exception) { success = false; }

                try
                {
                    buf.Append(Thread.CurrentThread.CurrentCulture);
                    buf.Append("; ");
                }
                catch (Exception) { success = false; }

                try
                {
                    buf.Append("MSIE/");
                    buf.Append(SystemProfile.InternetExplorerVersion);
                    buf.Append("; ");
                }
                catch (Exception) { success = false; }

                try
                {
                    buf.Append(WOSVersion.Platform);
                    buf.Append(", ");
                    buf.Append(WOSVersion.Build);
                }
                catch (Exception) { success = false; }

                // Written outside the try blocks, so the parentheses stay balanced even when every
                // inner part failed.
                buf.Append(") ");

                try
                {
                    // An unresolved brand leaves the string ending with ") " and nothing after it.
                    if (productBrand != null)
                    {
                        buf.Append(productBrand.ProductName);
                    }
                }
                catch (Exception) { success = false; }

                if (success)
                {
                    fUserAgent = buf.ToString();
                }

                return buf.ToString();
            }
        }

        public WHttpRequest HttpRequest
        {
            get
            {
                return fReq;
            }
        }

        public bool HashValidationFailed
        {
            get
            {
                return fHashValidationFailed;
            }
        }

        /// <summary>
        /// Passing true lets GetWriter append to a file left by an earlier partial download, which
        /// is what makes a resume possible.
        /// </summary>
        public void Exec()
        {
            Exec(GetWriter(true));
        }

        public void Exec(BinaryWriter writer)
        {
            // The writer is stored before Start so ExecuteTask sees it; passing null selects text
            // mode.
            fWriter = writer;
            fLog.Info("Run http request for " + fReq.URL);
            fReq.RequestState = WHttpRequestState.Running;
            Start();
        }

        /// <summary>
        /// Returns null when the response is not to be saved. For a User location it appends only
        /// when appending is allowed, the file exists and the request holds an ETag; otherwise it
        /// creates or truncates the file. A Temp location always gets a new temporary file, and its
        /// path is written back to DownloadLocation. A failure outside the inner recovery is stored
        /// in fError and yields null.
        /// </summary>
        protected BinaryWriter GetWriter(bool bCanAppend)
        {
            BinaryWriter writer = null;

            if (fReq.ResponseLocation == WHttpResponseLocation.None)
            {
                return writer;
            }

            try
            {
                if (fReq.ResponseLocation == WHttpResponseLocation.User)
                {
                    try
                    {
                        if (bCanAppend && File.Exists(fReq.DownloadLocation) && !string.IsNullOrWhiteSpace(fReq.ETag))
                        {
                            fLog.Info("Append to existing file: " + fReq.DownloadLocation);
                            writer = new BinaryWriter(new BufferedStream(new FileStream(
                                fReq.DownloadLocation, FileMode.Append, FileAccess.Write), BufSize));
                        }
                        else
                        {
                            fLog.Info("Create new file: " + fReq.DownloadLocation);
                            writer = new BinaryWriter(new BufferedStream(File.Create(fReq.DownloadLocation), BufSize));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Falls back to a fresh temporary file. The ETag is cleared because the
                        // stored resume point belonged to the file that could not be opened.
                        fReq.DownloadLocation = Path.GetTempFileName();
                        fReq.ETag = string.Empty;

                        fLog.Warn("HttpServiceCall - GetWriter error: " + ex);

                        fLog.Info("Autorecovery - Create temp file: " + fReq.DownloadLocation);

                        writer = new BinaryWriter(new BufferedStream(File.Create(fReq.DownloadLocation), BufSize));
                    }
                }
                else if (fReq.ResponseLocation == WHttpResponseLocation.Temp)
                {
                    fReq.DownloadLocation = Path.GetTempFileName();
                    fLog.Info("Create temp file: " + fReq.DownloadLocation);
                    writer = new BinaryWriter(new BufferedStream(File.Create(fReq.DownloadLocation), BufSize));
                }
            }
            catch (Exception ex)
            {
                fError = ex;
                writer = null;
            }

            return writer;
        }

        /// <summary>
        /// Returns true, which makes ExecuteTask retry, only for a WebException carrying an
        /// HttpWebResponse whose 401 or 407 challenge names a recognised scheme and whose prompt
        /// left a user name. For example, 401 with `Basic realm="Books"` gives Kind "Basic" and
        /// Realm "Books", then prompts.
        /// </summary>
        protected bool AuthenticationChallenge(Exception ex)
        {
            var webEx = ex as WebException;

            if (webEx == null)
            {
                return false;
            }

            var webResponse = webEx.Response as HttpWebResponse;

            if (webResponse == null)
            {
                return false;
            }

            // Resets any earlier challenge and credentials so a stale realm or user name cannot
            // carry into this one.
            fHttpAuth.Clear();

            if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
                fHttpAuth.ChallengeHeader = WwwAuthenticate;
                fHttpAuth.ChallengeValue = webResponse.GetResponseHeader(fHttpAuth.ChallengeHeader);
            }
            else if (webResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                fHttpAuth.ChallengeHeader = ProxyAuthenticate;
                fHttpAuth.ChallengeValue = webResponse.GetResponseHeader(fHttpAuth.ChallengeHeader);
            }

            // For any status other than 401 or 407, ChallengeValue is still empty after Clear, so
            // the error is not treated as a challenge.
            if (fHttpAuth.ChallengeValue.Equals(string.Empty))
            {
                return false;
            }

            // Kind is filled only when the header matches the realm pattern, so a bare challenge
            // such as "NTLM" with no quoted realm leaves Kind empty and returns false.
            if (!fHttpAuth.Kind.Equals(string.Empty))
            {
                fHttpAuth.Uri = webResponse.ResponseUri;

                if (fHttpAuth.IsBasic())
                {
                    fLog.Info("HttpServiceCall - Basic challenge: " + fHttpAuth.ChallengeValue);
                    CredentialsPrompt();
                    return fHttpAuth.Valid();
                }
                else if (fHttpAuth.IsDigest())
                {
                    fLog.Info("HttpServiceCall - Digest challenge: " + fHttpAuth.ChallengeValue);
                    CredentialsPrompt();
                    return fHttpAuth.Valid();
                }
                else if (fHttpAuth.IsNtlm() || fHttpAuth.IsKerberos())
                {
                    fLog.Warn("HttpServiceCall - {0} authorization requested but not handled.", fHttpAuth.Kind);
                    CredentialsPrompt();
                    return fHttpAuth.Valid();
                }
                else
                {
                    fLog.Warn("HttpServiceCall - Unexpected authorization challenge: " + fHttpAuth.ChallengeValue);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the prompt through the dispatcher of the calling thread and blocks until the
        /// callback has finished, so the credentials are in place before AuthenticationChallenge
        /// checks Valid.
        /// </summary>
        protected void CredentialsPrompt()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback((a) =>
            {
                SystemCredentialsPrompt();
                return null;
            }), null);
        }

        /// <summary>
        /// The first call creates and configures the dialog from the realm and target name. A later
        /// call, meaning the earlier credentials were rejected, reuses it and first deletes the
        /// stored credential with the same target name so it is not offered again. OK copies the
        /// name and password and applies them through SetCredentials.
        /// </summary>
        protected void SystemCredentialsPrompt()
        {
            if (fCredDlg == null)
            {
                fCredDlg = new Kerr.PromptForCredential();
                fCredDlg.Title = Resources.CredentialsPromptTitle;

                // With no realm in the challenge, the message that does not mention a realm is
                // used.
                if (fHttpAuth.Realm.Equals(string.Empty))
                {
                    fCredDlg.Message = Resources.CredentialsDialogLine2a;
                }
                else
                {
                    fCredDlg.Message = string.Format(Resources.CredentialsDialogLine2b, fHttpAuth.Realm);
                }

                // The credential store keys on this name. The same header, scheme and realm give
                // the same name, which is how the lookup below finds the earlier entry.
                fCredDlg.TargetName = fHttpAuth.TargetName;
                fCredDlg.GenericCredentials = true;
                fCredDlg.ExpectConfirmation = true;
                fCredDlg.DoNotPersist = false;
                fCredDlg.ShowSaveCheckBox = false;
                fCredDlg.ExcludeCertificates = true;
                fCredDlg.RequireCertificate = false;
                fCredDlg.RequireSmartCard = false;
            }
            else
            {
                using (var set = new Kerr.CredentialSet())
                {
                    foreach (var cred in set)
                    {
                        if (cred.TargetName.Equals(fHttpAuth.TargetName))
                        {
                            fLog.Info("Clearing cached credential: " + cred.TargetName);
                            cred.Delete();
                            break;
                        }
                    }
                }
            }

            if (DialogResult.OK == fCredDlg.ShowDialog())
            {
                fHttpAuth.UserName = fCredDlg.UserName;
                fHttpAuth.Password = fCredDlg.Password;
                SetCredentials();
            }
        }

        protected void SetCredentials()
        {
            // Valid only checks that a user name was entered, so an empty password still sets
            // credentials.
            if (fHttpAuth.Valid())
            {
                // A 401 challenge sets the credentials sent to the server; any other header, in
                // practice 407, sets the proxy credentials. BasicPassword turns the SecureString
                // into the plain string NetworkCredential takes.
                if (fHttpAuth.ChallengeHeader.Equals(WwwAuthenticate))
                {
                    fLog.Info("Setting network credentials " + fHttpAuth.Domain);

                    fNetworkCredentials = fHttpAuth.Domain.Equals(string.Empty) ?
                        new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword) :
                        new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword, fHttpAuth.Domain);
                }
                else
                {
                    fLog.Info("Setting proxy credentials " + fHttpAuth.Domain);

                    fProxyCredentials = fHttpAuth.Domain.Equals(string.Empty) ?
                        new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword) :
                        new NetworkCredential(fHttpAuth.UserName, fHttpAuth.BasicPassword, fHttpAuth.Domain);
                }
            }
            else
            {
                fLog.Warn("HttpAuthorizaton is not valid.");
            }
        }

        /// <summary>
        /// Called after a response arrives, which means any credentials in use were accepted. On
        /// the OS versions matched by the check it only clears the state; otherwise it first lets
        /// the dialog confirm the credentials to the store.
        /// </summary>
        protected void SaveAuthorization()
        {
            if (SystemProfile.OperatingSystemInfo.StartsWith("5.0") || Environment.OSVersion.Version.Major < 5)
            {
                fHttpAuth.Clear();
                return;
            }

            ConfirmCredentials();
            fHttpAuth.Clear();
       }

        /// <summary>
        /// Confirms only when a user name was given and the save box was checked. The dialog is
        /// always disposed and set to null, so the next challenge builds a fresh one.
        /// </summary>
        private void ConfirmCredentials()
        {
            if (fCredDlg != null)
            {
                if (fHttpAuth.Valid() && fCredDlg.SaveChecked)
                {
                    fCredDlg.ConfirmCredentials();
                }

                fCredDlg.Dispose();
                fCredDlg = null;
            }
        }

        /// <summary>
        /// Each pass sends the request once. A pass that finishes without an exception ends the
        /// loop at the final break. On an exception, if passes remain and AuthenticationChallenge
        /// got credentials, the loop continues; otherwise the partial file is deleted unless the
        /// task was canceled, and the exception is rethrown to the base task. With MaxRetry 3, an
        /// exception on the third pass is rethrown without prompting.
        /// </summary>
        protected override void ExecuteTask(object sender, DoWorkEventArgs e)
        {
            // Stays true when the loop leaves through a break (request missing, canceled, or
            // processing returned false), so the writer is still open and is closed after the
            // loop. A normal pass closes it itself and clears this flag.
            var released = true;

            for (var indx = 0; indx < MaxRetry; indx++)
            {
                try
                {
                    fLog.Light("Exec request: {0}", fReq.URL);

                    if (fReq == null)
                    {
                        break;
                    }
                    else if (fError != null && !IsCanceled())
                    {
                        throw fError;
                    }
                    else if (IsCanceled())
                    {
                        break;
                    }

                    var webReq = (HttpWebRequest)WebRequest.Create(fReq.URL);

                    var headers = fReq.Headers;

                    // Accept is taken out of the collection and set through the Accept property
                    // instead, because HttpWebRequest rejects that restricted header in its
                    // Headers collection.
                    var accept = string.Empty;

                    if (headers["Accept"] != null)
                    {
                        accept = headers["Accept"];
                        headers.Remove("Accept");
                    }

                    if (headers.Count > 0)
                    {
                        webReq.Headers = headers;

                        if (fLog.Level >= LogLevel.Verbose)
                        {
                            var buf = new StringBuilder();

                            foreach (var key in webReq.Headers.AllKeys)
                            {
                                buf.Append(key);
                                buf.Append(": ");

                                // Values of the API key and access token headers are masked in the
                                // verbose log.
                                if (key.Equals("X-JalreRio-API-Key") || key.Equals("X-JalreRio-Access-Token"))
                                {
                                    buf.Append("********");
                                }
                                else
                                {
                                    buf.Append(webReq.Headers[key]);
                                }

                                buf.Append("\n");
                            }

                            fLog.Verbose("Headers (Request): \n" + buf);
                        }
                    }
                    
                    webReq.AllowAutoRedirect = true;
                    webReq.KeepAlive = true;
                    webReq.UserAgent = UserAgent;

                    if (!string.IsNullOrEmpty(accept))
                    {
                        webReq.Accept = accept;
                    }

                    // Turning on automatic decompression also makes HttpWebRequest send an
                    // Accept-Encoding header for gzip and deflate.
                    webReq.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                    try
                    {
                        // Timeout is read in minutes and converted to milliseconds: the default of
                        // 5 gives 300000 ms. If reading the preference throws, the timeout is
                        // 120000 ms.
                        var minutes = fPrefs.GetIntValue("DownloadTimeoutMinutes", 5);
                        webReq.Timeout = 60000 * minutes;
                    }
                    catch (Exception)
                    {
                        webReq.Timeout = 120000;
                    }

                    var start = 0;

                    if (fWriter != null)
                    {
                        fLog.Verbose("Request is a download");

                        // Resume: Range starts at the current file length and If-Range carries the
                        // ETag. With a 1048576-byte file the request asks for bytes=1048576-, and
                        // the server sends 206 only if its ETag still matches; otherwise it sends
                        // the whole body.
                        if (!fReq.ETag.Equals(string.Empty))
                        {
                            webReq.Headers.Add("If-Range", fReq.ETag);
                            var fileInfo = new FileInfo(fReq.DownloadLocation);
                            start = (int)fileInfo.Length;
                            webReq.AddRange(start);
                        }
                    }

                    // POST and PUT use the same steps: content type defaults to application/xml,
                    // ContentLength is the byte length of PostData, and the body is written before
                    // GetResponse. GetPostData is used only for logging, showing the text when it
                    // is non-empty and otherwise just the size.
                    if (fReq.IsPost)
                    {
                        webReq.Method = "POST";

                        var buf = fReq.PostData;
                        var type = fReq.ContentType;

                        if (type.Equals(string.Empty))
                        {
                            type = "application/xml";
                        }

                        webReq.ContentType = type;
                        webReq.ContentLength = buf.Length;

                        var data = fReq.GetPostData();
                        if (data.Length > 0)
                        {
                            fLog.Light("Request method is POST. {0}\n{1}", type, data);
                        }
                        else
                        {
                            fLog.Light("Request method is POST. Binary post data size = " + buf.Length);
                        }

                        var postStream = webReq.GetRequestStream();
                        postStream.Write(buf, 0, buf.Length);
                        postStream.Close();
                    }
                    else if (fReq.IsPut)
                    {
                        webReq.Method = "PUT";
                        var buf = fReq.PostData;
                        var type = fReq.ContentType;

                        if (type.Equals(string.Empty))
                        {
                            type = "application/xml";
                        }

                        webReq.ContentType = type;
                        webReq.ContentLength = buf.Length;

                        var data = fReq.GetPostData();
                        if (data.Length > 0)
                        {
                            fLog.Light("Request method is PUT. {0}\n{1}", type, data);
                        }
                        else
                        {
                            fLog.Light("Request method is PUT. Binary post data size = " + buf.Length);
                        }

                        var putStream = webReq.GetRequestStream();
                        putStream.Write(buf, 0, buf.Length);
                        putStream.Close();
                    }
                    else if (fReq.IsDelete)
                    {
                        fLog.Light("Request method is DELETE");
                        webReq.Method = "DELETE";
                    }
                    else
                    {
                        fLog.Light("Request method is GET");
                        webReq.Method = "GET";
                    }

                    // The shared static credentials are attached on every pass, so credentials set
                    // by a prompt are used on the retry.
                    webReq.Credentials = fNetworkCredentials;
                    webReq.Proxy.Credentials = fProxyCredentials;

                    // A maximum of -1 matches how the processing methods report a response of
                    // unknown length.
                    ReportProgress(0, -1);

                    // GetResponse throws a WebException for 401, 407 and other error statuses,
                    // which sends control to the catch and AuthenticationChallenge.
                    using (var response = (HttpWebResponse)webReq.GetResponse())
                    {
                        SaveAuthorization();

                        if (IsCanceled()) break;

                        // Each response header is also copied onto the request so callers can read
                        // it.
                        if (response.Headers != null && response.Headers.Count > 0)
                        {
                            var buf = new StringBuilder();

                            foreach (var key in response.Headers.AllKeys)
                            {
                                buf.Append(key);
                                buf.Append(": ");
                                buf.Append(response.Headers[key]);
                                buf.Append("\n");
                                fReq.SetResponseHeader(key, response.Headers[key]);
                            }

                            fLog.General("Headers (response): \n{0}", buf);
                        }

                        // ContentLength is -1 when the server sends none, which skips the
                        // free-space check and makes progress report an unknown maximum.
                        var length = (int)response.ContentLength;

                        if (length > 0 && !fReq.RootFolder.Equals(string.Empty))
                        {
                            var di = Win32Func.GetDiskFreeSpace(fReq.RootFolder);
                            if (di.ulFreeBytesAvailable < (ulong) length)
                            {
                                throw new Exception(Properties.Resources.InsufficientSpaceOnDrive);
                            }                            
                        }

                        // A resume was requested (stored ETag, non-empty file) but the server did
                        // not answer 206, so the full body is coming. The partial file is deleted
                        // and reopened with appending off, and start goes back to 0.
                        if (response.StatusCode != HttpStatusCode.PartialContent &&
                            !fReq.ETag.Equals(string.Empty) &&
                            new FileInfo(fReq.DownloadLocation).Length > 0)
                        {                            
                            fLog.General("Server didn't return partial content. No resume.");
                            start = 0;
                            CloseStream(inDelete: true);
                            fWriter = GetWriter(false);
                        }

                        var stream = response.GetResponseStream();

                        if (fWriter != null)
                        {
                            // The new ETag is only taken when resume is allowed and the response
                            // is saved; otherwise it stays empty.
                            var etag = string.Empty;
                            if (fReq.AllowResume && fReq.ResponseLocation != WHttpResponseLocation.None)
                            {
                                etag = response.Headers["ETag"] ?? string.Empty;
                            }

                            // A stored ETag that differs from the new one means the partial file
                            // belongs to another version, so it is discarded and the download
                            // starts from zero. An empty new ETag with a stored one also restarts.
                            if (fReq.ETag.Length > 0 && !fReq.ETag.Equals(etag))
                            {
                                fLog.General("ETag does not match. No resume.");
                                start = 0;
                                CloseStream(inDelete:true);
                                fWriter = GetWriter(false);
                            }

                            // The new ETag is stored on the request through the current thread's
                            // dispatcher, so a later Exec can resume from it.
                            if (etag.Length > 0)
                            {
                                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback((a) =>
                                {
                                    fReq.ETag = etag;
                                    return null;
                                }), null);
                            }

                            // False means the task was canceled or a hash check failed; the break
                            // leaves released true so the writer is closed after the loop.
                            if (!ProcessBinaryStream(stream, start, length))
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (!ProcessTextStream(stream, start, length))
                            {
                                break;
                            }
                        }
                    }

                    if (IsCanceled())
                    {
                        break;
                    }

                    // Normal completion keeps the file and clears released so the writer is not
                    // closed a second time.
                    CloseStream(inDelete: false);
                    released = false;
                }
                catch (Exception ex)
                {
                    // Only a last pass or an error that is not an answered challenge ends the task
                    // with an exception.
                    if (indx >= MaxRetry - 1 || !AuthenticationChallenge(ex))
                    {
                        if (!IsCanceled())
                        {
                            CloseStream(inDelete: true);
                        }

                        throw;
                    }
                    continue;
                }

                break;
            }

            try
            {
                if (released)
                {
                    // Keeps the partial file when the request allows resume and deletes it
                    // otherwise.
                    CloseStream(inDelete: !fReq.AllowResume);
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Acts only when a writer is open for a saved response. Flush or close errors are logged,
        /// and fWriter is reset only if closing succeeded. Deleting the file is optional and its
        /// errors are also logged.
        /// </summary>
        private void CloseStream(bool inDelete)
        {
            if (fWriter != null && fReq.ResponseLocation != WHttpResponseLocation.None)
            {
                try
                {
                    fWriter.Flush();
                    fWriter.Close();
                    fWriter = null;
                }
                catch (Exception ex)
                {
                    fLog.Error(ex);
                }

                if (inDelete)
                {
                    try
                    {
                        if (File.Exists(fReq.DownloadLocation))
                        {
                            File.Delete(fReq.DownloadLocation);
                        }
                    }
                    catch (Exception ex)
                    {
                        fLog.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Also treats a request marked Cancelled as canceled, and calls CancelAsyncTask so the
        /// task's own Cancelled flag, which OnNotifyEnd checks, follows it.
        /// </summary>
        private bool IsCanceled()
        {
            if (Cancelled)
            {
                return true;
            }
            
            if (fReq.RequestState == WHttpRequestState.Cancelled)
            {
                CancelAsyncTask();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Copies the body into fWriter and returns false on cancel or on a hash mismatch. The
        /// progress maximum is length+start because a ranged response's length covers only the
        /// remaining bytes: start 1000 and length 500 give a maximum of 1500. With a hash chunk
        /// size, bytes are buffered until a chunk is full, and a chunk is written only after its
        /// MD5 matches the list.
        /// </summary>
        private bool ProcessBinaryStream(Stream stream, int start, int length)
        {
            fLog.Verbose("ProcessBinaryStream(s, {0}, {1})", start, length);

            if (length > 0)
            {
                ReportProgress(start, length+start);
            }
            else
            {
                ReportProgress(start, length);
            }

            var reader = new BinaryReader(new BufferedStream(stream, BufSize));

            var outBeat = DateTime.Now;
            long nextBeat = 0;
            var readCount = 1;
            var position = start;

            var chunkSize = Math.Max(fReq.HashChunkSize, BufSize);
            var buf = new byte[chunkSize];
            var currChunkSize = 0;
            var currChunk = 0;

            var hashList = fReq.HashList;

            // The chunk index for a resumed file comes from its length, which must be a whole
            // number of chunks. With 65536-byte chunks, a 131072-byte file starts at chunk 2,
            // while a 100000-byte file switches hashing off for the rest of the download.
            if (!string.IsNullOrEmpty(fReq.DownloadLocation) && fReq.HashChunkSize > 0)
            {
                var info = new FileInfo(fReq.DownloadLocation);
                if (info.Length % fReq.HashChunkSize != 0)
                {
                    fReq.HashChunkSize = 0;
                }
                else
                {
                    currChunk = (int) (info.Length / fReq.HashChunkSize);
                }
            }

            while (readCount > 0)
            {
                // Limits each read to the space left in buf, so a hashed chunk fills exactly.
                // Without hashing, currChunkSize stays 0 and each read asks for BufSize bytes.
                var bufSize = Math.Min(BufSize, chunkSize-currChunkSize);
                readCount = reader.Read(buf, currChunkSize, bufSize);

                // Cancellation is checked after every read, and the reader is closed before
                // returning.
                if (IsCanceled())
                {
                    reader.Close();
                    return false;
                }

                if (readCount > 0)
                {
                    position += readCount;

                    if (fReq.HashChunkSize <= 0)
                    {
                        fWriter.Write(buf, 0, readCount);
                    }
                    else
                    {
                        currChunkSize += readCount;

                        if (currChunkSize == fReq.HashChunkSize)
                        {
                            if (ValidateHash(hashList[currChunk], buf, currChunkSize))
                            {
                                fWriter.Write(buf, 0, currChunkSize);
                                // Called after each chunk that passes validation.
                                fReq.ClearRetryCount();
                                currChunkSize = 0;
                                ++currChunk;
                            }
                            else
                            {
                                // The flag makes OnNotifyEnd mark the request Failed; nothing from
                                // the bad chunk has been written.
                                fHashValidationFailed = true;
                                reader.Close();
                                return false;
                            }
                        }
                    }

                    var endBeat = DateTime.Now;

                    // Throttles progress reports: nextBeat grows by 2000000 ticks (0.2 s) after
                    // each report and is compared with the time elapsed since the start, so there
                    // are about five reports a second at most.
                    if (endBeat.Ticks - outBeat.Ticks > nextBeat)
                    {
                        nextBeat += 2000000;

                        if (length > 0)
                        {
                            ReportProgress(position, length+start);
                        }
                        else
                        {
                            ReportProgress(position, length);
                        }
                    }
                }
                else if (fReq.HashChunkSize > 0 && currChunkSize > 0)
                {
                    if (ValidateHash(hashList[currChunk], buf, currChunkSize))
                    {
                        fWriter.Write(buf, 0, currChunkSize);
                        fReq.ClearRetryCount();
                        currChunkSize = 0;
                        ++currChunk;
                    }
                    else
                    {
                        fHashValidationFailed = true;
                        reader.Close();
                        return false;
                    }
                }
            }

            // A last report is made after the stream ends so the final position is always sent.
            if (length > 0)
            {
                ReportProgress(position, length+start);
            }
            else
            {
                ReportProgress(position, length);
            }

            reader.Close();
            return true;
        }

        /// <summary>
        /// Hashes the first bufSize bytes with MD5 and formats the result as lowercase hex with no
        /// dashes, so bytes 0A FF become "0aff". The comparison is exact, so entries in the hash
        /// list must be lowercase.
        /// </summary>
        private bool ValidateHash(string hash, byte[] buf, int bufSize)
        {
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                var calcHash = BitConverter.ToString(md5.ComputeHash(buf, 0, bufSize)).Replace("-", string.Empty).ToLowerInvariant();
                return hash.Equals(calcHash);
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }

            return true;
        }

        /// <summary>
        /// Decodes the body as UTF-8 and collects it in a StringBuilder sized to the content length
        /// when it is known. Position counts characters, not bytes, so progress against a byte
        /// length is approximate for multi-byte text.
        /// </summary>
        private bool ProcessTextStream(Stream stream, int start, int length)
        {
            fLog.Verbose("ProcessTextStream(s, {0}, {1})", start, length);

            if (length > 0)
            {
                ReportProgress(start, length+start);
            }
            else
            {
                ReportProgress(start, length);
            }

            var reader = new StreamReader(new BufferedStream(stream, BufSize), Encoding.UTF8);
            var buf = length > 0 ? new StringBuilder(length) : new StringBuilder();

            var outBeat = DateTime.Now;
            long nextBeat = 0;
            var readCount = 1;
            var position = start;
            var chars = new char[BufSize];

            while (readCount > 0)
            {
                readCount = reader.Read(chars, 0, BufSize);

                if (IsCanceled())
                {
                    reader.Close();
                    return false;
                }

                if (readCount > 0)
                {
                    position += readCount;
                    buf.Append(chars, 0, readCount);

                    var endBeat = DateTime.Now;

                    if (endBeat.Ticks - outBeat.Ticks > nextBeat)
                    {
                        nextBeat += 2000000;

                        if (length > 0)
                        {
                            ReportProgress(position, length+start);
                        }
                        else
                        {
                            ReportProgress(position, length);
                        }
                    }
                }
            }

            if (length > 0)
            {
                ReportProgress(position, length+start);
            }
            else
            {
                ReportProgress(position, length);
            }

            reader.Close();

            // Kept here until OnNotifyEnd hands it to the request.
            fResponseString = buf.ToString();

            if (fLog.Level >= LogLevel.Verbose)
            {
                // In verbose mode an XML body is parsed and re-indented for the log; XmlResolver
                // is null so no external resources are fetched while parsing.
                if (fResponseString.StartsWith("<?xml"))
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.LoadXml(fResponseString);
                    var xmlStream = new MemoryStream();
                    var xmlTextWriter = new XmlTextWriter(xmlStream, Encoding.UTF8) { Formatting = Formatting.Indented };
                    doc.Save(xmlTextWriter);
                    xmlStream.Position = 0;
                    var xmlAsText = new StreamReader(xmlStream).ReadToEnd();
                    fLog.Verbose("\n{0}", xmlAsText);
                }
                else
                {
                    fLog.Verbose("\n{0}", fResponseString);
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the request's error text. For an HTTP status error it keeps the message from the
        /// first "(" on, turning "The remote server returned an error: (404) Not Found." into
        /// "(404) Not Found.". A "(" at index 0 or no "(" keeps the whole message. Other web
        /// failures give the status name, such as Timeout, and any other exception gives its
        /// message.
        /// </summary>
        private void SetError(Exception ex)
        {
            var webEx = ex as WebException;

            if (webEx != null)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    var indx = webEx.Message.IndexOf("(");

                    if (indx > 0)
                    {
                        fReq.Error = webEx.Message.Substring(indx);
                    }
                    else if (webEx.Message.Length > 0)
                    {
                        fReq.Error = webEx.Message;
                    }
                    else
                    {
                        fReq.Error = webEx.Status.ToString();
                    }
                }
                else
                {
                    fReq.Error = webEx.Status.ToString();
                }
            }
            else
            {
                fReq.Error = ex.Message;
            }
        }

        protected override void OnNotifyStart()
        {
            // A request canceled before the task starts is not marked Running.
            if (IsCanceled())
            {
                return;
            }

            fReq.RequestState = WHttpRequestState.Running;

            base.OnNotifyStart();
        }

        /// <summary>
        /// Precedence is canceled, then hash failure, then error, then success, so a canceled
        /// download that also hit a bad hash ends as Cancelled. The response string is moved to the
        /// request only when non-empty. Exceptions here are logged so the base handler still runs.
        /// </summary>
        protected override void OnNotifyEnd()
        {
            try
            {
                if (Cancelled)
                {
                    fReq.RequestState = WHttpRequestState.Cancelled;
                }
                else if (HashValidationFailed)
                {
                    fReq.RequestState = WHttpRequestState.Failed;
                }
                else if (Error != null)
                {
                    SetError(Error);
                    fReq.RequestState = WHttpRequestState.HasError;
                }
                else
                {
                    if (!fResponseString.Equals(string.Empty))
                    {
                        fReq.ResponseString = fResponseString;
                        fResponseString = string.Empty;
                    }

                    fReq.RequestState = WHttpRequestState.Ended;
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }

            base.OnNotifyEnd();
        }

        protected override void OnNotifyProgress(AsyncTaskProgressEventArgs e)
        {
            // Forwards each progress report to the request.
            fReq.SetProgress(e.State.Pos, e.State.Max);

            base.OnNotifyProgress(e);
        }
    }

    /// <summary>
    /// Holds one parsed authentication challenge and the credentials entered for it. Setting
    /// ChallengeValue parses the scheme and realm, and setting either challenge property empties
    /// the cached target name so it is rebuilt from the new values.
    /// </summary>
    public class HttpAuthorization
    {
        /// <summary>
        /// Group 1 is the first run of non-space characters (the scheme) and group 2 is the quoted
        /// realm: `Digest realm="api", nonce="x"` gives "Digest" and "api". A challenge with no
        /// quoted realm does not match.
        /// </summary>
        private static readonly Regex RealmRegex =
            new Regex("([^\\s]*).*realm=[\"]([^\"]*)[\"]", RegexOptions.IgnoreCase);

        private string fChallengeHeader;
        private string fChallengeValue;
        private string fTargetName;

        public string Realm { get; private set; }
        public string Kind { get; private set; }
        public string UserName { get; set; }
        public System.Security.SecureString Password { get; set; }
        /// <summary>
        /// Reading gives a plain-text copy of the SecureString; writing takes any string and
        /// rebuilds the SecureString from it.
        /// </summary>
        public string BasicPassword { get { return GetBasicPassword(); } set { SetPassword(value); } }
        public Uri Uri { get; set; }

        public string ChallengeHeader
        {
            get
            {
                return fChallengeHeader;
            }
            set
            {
                fChallengeHeader = value;
                fTargetName = string.Empty;
            }
        }

        public string ChallengeValue
        {
            get
            {
                return fChallengeValue;
            }
            set
            {
                fChallengeValue = value;
                fTargetName = string.Empty;
                ProcessChallenge();
            }
        }

        public string Domain { get; set; }

        /// <summary>
        /// Built on first use as a fixed prefix followed by the header, scheme and realm, separated
        /// by backslashes, and cached until a challenge property changes.
        /// </summary>
        public string TargetName
        {
            get
            {
                if (fTargetName.Equals(string.Empty))
                {
                    fTargetName = "Bookshelf\\\\" + fChallengeHeader + "\\" + Kind + "\\" + Realm;
                }

                return fTargetName;
            }
        }

        public HttpAuthorization()
        {
            Clear();
        }

        /// <summary>
        /// Resets the challenge, parsed values, user name, domain and password to empty; the cached
        /// target name and Uri are left unchanged.
        /// </summary>
        public void Clear()
        {
            fChallengeHeader = string.Empty;
            fChallengeValue = string.Empty;
            Realm = string.Empty;
            Kind = string.Empty;
            UserName = string.Empty;
            Password = new System.Security.SecureString();
            Domain = string.Empty;
        }

        /// <summary>
        /// Only a non-empty user name counts; the password is not checked.
        /// </summary>
        public bool Valid()
        {
            return UserName.Length > 0;
        }

        public bool IsBasic()
        {
            // The scheme tests lower-case Kind, so they ignore case; NTLM and Kerberos match on a
            // prefix.
            return Kind.ToLower().Equals("basic");
        }

        public bool IsDigest()
        {
            return Kind.ToLower().Equals("digest");
        }

        public bool IsNtlm()
        {
            return Kind.ToLower().StartsWith("ntlm");
        }

        public bool IsKerberos()
        {
            return Kind.ToLower().StartsWith("kerberos");
        }

        private void ProcessChallenge()
        {
            // Without a match, Kind and Realm keep their previous values, which are empty after
            // Clear.
            var match = RealmRegex.Match(ChallengeValue);
            if (match.Success)
            {
                Kind = match.Groups[1].ToString();
                Realm = match.Groups[2].ToString();
            }
        }

        private string GetBasicPassword()
        {
            // The BSTR holding the plain text is freed in the finally block even if the conversion
            // throws.
            IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(Password);

            try
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeBSTR(bstr);
            }
        }

        private void SetPassword(IEnumerable<char> password)
        {
            // A new SecureString replaces the old one and is filled character by character.
            Password = new System.Security.SecureString();

            foreach (var c in password)
            {
                Password.AppendChar(c);
            }
        }
    }
}
