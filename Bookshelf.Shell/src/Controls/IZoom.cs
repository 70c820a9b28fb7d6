/*
 * Zooms in, out or to fit, reports whether further zooming is possible, and toggles a pan mode
 * that raises a change event.
 */
using System;

namespace Bookshelf.Shell.Controls
{
    public interface IZoom
    {
        void ZoomIn();
        bool CanZoomIn { get; }
        void ZoomOut();
        bool CanZoomOut { get; }
        void ZoomToFit();

        bool IsInPanMode { get; set; }
        event EventHandler<EventArgs> IsInPanModeChanged;
    }
}
