using System.Collections.Generic;
using System.Windows;

namespace Bookshelf.Base
{
    /// <summary>The text of a viewer as a screen reader walks it.</summary>
    public interface IViewerAccessibility
    {
        string AccessibilityTextForRange(WTextRange inRange);
        void AccessibilityExpandToEnclosingUnit(WTextRange ioRange, WTextUnit inUnit);
        List<Int32Rect> AccessibilityGetBoundingRectangles(WTextRange inRange);
        int AccessibilityMove(WTextRange ioRange, WTextUnit inUnit, int inCount);
        int AccessibilityMoveEndpointByUnit(WTextRange ioRange, WTextEndpoint inEndpoint, WTextUnit inUnit, int inCount);
        void AccessibilityScrollIntoView(WTextRange inRange, bool inAlignToTop);
        void AccessibilitySetSelection(WTextRange inRange);
    }
}
