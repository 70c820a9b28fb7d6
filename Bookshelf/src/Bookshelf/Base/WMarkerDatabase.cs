using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Bookshelf.Base
{
    /// <summary>
    /// The signed-in user's highlighters, highlights, notes and bookmarks of every book, kept in one file of the user
    /// data folder; changes are saved at once and raised through the MarkersObserver events.
    /// </summary>
    public class WMarkerDatabase
    {
        private static WMarkerDatabase fCurrent;
        private readonly object fLock = new object();
        private readonly string fFile;
        private readonly List<WMarker> fMarkers = new List<WMarker>();
        private readonly List<WAnnotation.Row> fHighlights = new List<WAnnotation.Row>();
        private readonly List<WUserBookmark> fBookmarks = new List<WUserBookmark>();
        private readonly Dictionary<string, Tuple<string, long>> fPositions = new Dictionary<string, Tuple<string, long>>();
        private string fActiveMarkerID = string.Empty;
        private int fNextID = 1;
        private long fStamp;

        public WMarkerDatabase()
            : this(WOFileRef.UserDataFolder)
        {
        }

        public WMarkerDatabase(string inFolder)
        {
            fFile = Path.Combine(inFolder, "markers.xml");
            Load();
            fCurrent = this;
        }

        /// <summary>The database the program made last (the engine keeps one).</summary>
        internal static WMarkerDatabase Current
        {
            get { return fCurrent ?? new WMarkerDatabase(); }
        }

        public event EventHandler BookmarksChanged;

        #region highlighters

        internal List<WMarker> Markers
        {
            get { lock (fLock) return new List<WMarker>(fMarkers); }
        }

        internal WMarker ActiveMarker
        {
            get { return FindMarker(fActiveMarkerID) ?? Markers.FirstOrDefault(m => m.IsMine); }
        }

        internal WMarker FindMarker(string inID)
        {
            lock (fLock)
            {
                return fMarkers.FirstOrDefault(m => m.ID == inID);
            }
        }

        internal void SetActiveMarker(WMarker inMarker)
        {
            fActiveMarkerID = inMarker.ID;
            Save();
            MarkersObserver.RaiseMarkerSelected();
        }

        internal void MarkerChanged(WMarker inMarker)
        {
            Save();
            MarkersObserver.RaiseMarker(MarkersObserver.Change.Changed, inMarker);
            SharedChange(inMarker.IsMine);
        }

        /// <summary>Drops a highlighter and its highlights (an unsubscribed guest highlighter, an own one removed).</summary>
        internal void RemoveMarker(WMarker inMarker)
        {
            List<WAnnotation.Row> gone;
            lock (fLock)
            {
                fMarkers.Remove(inMarker);
                gone = fHighlights.Where(r => r.MarkerID == inMarker.ID).ToList();
                fHighlights.RemoveAll(r => r.MarkerID == inMarker.ID);
            }
            Save();
            foreach (WAnnotation.Row row in gone)
            {
                MarkersObserver.RaiseHighlight(MarkersObserver.Change.Removed, new WAnnotation(this, row));
            }
            MarkersObserver.RaiseMarker(MarkersObserver.Change.Removed, inMarker);
        }

        internal int CountHighlights(WMarker inMarker)
        {
            lock (fLock)
            {
                return fHighlights.Count(r => r.MarkerID == inMarker.ID);
            }
        }

        internal void MoveHighlights(WMarker inFrom, WMarker inTo)
        {
            if (inTo == null || inTo.ID == inFrom.ID)
            {
                return;
            }
            foreach (WAnnotation highlight in Highlights(r => r.MarkerID == inFrom.ID))
            {
                highlight.Marker = inTo;
            }
        }

        #endregion

        #region highlights

        /// <summary>Adds a highlight of the active highlighter at a place in a book (a CFI, a page or a Dash element).</summary>
        internal WAnnotation AddHighlight(string inISBN, string inCFI, int inPage, int inElementID, string inSelectedText)
        {
            WMarker marker = ActiveMarker;
            WAnnotation.Row row = new WAnnotation.Row
            {
                ISBN = inISBN,
                Guid = System.Guid.NewGuid().ToString(),
                MarkerID = marker != null ? marker.ID : string.Empty,
                CFI = inCFI ?? string.Empty,
                Page = inPage,
                ElementID = inElementID,
                SelectedText = inSelectedText ?? string.Empty,
                LastModified = Stamp(),
                MachineName = Environment.MachineName,
            };
            lock (fLock)
            {
                row.ID = fNextID++;
                fHighlights.Add(row);
            }
            Save();
            WAnnotation highlight = new WAnnotation(this, row);
            NotifyStats(row.ISBN, 1, 0);
            MarkersObserver.RaiseHighlight(MarkersObserver.Change.Added, highlight);
            SharedChange(true);
            return highlight;
        }

        internal void ChangeHighlight(WAnnotation inHighlight, string inMarkerID, string inNoteText)
        {
            WAnnotation.Row row = inHighlight.Data;
            int noteDelta = (inNoteText.Length > 0 ? 1 : 0) - (row.NoteText.Length > 0 ? 1 : 0);
            lock (fLock)
            {
                row.MarkerID = inMarkerID;
                row.NoteText = inNoteText;
                row.LastModified = Stamp();
                row.MachineName = Environment.MachineName;
                row.Synced = false;
            }
            Save();
            NotifyStats(row.ISBN, 0, noteDelta);
            MarkersObserver.RaiseHighlight(MarkersObserver.Change.Changed, inHighlight);
            SharedChange(IsOwn(row));
        }

        internal void DeleteHighlight(WAnnotation inHighlight)
        {
            WAnnotation.Row row = inHighlight.Data;
            lock (fLock)
            {
                if (!fHighlights.Remove(row))
                {
                    return;
                }
                if (row.Synced && IsOwn(row))
                {
                    fDeleted.Add(row.Guid);
                }
            }
            Save();
            NotifyStats(row.ISBN, -1, row.NoteText.Length > 0 ? -1 : 0);
            MarkersObserver.RaiseHighlight(MarkersObserver.Change.Removed, inHighlight);
            SharedChange(true);
        }

        internal WAnnotation FindHighlight(string inGuid)
        {
            return Highlights(r => r.Guid == inGuid).FirstOrDefault();
        }

        /// <summary>The highlights and notes of a book in the order asked for.</summary>
        internal List<WAnnotation> GetAnnotations(string inISBN, NotesSort inOrder)
        {
            List<WAnnotation> list = Highlights(r => r.ISBN == inISBN);
            list.Sort((a, b) =>
            {
                int c = 0;
                switch (inOrder)
                {
                    case NotesSort.kLastModified:
                        c = b.LastModified.CompareTo(a.LastModified);
                        break;
                    case NotesSort.kHighlighter:
                        c = string.Compare(Label(a), Label(b), StringComparison.CurrentCultureIgnoreCase);
                        break;
                    case NotesSort.kNote:
                        c = a.HasNote != b.HasNote ? (a.HasNote ? -1 : 1) :
                            string.Compare(a.NoteText, b.NoteText, StringComparison.CurrentCultureIgnoreCase);
                        break;
                }
                return c != 0 ? c : CompareLocations(a, b);
            });
            return list;
        }

        private static string Label(WAnnotation inHighlight)
        {
            WMarker marker = inHighlight.Marker;
            return marker != null ? marker.Label : string.Empty;
        }

        private static int CompareLocations(WAnnotation a, WAnnotation b)
        {
            int c = a.Page.CompareTo(b.Page);
            if (c == 0)
            {
                c = a.ElementID.CompareTo(b.ElementID);
            }
            if (c == 0)
            {
                c = WCFIUtilities.CompareCFIStrings(a.BookmarkCFI, b.BookmarkCFI);
            }
            return c != 0 ? c : a.ID.CompareTo(b.ID);
        }

        private List<WAnnotation> Highlights(Func<WAnnotation.Row, bool> inWhich)
        {
            lock (fLock)
            {
                return fHighlights.Where(inWhich).Select(r => new WAnnotation(this, r)).ToList();
            }
        }

        /// <summary>The time of a change, later than every change before it.</summary>
        private long Stamp()
        {
            lock (fLock)
            {
                return fStamp = Math.Max(DateTime.UtcNow.Ticks, fStamp + 1);
            }
        }

        private static void NotifyStats(string inISBN, int inHighlightDelta, int inNotesDelta)
        {
            IHighlightNotify notifier = WAnnotation.StatsNotifier;
            if (notifier != null && (inHighlightDelta != 0 || inNotesDelta != 0))
            {
                notifier.Publish(new HighlightStatsEvent(inISBN, inHighlightDelta, inNotesDelta));
            }
        }

        #endregion

        #region bookmarks

        public IEnumerable<WUserBookmark> GetUserBookmarks(string inISBN)
        {
            lock (fLock)
            {
                return fBookmarks.Where(b => b.ISBN == inISBN).ToList();
            }
        }

        internal void SaveBookmark(WUserBookmark inBookmark)
        {
            lock (fLock)
            {
                if (!fBookmarks.Contains(inBookmark))
                {
                    fBookmarks.Add(inBookmark);
                }
            }
            Save();
            RaiseBookmarksChanged();
        }

        internal void DeleteBookmark(WUserBookmark inBookmark)
        {
            lock (fLock)
            {
                fBookmarks.Remove(inBookmark);
            }
            Save();
            RaiseBookmarksChanged();
        }

        /// <summary>The place reading stopped in a book (its automatic bookmark).</summary>
        internal string GetPosition(string inISBN)
        {
            lock (fLock)
            {
                Tuple<string, long> position;
                return fPositions.TryGetValue(inISBN, out position) ? position.Item1 : string.Empty;
            }
        }

        internal void SetPosition(string inISBN, string inCFI)
        {
            lock (fLock)
            {
                fPositions[inISBN] = Tuple.Create(inCFI ?? string.Empty, Stamp());
            }
            Save();
        }

        private void RaiseBookmarksChanged()
        {
            EventHandler handler = BookmarksChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region note sharing

        private sealed class SharingRequest
        {
            internal string Path;
            internal XElement Post;
            internal Action<XElement> Answer;
            internal bool IsSubscribe;
        }

        private readonly List<XElement> fFriends = new List<XElement>();
        private readonly List<string> fDeleted = new List<string>();
        private readonly List<SharingRequest> fRequests = new List<SharingRequest>();
        private bool fSharing;
        private int fAwaited;
        private long fLastSync;

        public event EventHandler<WNoteSharingConflicts> WebServiceConflict;
        public event EventHandler WebServiceRunTasks;
        public event EventHandler WebServiceStarted;
        public event EventHandler WebServiceReady;
        public event EventHandler<WebServiceFailedEventArgs> WebServiceFailed;
        public event EventHandler SubscribeSuccess;
        public event EventHandler<WebServiceFailedEventArgs> SubscribeFailed;

        /// <summary>Milliseconds until the sharing tasks should run again: soon while something waits to be sent.</summary>
        public int BestTaskInterval
        {
            get
            {
                lock (fLock)
                {
                    return fRequests.Count > 0 || fDeleted.Count > 0 || fHighlights.Any(r => !r.Synced && IsOwn(r)) ? 5000 : 60000;
                }
            }
        }

        /// <summary>A user has signed in: friends, subscriptions and reading places are fetched with the next run.</summary>
        public void InitSharingTasks()
        {
            fSharing = true;
            SyncFriends();
            CheckForSubscriptions();
            SyncAutomaticBookmarks();
            Raise(WebServiceRunTasks);
        }

        /// <summary>Sends the user's changed highlighters and highlights, and whatever else waits, to the service.</summary>
        public void RunSharingTasks()
        {
            if (!fSharing)
            {
                return;
            }
            List<SharingRequest> requests = new List<SharingRequest>();
            lock (fLock)
            {
                fRequests.Add(SyncRequest());
                requests.AddRange(fRequests);
                fRequests.Clear();
                fAwaited += requests.Count;
            }
            Raise(WebServiceStarted);
            foreach (SharingRequest request in requests)
            {
                Send(request);
            }
        }

        public void SyncFriends()
        {
            lock (fLock)
            {
                fRequests.RemoveAll(r => r.Path == "friends"); // the newer list replaces a queued older one
                Queue("friends", new XElement("friends", fFriends.Select(f => new XElement(f))), a =>
                {
                    lock (fLock)
                    {
                        fFriends.Clear();
                        fFriends.AddRange(a.Elements("friend"));
                    }
                });
            }
        }

        public void AddFriend(WFriend inFriend)
        {
            lock (fLock)
            {
                fFriends.Add(new XElement("friend", new XAttribute("name", inFriend.Name), new XAttribute("email", inFriend.Email),
                    new XAttribute("valid", inFriend.HasValidAccount)));
            }
            Save();
        }

        public IEnumerable<WFriend> GetFriends()
        {
            lock (fLock)
            {
                return fFriends.Select(f => new WFriend((string)f.Attribute("name"), (string)f.Attribute("email"),
                    (bool?)f.Attribute("valid") ?? false)).ToList();
            }
        }

        public void DeleteFriendEmail(string inEmail)
        {
            lock (fLock)
            {
                fFriends.RemoveAll(f => string.Equals((string)f.Attribute("email"), inEmail, StringComparison.OrdinalIgnoreCase));
            }
            Save();
        }

        /// <summary>Asks for the newest highlights of the guest highlighters; false when no user is signed in to ask for.</summary>
        public bool CheckForSubscriptions()
        {
            if (!fSharing)
            {
                return false;
            }
            Queue("subscriptions", new XElement("subscriptions", Markers.Where(m => m.IsSubscribed).Select(m =>
                new XElement("marker", new XAttribute("guid", m.Guid), new XAttribute("rating", m.Rating)))), AddGuests);
            return true;
        }

        public void SubscribeWithEmail(string inEmail)
        {
            if (!fSharing || string.IsNullOrEmpty(inEmail) || inEmail.IndexOf('@') < 1)
            {
                Raise(SubscribeFailed, !fSharing ? "Sign in to subscribe to shared highlights." : "Enter the e-mail address of the reader.");
                return;
            }
            SharingRequest request = Queue("subscribe", new XElement("subscribe", new XAttribute("email", inEmail)), a =>
            {
                AddGuests(a);
                Raise(SubscribeSuccess);
            });
            request.IsSubscribe = true;
            Raise(WebServiceRunTasks);
        }

        public void SyncAutomaticBookmarks()
        {
            Queue("positions", new XElement("positions", PositionsXml()), a =>
            {
                lock (fLock)
                {
                    foreach (XElement e in a.Elements("position"))
                    {
                        string isbn = (string)e.Attribute("isbn");
                        long modified = (long?)e.Attribute("modified") ?? 0;
                        Tuple<string, long> mine;
                        if (!fPositions.TryGetValue(isbn, out mine) || mine.Item2 < modified)
                        {
                            fPositions[isbn] = Tuple.Create((string)e.Attribute("cfi"), modified);
                        }
                    }
                }
            });
        }

        private SharingRequest Queue(string inPath, XElement inPost, Action<XElement> inAnswer)
        {
            SharingRequest request = new SharingRequest { Path = inPath, Post = inPost, Answer = inAnswer };
            if (fSharing)
            {
                lock (fLock)
                {
                    fRequests.Add(request);
                }
            }
            return request;
        }

        /// <summary>
        /// Posts a request to the note-sharing service ("notes/" of the book services, with the user's access token) as a
        /// WHttpRequest raised through WHttpRequestObserver; its answer is taken when the request has ended.
        /// </summary>
        private void Send(SharingRequest inRequest)
        {
            string services = WViewerPrefs.Shared.GetStringValue("ServicesURL", string.Empty);
            if (services.Length == 0)
            {
                Answered(inRequest, null, "No address for the note-sharing service");
                return;
            }
            WHttpRequest request = new WHttpRequest(services.TrimEnd('/') + "/notes/" + inRequest.Path);
            request.SetHeader("X-JalreRio-Access-Token", new WBookshelfServices().GetAccessToken());
            request.SetPostData(inRequest.Post.ToString(SaveOptions.DisableFormatting));
            EventHandler changed = null;
            changed = (sender, e) =>
            {
                if (request.IsPendingOrActive() || request.RequestState == WHttpRequestState.Idle)
                {
                    return;
                }
                request.StateChanged -= changed;
                XmlDocument answer;
                string code;
                string text;
                WBookshelfServices.ReadAnswer(request, out answer, out code, out text);
                Answered(inRequest, code == "0" ? answer : null, text);
            };
            request.StateChanged += changed;
            WHttpRequestObserver.Execute(request);
        }

        private void Answered(SharingRequest inRequest, XmlDocument inAnswer, string inError)
        {
            try
            {
                if (inAnswer != null)
                {
                    inRequest.Answer(XElement.Parse(inAnswer.DocumentElement.OuterXml).Elements().Last());
                    Save();
                    inError = null;
                }
            }
            catch (Exception e)
            {
                inError = e.Message;
            }
            bool ready;
            lock (fLock)
            {
                ready = --fAwaited <= 0;
            }
            if (inError != null)
            {
                Raise(inRequest.IsSubscribe ? SubscribeFailed : WebServiceFailed, inError);
            }
            else if (ready)
            {
                Raise(WebServiceReady);
            }
        }

        private SharingRequest SyncRequest()
        {
            List<WAnnotation.Row> sent = fHighlights.Where(r => !r.Synced && IsOwn(r)).ToList();
            List<string> deleted = new List<string>(fDeleted);
            return new SharingRequest
            {
                Path = "sync",
                Post = new XElement("sync", new XAttribute("since", fLastSync), fMarkers.Where(m => m.IsMine).Select(m => m.ToXml()),
                    sent.Select(WAnnotation.ToXml), deleted.Select(g => new XElement("deleted", new XAttribute("guid", g)))),
                Answer = a => ApplySync(a, sent, deleted),
            };
        }

        /// <summary>Takes the server's changes; a highlight changed on both sides becomes a conflict for the user to settle.</summary>
        private void ApplySync(XElement inAnswer, List<WAnnotation.Row> inSent, List<string> inDeleted)
        {
            List<KeyValuePair<object, object>> conflicts = new List<KeyValuePair<object, object>>();
            List<Action> changes = new List<Action>();
            lock (fLock)
            {
                Dictionary<string, long> sentTimes = inSent.ToDictionary(r => r.Guid, r => r.LastModified);
                fDeleted.RemoveAll(inDeleted.Contains);
                foreach (WAnnotation.Row server in inAnswer.Elements("highlight").Select(WAnnotation.FromXml))
                {
                    WAnnotation.Row local = fHighlights.FirstOrDefault(r => r.Guid == server.Guid);
                    if (local == null)
                    {
                        server.ID = fNextID++;
                        server.Synced = true;
                        fHighlights.Add(server);
                        changes.Add(() => MarkersObserver.RaiseHighlight(MarkersObserver.Change.Added, new WAnnotation(this, server)));
                    }
                    else if (local.Synced)
                    {
                        CopyContent(server, local);
                        local.Synced = true;
                        changes.Add(() => MarkersObserver.RaiseHighlight(MarkersObserver.Change.Changed, new WAnnotation(this, local)));
                    }
                    else if (local.LastModified != server.LastModified)
                    {
                        server.ID = local.ID;
                        conflicts.Add(new KeyValuePair<object, object>(new WAnnotation(this, local), new WAnnotation(this, server)));
                    }
                }
                foreach (string guid in inAnswer.Elements("deleted").Select(e => (string)e.Attribute("guid")))
                {
                    WAnnotation.Row local = fHighlights.FirstOrDefault(r => r.Guid == guid && r.Synced);
                    if (local != null)
                    {
                        fHighlights.Remove(local);
                        changes.Add(() => MarkersObserver.RaiseHighlight(MarkersObserver.Change.Removed, new WAnnotation(this, local)));
                    }
                }
                foreach (WAnnotation.Row row in fHighlights)
                {
                    long sentTime;
                    if (sentTimes.TryGetValue(row.Guid, out sentTime) && row.LastModified == sentTime &&
                        !conflicts.Any(c => ((WAnnotation)c.Key).Data == row))
                    {
                        row.Synced = true;
                    }
                }
                fLastSync = (long?)inAnswer.Attribute("time") ?? fLastSync;
            }
            changes.ForEach(raise => raise());
            EventHandler<WNoteSharingConflicts> handler = WebServiceConflict;
            if (conflicts.Count > 0 && handler != null)
            {
                unsafe
                {
                    handler(this, new WNoteSharingConflicts(Module1.HoldConflicts(conflicts, SetWinner)));
                }
            }
        }

        /// <summary>Settles a conflict: the server's side is taken as synced, the local side goes up again.</summary>
        private void SetWinner(object inLocal, object inWinner)
        {
            WAnnotation local = (WAnnotation)inLocal;
            WAnnotation winner = (WAnnotation)inWinner;
            lock (fLock)
            {
                if (winner.Data != local.Data)
                {
                    CopyContent(winner.Data, local.Data);
                    local.Data.Synced = true;
                }
                else
                {
                    local.Data.LastModified = Stamp();
                }
            }
            Save();
            MarkersObserver.RaiseHighlight(MarkersObserver.Change.Changed, local);
        }

        private static void CopyContent(WAnnotation.Row inFrom, WAnnotation.Row inTo)
        {
            inTo.MarkerID = inFrom.MarkerID;
            inTo.CFI = inFrom.CFI;
            inTo.Page = inFrom.Page;
            inTo.ElementID = inFrom.ElementID;
            inTo.SelectedText = inFrom.SelectedText;
            inTo.NoteText = inFrom.NoteText;
            inTo.LastModified = inFrom.LastModified;
            inTo.MachineName = inFrom.MachineName;
        }

        /// <summary>Takes the guest highlighters and their highlights from an answer about subscriptions.</summary>
        private void AddGuests(XElement inAnswer)
        {
            List<WMarker> added = new List<WMarker>();
            lock (fLock)
            {
                foreach (XElement e in inAnswer.Elements("marker"))
                {
                    if (!fMarkers.Any(m => m.Guid == (string)e.Attribute("guid")))
                    {
                        WMarker marker = WMarker.FromXml(this, e);
                        fMarkers.Add(marker);
                        added.Add(marker);
                    }
                }
                foreach (WAnnotation.Row row in inAnswer.Elements("highlight").Select(WAnnotation.FromXml))
                {
                    fHighlights.RemoveAll(r => r.Guid == row.Guid);
                    row.ID = fNextID++;
                    row.Synced = true;
                    fHighlights.Add(row);
                }
            }
            foreach (WMarker marker in added)
            {
                MarkersObserver.RaiseMarker(MarkersObserver.Change.Added, marker);
            }
        }

        /// <summary>A change of the user's own highlighters or highlights asks the sharing tasks to run soon.</summary>
        private void SharedChange(bool inOwn)
        {
            if (fSharing && inOwn)
            {
                Raise(WebServiceRunTasks);
            }
        }

        private bool IsOwn(WAnnotation.Row inRow)
        {
            WMarker marker = fMarkers.FirstOrDefault(m => m.ID == inRow.MarkerID);
            return marker == null || marker.IsMine;
        }

        private IEnumerable<XElement> PositionsXml()
        {
            lock (fLock)
            {
                return fPositions.Select(p => new XElement("position", new XAttribute("isbn", p.Key),
                    new XAttribute("cfi", p.Value.Item1), new XAttribute("modified", p.Value.Item2))).ToList();
            }
        }

        private void Raise(EventHandler inHandler)
        {
            if (inHandler != null)
            {
                inHandler(this, EventArgs.Empty);
            }
        }

        private void Raise(EventHandler<WebServiceFailedEventArgs> inHandler, string inMessage)
        {
            if (inHandler != null)
            {
                inHandler(this, new WebServiceFailedEventArgs(inMessage));
            }
        }

        private void ClearSharing()
        {
            fFriends.Clear();
            fDeleted.Clear();
            fRequests.Clear();
            fSharing = false;
            fLastSync = 0;
        }

        private void LoadSharing(XElement inRoot)
        {
            fLastSync = (long?)inRoot.Attribute("synced") ?? 0;
            fFriends.AddRange(inRoot.Elements("friend"));
            fDeleted.AddRange(inRoot.Elements("deleted").Select(e => (string)e.Attribute("guid")));
        }

        private void SaveSharing(XElement inRoot)
        {
            inRoot.Add(new XAttribute("synced", fLastSync), fFriends.Select(f => new XElement(f)),
                fDeleted.Select(g => new XElement("deleted", new XAttribute("guid", g))));
        }

        #endregion

        #region file

        /// <summary>Forgets the signed-out user's markers: the file goes, the default highlighters come back.</summary>
        public void DeleteMarkersDatabase()
        {
            List<WMarker> gone = Markers;
            lock (fLock)
            {
                Clear();
                File.Delete(fFile);
            }
            gone.ForEach(m => MarkersObserver.RaiseMarker(MarkersObserver.Change.Removed, m));
            Markers.ForEach(m => MarkersObserver.RaiseMarker(MarkersObserver.Change.Added, m));
            RaiseBookmarksChanged();
        }

        private void Clear()
        {
            fMarkers.Clear();
            fHighlights.Clear();
            fBookmarks.Clear();
            fPositions.Clear();
            ClearSharing();
            fActiveMarkerID = string.Empty;
            fMarkers.Add(new WMarker(this, System.Guid.NewGuid().ToString(), "Yellow", Color.FromArgb(255, 240, 100), null));
            fMarkers.Add(new WMarker(this, System.Guid.NewGuid().ToString(), "Green", Color.FromArgb(150, 230, 120), null));
            fMarkers.Add(new WMarker(this, System.Guid.NewGuid().ToString(), "Blue", Color.FromArgb(130, 200, 250), null));
            fMarkers.Add(new WMarker(this, System.Guid.NewGuid().ToString(), "Pink", Color.FromArgb(250, 160, 200), null));
        }

        private void Load()
        {
            lock (fLock)
            {
                Clear();
                if (!File.Exists(fFile))
                {
                    return;
                }
                XElement root = XDocument.Load(fFile).Root;
                fMarkers.Clear();
                fMarkers.AddRange(root.Elements("marker").Select(e => WMarker.FromXml(this, e)));
                fHighlights.AddRange(root.Elements("highlight").Select(WAnnotation.FromXml));
                fBookmarks.AddRange(root.Elements("bookmark").Select(e => WUserBookmark.FromXml(this, e)));
                foreach (XElement e in root.Elements("position"))
                {
                    fPositions[(string)e.Attribute("isbn")] = Tuple.Create((string)e.Attribute("cfi"), (long?)e.Attribute("modified") ?? 0);
                }
                fActiveMarkerID = (string)root.Attribute("active") ?? string.Empty;
                fNextID = fHighlights.Select(r => r.ID + 1).DefaultIfEmpty(1).Max();
                LoadSharing(root);
            }
        }

        internal void Save()
        {
            lock (fLock)
            {
                XElement root = new XElement("markers", new XAttribute("active", fActiveMarkerID),
                    fMarkers.Select(m => m.ToXml()), fHighlights.Select(WAnnotation.ToXml), fBookmarks.Select(b => b.ToXml()),
                    PositionsXml());
                SaveSharing(root);
                Directory.CreateDirectory(Path.GetDirectoryName(fFile));
                root.Save(fFile);
            }
        }

        #endregion
    }
}
