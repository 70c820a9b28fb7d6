using System;
using System.IO;
using System.Linq;
using Bookshelf.Base;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class PreferencesTests : IDisposable
    {
        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
        }

        private string File(string inName)
        {
            return Path.Combine(fFolder, inName);
        }

        [Fact]
        public void ValuesAndTypedPreferencesSurviveAReload()
        {
            var prefs = new WViewerPrefs(File("bookshelf.config"));
            var changed = 0;
            prefs.PreferenceChanged += (s, e) => changed++;

            prefs.SetValue("startup.eula_done", true);
            prefs.SetValue("DownloadTimeoutMinutes", 7);
            prefs.SetValue("email", "reader@example.org <&>");
            prefs.SetValue("email", "reader@example.org <&>");
            prefs.SyncingEnabled = false;
            prefs.DefaultContentFolderPath = fFolder + Path.DirectorySeparatorChar;
            prefs.Save();

            var reloaded = new WViewerPrefs(File("bookshelf.config"));
            Assert.Equal(5, changed);
            Assert.True(reloaded.GetBooleanValue("startup.eula_done", false));
            Assert.Equal(7, reloaded.GetIntValue("DownloadTimeoutMinutes", 5));
            Assert.Equal("reader@example.org <&>", reloaded.GetStringValue("email", string.Empty));
            Assert.False(reloaded.SyncingEnabled);
            Assert.Equal(fFolder, reloaded.DefaultContentFolderPath);
            Assert.Equal(fFolder, WOFileRef.DefaultLibraryFolder);
            Assert.False(reloaded.ValueExists("accepted_tou"));
            Assert.Equal(5, reloaded.GetIntValue("email", 5));
        }

        [Fact]
        public void RecentListsKeepTheNewestFirstWithoutRepeatsAcrossAReload()
        {
            var prefs = new WViewerPrefs(File("bookshelf.config"));
            new WAssetManager(prefs, File("booklist.xml"), new string[0]);
            prefs.MaxRecentlyViewed = 2;
            var viewed = new WRecentlyViewed(prefs);
            viewed.AddRecentItem("/a.vbk");
            viewed.AddRecentItem("https://example.org/page");
            viewed.AddRecentItem("/a.vbk");
            viewed.AddRecentItem("/b.vbk");

            var searches = new WRecentSearches(prefs);
            searches.AddRecentlySearched("cells", "book");
            searches.AddRecentlySearched("mitosis", "book");
            searches.AddRecentlySearched("Cells", "book");
            searches.AddRecentlySearched("anatomy", "bookshelf");
            searches.ClearRecentlySearched("bookshelf");
            prefs.Save();

            var reloaded = new WViewerPrefs(File("bookshelf.config"));
            Assert.Equal(new[] { "/b.vbk", "/a.vbk" }, new WRecentlyViewed(reloaded).ItemsList.Select(i => i.fURL));
            Assert.Equal(new[] { "Cells", "mitosis" }, new WRecentSearches(reloaded).BookSearchList.Cast<WRecentSearch>().Select(s => s.fTerms));
            Assert.Empty(new WRecentSearches(reloaded).BookshelfSearchList);
        }
    }
}
