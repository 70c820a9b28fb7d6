using System.Drawing;

namespace Bookshelf.Base
{
    /// <summary>A picture or table of a book, with its caption and where it stands.</summary>
    public interface IFigure
    {
        string Title { get; }
        string Caption { get; }
        string CaptionHTML { get; }
        string AccessibilityText { get; }
        string URL { get; }
        BookLocation Location { get; }
        Image FullImage { get; }
        Bitmap Thumbnail { get; }
        bool HasCaption();
        bool HasCaptionHTML();
        bool HasFullImage();
        void Dispose();
    }
}
