/*
 * Lets a viewer report whether fast highlighting is allowed or active, and toggle it.
 */
namespace Bookshelf.Shell.Controls
{
    public interface IFastHighlights
    {
        bool IsFastHighlightAllowed();
        bool IsFastHighlightActive();
        void SetFastHighlightMode(bool inIsActive);
    }
}
