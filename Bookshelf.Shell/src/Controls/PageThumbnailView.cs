using System.Windows.Controls;
using Bookshelf.Base;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// The cover view beside a book's page: the cover and page thumbnails of the layout the engine makes for the book
    /// (WCoverViewLayout.Create), shown through the data template the view gives for that layout.
    /// </summary>
    public class PageThumbnailView : ContentControl
    {
        public WSimpleDashLayout SimpleLayout
        {
            get { return Content as WSimpleDashLayout; }
            set { Content = value; }
        }
    }
}
