using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Server;
using Bookshelf.Shell;
using Bookshelf.Shell.App;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;
using Xunit;

namespace Bookshelf.Tests
{
    /// <summary>
    /// The engine's server calls, raised through WHttpRequestObserver and executed by HttpRequestMonitor/HttpServiceCall
    /// as in the program, answered by the book services stand-in on a loopback port.
    /// </summary>
    [Collection("Engine")]
    public class ServicesTests : IDisposable
    {
        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly string fDownloads;
        private readonly string fContent;
        private readonly BookServices fServer;
        private readonly WHttpRequestObserver fObserver = new WHttpRequestObserver();
        private readonly WViewerPrefs fPrefs;
        private readonly HttpRequestMonitor fMonitor;
        private int fRequests;

        public ServicesTests()
        {
            fDownloads = Directory.CreateDirectory(Path.Combine(fFolder, "downloads")).FullName;
            fContent = Directory.CreateDirectory(Path.Combine(fFolder, "content")).FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            fServer = new BookServices(port, fDownloads, "7.6.5", string.Empty, null);
            fServer.Start();

            fPrefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config"));
            fPrefs.SetValue("ServerPort", port);
            new WebAddressBuilder(fPrefs, null, null, new JalreRioBrand(), new WBookshelfServices(fPrefs));
            fPrefs.DefaultContentFolderPath = fContent;
            IoC.GetInstance = (type, key) => type == typeof(WViewerPrefs) ? fPrefs
                : type == typeof(IBrand) ? new JalreRioBrand()
                : (object)new LogEx(Path.Combine(fFolder, "test.log"), LogLevel.Off);
            fMonitor = new HttpRequestMonitor(fObserver);
            fObserver.ExecRequest += (sender, e) => Interlocked.Increment(ref fRequests);
        }

        public void Dispose()
        {
            fMonitor.Cleanup();
            fServer.Dispose();
            Directory.Delete(fFolder, true);
        }

        private static void Wait(ManualResetEventSlim inDone)
        {
            Assert.True(inDone.Wait(TimeSpan.FromSeconds(20)), "no answer");
            inDone.Reset();
        }

        /// <summary>Signs a reader in; the token is kept in the preferences, where the note-sharing calls take it.</summary>
        private void SignIn(string inEmail)
        {
            var services = new WBookshelfServices(fPrefs);
            var signedIn = new ManualResetEventSlim();
            services.FetchAccessTokenComplete += (t, c, m) => signedIn.Set();
            services.FetchAccessTokenAsync(inEmail, "secret");
            Wait(signedIn);
        }

        [Fact]
        public void SignInTokenArrivesInTheCompleteEventAndAnEmptyPasswordIsRefused()
        {
            var services = new WBookshelfServices(fPrefs);
            var done = new ManualResetEventSlim();
            string token = null, code = null, message = null;
            services.FetchAccessTokenComplete += (t, c, m) => { token = t; code = c; message = m; done.Set(); };

            services.FetchAccessTokenAsync("reader@example.org", "secret");
            Wait(done);
            Assert.Equal("0", code);
            Assert.Equal(string.Empty, message);
            Assert.NotEqual(Guid.Empty, new Guid(token));
            Assert.Equal(token, services.GetAccessToken());
            Assert.True(services.AccessTokenValidated());
            Assert.True(fRequests > 0);

            services.Logout();
            services.FetchAccessTokenAsync("reader@example.org", string.Empty);
            Wait(done);
            Assert.Equal(string.Empty, token);
            Assert.Equal("466", code);
            Assert.NotEmpty(message);
            Assert.False(services.HasAccessToken());
        }

        [Fact]
        public void RefusalsArriveAsCodesWithMessages()
        {
            var services = new WBookshelfServices(fPrefs);
            var done = new ManualResetEventSlim();
            string code = null, message = null, redirect = null;
            bool valid = true;
            services.ValidateAccessTokenComplete += (v, c, m) => { valid = v; code = c; done.Set(); };
            services.RedirectComplete += (r, c, m) => { redirect = r; code = c; done.Set(); };
            services.RedeemCodeComplete += (c, m) => { code = c; message = m; done.Set(); };
            services.FetchLocationsComplete += (l, c, m) => { redirect = l.LicenseUrl; code = c; done.Set(); };

            services.ValidateAccessTokenAsync(Guid.NewGuid().ToString());
            Wait(done);
            Assert.False(valid);
            Assert.False(services.AccessTokenValidated());

            services.RedirectAsync("https://example.org/account");
            Wait(done);
            Assert.Equal("401", code);
            Assert.Equal("https://example.org/account", redirect);

            services.RedeemCodeAsync("GIFT-1234");
            Wait(done);
            Assert.Equal("402", code);
            Assert.Contains("paid", message);

            services.FetchGenericLocationsAsync();
            Wait(done);
            Assert.Equal("0", code);
            Assert.False(services.HasLocations());

            fPrefs.SetValue("ServicesURL", fServer.BaseURL + "nothing-here/");
            services.FetchLocationsAsync();
            Wait(done);
            Assert.Equal("-1", code);
        }

        [Fact]
        public void TheLicenceIsRefusedWhileTheBookListJoinsTheLibrary()
        {
            File.WriteAllText(Path.Combine(fDownloads, "physics.vbk"), "book");
            var library = new WAssetManager(fPrefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            var update = new WLicenseUpdate("&mc=ABC&email=reader%40example.org&password=secret", library);
            var done = new ManualResetEventSlim();
            string error = null;
            bool finished = false;
            update.Error += e => { error = e.Message; done.Set(); };
            update.Finished += (s, e) => finished = true;

            update.Start(fServer.BaseURL + "services/locations", fServer.BaseURL + "booklist");
            Wait(done);

            Assert.Equal("The licence server refuses every licence request.", error);
            Assert.False(finished);
            Assert.True(library.GetAssetID("/physics.vbk") > 0);
            Assert.False(library.AssetExists("/physics.vbk"));
            Assert.Equal(1, update.NewAssetCount);
            Assert.False(library.HaveLicenseFor("/physics.vbk"));
        }

        [Fact]
        public void ADownloadLandsInTheContentFolderAndAMissingOneFails()
        {
            File.WriteAllBytes(Path.Combine(fDownloads, "biology.vbk"), new byte[] { 1, 2, 3, 4, 5 });
            var library = new WAssetManager(fPrefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            var downloads = new WAssetDownload(library);
            var done = new ManualResetEventSlim();
            var idle = new ManualResetEventSlim();
            string failed = null;
            bool redirectorFailed = false;
            downloads.BusyChanged += (s, e) => { if (!downloads.Busy) idle.Set(); };
            downloads.DownloadSucceeded += (s, e) => done.Set();
            downloads.DownloadFailed += (s, e) => { failed = e.AssetURL; redirectorFailed = e.IsRedirectorCall; done.Set(); };

            downloads.AddDownload("/biology.vbk", false);
            Assert.True(downloads.IsPendingOrActive("/biology.vbk"));
            Wait(done);
            Assert.Null(failed);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(Path.Combine(fContent, "biology.vbk")));
            Assert.Equal(new[] { Path.Combine(fContent, "biology.vbk") }, Directory.GetFiles(fContent));
            Assert.True(library.AssetExists("/biology.vbk"));

            idle.Reset();
            downloads.AddDownload("/missing.vbk", false);
            Wait(done);
            Wait(idle);
            Assert.Equal("/missing.vbk", failed);
            Assert.True(redirectorFailed);
            Assert.Equal(0, downloads.Count);
        }

        [Fact]
        public void AHighlightSharedByOneReaderReachesAReaderWhoSubscribes()
        {
            SignIn("ann@example.org");
            var ann = new WMarkerDatabase(Directory.CreateDirectory(Path.Combine(fFolder, "ann")).FullName);
            WMarker.ActiveMarker.Share();
            ann.AddHighlight("9780000000001", "epubcfi(/6/4!/4/2:0)", -1, 0, "Shared words");
            var ready = new ManualResetEventSlim();
            ann.WebServiceReady += (s, e) => ready.Set();
            ann.InitSharingTasks();
            ann.RunSharingTasks();
            Wait(ready);

            SignIn("bob@example.org");
            var bob = new WMarkerDatabase(Directory.CreateDirectory(Path.Combine(fFolder, "bob")).FullName);
            var outcome = new System.Collections.Generic.List<string>();
            var done = new ManualResetEventSlim();
            bob.SubscribeSuccess += (s, e) => { outcome.Add("subscribed"); done.Set(); };
            bob.SubscribeFailed += (s, e) => { outcome.Add(e.Message); done.Set(); };
            bob.InitSharingTasks();
            foreach (string reader in new[] { "nobody@example.org", "ann@example.org" })
            {
                bob.SubscribeWithEmail(reader);
                bob.RunSharingTasks();
                Wait(done);
            }

            Assert.Equal(new[] { "No reader with this e-mail address shares highlights with you.", "subscribed" }, outcome);
            WAnnotation shared = bob.GetAnnotations("9780000000001", NotesSort.kBookSequence).Single();
            Assert.Equal("Shared words", shared.SelectedText);
            Assert.Equal("ann@example.org", shared.Marker.Owner);
        }

        [Fact]
        public void TwoReadersChangingOneHighlightMeetAConflict()
        {
            SignIn("ann@example.org");
            var ready = new ManualResetEventSlim();
            var home = new WMarkerDatabase(Directory.CreateDirectory(Path.Combine(fFolder, "home")).FullName);
            WAnnotation mine = home.AddHighlight("9780000000001", "epubcfi(/6/4!/4/2:0)", -1, 0, "Words");
            var office = new WMarkerDatabase(Directory.CreateDirectory(Path.Combine(fFolder, "office")).FullName);
            WNoteSharingConflicts conflicts = null;
            office.WebServiceConflict += (s, e) => conflicts = e;
            foreach (WMarkerDatabase reader in new[] { home, office })
            {
                reader.WebServiceReady += (s, e) => ready.Set();
                reader.InitSharingTasks();
                reader.RunSharingTasks();
                Wait(ready);
            }

            mine.NoteText = "From home";
            home.RunSharingTasks();
            Wait(ready);
            office.GetAnnotations("9780000000001", NotesSort.kBookSequence).Single().NoteText = "From the office";
            office.RunSharingTasks();
            Wait(ready);

            Assert.Equal(1, conflicts.Count);
            Assert.Equal("From the office", conflicts.LocalHighlight().NoteText);
            Assert.Equal("From home", conflicts.ServerHighlight().NoteText);
        }

        [Fact]
        public void ABookDownloadedOverAnOpenOneReleasesIt()
        {
            ContentTests.MakeBook(fContent, "9780000000005", "First Edition");
            ContentTests.MakeBook(fDownloads, "9780000000005", "Second Edition");
            var downloads = new WAssetDownload(new WAssetManager(fPrefs, Path.Combine(fFolder, "booklist.xml"), new string[0]));
            var done = new ManualResetEventSlim();
            downloads.DownloadEnded += (s, e) => done.Set();
            WEPUBBook open = WEPUBBook.GetBook("vbk:9780000000005");
            bool released = false;
            open.BookRefReleasing += (s, e) => released = true;

            downloads.AddDownload("/9780000000005.vbk", false);
            Wait(done);
            Assert.True(released);
            Assert.Equal("First Edition", open.Title);
            Assert.Equal("Second Edition", WEPUBBook.GetBook("vbk:9780000000005").Title);
        }
    }
}
