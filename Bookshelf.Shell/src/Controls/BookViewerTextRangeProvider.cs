/*
 * Presents a span of book text to UI Automation clients as a text range. The span is a WTextRange
 * of integer Start and End positions. Expanding, moving by unit, measuring, reading text,
 * scrolling and selecting are all handed to the IViewerAccessibility viewer. Comparisons and moves
 * by another range are done here on the raw positions, and only when the other range is also a
 * BookViewerTextRangeProvider. The automation peer given at construction serves as this range's
 * enclosing element, its host provider and the TextPattern provider.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using Bookshelf.Base;
using Caliburn.Micro;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Controls
{
    public class BookViewerTextRangeProvider : ITextRangeProvider, IRawElementProviderSimple
    {
        /// <summary>
        /// Returned as the enclosing element, the host provider and the TextPattern provider.
        /// </summary>
        protected readonly BookViewerAutomationPeer fPeer;
        /// <summary>
        /// Does the real text work for this range: expansion, movement, bounds, text, scrolling and
        /// selection.
        /// </summary>
        protected readonly IViewerAccessibility fViewer;
        /// <summary>
        /// Used only by Log.
        /// </summary>
        protected readonly ILogEx fLog;

        private WTextRange fRange;

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="inPeer"></param>
        /// <param name="inViewer"></param>
        public BookViewerTextRangeProvider(BookViewerAutomationPeer inPeer, IViewerAccessibility inViewer, WTextRange range)
        {
            // The range object is stored as passed, so the caller and this provider share one
            // WTextRange and see each other's endpoint changes.
            fPeer = inPeer;
            fViewer = inViewer;

            Range = range;
            // The logger comes from the Caliburn.Micro IoC container rather than from a parameter.
            fLog = IoC.Get<ILogEx>();
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="inProvider">The BookViewerTextRange provider to duplicate.</param>
        public BookViewerTextRangeProvider(BookViewerTextRangeProvider inProvider)
        {
            fPeer = inProvider.fPeer;
            fViewer = inProvider.fViewer;
            // A new WTextRange is built from the source's range, so setting an endpoint on the
            // clone does not change the source's range object.
            Range = new WTextRange(inProvider.Range);

            fLog = IoC.Get<ILogEx>();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Only the constructors assign the range; after that its Start and End are changed in
        /// place on the same object.
        /// </summary>
        public WTextRange Range
        {
            get
            {
                return fRange;
            }
            private set
            {
                fRange = value;
            }
        }

        #endregion

        #region ITextRangeProvider Members

        /// <summary>
        /// Returns true if the starting and ending endpoints have identical
        /// values, which means the text range is empty.
        /// </summary>
        public bool IsDegenerate
        {
            // For example, a range of [5, 5] is degenerate and covers no text.
            get { return Range.Start == Range.End; }
        }

        /// <summary>
        /// Adds a text range to the set of text ranges that represent
        /// the caret and any active selections in controls that support
        /// multiple selection.
        /// </summary>
        public void AddToSelection()
        {
            throw new NotImplementedException();
        }

        public virtual ITextRangeProvider Clone()
        {
            // Uses the copy constructor, so the clone shares the peer and viewer but gets its own
            // range object.
            return new BookViewerTextRangeProvider(this);
        }

        public virtual bool Compare(ITextRangeProvider range)
        {
            // A range from any other provider type is never equal to this one.
            BookViewerTextRangeProvider other = range as BookViewerTextRangeProvider;
            if (other == null) return false;

            return Range.Start == other.Range.Start &&
                   Range.End == other.Range.End;
        }

        public virtual int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            BookViewerTextRangeProvider other = targetRange as BookViewerTextRangeProvider;
            // A target of another provider type returns 0, the same result as equal positions.
            if (other == null) return 0;

            // Picks the requested endpoint on each side; for example, this Start of 3 against the
            // target's End of 10 gives -1.
            int myPos = endpoint == TextPatternRangeEndpoint.Start ? Range.Start : Range.End;
            int otherPos = targetEndpoint == TextPatternRangeEndpoint.Start ? other.Range.Start : other.Range.End;

            if (myPos == otherPos) return 0;

            return (myPos < otherPos) ? -1 : 1;
        }

        protected virtual void DoExpandToEnclosingUnit(TextUnit unit)
        {
            // The UI Automation unit is mapped to the viewer's unit first, and the viewer receives
            // this provider's own Range object.
            WTextUnit convertedUnit = ConvertTextUnit(unit);
            fViewer.AccessibilityExpandToEnclosingUnit(Range, convertedUnit);
        }

        public void ExpandToEnclosingUnit(TextUnit unit)
        {
            // Public entry point that defers to the overridable hook, so subclasses can change how
            // expansion works.
            DoExpandToEnclosingUnit(unit);
        }

        public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
        {
            throw new NotImplementedException();
        }

        public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
        {
            throw new NotImplementedException();
        }

        public object GetAttributeValue(int attributeId)
        {
            // LookupById gives null for an unknown id, and that case returns null to the caller.
            AutomationTextAttribute attr = AutomationTextAttribute.LookupById(attributeId);
            if (attr == null)
                return null;

            return GetAttributeValue(attr);
        }

        private object GetAttributeValue(AutomationTextAttribute attribute)
        {
            // IsReadOnly is the only attribute answered, and it is always true.
            if (attribute == TextPattern.IsReadOnlyAttribute)
                return true;

            // We don't have any other attributes to provide at this point.
            return null;
        }

        public double[] GetBoundingRectangles()
        {
            // An empty range reports no rectangles and does not query the viewer.
            if (IsDegenerate)
            {
                return new double[0];
            }

            List<Int32Rect> rects = fViewer.AccessibilityGetBoundingRectangles(Range);

            // Each rectangle is flattened into four doubles in the order X, Y, Width, Height, so
            // two rectangles give an array of 8 values.
            var vals = new double[rects.Count * 4];
            int pos = 0;

            foreach (var rect in rects)
            {
                vals[pos++] = rect.X;
                vals[pos++] = rect.Y;
                vals[pos++] = rect.Width;
                vals[pos++] = rect.Height;
            }

            return vals;
        }

        public virtual IRawElementProviderSimple[] GetChildren()
        {
            return DoGetChildren();
        }

        protected virtual IRawElementProviderSimple[] DoGetChildren()
        {
            // By default the range has no child elements; subclasses can override this.
            return new IRawElementProviderSimple[0];
        }

        public IRawElementProviderSimple GetEnclosingElement()
        {
            return fPeer;
        }

        protected virtual string DoGetText()
        {
	        // With no viewer, the range reads as an empty string.
	        return fViewer != null ? fViewer.AccessibilityTextForRange(Range) : string.Empty;
        }

        public string GetText(int maxLength)
        {
            string result = DoGetText();
            // A negative maxLength means no limit. The text is cut to maxLength before leading
            // whitespace is trimmed, so the result can be shorter than maxLength. For example, "
            // abc" with maxLength 3 becomes " ab" and then "ab".
            return (maxLength >= 0 ? result.Substring(0, Math.Min(result.Length, maxLength)) : result).TrimStart();
        }

        public virtual int Move(TextUnit unit, int count)
        {
            // Returns the count the viewer reports for the move of this range.
            return fViewer.AccessibilityMove(Range, ConvertTextUnit(unit), count);
        }

        public virtual void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            BookViewerTextRangeProvider other = targetRange as BookViewerTextRangeProvider;
            // A target of another provider type leaves this range unchanged.
            if (other == null)
                return;

            if (endpoint == TextPatternRangeEndpoint.Start)
            {
                // Moving Start past End drags End along so that Start never exceeds End. For
                // example, [2, 4] moved to a target position of 9 becomes [9, 9].
                Range.Start = (targetEndpoint == TextPatternRangeEndpoint.Start) ? other.Range.Start : other.Range.End;

                if (Range.Start > Range.End)
                {
                    Range.End = Range.Start;
                }
            }
            else
            {
                // Moving End before Start pulls Start back to match; for example, [5, 8] moved to
                // 3 becomes [3, 3].
                Range.End = (targetEndpoint == TextPatternRangeEndpoint.Start) ? other.Range.Start : other.Range.End;

                if (Range.End < Range.Start)
                {
                    Range.Start = Range.End;
                }
            }
        }

        public virtual int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            // Both the endpoint and the unit are converted to the viewer's own types before the
            // call.
            return fViewer.AccessibilityMoveEndpointByUnit(Range, ConvertTextEndpoint(endpoint), ConvertTextUnit(unit), count);
        }

        /// <summary>
        /// Removes a text range from the set of text ranges that represent
        /// the caret and any active selections in controls that support
        /// multiple selection.
        /// </summary>
        public void RemoveFromSelection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Scrolls the content area of a container object to display the text range.
        /// </summary>
        /// <param name="alignToTop"></param>
        public void ScrollIntoView(bool alignToTop)
        {
            // The viewer scrolls so this range is visible, aligned to the top or bottom as
            // requested.
            fViewer.AccessibilityScrollIntoView(Range, alignToTop);
        }

        public void Select()
        {
            // The viewer's selection is set to exactly this range.
            fViewer.AccessibilitySetSelection(Range);
        }

        #endregion

        #region Protected Members

        protected WTextEndpoint ConvertTextEndpoint(TextPatternRangeEndpoint endpoint)
        {
            // Any value other than Start is treated as End.
            return endpoint == TextPatternRangeEndpoint.Start
                ? WTextEndpoint.Start
                : WTextEndpoint.End;
        }

        protected WTextUnit ConvertTextUnit(TextUnit inUnit)
        {
            // Document maps to Book and Format maps to Section. Character, and any unit not
            // listed, maps to Character.
            switch (inUnit)
            {
                case TextUnit.Document: return WTextUnit.Book;
                case TextUnit.Format: return WTextUnit.Section;
                case TextUnit.Line: return WTextUnit.Line;
                case TextUnit.Page: return WTextUnit.Page;
                case TextUnit.Paragraph: return WTextUnit.Paragraph;
                case TextUnit.Word: return WTextUnit.Word;
                default: return WTextUnit.Character;
            }
        }

        protected string TextUnitToString(TextUnit inUnit)
        {
            // Gives readable unit names for log messages, with the same fallback to "Character" as
            // ConvertTextUnit.
            switch (inUnit)
            {
                case TextUnit.Document: return "Document";
                case TextUnit.Format: return "Format";
                case TextUnit.Line: return "Line";
                case TextUnit.Page: return "Page";
                case TextUnit.Paragraph: return "Paragraph";
                case TextUnit.Word: return "Word";
                default: return "Character";
            }
        }

        protected string EndpointToString(TextPatternRangeEndpoint endpoint)
        {
            // Any value other than Start is shown as "End".
            return endpoint == TextPatternRangeEndpoint.Start ? "Start" : "End";
        }

        protected string AttributeToString(AutomationTextAttribute attribute)
        {
            if (attribute == TextPattern.BackgroundColorAttribute) return "BackgroundColor";
            if (attribute == TextPattern.CapStyleAttribute) return "CapStyle";
            if (attribute == TextPattern.FontNameAttribute) return "FontName";
            if (attribute == TextPattern.FontSizeAttribute) return "FontSize";
            if (attribute == TextPattern.FontWeightAttribute) return "FontWeight";
            if (attribute == TextPattern.ForegroundColorAttribute) return "ForegroundColor";
            if (attribute == TextPattern.HorizontalTextAlignmentAttribute) return "HorizontalTextAlignment";
            if (attribute == TextPattern.IsItalicAttribute) return "IsItalic";
            if (attribute == TextPattern.IsReadOnlyAttribute) return "IsReadOnly";
            if (attribute == TextPattern.StrikethroughStyleAttribute) return "StrikethroughStyle";
            if (attribute == TextPattern.UnderlineStyleAttribute) return "UnderlineStyle";

            // Attributes not listed are labelled with their ToString and ProgrammaticName.
            return "Other: " + attribute.ToString() + "(" + attribute.ProgrammaticName + ")";
        }

        protected void Log(string msg)
        {
            // Each message is prefixed with the current endpoints, for example "== Acc == [3, 7]
            // msg".
            fLog.Light(string.Format ("== Acc == [{0}, {1}] {2}", Range.Start, Range.End, msg));
        }
        #endregion

        #region IRawElementProviderSimple Members

        public object GetPatternProvider(int patternId)
        {
            // TextPattern requests are answered with the peer, not with this range object; every
            // other pattern id returns null.
            if (patternId == TextPatternIdentifiers.Pattern.Id)
                return fPeer;

            // No other patterns.
            return null;
        }

        public object GetPropertyValue(int propertyId)
        {
            // No automation properties are supplied for any id.
            return null;
        }

        public IRawElementProviderSimple HostRawElementProvider
        {
            get { return fPeer; }
        }

        public ProviderOptions ProviderOptions
        {
            // Marks this as a server-side provider that lives in the application's own process.
            get { return ProviderOptions.ServerSideProvider; }
        }

        #endregion
    }
}
