using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Bookshelf.Base;
using Bookshelf.Shell.ViewModels;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class ContentTests : IDisposable
    {
        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));

        public ContentTests()
        {
            Directory.CreateDirectory(fFolder);
        }

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
        }

        private static string Page(string inBody)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\" " +
                "xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>t</title></head><body>" + inBody + "</body></html>";
        }

        private string MakeBook(string inName)
        {
            return MakeBook(fFolder, inName, "The Harbour Book");
        }

        /// <summary>Writes an EPUB 3 container (reading order ch1, ch2, ch3; nav with a nested entry) as NAME.vbk.</summary>
        internal static string MakeBook(string inFolder, string inName, string inTitle)
        {
            string path = Path.Combine(inFolder, inName + ".vbk");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Add(zip, "mimetype", "application/epub+zip");
                Add(zip, "META-INF/container.xml", "<?xml version=\"1.0\"?><container version=\"1.0\" " +
                    "xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile " +
                    "full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
                Add(zip, "OEBPS/content.opf", "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" " +
                    "version=\"3.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:identifier id=\"id\">urn:isbn:9780000000002</dc:identifier><dc:title>" + inTitle + "</dc:title>" +
                    "<dc:creator>Ann Author</dc:creator><dc:creator>Bob Writer</dc:creator><dc:language>en</dc:language>" +
                    "</metadata><manifest><item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/>" +
                    "<item id=\"ch1\" href=\"ch1.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                    "<item id=\"ch2\" href=\"ch2.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                    "<item id=\"ch3\" href=\"ch3.xhtml\" media-type=\"application/xhtml+xml\"/></manifest>" +
                    "<spine><itemref idref=\"ch1\"/><itemref idref=\"ch2\"/><itemref idref=\"ch3\"/></spine></package>");
                Add(zip, "OEBPS/nav.xhtml", Page("<nav epub:type=\"toc\"><ol>" +
                    "<li><a href=\"ch1.xhtml\">Arrival</a></li>" +
                    "<li><a href=\"ch2.xhtml\">The Coast</a><ol><li><a href=\"ch2.xhtml#light\">The Lighthouse</a></li></ol></li>" +
                    "<li><a href=\"ch3.xhtml\">Departure</a></li></ol></nav>"));
                Add(zip, "OEBPS/ch1.xhtml", Page("<h1>Arrival</h1><p>The ship came in at dawn.</p>"));
                Add(zip, "OEBPS/ch2.xhtml", Page("<h1>The Coast</h1><p>Rocks and sand.</p>" +
                    "<p id=\"light\">Far out stood the old lighthouse, white &amp; tall.</p>"));
                Add(zip, "OEBPS/ch3.xhtml", Page("<h1>Departure</h1><p>They sailed away.</p><figure><img src=\"chart.png\" alt=\"chart\"/>" +
                    "<figcaption>The harbour chart</figcaption></figure><section epub:type=\"glossary\"><dl><dt>quay</dt><dd>a landing place</dd>" +
                    "<dt id=\"beacon\">beacon</dt><dd>a guiding light</dd></dl></section>"));
            }
            return path;
        }

        private static void Add(ZipArchive inZip, string inName, string inText)
        {
            using (StreamWriter writer = new StreamWriter(inZip.CreateEntry(inName).Open(), new UTF8Encoding(false)))
            {
                writer.Write(inText);
            }
        }

        [Fact]
        public void AVbkOpensWithItsTitleAuthorsAndTableOfContentsInOrder()
        {
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(MakeBook("9780000000002")));

            Assert.Equal("The Harbour Book", book.Title);
            Assert.Equal("Ann Author, Bob Writer", book.Authors);
            Assert.Equal("vbk:9780000000002", book.URL);
            var entries = book.TOCRoot.Children;
            Assert.Equal(new[] { "The Harbour Book", "Arrival", "The Coast", "Departure" }, entries.Select(n => n.Title));
            Assert.Equal(TOCNodeKind.Root, entries[0].Kind);
            Assert.Equal("The Lighthouse", entries[2].Children.Single().Title);
            Assert.True(WCFIUtilities.CompareCFIStrings(entries[1].CFI, entries[2].CFI) < 0);
            Assert.True(WCFIUtilities.CompareCFIStrings(entries[2].CFI, entries[2].Children[0].CFI) < 0);
            Assert.Equal(new[] { "Arrival", "The Coast", "Departure" }, new[] { book.Home, book.Home.NextItem, book.Home.NextItem.NextItem }.Select(s => s.Description));
            Assert.False(book.Home.NextItem.NextItem.HasNextItem);
        }

        [Fact]
        public void ALinkLeadsToItsSectionAndFragment()
        {
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(MakeBook("9780000000002")));

            using (WVSTILink link = new WVSTILink("vbk:9780000000002/OEBPS/ch2.xhtml#light"))
            {
                Assert.Equal("vbk:9780000000002", link.BaseURL);
                BookLocation location = BookLocation.FromLink(book, link);

                Assert.True(location.IsValid());
                Assert.Equal(book.TOCRoot.Children[2].Children[0].CFI, location.CFI);
                string url = book.CreateURLForCFIInBook(location.CFI);
                Assert.Equal("The Coast", book.GetSection(url.Split('#')[0]).Description);
                Assert.Contains("[light]", WEPUBBook.FindCFIPathInURI(url));
            }
            using (WVSTILink missing = new WVSTILink("vbk:9780000000002/OEBPS/ch9.xhtml"))
            {
                Assert.False(BookLocation.FromLink(book, missing).IsValid());
            }
        }

        [Fact]
        public void AnOpenBooksDocumentReachesTheBrowserWithTheReaderScriptAndAMissingOneIsNotFound()
        {
            string path = MakeBook("9780000000002");
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(path));
            string url = book.Home.NextItem.Url;
            string mediaType;

            string served = Encoding.UTF8.GetString(WEPUBHttpAPP.GetDocument(url, out mediaType));

            Assert.Equal("application/xhtml+xml", mediaType);
            Assert.Contains("var bookshelfReader", Regex.Match(served, "<head>.*</head>", RegexOptions.Singleline).Value);
            using (ZipArchive zip = ZipFile.OpenRead(path))
            using (StreamReader chapter = new StreamReader(zip.GetEntry("OEBPS/ch2.xhtml").Open()))
            {
                Assert.Equal(chapter.ReadToEnd(), Regex.Replace(served, "<script.*</script>", string.Empty, RegexOptions.Singleline));
            }
            Assert.Null(WEPUBHttpAPP.GetDocument(url.Replace("ch2", "ch9"), out mediaType));
            GC.KeepAlive(book);
        }

        [Fact]
        public void SearchFindsAWordWithItsLocationAndNothingForAMissingWord()
        {
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(MakeBook("9780000000002")));

            WEPUBSearchResults found = new WEPUBSearchResults(book, "Lighthouse");
            Assert.Equal(1, found.CountResults());
            var rows = WContentSearchResults.Create(found).Results.ToList();
            var title = rows.Single(r => r.Type == ContentResultType.TitleMatch);
            Assert.Equal("The Lighthouse", title.TitleText);
            var section = rows.Single(r => r.Type == ContentResultType.TextMatch);
            Assert.Equal("The Coast", section.TitleText);
            var hit = section.Children.Single();
            Assert.Contains("old lighthouse, white & tall", hit.Text);
            Assert.True(WCFIUtilities.CompareCFIStrings(book.TOCRoot.Children[2].Children[0].CFI, hit.Location.CFI) < 0);
            Assert.True(WCFIUtilities.CompareCFIStrings(hit.Location.CFI, book.TOCRoot.Children[3].CFI) < 0);
            Assert.Contains("{\"start\":\"", found.CFIRangesOfResultsForPage(book.Home.NextItem.CFI));

            WEPUBSearchResults missing = new WEPUBSearchResults(book, "volcano");
            Assert.Equal(0, missing.CountResults());
            Assert.Empty(WContentSearchResults.Create(missing).Results);
        }

        [Fact]
        public void TheFigureListsReloadRaisesNoUpdateAndListsTheFigure()
        {
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(MakeBook("9780000000002")));
            IFigureManager figures = new WEPUBFigureManager(book);
            int updates = 0;
            figures.FigureListUpdated += (sender, e) => updates++;

            figures.Filter(string.Empty);

            Assert.Equal(0, updates);
            Assert.Equal(1, figures.FigureCount);
            Assert.Equal("The harbour chart", figures.MakeFigure(1).Caption);
        }

        [Fact]
        public void TheKeyTermsOfABookWithAGlossaryAreListedAndATermLeadsToItsPlace()
        {
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(MakeBook("9780000000002")));
            WTermsManager terms = new WTermsManager(book);
            var items = Enumerable.Range(0, terms.TermsCount).Select(i => new TermItemViewModel(terms, i)).ToList();

            Assert.Equal(new[] { "quay \u2014 a landing place", "beacon \u2014 a guiding light" }, items.Select(t => t.ToString()));
            BookLocation place = BookLocation.FromElementID(book, items[1].GetTermId());
            Assert.True(place.IsValid());
            string url = book.CreateURLForCFIInBook(place.CFI);
            Assert.Equal("Departure", book.GetSection(url.Split('#')[0]).Description);
            Assert.EndsWith("[beacon]", WEPUBBook.FindCFIPathInURI(url));
        }

        [Fact]
        public void ThePageViewerMovesNextAndPreviousAndStopsAtTheEnds()
        {
            WPDFViewer viewer = new WPDFViewer(new WVBKPictureBook(MakeBook("9780000000003")));
            int moves = 0;
            viewer.LocationChanged += location => moves++;

            Assert.False(viewer.HasPreviousPage());
            viewer.PreviousPage();
            Assert.Equal(0, viewer.GetCurrentLocation().Page);
            viewer.NextPage();
            viewer.NextPage();
            Assert.Equal(2, viewer.GetCurrentLocation().Page);
            Assert.False(viewer.HasNextPage());
            viewer.NextPage();
            Assert.Equal(2, viewer.GetCurrentLocation().Page);
            viewer.PreviousPage();
            Assert.Equal(1, viewer.GetCurrentLocation().Page);
            Assert.Equal(3, moves);
        }

        [Fact]
        public void CopyingFromAProtectedBookIsLimitedByItsLicence()
        {
            WVBKPictureBook book = new WVBKPictureBook(MakeBook("9780000000004"));
            WPDFViewer viewer = new WPDFViewer(book);
            bool exceeded = false;
            viewer.CopyDRMStateChanged += value => exceeded = value;

            viewer.SelectAll();
            Assert.True(viewer.HasSelection());
            Assert.False(viewer.CanCopySelection());
            Assert.Equal(string.Empty, viewer.GetSelectionText(true, false));
            Assert.True(exceeded);
            Assert.Contains("ship came in", viewer.GetSelectionText(false, false));

            book.Pages.SetDRMLimits(1, 0);
            Assert.Contains("ship came in", viewer.GetSelectionText(true, false));
            viewer.NextPage();
            viewer.SelectAll();
            Assert.False(viewer.CanCopySelection());
        }

        [Fact]
        public void LinksAndSearchTextAreTakenApart()
        {
            WVSTILink help = new WVSTILink("vbk:?cmd=help&file=help-browse-library.html");
            Assert.True(help.IsHelpRequest());
            Assert.Equal("help-browse-library.html", help.GetSearchValue("file"));
            Assert.Equal(string.Empty, help.ISBN);

            WVSTILink shelf = new WVSTILink("vbk://bookshelf?q=harbour");
            Assert.True(shelf.IsBookshelfRequest() && shelf.IsSearchRequest());

            WVSTILink page = new WVSTILink(WVSTILink.ConvertUniversalURIToLocal("https://example.org/books/9780000000002#page(iv)"));
            Assert.Equal("vbk:9780000000002", page.BaseURL);
            Assert.Equal("iv", page.Page);

            WSearchTerms terms = new WSearchTerms { Smart = "note:beacon title:Harbour \"old lighthouse\"" };
            Assert.Equal("\"old lighthouse\"", terms.Content);
            Assert.Equal("beacon", terms.Note);
            Assert.Equal("Harbour", terms.TitleAuthor);
            Assert.Contains("old lighthouse", terms.TermsList);
        }
    }
}
