/*
 * Lets a viewer display a given figure through one method.
 */
using Bookshelf.Base;

namespace Bookshelf.Shell.Controls
{
    public interface IShowFigure
    {
        void ShowFigure(IFigure fig);
    }
}
