/*
 * Steps text size up or down, with checks for whether each step is possible.
 */
namespace Bookshelf.Shell.Controls
{
    public interface IResizeText
    {
        void    IncreaseTextSize();
        void    DecreaseTextSize();
        bool    CanIncreaseTextSize();
        bool    CanDecreaseTextSize();
    }
}
