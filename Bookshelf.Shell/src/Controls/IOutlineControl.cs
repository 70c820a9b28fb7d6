/*
 * Toggles outline display and page numbers, with a check for whether page numbers can be shown.
 */
namespace Bookshelf.Shell.Controls
{
    public interface IOutlineControl
    {
        bool ShowOutline { get; set; }
        bool CanShowPageNumbers();
        bool ShowPageNumbers { get; set; }
    }
}
