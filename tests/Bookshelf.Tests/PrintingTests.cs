using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Bookshelf.Base;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class PrintingTests : IDisposable
    {
        private static readonly string[] fPages = new[] { "i", "ii" }.Concat(Enumerable.Range(1, 18).Select(n => n.ToString())).ToArray();

        private readonly string fFolder = Path.Combine(Path.GetTempPath(), "printing-" + System.Guid.NewGuid().ToString("N"));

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

        [Fact]
        public void ARangePastThePrintLimitIsCutToItAndPrintedPagesCountAgainstIt()
        {
            string folder = NewFolder();
            WPrintRangeChooser chooser = new WPrintRangeChooser("9780000000002", fPages, 5, false, folder);
            Assert.Equal(5, chooser.PageLimit);

            chooser.FromPage = "2";
            chooser.ToPage = "12";
            Assert.Equal("6", chooser.ToPage);
            Assert.Equal(new[] { "2", "3", "4", "5", "6" }, chooser.VisiblePageList);

            chooser.NumberOfPages = 3;
            chooser.ReportPrintSuccess();
            Assert.Equal(2, chooser.PageLimit);
            chooser.NumberOfPages = 50;
            Assert.Equal(2, chooser.NumberOfPages);
            Assert.True(chooser.CanPrint);

            chooser.ReportPrintSuccess();
            WPrintRangeChooser later = new WPrintRangeChooser("9780000000002", fPages, 5, false, folder);
            Assert.Equal(0, later.PageLimit);
            Assert.False(later.CanPrint);
            Assert.True(new WPrintRangeChooser("9780000000003", fPages, 5, false, folder).CanPrint);
        }

        [Fact]
        public void APageViewerOffersAPrintRangeOnlyWhenItsBookLetsPrintAndCutToTheLimit()
        {
            WVBKPictureBook book = new WVBKPictureBook(ContentTests.MakeBook(NewFolder(), "9780000000007", "Pages"));
            WPDFViewer viewer = new WPDFViewer(book);
            Assert.Null(viewer.GetPrintRangeChooser());

            book.Pages.SetDRMLimits(0, 2);
            WPrintRangeChooser chooser = viewer.GetPrintRangeChooser();
            Assert.Equal(new[] { "1", "2", "3" }, chooser.PageList);
            Assert.Equal(2, chooser.NumberOfPages);
        }

        [Fact]
        public void ThePicturesOfAPrintRangeAreWrittenOnlyForABookItsLicenceLetsPrint()
        {
            string path = Path.Combine(NewFolder(), "9780000000008.vbk");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Action<string, byte[]> add = (name, bytes) => { using (Stream entry = zip.CreateEntry(name).Open()) entry.Write(bytes, 0, bytes.Length); };
                add("META-INF/container.xml", Encoding.UTF8.GetBytes("<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles>" +
                    "<rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>"));
                string[] pages = { "1", "2", "3" };
                add("OEBPS/content.opf", Encoding.UTF8.GetBytes("<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>Pictures</dc:title><meta property=\"rendition:layout\">pre-paginated</meta></metadata><manifest>" +
                    "<item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/>" +
                    string.Concat(pages.Select(n => "<item id=\"p" + n + "\" href=\"p" + n + ".xhtml\" media-type=\"application/xhtml+xml\"/><item id=\"i" + n +
                        "\" href=\"p" + n + ".png\" media-type=\"image/png\"/>")) + "</manifest><spine>" +
                    string.Concat(pages.Select(n => "<itemref idref=\"p" + n + "\"/>")) + "</spine></package>"));
                add("OEBPS/nav.xhtml", Encoding.UTF8.GetBytes("<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>t</title></head>" +
                    "<body><nav epub:type=\"toc\"><ol><li><a href=\"p1.xhtml\">1</a></li></ol></nav></body></html>"));
                foreach (string n in pages)
                {
                    add("OEBPS/p" + n + ".xhtml", Encoding.UTF8.GetBytes("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + n + "</title></head><body><img src=\"p" + n + ".png\"/></body></html>"));
                    add("OEBPS/p" + n + ".png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', (byte)n[0] });
                }
            }
            WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(path));
            Assert.Empty(book.WritePagePictures("2", "3", NewFolder()));

            book.SetDRMLimits(0, 2);
            var pictures = book.WritePagePictures("2", "3", NewFolder());
            Assert.Equal(new[] { (byte)'2', (byte)'3' }, pictures.Select(f => File.ReadAllBytes(f)[4]));
        }

        [Fact]
        public void AnEmptyRangeIsRefused()
        {
            string message;
            WPrintRangeChooser chooser = new WPrintRangeChooser("9780000000004", fPages, -1, false, NewFolder());
            Assert.False(chooser.ValidatePageLabel(string.Empty, out message));
            Assert.NotEmpty(message);
            Assert.False(chooser.ValidatePageLabel("19", out message));
            Assert.False(chooser.ValidateNumberOfPages("0", out message));
            Assert.True(chooser.ValidatePageLabel("II", out message));
            Assert.True(chooser.ValidateNumberOfPages("40", out message));

            WPrintRangeChooser empty = new WPrintRangeChooser("9780000000005", new string[0], -1, false, NewFolder());
            Assert.False(empty.CanPrint);
            Assert.Equal(string.Empty, empty.FromPage);
            Assert.Equal(0, empty.NumberOfPages);
        }
    }
}
