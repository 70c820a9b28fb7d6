/*
 * Declares delegate signatures for viewer events: link activation, location changes, section
 * navigation, copy-DRM state and tooltips. Also declares enums for viewer display modes and color
 * formats.
 */
using Bookshelf.Base;
using Bookshelf.Shell.Events;

namespace Bookshelf.Shell.Controls {
    public delegate	void	LinkEventHandler( object sender, XREFInfo xi );
    public delegate	void	LocationChangedHandler(object sender, BookLocation bookLocation);
    public delegate void    UpdateSectionNavigationHandler(object sender, SectionNavigationEventArgs e);
    /// <summary>
    /// Unlike the other handlers here, this one has no sender, only a bool.
    /// </summary>
    public delegate void    DRMStateChangedHandler(bool inExceeded);
    public delegate void ToolTipEventHandler(object sender, WToolTip tt);

    public enum ViewerModeType
    {
        None,
        BrowserMode,
        ColumnMode,
        ReadingMode,
        ContinuousMode,
        SinglePageMode,
        FacingPageMode
    }

    public enum ColorFormat
    {
        RGB_BYTE,
        BGR_BYTE,
        RGB_NORMALIZED,
        BGR_NORMALIZED,
        HSL
    }
}
