using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Bookshelf.Base;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class LibraryTests : IDisposable
    {
        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
        }

        /// <summary>A .vbk: an EPUB container with a package document.</summary>
        internal static void WriteBook(string inPath, string inTitle, string inCreator, string inLayout)
        {
            using (var zip = new ZipArchive(File.Create(inPath), ZipArchiveMode.Create))
            {
                Write(zip, "META-INF/container.xml", "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                    "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
                Write(zip, "OEBPS/content.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>" + inTitle + "</dc:title><dc:creator>" + inCreator + "</dc:creator><dc:date>2015-04-01</dc:date>" +
                    "<meta property=\"dcterms:modified\">2016-01-02T03:04:05Z</meta><meta property=\"rendition:layout\">" + inLayout + "</meta></metadata></package>");
            }
        }

        private static void Write(ZipArchive inZip, string inName, string inText)
        {
            using (var writer = new StreamWriter(inZip.CreateEntry(inName).Open(), Encoding.UTF8))
            {
                writer.Write(inText);
            }
        }

        [Fact]
        public void TheLibraryListsTheVbkFilesItFindsAndRefusesTheirLicence()
        {
            string books = Directory.CreateDirectory(Path.Combine(fFolder, "Books")).FullName;
            string shelf = Directory.CreateDirectory(Path.Combine(fFolder, "Shelf")).FullName;
            WriteBook(Path.Combine(books, "cells.vbk"), "Cells", "Ada Author", "reflowable");
            WriteBook(Path.Combine(shelf, "atlas.vbk"), "Atlas", "Ada Author", "pre-paginated");
            File.WriteAllText(Path.Combine(books, "broken.vbk"), "not a container");
            File.WriteAllText(Path.Combine(books, "notes.txt"), "not a book");
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")) { DefaultContentFolderPath = books };
            var library = new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);

            Assert.Equal(0, library.GetAssetID("/atlas.vbk"));
            library.AddSearchPath(shelf);

            int cells = library.GetAssetID("/cells.vbk");
            Assert.True(cells > 0 && library.GetAssetID("/atlas.vbk") > 0 && library.GetAssetID("/broken.vbk") > 0);
            Assert.Equal(0, library.GetAssetID("/notes.txt"));
            Assert.Equal("/cells.vbk", library.GetURL(cells));
            Assert.Equal("Cells", library.GetTitle("/cells.vbk"));
            Assert.Equal(Path.Combine(shelf, "atlas.vbk"), library.GetVBKPath("/atlas.vbk"));
            Assert.True(library.IsNewerDate("/cells.vbk", "2017-01-01"));
            Assert.False(library.IsNewerDate("/cells.vbk", "2016-01-01"));
            Assert.True(new WVBKFileInfo("/cells.vbk").IsEPUBBook());
            Assert.True(new WVBKFileInfo("/atlas.vbk").IsPictureBook());
            Assert.True(new WVBKFileInfo("/broken.vbk").BookIsCorrupted());
            Assert.True(new WVBKFileInfo("/gone.vbk").BookIsMissing());
            var related = new WBookRank("/cells.vbk").Items;
            Assert.Equal(2, related.Count);
            Assert.Equal("Atlas", ((WBookRank)related[1]).Text);

            foreach (string url in new[] { "/cells.vbk", "/atlas.vbk" })
            {
                Assert.False(library.HaveLicenseFor(url));
                Assert.True(library.HasExpired(url));
            }
            Assert.Equal(string.Empty, library.MachineCode);
            Assert.False(library.IsDemo);
        }

        [Fact]
        public void AnEpubAddedByItsPathIsListedByItsTitleAndCreatorAndAloneWhenItsNodeIsChosen()
        {
            string books = Directory.CreateDirectory(Path.Combine(fFolder, "Books")).FullName;
            WriteBook(Path.Combine(books, "cells.vbk"), "Cells", "Ada Author", "reflowable");
            string epub = Path.Combine(fFolder, "atlas.epub");
            WriteBook(epub, "Atlas", "Bo Maker", "reflowable");
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")) { DefaultContentFolderPath = books };
            new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            WNavTreeItem added = WNavTreeItem.HidableSourceItems().Items.Single(i => i.IsLocallyAddedCategory);

            Assert.True(added.AddItem(epub));
            var shelf = new WBookListManager { Categories = new ArrayList { added.Items[0] } };
            shelf.BuildResults();
            WNavTreeItem title = shelf.BookList().Cast<WNavTreeItem>().Single();
            Assert.Equal(new[] { "Atlas", "Bo Maker" }, new[] { title.Title, title.Author });
        }

        [Fact]
        public void ABookshelfSearchListsTheBooksThatHaveTheWordsAndTheBookShowsWhereTheyAre()
        {
            string books = Directory.CreateDirectory(Path.Combine(fFolder, "Books")).FullName;
            ContentTests.MakeBook(books, "9780000000011", "Harbour");
            WriteBook(Path.Combine(books, "cells.vbk"), "Cells", "Ada Author", "reflowable");
            var prefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")) { DefaultContentFolderPath = books };
            new WAssetManager(prefs, Path.Combine(fFolder, "booklist.xml"), new string[0]);
            new WMarkerDatabase(fFolder);
            var shelf = new WBookListManager { Categories = new ArrayList { WNavTreeItem.HidableSourceItems().Items[0] } };

            shelf.SearchTerms = new WSearchTerms { Smart = "lighthouse" };
            shelf.BuildResults();
            WNavTreeItem found = shelf.BookList().Cast<WNavTreeItem>().Single();
            Assert.Equal("/9780000000011.vbk", found.URL);
            Assert.Equal("9780000000011", new WVSTILink(found.BaseURL).ISBN);
            Assert.Equal(1, found.SearchResults.CountResults());
            Assert.Empty(shelf.BookList());

            var items = new WBookItemsManager(found.URL);
            items.SetSearchResults(found.SearchTerms, found.SearchResults);
            Assert.Equal(1, items.Count);
            Assert.Equal(BookItemType.HeadingLevel1, items.GetItemType(0));
            Assert.Equal("The Coast", items.GetItemText(0));

            shelf.SearchTerms = new WSearchTerms { Smart = "author:Ada" };
            shelf.BuildResults();
            Assert.Equal(new[] { "Cells" }, shelf.BookList().Cast<WNavTreeItem>().Select(t => t.Title));
        }
    }
}
