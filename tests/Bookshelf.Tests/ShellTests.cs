using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class ShellTests : IDisposable
    {
        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
        }

        [Fact]
        public void ResourcesAnswerNullForAnUnknownKeyAndFallBackToTheServicesOwnErrorText()
        {
            var res = new ShellResources(new Log());

            Assert.Equal("OK", res.GetString("OK"));
            Assert.Null(res.GetString("NoSuchText"));
            Assert.Equal("code 999 from the server", res.GetServiceError("999", "code 999 from the server"));
            Assert.Equal(Shell.Properties.Resources.ServiceError476, res.GetServiceError("476", "from the server"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, res.GetImageData("AppIcon48.png").Take(4));
        }

        [Fact]
        public void CopyQueueCopiesABookIntoTheContentFolderWithProgressAndRaisesItsInstall()
        {
            string source = Path.Combine(fFolder, "disc", "9780000000001.vbk");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            var book = new byte[300 * 1024];
            new Random(7).NextBytes(book);
            File.WriteAllBytes(source, book);
            string dest = Path.Combine(fFolder, "content", "9780000000001.vbk");

            var events = new EventAggregator();
            var copies = new CopyFileController(new Log(), events);
            var listener = new CopyListener();
            events.Subscribe(listener);
            var installed = new List<string>();
            copies.AssetInstallFinished += (sender, e) => installed.Add(e.AssetURL);

            copies.CopyFile("vbk:9780000000001", source, dest);

            Assert.True(listener.Ended.WaitOne(10000));
            Assert.Equal(book, File.ReadAllBytes(dest));
            Assert.False(File.Exists(dest + ".tmp"));
            Assert.Equal(new[] { "vbk:9780000000001" }, installed);
            Assert.Contains(CopyFileState.Success, listener.States);
            Assert.True(copies.IsCompleted("vbk:9780000000001"));
            // progress comes on the worker's context (the thread pool here), so it may trail the end
            Assert.True(SpinWait.SpinUntil(() => listener.Reached(1f), 5000));
            Assert.True(listener.Progress.Count > 2);
        }

        [Fact]
        public void ABookQueuedWhileAnotherCopiesLandsAndOneThatFailedIsCopiedWhenAskedForAgain()
        {
            string disc = Directory.CreateDirectory(Path.Combine(fFolder, "disc")).FullName;
            string content = Path.Combine(fFolder, "content");
            var first = new byte[300 * 1024];
            new Random(7).NextBytes(first);
            File.WriteAllBytes(Path.Combine(disc, "9780000000001.vbk"), first);
            var events = new EventAggregator();
            var copies = new CopyFileController(new Log(), events);
            var listener = new CopyListener();
            events.Subscribe(listener);
            Func<int, bool> ended = n => SpinWait.SpinUntil(() => { lock (listener.States) { return listener.States.Count(s => s == CopyFileState.Ended) == n; } }, 10000);

            // the copies run from the thread pool, so their ends do not wait for this test's own synchronization context
            Task.Run(() =>
            {
                copies.CopyFile("vbk:9780000000001", Path.Combine(disc, "9780000000001.vbk"), Path.Combine(content, "9780000000001.vbk"));
                copies.CopyFile("vbk:9780000000002", Path.Combine(disc, "9780000000002.vbk"), Path.Combine(content, "9780000000002.vbk"));
            }).Wait();

            Assert.True(ended(2));
            Assert.True(SpinWait.SpinUntil(() => !copies.Busy, 5000));
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(content, "9780000000001.vbk")));
            Assert.Contains(CopyFileState.Failed, listener.States);

            File.WriteAllText(Path.Combine(disc, "9780000000002.vbk"), "a second book");
            Task.Run(() => copies.CopyFile("vbk:9780000000002", Path.Combine(disc, "9780000000002.vbk"), Path.Combine(content, "9780000000002.vbk"))).Wait();

            Assert.True(ended(3));
            Assert.Equal("a second book", File.ReadAllText(Path.Combine(content, "9780000000002.vbk")));
            Assert.Empty(Directory.GetFiles(content, "*.tmp"));
        }

        [Fact]
        public void StartArgumentsBecomeALinkOrALocalFileToOpenAndAMissingFileNothing()
        {
            string file = Path.Combine(fFolder, "notes.epub");
            File.WriteAllText(file, "not read here");
            var events = new EventAggregator();
            var heard = new Listener();
            events.Subscribe(heard);

            new CommandLineArgsMonitor(new Log(), events, null).ProcessArgs(new[] { "vbk:9780000000001/ch2.xhtml", "\"" + file + "\"", Path.Combine(fFolder, "gone.vbk") });

            Assert.Equal(2, heard.Messages.Count);
            Assert.Equal("9780000000001", ((ActivateLinkEvent)heard.Messages[0]).Link.ISBN);
            Assert.Equal(file, ((OpenLocalFileEvent)heard.Messages[1]).Path);
        }

        [Fact]
        public void APreferenceOthersFollowBecomesItsEventAndAnotherNone()
        {
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config"));
            var events = new EventAggregator();
            var heard = new Listener();
            events.Subscribe(heard);
            var monitor = new PreferencesMonitor(events, prefs);

            prefs.SetValue("email", "reader@example.org");
            prefs.CoverViewEnabled = !prefs.CoverViewEnabled;
            monitor.Cleanup();
            prefs.BookmarkSync = !prefs.BookmarkSync;

            Assert.IsType<CoverViewEnabledChangedEvent>(heard.Messages.Single());
        }

        [Fact]
        public void TheCopyListOfADiscLeavesOutABookWithoutLicence()
        {
            string disc = Directory.CreateDirectory(Path.Combine(fFolder, "disc")).FullName;
            File.WriteAllText(Path.Combine(disc, "9780000000001.vbk"), "a book");
            File.WriteAllText(Path.Combine(disc, "CopyIndex.html"), "<html/>");
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")) { DefaultContentFolderPath = Directory.CreateDirectory(Path.Combine(fFolder, "content")).FullName };
            var library = new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            var fetch = new FetchLibraryCopyData(prefs, library, disc);
            var ended = new ManualResetEvent(false);
            fetch.AsyncTaskEnd += (sender, e) => ended.Set();

            fetch.Start();

            Assert.True(ended.WaitOne(10000));
            Assert.Null(fetch.Error);
            Assert.Equal(new[] { "CopyIndex.html" }, fetch.CopyList.Cast<CopyData>().Select(c => Path.GetFileName(c.SrcFile)));
        }

        [Fact]
        public void TheLicenceCheckRefusesWhenNoLicenceIsInstalled()
        {
            Assert.False(File.Exists(WOFileRef.LicenseFile));
            var log = new Log();
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config"));
            var library = new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            var res = new ShellResources(log);
            var check = new LicenseCheck(log, (IBrand)new Brand().GetTransparentProxy(), new LicenseService(log, new EventAggregator(), library, prefs), prefs, res);

            Assert.False(check.Check());
            Assert.Equal(string.Format(res.GetString("LicenseNotInstalled"), "Bookshelf"), check.Message);
        }

        [Fact]
        public void TheEngineKeepsItsOwnTextForANameTheProgramHasNoResourceFor()
        {
            var monitor = new LocalizeStringMonitor(new WLocalizeStringRequest(), new ShellResources(new Log()));
            try
            {
                Assert.Equal("the engine's text", WLocalizeStringRequest.Localize("NoSuchText", "the engine's text"));
                Assert.Equal(Shell.Properties.Resources.ResourceManager.GetString("AllTitles"), WLocalizeStringRequest.Localize("AllTitles", "x"));
            }
            finally
            {
                monitor.Cleanup();
            }
        }

        [Fact]
        public void ABookshelfSearchRunsInTheBackgroundStartsAnewForNewTermsAndNamesTheTitlesNotOnThisComputer()
        {
            string books = Directory.CreateDirectory(Path.Combine(fFolder, "Books")).FullName;
            ContentTests.MakeBook(books, "9780000000011", "Harbour");
            LibraryTests.WriteBook(Path.Combine(books, "cells.vbk"), "Cells", "Ada Author", "reflowable");
            File.WriteAllText(Path.Combine(fFolder, "booklist.xml"), "<books><book url=\"/9780000000099.vbk\" title=\"Atlas of Cells\"/></books>");
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")) { DefaultContentFolderPath = books };
            var library = new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            new WMarkerDatabase(fFolder);
            var titles = new WBookListManager { Categories = new ArrayList { WNavTreeItem.HidableSourceItems().Items[0] } };
            var search = new BookshelfSearch(new Log(), titles, library);
            var found = new ManualResetEvent(false);
            var cleared = false;
            search.AsyncTaskEnd += (sender, e) =>
            {
                if (!e.Cancelled && search.SearchTerms.Smart == "cells")
                {
                    found.Set();
                }
            };
            search.SearchCleared += (sender, e) => cleared = true;

            search.SearchTerms = new WSearchTerms { Smart = "lighthouse" };
            search.SearchTerms = new WSearchTerms { Smart = "cells" };

            Assert.True(found.WaitOne(10000));
            Assert.True(SpinWait.SpinUntil(() => !search.Busy, 5000));
            Assert.Equal(new[] { "Atlas of Cells", "Cells" }, titles.BookList().Cast<WNavTreeItem>().Select(t => t.Title).OrderBy(t => t));
            Assert.Equal(new[] { "/9780000000099.vbk" }, search.MissingBooks.Cast<string>());
            search.SearchTerms = new WSearchTerms();
            Assert.True(cleared);
            Assert.False(search.IsSet);
        }

        [Fact]
        public void APagesCallsBecomeTheReadersEvents()
        {
            var events = new EventAggregator();
            var heard = new Listener();
            events.Subscribe(heard);
            var bridge = new PageBridge(events);
            int changed = 0, fast = 0;
            bridge.HasSelectionChanged += (s, e) => changed++;
            bridge.MakeFastHighlight += (s, e) => fast++;

            bridge.SelectionChanged(true);
            bridge.SetFastHighlightMode(true);
            bridge.SelectionChanged(false);
            bridge.SelectionChanged(true);
            bridge.LinkClicked("http://example.org/about");

            Assert.Equal(3, changed);
            Assert.Equal(1, fast);
            Assert.Equal("http://example.org/about", ((ActivateLinkEvent)heard.Messages.Single()).Link.HREF);
        }

        /// <summary>The bridge of a page that has no browser (the IE bridge factory needs WPF).</summary>
        private class PageBridge : Shell.Browser.EPUBScriptBridge
        {
            public PageBridge(IEventAggregator inEvents) : base(null, string.Empty, null, new Log(), inEvents)
            {
            }
        }

        private class Listener : IHandle<object>
        {
            public readonly List<object> Messages = new List<object>();

            public void Handle(object message)
            {
                Messages.Add(message);
            }
        }

        /// <summary>The brand the program's start provides: here only its name.</summary>
        private class Brand : RealProxy
        {
            public Brand() : base(typeof(IBrand))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(call.MethodName == "get_BrandName" ? "Bookshelf" : null, null, 0, call.LogicalCallContext, call);
            }
        }

        private class CopyListener : IHandle<CopyFileEvent>, IHandle<CopyFileProgressEvent>
        {
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public readonly List<CopyFileState> States = new List<CopyFileState>();
            public readonly List<float> Progress = new List<float>();

            public void Handle(CopyFileEvent message)
            {
                lock (States)
                {
                    States.Add(message.CopyState);
                }
                if (message.CopyState == CopyFileState.Ended)
                {
                    Ended.Set();
                }
            }

            public bool Reached(float progress)
            {
                lock (Progress)
                {
                    return Progress.Contains(progress);
                }
            }

            public void Handle(CopyFileProgressEvent message)
            {
                lock (Progress)
                {
                    Progress.Add(message.Progress);
                }
            }
        }

        private class Log : ILogEx
        {
            public LogLevel Level { get; set; }
            public void Any(string format, params object[] args) { }
            public void Error(string format, params object[] args) { }
            public void Light(string format, params object[] args) { }
            public void General(string format, params object[] args) { }
            public void Verbose(string format, params object[] args) { }
            public void Info(string format, params object[] args) { }
            public void Warn(string format, params object[] args) { }
            public void Error(Exception exception) { }
        }
    }
}
