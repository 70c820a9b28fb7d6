using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>What the cover view beside a book's page shows: the book's cover and its pages by label.</summary>
    public class WSimpleDashLayout
    {
        private readonly Image fCover;
        private readonly List<string> fPages;

        internal WSimpleDashLayout(Image inCover, IEnumerable<string> inPages)
        {
            fCover = inCover;
            fPages = inPages.ToList();
        }

        public Image Cover
        {
            get { return fCover; }
        }

        public List<string> Pages
        {
            get { return fPages; }
        }
    }
}
