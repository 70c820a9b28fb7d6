using System.IO;
using Bookshelf.Base;
using Xunit;

namespace Bookshelf.Tests
{
    public class BookLocationTests
    {
        [Fact]
        public void RelativeLocationsAreValidAndNoLocationIsNot()
        {
            Assert.True(BookLocation.NextPage.IsRelative);
            Assert.True(BookLocation.PreviousChapter.IsValid());
            Assert.False(BookLocation.NoLocation.IsValid());
            Assert.False(BookLocation.FromCFI(null, null).IsValid());
            Assert.NotEqual(BookLocation.NextPage, BookLocation.PreviousPage);
        }

        [Fact]
        public void CFILocationsCompareByTheirStepsNotTheirText()
        {
            BookLocation early = BookLocation.FromCFI("epubcfi(/6/4!/4/2:5)", null);
            BookLocation late = BookLocation.FromCFI("epubcfi(/6/4!/4/10:0)", null);

            Assert.Equal("epubcfi(/6/4!/4/2:5)", early.SyncAdjustedCFI);
            Assert.True(early < late);
            Assert.True(late > early);
            Assert.Equal(BookLocation.FromCFI("epubcfi(/6/4!/4/2:5)", null), early);
            Assert.True(early.IsValid());
        }

        [Fact]
        public void PageLocationsOrderByPage()
        {
            BookLocation page3 = BookLocation.FromPDFLocation(new WPDFLocation(3));
            BookLocation page7 = BookLocation.FromPDFLocation(new WPDFLocation(7));

            Assert.True(page3 < page7);
            Assert.False(page7 < page3);
            Assert.True(page7 > page3);
            Assert.True(page7 >= page3);
            Assert.False(page3 > page7);
            Assert.Equal(BookLocation.FromPDFLocation(new WPDFLocation(3)), page3);
        }

        [Fact]
        public void SectionsOrderBySectionThenLocationAndCompareTheirLinks()
        {
            var first = new SectionInfo(1, 9, SectionInfo.SILocationType.ElementID);
            var second = new SectionInfo(2, 1, SectionInfo.SILocationType.ElementID);
            var laterInFirst = new SectionInfo(1, 10, SectionInfo.SILocationType.ElementID);

            Assert.True(first < second);
            Assert.True(first < laterInFirst);
            Assert.True(second > laterInFirst);
            Assert.False(new SectionInfo().HasSectionID);

            var linked = new SectionInfo(1, 9, SectionInfo.SILocationType.ElementID) { LinkValue = "ch1" };
            Assert.False(first.Equals(linked));
            Assert.True(linked.Equals(new SectionInfo(1, 9, SectionInfo.SILocationType.ElementID) { LinkValue = "ch1" }));
        }

        [Fact]
        public unsafe void TextRangeCopiesInDocumentOrder()
        {
            var range = new WTextRange(12, 4);
            int* native = stackalloc int[2];

            range.CopyToRange((vst.OTextRange*)native);

            Assert.Equal(4, native[0]);
            Assert.Equal(12, native[1]);
            Assert.Equal(8, range.Length);
            range.NormalizeAndCollapse();
            Assert.True(range.IsEmpty);
            Assert.Equal(4, range.End);
        }

        [Fact]
        public void FileRefFoldersLieInTheUserDataFolder()
        {
            Assert.True(Directory.Exists(WOFileRef.UserBooksFolder));
            Assert.StartsWith(WOFileRef.UserDataFolder, WOFileRef.UserBooksFolder);
            Assert.StartsWith(WOFileRef.UserDataFolder, WOFileRef.LicenseFile);

            var book = new WOFileRef(Path.Combine(WOFileRef.UserBooksFolder, "Anatomy.vbk"));
            Assert.Equal("vbk", book.Extension);
            Assert.Equal("Anatomy", book.FileNameNoExtension);
        }
    }
}
