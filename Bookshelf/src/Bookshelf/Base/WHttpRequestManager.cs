namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A queue of HTTP requests: at most two run at once, each raised through WHttpRequestObserver. It reports
    /// Pending, InProgress, Complete, Error, Failed or Cancelled on the request, and retries a failed one twice.
    /// </summary>
    public class WHttpRequestManager : IDisposable
    {
        #region private variables

        private const int MaxRunning = 2;
        private const int MaxRetries = 2;

        private readonly Dictionary<int, WHttpRequest> fRequests = new Dictionary<int, WHttpRequest>();
        private readonly List<WHttpRequest> fQueue = new List<WHttpRequest>();
        private readonly List<WHttpRequest> fRunning = new List<WHttpRequest>();
        private readonly object fLock = new object();

        #endregion

        public WHttpRequest CreateRequest(string inURL)
        {
            var request = new WHttpRequest(inURL);
            request.StateChanged += OnStateChanged;
            lock (fLock)
            {
                fRequests[request.ID] = request;
            }
            return request;
        }

        public void QueueRequest(int inID)
        {
            WHttpRequest request;
            lock (fLock)
            {
                if (!fRequests.TryGetValue(inID, out request) || request.IsPendingOrActive())
                {
                    return;
                }
                fQueue.Add(request);
            }
            request.RetryCount = 0;
            request.RequestState = WHttpRequestState.Pending;
            Pump();
        }

        public void CancelAll()
        {
            List<WHttpRequest> requests;
            lock (fLock)
            {
                requests = new List<WHttpRequest>(fQueue);
                requests.AddRange(fRunning);
            }
            foreach (WHttpRequest request in requests)
            {
                request.RequestState = WHttpRequestState.Cancelled;
            }
        }

        public void Dispose()
        {
            CancelAll();
            lock (fLock)
            {
                foreach (WHttpRequest request in fRequests.Values)
                {
                    request.StateChanged -= OnStateChanged;
                }
                fRequests.Clear();
            }
        }

        private void Pump()
        {
            while (true)
            {
                WHttpRequest next;
                lock (fLock)
                {
                    if (fRunning.Count >= MaxRunning || fQueue.Count == 0)
                    {
                        return;
                    }
                    next = fQueue[0];
                    fQueue.RemoveAt(0);
                    fRunning.Add(next);
                }
                Start(next);
            }
        }

        /// <summary>A file download is written by the executor as a user file (or a temporary one without a location).</summary>
        private static void Start(WHttpRequest inRequest)
        {
            if (inRequest.ResponseLocation == WHttpResponseLocation.Download || inRequest.ResponseLocation == WHttpResponseLocation.UseBinary)
            {
                if (string.IsNullOrEmpty(inRequest.DownloadLocation))
                {
                    inRequest.ResponseLocation = WHttpResponseLocation.Temp;
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(inRequest.DownloadLocation)));
                    inRequest.ResponseLocation = WHttpResponseLocation.User;
                }
            }
            WHttpRequestObserver.Execute(inRequest);
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            var request = (WHttpRequest)sender;
            switch (request.RequestState)
            {
                case WHttpRequestState.Running:
                    request.RequestState = WHttpRequestState.InProgress;
                    break;
                case WHttpRequestState.Ended:
                    Finish(request, WHttpRequestState.Complete);
                    break;
                case WHttpRequestState.HasError:
                case WHttpRequestState.Failed:
                    if (request.RetryCount < MaxRetries && Running(request))
                    {
                        request.RetryCount++;
                        WHttpRequestObserver.Execute(request);
                    }
                    else
                    {
                        Finish(request, request.RequestState == WHttpRequestState.Failed ? WHttpRequestState.Failed : WHttpRequestState.Error);
                    }
                    break;
                case WHttpRequestState.Cancelled:
                    Finish(request, WHttpRequestState.Cancelled);
                    break;
            }
        }

        private bool Running(WHttpRequest inRequest)
        {
            lock (fLock)
            {
                return fRunning.Contains(inRequest);
            }
        }

        private void Finish(WHttpRequest inRequest, WHttpRequestState inState)
        {
            lock (fLock)
            {
                fQueue.Remove(inRequest);
                fRunning.Remove(inRequest);
            }
            inRequest.RequestState = inState;
            Pump();
        }
    }
}
