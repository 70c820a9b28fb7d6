namespace Bookshelf.Base
{
    public enum WCursor
    {
        eWCursorArrow,
        eWCursorLink,
        eWCursorVertCaret,
        eWCursorHorzScroll,
        eWCursorAutoscrollN,
        eWCursorAutoscrollS,
        eWCursorAutoscrollNS,
        eWCursorAutoscrollW,
        eWCursorAutoscrollE,
        eWCursorAutoscrollWE
    }
}
