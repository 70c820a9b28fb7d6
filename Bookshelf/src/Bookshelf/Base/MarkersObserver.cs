using System;
using System.Collections.Generic;
using System.Threading;

namespace Bookshelf.Base
{
    /// <summary>Raises the changes of the highlighters and highlights that the marker database makes.</summary>
    public class MarkersObserver
    {
        private static readonly List<WeakReference> fObservers = new List<WeakReference>();
        private readonly SynchronizationContext fContext = SynchronizationContext.Current;
        private readonly int fThread = Thread.CurrentThread.ManagedThreadId;

        public MarkersObserver()
        {
            lock (fObservers)
            {
                fObservers.Add(new WeakReference(this));
            }
        }

        public event EventHandler MarkerSelected;
        public event EventHandler<MarkerEventArgs> MarkerAdded;
        public event EventHandler<MarkerEventArgs> MarkerRemoved;
        public event EventHandler<MarkerEventArgs> MarkerChanged;
        public event EventHandler<HighlightEventArgs> HighlightAdded;
        public event EventHandler<HighlightEventArgs> HighlightRemoved;
        public event EventHandler<HighlightEventArgs> HighlightChanged;

        internal enum Change
        {
            Added,
            Removed,
            Changed,
        }

        internal static void RaiseMarkerSelected()
        {
            foreach (MarkersObserver o in Living())
            {
                EventHandler handler = o.MarkerSelected;
                if (handler != null)
                {
                    o.Deliver(() => handler(o, EventArgs.Empty));
                }
            }
        }

        internal static void RaiseMarker(Change inChange, WMarker inMarker)
        {
            foreach (MarkersObserver o in Living())
            {
                EventHandler<MarkerEventArgs> handler = inChange == Change.Added ? o.MarkerAdded :
                    inChange == Change.Removed ? o.MarkerRemoved : o.MarkerChanged;
                if (handler != null)
                {
                    o.Deliver(() => handler(o, new MarkerEventArgs(inMarker)));
                }
            }
        }

        internal static void RaiseHighlight(Change inChange, WAnnotation inHighlight)
        {
            foreach (MarkersObserver o in Living())
            {
                EventHandler<HighlightEventArgs> handler = inChange == Change.Added ? o.HighlightAdded :
                    inChange == Change.Removed ? o.HighlightRemoved : o.HighlightChanged;
                if (handler != null)
                {
                    o.Deliver(() => handler(o, new HighlightEventArgs(inHighlight)));
                }
            }
        }

        /// <summary>Calls a handler on the thread the observer was made on (a note-sharing answer comes on a worker thread).</summary>
        private void Deliver(Action inCall)
        {
            if (fContext == null || Thread.CurrentThread.ManagedThreadId == fThread)
            {
                inCall();
            }
            else
            {
                fContext.Post(state => inCall(), null);
            }
        }

        private static List<MarkersObserver> Living()
        {
            List<MarkersObserver> living = new List<MarkersObserver>();
            lock (fObservers)
            {
                fObservers.RemoveAll(w => !w.IsAlive);
                foreach (WeakReference w in fObservers)
                {
                    MarkersObserver o = w.Target as MarkersObserver;
                    if (o != null)
                    {
                        living.Add(o);
                    }
                }
            }
            return living;
        }
    }

    public sealed class MarkerEventArgs : EventArgs
    {
        private readonly WMarker fMarker;

        internal MarkerEventArgs(WMarker inMarker)
        {
            fMarker = inMarker;
        }

        public WMarker Marker
        {
            get { return fMarker; }
        }

        public string ID
        {
            get { return fMarker.ID; }
        }
    }

    public sealed class HighlightEventArgs : EventArgs
    {
        private readonly WAnnotation fHighlight;

        internal HighlightEventArgs(WAnnotation inHighlight)
        {
            fHighlight = inHighlight;
        }

        public WAnnotation Highlight
        {
            get { return fHighlight; }
        }

        public int RowID
        {
            get { return fHighlight.ID; }
        }
    }
}
