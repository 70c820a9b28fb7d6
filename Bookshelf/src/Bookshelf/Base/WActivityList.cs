namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The engine's recent server activity: one entry per finished HTTP request (when, what, how it ended, its error).
    /// </summary>
    public class WActivityList
    {
        private const int MaxEntries = 100;

        private static readonly List<WActivityInfo> fEntries = new List<WActivityInfo>();
        private static event EventHandler fChanged;

        public event EventHandler ActivityListChanged
        {
            add { fChanged += value; }
            remove { fChanged -= value; }
        }

        /// <summary>The entries, newest first.</summary>
        public IEnumerable<WActivityInfo> ActivityInfoList
        {
            get
            {
                lock (fEntries)
                {
                    var list = new List<WActivityInfo>(fEntries);
                    list.Reverse();
                    return list;
                }
            }
        }

        /// <summary>Records the request once it has ended, failed or been cancelled.</summary>
        internal static void Watch(WHttpRequest inRequest)
        {
            string what = (inRequest.IsPost ? "POST " : inRequest.IsPut ? "PUT " : inRequest.IsDelete ? "DELETE " : "GET ") + inRequest.URL;
            EventHandler done = null;
            done = (sender, e) =>
            {
                WHttpRequestState state = inRequest.RequestState;
                if (state == WHttpRequestState.Pending || state == WHttpRequestState.Running || state == WHttpRequestState.InProgress)
                {
                    return;
                }
                inRequest.StateChanged -= done;
                lock (fEntries)
                {
                    fEntries.Add(new WActivityInfo(DateTime.Now.ToString("G", CultureInfo.CurrentCulture), what, state.ToString(), inRequest.Error));
                    if (fEntries.Count > MaxEntries)
                    {
                        fEntries.RemoveAt(0);
                    }
                }
                var handler = fChanged;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            };
            inRequest.StateChanged += done;
        }
    }
}
