using System;
using System.IO;
using System.Linq;
using Bookshelf.Base;
using Xunit;

namespace Bookshelf.Tests
{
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
