using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>Makes the layout of a book's cover view.</summary>
    public static class WCoverViewLayout
    {
        /// <summary>A picture book: its cover and every page.</summary>
        public static WSimpleDashLayout Create(WVBKPictureBook inBook)
        {
            return new WSimpleDashLayout(inBook.CoverImage, Enumerable.Range(0, inBook.PageCount).Select(i => inBook.GetPageLabel(new WPDFLocation(i))));
        }

        /// <summary>An EPUB: its cover and its fixed-layout pages; null when it has neither.</summary>
        public static WSimpleDashLayout Create(WEPUBBook inBook)
        {
            Image cover = inBook.CoverImage;
            List<string> pages = inBook.Spine.Where(s => s.IsFixedLayout).Select(s => s.Description).ToList();
            return cover == null && pages.Count == 0 ? null : new WSimpleDashLayout(cover, pages);
        }
    }
}
