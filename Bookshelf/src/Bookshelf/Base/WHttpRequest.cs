namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Where a request is: Idle until queued; Pending in a queue; Running, then Ended, HasError, Failed (a hash check
    /// failed) or Cancelled while it executes; a request manager reports InProgress, Complete and Error to its callers.
    /// </summary>
    public enum WHttpRequestState
    {
        Idle,
        Pending,
        Running,
        InProgress,
        Ended,
        Complete,
        HasError,
        Error,
        Failed,
        Cancelled
    }

    /// <summary>Where the response goes: the response string (None), a user file, a temporary file, or a download file.</summary>
    public enum WHttpResponseLocation
    {
        None,
        User,
        Temp,
        Download,
        UseBinary
    }

    /// <summary>
    /// One HTTP request of the engine. It is raised through WHttpRequestObserver, executed by the shell and answered
    /// back into it (ResponseString, RequestState, Error, progress).
    /// </summary>
    public class WHttpRequest : IDisposable
    {
        #region private variables

        private static int fNextID;

        private readonly int fID;
        private readonly string fURL;
        private readonly List<KeyValuePair<string, string>> fParams = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> fHeaders = new Dictionary<string, string>();
        private readonly Dictionary<string, string> fResponseHeaders = new Dictionary<string, string>();
        private string fMethod = "GET";
        private byte[] fPostData = new byte[0];
        private string fPostText = string.Empty;
        private string fContentType = string.Empty;
        private WHttpRequestState fState = WHttpRequestState.Idle;
        private readonly Queue<WHttpRequestState> fPendingStates = new Queue<WHttpRequestState>();
        private bool fRaising;
        private long fProgressPos;
        private long fProgressMax;

        #endregion

        public event EventHandler StateChanged;
        public event EventHandler ProgressChanged;

        public WHttpRequest(string inURL)
        {
            fID = Interlocked.Increment(ref fNextID);
            fURL = inURL;
            ResponseLocation = WHttpResponseLocation.None;
            DownloadLocation = string.Empty;
            ETag = string.Empty;
            Error = string.Empty;
            ResponseString = string.Empty;
            HashList = new string[0];
        }

        public int ID
        {
            get { return fID; }
        }

        /// <summary>The address with the parameters set by SetParam as its query.</summary>
        public string URL
        {
            get
            {
                if (fParams.Count == 0)
                {
                    return fURL;
                }
                var url = new StringBuilder(fURL);
                foreach (KeyValuePair<string, string> param in fParams)
                {
                    url.Append(url.ToString().IndexOf('?') < 0 ? '?' : '&');
                    url.Append(Uri.EscapeDataString(param.Key)).Append('=').Append(Uri.EscapeDataString(param.Value));
                }
                return url.ToString();
            }
        }

        public void SetParam(string inName, string inValue)
        {
            fParams.Add(new KeyValuePair<string, string>(inName, inValue ?? string.Empty));
        }

        /// <summary>A fresh copy of the request headers on each call.</summary>
        public WebHeaderCollection Headers
        {
            get
            {
                var headers = new WebHeaderCollection();
                foreach (KeyValuePair<string, string> header in fHeaders)
                {
                    headers[header.Key] = header.Value;
                }
                return headers;
            }
        }

        internal void SetHeader(string inName, string inValue)
        {
            fHeaders[inName] = inValue;
        }

        #region method and body

        public bool IsPost
        {
            get { return fMethod == "POST"; }
        }

        public bool IsPut
        {
            get { return fMethod == "PUT"; }
        }

        public bool IsDelete
        {
            get { return fMethod == "DELETE"; }
        }

        internal void SetDelete()
        {
            fMethod = "DELETE";
        }

        /// <summary>Makes the request a POST of the text (UTF-8).</summary>
        public void SetPostData(string inData)
        {
            SetPostData(inData, string.Empty);
        }

        internal void SetPostData(string inData, string inContentType)
        {
            fMethod = "POST";
            fPostText = inData ?? string.Empty;
            fPostData = Encoding.UTF8.GetBytes(fPostText);
            fContentType = inContentType;
        }

        public byte[] PostData
        {
            get { return fPostData; }
        }

        /// <summary>The posted text.</summary>
        public string GetPostData()
        {
            return fPostText;
        }

        /// <summary>The content type of the body; empty means XML.</summary>
        public string ContentType
        {
            get { return fContentType; }
        }

        #endregion

        #region response

        public WHttpResponseLocation ResponseLocation { get; set; }

        public string DownloadLocation { get; set; }

        /// <summary>The root of the drive the download goes to, for the free-space check; empty without a download.</summary>
        public string RootFolder
        {
            get { return string.IsNullOrEmpty(DownloadLocation) ? string.Empty : Path.GetPathRoot(Path.GetFullPath(DownloadLocation)); }
        }

        public bool AllowResume { get; set; }

        public string ETag { get; set; }

        public int HashChunkSize { get; set; }

        /// <summary>The MD5 of each chunk of HashChunkSize bytes, when the server gives them.</summary>
        public string[] HashList { get; private set; }

        public string ResponseString { get; set; }

        public string Error { get; set; }

        public void SetResponseHeader(string inName, string inValue)
        {
            lock (fResponseHeaders)
            {
                fResponseHeaders[inName] = inValue;
            }
        }

        internal string GetResponseHeader(string inName)
        {
            lock (fResponseHeaders)
            {
                string value;
                return fResponseHeaders.TryGetValue(inName, out value) ? value : string.Empty;
            }
        }

        #endregion

        #region state and progress

        internal int RetryCount { get; set; }

        public void ClearRetryCount()
        {
            RetryCount = 0;
        }

        /// <summary>
        /// The request's state. A state set while StateChanged is being raised is queued: every listener sees each
        /// state, in order, and reads the state it is told about.
        /// </summary>
        public WHttpRequestState RequestState
        {
            get { return fState; }
            set
            {
                lock (fPendingStates)
                {
                    fPendingStates.Enqueue(value);
                    if (fRaising)
                    {
                        return;
                    }
                    fRaising = true;
                }

                while (true)
                {
                    lock (fPendingStates)
                    {
                        if (fPendingStates.Count == 0)
                        {
                            fRaising = false;
                            return;
                        }
                        WHttpRequestState next = fPendingStates.Dequeue();
                        if (next == fState)
                        {
                            continue;
                        }
                        fState = next;
                    }

                    var handler = StateChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool IsPendingOrActive()
        {
            return fState == WHttpRequestState.Pending || fState == WHttpRequestState.Running || fState == WHttpRequestState.InProgress;
        }

        /// <summary>Bytes done and bytes in all (a maximum of zero or less: not known yet).</summary>
        public void SetProgress(long inPos, long inMax)
        {
            fProgressPos = inPos;
            fProgressMax = inMax;
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>The share done, from 0 to GetProgressMax().</summary>
        public float GetProgress()
        {
            return fProgressMax > 0 ? Math.Min(1f, (float)fProgressPos / fProgressMax) : 0f;
        }

        public float GetProgressMax()
        {
            return 1f;
        }

        #endregion

        /// <summary>Cancels the request if it still runs and lets go of its listeners.</summary>
        public void Dispose()
        {
            if (IsPendingOrActive())
            {
                RequestState = WHttpRequestState.Cancelled;
            }
            StateChanged = null;
            ProgressChanged = null;
        }
    }
}
