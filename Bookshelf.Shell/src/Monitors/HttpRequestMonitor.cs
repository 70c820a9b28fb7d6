using System.Collections.Generic;
using Bookshelf.Base;
using Bookshelf.Shell.Tasks;

namespace Bookshelf.Shell.Monitors
{
    internal class HttpRequestMonitor : IMonitor
    {
        //************************************************************
        //Private Objects/Variables:
        //************************************************************

        private readonly WHttpRequestObserver fObserver;
        private readonly Dictionary<int, HttpServiceCall> fHttpServiceCallMap;
        private readonly object fLock;
        
        #region Constructor

        public HttpRequestMonitor(WHttpRequestObserver observer)
        {
            fHttpServiceCallMap = new Dictionary<int, HttpServiceCall>();
            fLock = new object();

            fObserver = observer;

            fObserver.ExecRequest += OnHttpRequest;
        }
        #endregion

        public void Cleanup()
        {
            fObserver.ExecRequest -= OnHttpRequest;
            fObserver.Dispose();

            lock (fLock)
            {
                var keyArray = new int[fHttpServiceCallMap.Keys.Count];
                fHttpServiceCallMap.Keys.CopyTo(keyArray, 0);

                foreach (var key in keyArray)
                {
                    var call = fHttpServiceCallMap[key];

                    if (call != null)
                    {
                        //We don't want any other calls - just clear this call
                        call.AsyncTaskEnd -= OnHttpRequestEnded;
                        call.CancelAsyncTask();
                    }
                }
                //Now that we have cancelled the calls - clear the call list
                fHttpServiceCallMap.Clear();
            }
        }

        #region Event Handlers
        /// <summary>
        /// Callback that occurs when an HTTP request is created.
        /// Create and manage an HttpServiceCall to process the request. We will execute the call, add it to fHttpServiceCallMap, and handle
        /// the cleanup of entries in fHttpServiceCallMap through OnHttpRequestEnded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHttpRequest(object sender, HttpRequestEventArgs e)
        {
            var serviceCall = new HttpServiceCall(e.RequestData);
            serviceCall.AsyncTaskEnd += OnHttpRequestEnded;

            //Add to the dictionary of service calls - dictionary notes that we cannot have two different 
            //http requests with identical IDs.
            lock (fLock)
            {
                if (fHttpServiceCallMap.ContainsKey(e.RequestData.ID))
                {
                    fHttpServiceCallMap[e.RequestData.ID] = serviceCall;
                }
                else
                {
                    fHttpServiceCallMap.Add(e.RequestData.ID, serviceCall);
                }
            }

            //Start the call
            serviceCall.Exec();
        }

        /// <summary>
        /// Callback that occurs when an HTTP request has ended. Remove data from fHttpServiceCallMap.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHttpRequestEnded(object sender, System.EventArgs e)
        {
            var call = sender as HttpServiceCall;
            if (call != null)
            {
                call.AsyncTaskEnd -= OnHttpRequestEnded;

                lock (fLock)
                {
                    HttpServiceCall rec;
                    if (fHttpServiceCallMap.TryGetValue(call.HttpRequest.ID, out rec) && (rec != null) && (rec.Equals(call)))
                    {
                        fHttpServiceCallMap.Remove(call.HttpRequest.ID);
                    }
                }
            }
        }
        #endregion
    }
}
