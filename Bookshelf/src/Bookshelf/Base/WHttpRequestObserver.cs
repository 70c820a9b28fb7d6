namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Hands the engine's HTTP requests to the program: each request is raised as ExecRequest on the newest observer
    /// that has a handler (the shell's HttpRequestMonitor executes it and answers into the request).
    /// </summary>
    public class WHttpRequestObserver : IEventObserver, IDisposable
    {
        private static readonly List<WHttpRequestObserver> fObservers = new List<WHttpRequestObserver>();

        public event EventHandler<HttpRequestEventArgs> ExecRequest;

        public WHttpRequestObserver()
        {
            lock (fObservers)
            {
                fObservers.Add(this);
            }
        }

        public void Dispose()
        {
            lock (fObservers)
            {
                fObservers.Remove(this);
            }
        }

        /// <summary>Raises the request; without an observer to execute it, the request ends with an error.</summary>
        internal static void Execute(WHttpRequest inRequest)
        {
            EventHandler<HttpRequestEventArgs> handler = null;
            WHttpRequestObserver observer = null;
            lock (fObservers)
            {
                for (int i = fObservers.Count - 1; i >= 0 && handler == null; i--)
                {
                    observer = fObservers[i];
                    handler = observer.ExecRequest;
                }
            }

            WActivityList.Watch(inRequest);
            if (handler == null)
            {
                inRequest.Error = "No HTTP executor";
                inRequest.RequestState = WHttpRequestState.HasError;
                return;
            }
            handler(observer, new HttpRequestEventArgs(inRequest));
        }
    }
}
