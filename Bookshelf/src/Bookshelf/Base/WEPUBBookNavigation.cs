using System;

namespace Bookshelf.Base
{
    /// <summary>
    /// Where the reader is in an EPUB's reading order and where the next and previous page and section are.
    /// Fixed-layout pages with spreads are shown two at a time: the left page's URL carries its partner (?spread=path).
    /// </summary>
    public class WEPUBBookNavigation
    {
        private const string kSpread = "?spread=";
        private WEPUBBook fBook;
        private string fCurrentURL = string.Empty;
        private WEPUBSpineItem fFirst;
        private WEPUBSpineItem fSecond;

        public WEPUBBookNavigation()
        {
        }

        public void Reset(WEPUBBook inBook)
        {
            fBook = inBook;
            CurrentURL = inBook != null && inBook.Home != null ? inBook.Home.Url : string.Empty;
        }

        public WEPUBBook Book
        {
            get { return fBook; }
        }

        public string CurrentURL
        {
            get { return fCurrentURL; }
            set
            {
                fCurrentURL = value ?? string.Empty;
                WEPUBSpineItem item = ItemForURL(fCurrentURL);
                if (item != null)
                {
                    fFirst = item;
                    fSecond = Partner(item);
                }
            }
        }

        public WEPUBSpineItem FirstPage
        {
            get { return fFirst; }
        }

        public WEPUBSpineItem SecondPage
        {
            get { return fSecond; }
        }

        public bool IsFixedLayout
        {
            get { return fFirst != null && fFirst.IsFixedLayout; }
        }

        public bool IsFacingPages
        {
            get { return fSecond != null; }
        }

        private int Step
        {
            get { return IsFacingPages ? 2 : 1; }
        }

        public bool HasNextPage
        {
            get { return fFirst != null && fBook.SpineItemAt(fFirst.Index + Step) != null; }
        }

        public bool HasPreviousPage
        {
            get { return fFirst != null && fFirst.Index > 0; }
        }

        public bool HasNextSection
        {
            get { return HasNextPage; }
        }

        public bool HasPreviousSection
        {
            get { return HasPreviousPage; }
        }

        /// <summary>The next page's URL; a single step ignores a spread.</summary>
        public string NextPageURL(bool inSingleStep)
        {
            return URLAt(fFirst == null ? -1 : fFirst.Index + (inSingleStep ? 1 : Step));
        }

        public string PreviousPageURL(bool inSingleStep)
        {
            return URLAt(fFirst == null ? -1 : fFirst.Index - (inSingleStep ? 1 : Math.Max(1, Step)));
        }

        public string NextSectionURL(bool inSingleStep)
        {
            return NextPageURL(inSingleStep);
        }

        public string PreviousSectionURL(bool inSingleStep)
        {
            return PreviousPageURL(inSingleStep);
        }

        /// <summary>Turns the URL of a fixed-layout page that belongs to a spread into the spread's URL.</summary>
        public bool RedirectURL(ref string ioURL)
        {
            WEPUBSpineItem item = ItemForURL(ioURL);
            if (item == null || ioURL.Contains(kSpread))
            {
                return false;
            }
            WEPUBSpineItem left = item.Index % 2 == 1 && Partner(fBook.SpineItemAt(item.Index - 1)) == item ? fBook.SpineItemAt(item.Index - 1) : item;
            WEPUBSpineItem right = Partner(left);
            if (right == null)
            {
                return false;
            }
            ioURL = left.Url + kSpread + Uri.EscapeDataString(right.Path);
            return true;
        }

        private string URLAt(int inIndex)
        {
            WEPUBSpineItem item = fBook != null ? fBook.SpineItemAt(inIndex) : null;
            if (item == null)
            {
                return string.Empty;
            }
            string url = item.Url;
            RedirectURL(ref url);
            return url;
        }

        private WEPUBSpineItem ItemForURL(string inURL)
        {
            if (fBook == null || !WEPUBBook.IsEPUBURL(inURL))
            {
                return null;
            }
            return fBook.SpineItemForPath(WEPUBBook.PathForURL(inURL.Split('?', '#')[0]));
        }

        /// <summary>The page shown beside a fixed-layout page: pages pair up (0,1), (2,3)... when the book has spreads.</summary>
        private WEPUBSpineItem Partner(WEPUBSpineItem inItem)
        {
            if (inItem == null || !inItem.IsFixedLayout || !fBook.HasSpreads || inItem.Index % 2 == 1)
            {
                return null;
            }
            WEPUBSpineItem next = fBook.SpineItemAt(inItem.Index + 1);
            return next != null && next.IsFixedLayout ? next : null;
        }
    }
}
