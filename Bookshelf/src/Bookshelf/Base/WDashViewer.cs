namespace Bookshelf.Base
{
    /// <summary>
    /// The managed face of the Dash renderer. The renderer calls back into it (Module1's Notify*/Raise*); it keeps the
    /// scroll state the renderer last reported and answers from it. The renderer itself is not part of this build.
    /// </summary>
    public class WDashViewer
    {
        private ScrollInfo fScrollInfo = new ScrollInfo();
        private bool fCopyLimitExceeded;

        public bool CopyLimitExceeded
        {
            get { return fCopyLimitExceeded; }
        }

        internal int GetVScrollPos() { return fScrollInfo.VerticalOffset; }
        internal int GetHScrollPos() { return fScrollInfo.HorizontalOffset; }
        internal int GetTotalHeight() { return fScrollInfo.ExtentHeight; }
        internal int GetTotalWidth() { return fScrollInfo.ExtentWidth; }
        internal int GetViewerHeight() { return fScrollInfo.ViewportHeight; }
        internal int GetViewerWidth() { return fScrollInfo.ViewportWidth; }
        internal bool IsVScrollVisible() { return fScrollInfo.VerticalScrollVisible; }
        internal bool IsVScrollEnabled() { return fScrollInfo.VerticalScrollEnabled; }
        internal bool IsHScrollVisible() { return fScrollInfo.HorizontalScrollVisible; }
        internal bool IsHScrollEnabled() { return fScrollInfo.HorizontalScrollEnabled; }
        internal int LineScrollIncrement() { return fScrollInfo.LineSize; }

        internal void DoScrollInfoChanged(ScrollInfo inInfo)
        {
            fScrollInfo = inInfo;
        }

        internal void DoSendCopyDRMStateChanged(bool inExceeded)
        {
            fCopyLimitExceeded = inExceeded;
        }

        #region renderer notifications that no managed listener takes

        internal void DoScrollPosChanged() { }
        internal void DoSelectionChanged() { }
        internal void DoSendViewLayoutChanged() { }
        internal unsafe void DoLocationChanged(dorrezo.DashBookmark* inBookmark) { }
        internal unsafe void DoRedraw(ORectangle* inDirtyRect) { }
        internal unsafe void DoEditNote(dorrezo.Highlight* inHighlight) { }
        internal unsafe void DoExportHighlight(dorrezo.Highlight* inHighlight) { }
        internal unsafe void DoActivateLink(XMLElement* inElement) { }
        internal unsafe void DoCloseMedia(dorrezo.ustring16* inMediaID) { }
        internal unsafe void DoFocusMedia(dorrezo.ustring16* inMediaID) { }
        internal unsafe void DoMediaRect(dorrezo.ustring16* inMediaID, ORectangle* inRect) { }
        internal unsafe void DoCopyText(dorrezo.ustring16* inText, std.w* inRTF) { }
        internal unsafe void DoDragSelection(dorrezo.ustring16* inText, std.w* inRTF) { }
        internal unsafe void DoCopyFigureToClipboard(Figure* inFigure) { }
        internal unsafe void DoDragFigure(boost.aok* inBook, Figure* inFigure) { }
        internal unsafe void DoShowFigure(Figure* inFigure) { }
        internal unsafe void DoUpdateToolTip(boost.pg* inToolTip) { }

        #endregion
    }
}
