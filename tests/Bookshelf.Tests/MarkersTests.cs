using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class MarkersTests : IDisposable
    {
        private sealed class Book : IBook
        {
            public string Title { get { return "A Book"; } }
            public string Authors { get { return string.Empty; } }
            public string URL { get { return "vbk:" + ISBN; } }
            public string ISBN { get { return "9780000000001"; } }
            public System.Drawing.Image CoverImage { get { return null; } }
            public bool IsDashBook { get { return false; } }
            public bool IsPictureBook { get { return false; } }
            public bool IsEpubBook { get { return true; } }
            public bool HasPageNumbers { get { return false; } }
        }

        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "markers-" + System.Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(fFolder))
            {
                Directory.Delete(fFolder, true);
            }
        }

        private string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(fFolder, System.Guid.NewGuid().ToString("N"))).FullName;
        }

        private static string Order(WMarkerDatabase inDatabase, NotesSort inSort)
        {
            return string.Concat(inDatabase.GetAnnotations("9780000000001", inSort).Select(a => a.SelectedText));
        }

        private static WEPUBHighlight Highlight(WEPUBBookHighlights inBook, string inMarker, string inCFI, string inText, string inNote)
        {
            WMarker.GetMarkers().First(m => m.Label == inMarker).MakeActive();
            WEPUBHighlight highlight = inBook.AddHighlight(inCFI, inText);
            if (inNote != null)
            {
                highlight.ToAnnotation().NoteText = inNote;
            }
            return highlight;
        }

        [Fact]
        public void HighlightsAndNotesAreSortedInEachOrderSurviveAReloadAndTheirRemovalIsRaised()
        {
            string folder = NewFolder();
            WMarkerDatabase db = new WMarkerDatabase(folder);
            WEPUBBookHighlights book = new WEPUBBookHighlights(new Book());
            int changes = 0;
            book.HighlightsChanged += (s, e) => changes++;

            Highlight(book, "Green", "epubcfi(/6/6!/4/2:0)", "C", "Apple\nsecond line");
            Highlight(book, "Blue", "epubcfi(/6/10!/4/2:0)", "B", "Zoo");
            Highlight(book, "Yellow", "epubcfi(/6/4!/4/2:0)", "A", null);

            Assert.Equal("ACB", Order(db, NotesSort.kBookSequence));
            Assert.Equal("ABC", Order(db, NotesSort.kLastModified));
            Assert.Equal("BCA", Order(db, NotesSort.kHighlighter));
            Assert.Equal("CBA", Order(db, NotesSort.kNote));
            Assert.Equal(5, changes);

            WMarkerDatabase reloaded = new WMarkerDatabase(folder);
            Assert.Equal("ACB", Order(reloaded, NotesSort.kBookSequence));
            Assert.Equal("ABC", Order(reloaded, NotesSort.kLastModified));
            WAnnotation c = reloaded.GetAnnotations("9780000000001", NotesSort.kNote).First();
            Assert.Equal("Apple\nsecond line", c.NoteText);
            Assert.Equal("Green", c.Marker.Label);

            MarkersObserver observer = new MarkersObserver();
            List<string> removed = new List<string>();
            observer.HighlightRemoved += (s, e) => removed.Add(e.Highlight.SelectedText + e.RowID);
            c.Delete();
            Assert.Equal(new[] { "C1" }, removed);
            Assert.Equal("AB", Order(new WMarkerDatabase(folder), NotesSort.kBookSequence));
        }

        [Fact]
        public void AnOwnHighlighterRemovedLeavesItsHighlightsWithTheChosenOneAndIsAnnounced()
        {
            WMarkerDatabase db = new WMarkerDatabase(NewFolder());
            Highlight(new WEPUBBookHighlights(new Book()), "Green", "epubcfi(/6/6!/4/2:0)", "C", "kept");
            var events = new EventAggregator();
            var heard = new Removals();
            events.Subscribe(heard);
            var monitor = new HighlighterMonitor(events, new MarkersObserver());
            WMarker green = WMarker.GetMarkers().First(m => m.Label == "Green");

            // as the remove-highlighter dialog moves them, then as the collections pane removes the highlighter
            green.MigrateHighlights(WMarker.GetMarkers().First(m => m.Label == "Blue"));
            green.Remove();
            monitor.Cleanup();

            Assert.Equal("Blue", db.GetAnnotations("9780000000001", NotesSort.kBookSequence).Single().Marker.Label);
            Assert.DoesNotContain(green, WMarker.GetMarkers());
            Assert.Equal(new[] { green }, heard.Highlighters);
        }

        private class Removals : IHandle<HighlighterEvent>
        {
            public readonly List<WMarker> Highlighters = new List<WMarker>();

            public void Handle(HighlighterEvent message)
            {
                if (message.Status == HighlighterStatus.Removed)
                {
                    Highlighters.Add(message.Highlighter);
                }
            }
        }

        [Fact]
        public void APageIsGivenTheVisibleHighlightsOfItsDocumentOnly()
        {
            new WMarkerDatabase(NewFolder());
            WEPUBBookHighlights book = new WEPUBBookHighlights(new Book());
            Highlight(book, "Green", "/6/6[ch2]!/4/2,/1:0,/1:4", "Rock", null);
            Highlight(book, "Blue", "epubcfi(/6/6!/4/8:3)", "Far", null);
            Highlight(book, "Yellow", "/6/4[ch1]!/4/2:0", "ship", null);
            WMarker.GetMarkers().First(m => m.Label == "Blue").Visible = false;

            string page = book.HighlightsForSection("/6/6[ch2]");
            Assert.Contains("\"cfi\":\"/4/2,/1:0,/1:4\",\"color\":\"#96e678\"", page);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(page, "guid").Cast<object>());
        }

        [Fact]
        public void APictureBookHighlightBookmarkAndPositionAreKeptInTheMarkerDatabase()
        {
            string folder = NewFolder();
            new WMarkerDatabase(folder);
            WVBKPictureBook book = new WVBKPictureBook(ContentTests.MakeBook(folder, "9780000000006", "Pictures"));
            WPDFViewer viewer = new WPDFViewer(book);
            WAnnotation edited = null;
            WAnnotation warned = null;
            viewer.EditNote += h => edited = h;
            viewer.ShowNoteDeleteWarning += h => warned = h;
            viewer.SetViewerSize(600, 800, 1, 1);
            viewer.NextPage();
            viewer.SelectAll();
            viewer.MakeAndEditHighlight();
            viewer.MakeUserBookmark();
            viewer.SaveBookmark();
            viewer.PreviousPage();

            WMarkerDatabase reloaded = new WMarkerDatabase(folder);
            WAnnotation highlight = reloaded.GetAnnotations("9780000000006", NotesSort.kBookSequence).Single();
            Assert.Contains("old lighthouse", highlight.SelectedText);
            Assert.Equal(edited.SelectedText, highlight.SelectedText);
            Assert.Equal(1, BookLocation.FromLink(book, new WVSTILink("vbk:9780000000006") { Annotation = highlight }).PDFLocation.Page);
            Assert.Equal("2", reloaded.GetUserBookmarks("9780000000006").Single().PDFLabel);
            Assert.True(viewer.GoToBookmark());
            Assert.Equal(1, viewer.GetCurrentLocation().Page);

            highlight.NoteText = "Tall";
            viewer.GetContextualMenuForPoint(new System.Windows.Point(10, 400)).Children.Single(m => m.Label == "Delete Highlight").Execute();
            Assert.Equal("Tall", warned.NoteText);
        }

        [Fact]
        public void RTFOfANoteHoldsItsTextEscaped()
        {
            WMarkerDatabase db = new WMarkerDatabase(NewFolder());
            WAnnotation note = db.AddHighlight("9780000000001", "epubcfi(/6/4!/4/2:0)", -1, 0, "Quoted {text}");
            note.NoteText = "Caf\u00e9 \\ note";

            using (WAnnotationToRTF rtf = new WAnnotationToRTF())
            {
                Assert.True(rtf.Empty());
                rtf.AddAnnotation(note);
                Assert.False(rtf.Empty());
                Assert.StartsWith("{\\rtf1", rtf.RTF);
                Assert.Contains("Quoted \\{text\\}", rtf.RTF);
                Assert.Contains("{\\i Caf\\u233? \\\\ note}", rtf.RTF);
                Assert.Equal(rtf.RTF.Count(ch => ch == '{'), rtf.RTF.Count(ch => ch == '}'));
            }
        }
        /// <summary>The note-sharing service of the book services: answers each raised request with what inAnswer gives for its path.</summary>
        private static WHttpRequestObserver NotesService(string inFolder, List<string> outPosted, Func<string, string> inAnswer)
        {
            new WViewerPrefs(Path.Combine(inFolder, "bookshelf.config")).SetValue("ServicesURL", "http://127.0.0.1:1/services/");
            WHttpRequestObserver service = new WHttpRequestObserver();
            service.ExecRequest += (s, e) =>
            {
                string path = e.RequestData.URL.Substring("http://127.0.0.1:1/services/notes/".Length);
                outPosted.Add(path + e.RequestData.GetPostData());
                e.RequestData.ResponseString = "<response><header>" + inAnswer(path) + "</response>";
                e.RequestData.RequestState = WHttpRequestState.Ended;
            };
            return service;
        }

        [Fact]
        public void AHighlightChangedHereAndOnTheServerBecomesAConflictSettledByTheChosenSide()
        {
            string folder = NewFolder();
            WMarkerDatabase db = new WMarkerDatabase(folder);
            WAnnotation highlight = db.AddHighlight("9780000000001", "epubcfi(/6/4!/4/2:0)", -1, 0, "Text");
            string serverSync = "<sync time='1'/>";
            List<string> posted = new List<string>();
            WNoteSharingConflicts conflicts = null;
            db.WebServiceConflict += (s, e) => conflicts = e;
            using (NotesService(folder, posted, path => "<code>0</code></header>" + (path == "sync" ? serverSync : "<" + path + "/>")))
            {
                db.RunSharingTasks();
                Assert.Empty(posted);
                db.InitSharingTasks();
                db.RunSharingTasks();
                Assert.Contains(posted, p => p.StartsWith("sync") && p.Contains(highlight.Data.Guid));

                highlight.NoteText = "Here";
                serverSync = "<sync time='2'><highlight guid='" + highlight.Data.Guid + "' marker='" + highlight.Marker.ID +
                    "' modified='7' machine='Other'><text>Text</text><note>There</note></highlight></sync>";
                db.RunSharingTasks();

                Assert.Equal(1, conflicts.Count);
                Assert.Equal("Here", conflicts.LocalHighlight().NoteText);
                Assert.Equal("Other", conflicts.ServerHighlight().MachineName);
                conflicts.SetWinnerServer();
                Assert.Equal("There", highlight.NoteText);
                posted.Clear();
                db.RunSharingTasks();
                Assert.DoesNotContain(posted, p => p.Contains(highlight.Data.Guid));
            }
        }

        [Fact]
        public void SubscribingBringsTheGuestHighlighterAndItsHighlightsOrReportsTheRefusal()
        {
            string folder = NewFolder();
            WMarkerDatabase db = new WMarkerDatabase(folder);
            List<string> posted = new List<string>();
            List<string> reports = new List<string>();
            db.SubscribeSuccess += (s, e) => reports.Add("subscribed");
            db.SubscribeFailed += (s, e) => reports.Add(e.Message);
            db.InitSharingTasks();
            using (NotesService(folder, posted, path => path != "subscribe" ? "<code>0</code></header><" + path + "/>" :
                posted.Last().Contains("nobody@") ? "<code>404</code><text>No such reader</text></header>" :
                "<code>0</code></header><subscription><marker guid='g1' label='Hers' color='-256' owner='Ann'/>" +
                "<highlight isbn='9780000000001' guid='h1' marker='g1'><text>Shared</text><note>Hi</note></highlight></subscription>"))
            {
                db.SubscribeWithEmail("nobody@example.org");
                db.SubscribeWithEmail("ann@example.org");
                db.RunSharingTasks();
            }

            Assert.Equal(new[] { "No such reader", "subscribed" }, reports);
            WAnnotation shared = db.GetAnnotations("9780000000001", NotesSort.kBookSequence).Single();
            Assert.True(shared.IsSubscribed);
            Assert.Equal("Ann", shared.Marker.Owner);
        }
    }
}
