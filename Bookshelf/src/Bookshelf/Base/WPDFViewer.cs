using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Bookshelf.Base
{
    /// <summary>
    /// The page viewer of a picture book. It keeps the page, zoom, layout, scroll, caret, selection, highlight and
    /// search state that its control sets and answers from it and from the book. Drawing is a plain stand-in: the
    /// surface shows the pages as white sheets on grey, and a point on a page maps to the page's text by its height.
    /// </summary>
    public class WPDFViewer : IViewerAccessibility
    {
        private static readonly int[] kZoomLevels = { 25, 50, 75, 100, 125, 150, 200, 300, 400 };
        private const int kDefaultPageWidth = 612;
        private const int kDefaultPageHeight = 792;
        private const int kPageGap = 10;
        private const int kLineSize = 16;

        private readonly WVBKPictureBook fBook;
        private readonly HashSet<int> fCopiedPages = new HashSet<int>();
        private readonly MarkersObserver fMarkers = new MarkersObserver();
        private int fPage;
        private int fZoom = 100;
        private bool fContinuous;
        private bool fFacing;
        private int fAnchor;
        private int fCaret;
        private bool fShowCaret;
        private bool fAxCaret;
        private float fCaretFlashPeriod;
        private bool fWindowActive;
        private bool fFastHighlight;
        private bool fHandTool;
        private WScrollStamp fAutoScroll = WScrollStamp.ScrollStampNone;
        private int fViewerWidth;
        private int fViewerHeight;
        private double fScaleX = 1;
        private double fScaleY = 1;
        private float fVScroll;
        private float fHScroll;
        private WPictureBookSearchResults fSearchResults;
        private WToolTip fToolTip;
        private byte[] fSurface;
        private GCHandle fSurfaceHandle;
        private bool fPrinting;

        public event Action<ScrollInfo> ScrollInfoChanged;
        public event Action<float, float> ScrollPositionChanged;
        public event Action<WAnnotation> ShowNoteDeleteWarning;
        public event Action<WAnnotation> EditNote;
        public event Action SelectionChanged;
        public event Action<WPDFLocation> LocationChanged;
        public event Action<Int32Rect> Redraw;
        public event Action ViewLayoutChanged;
        public event Action<bool> CopyDRMStateChanged;
        public event Action<bool> PrintDRMStateChanged;
        public event Action<string, string> CopyText;
        public event Action<string, string> DragSelection;
        public event Action<string, string> SearchForTerms;
        public event Action<WToolTip> UpdateToolTip;
        public event Action<string> OpenUrl;
        public event Action<WPDFLocation> NavigateToLocationEvent;
        public event Action<bool> HandToolChange;

        public WPDFViewer(WVBKPictureBook inBook)
        {
            fBook = inBook;
            fMarkers.HighlightAdded += OnHighlightChanged;
            fMarkers.HighlightChanged += OnHighlightChanged;
            fMarkers.HighlightRemoved += OnHighlightChanged;
            fMarkers.MarkerChanged += (sender, e) => LayoutChanged();
        }

        #region pages

        private int PageCount
        {
            get { return fBook.PageCount; }
        }

        private int Step
        {
            get { return fFacing ? 2 : 1; }
        }

        private string PageText
        {
            get
            {
                WEPUBSpineItem page = fBook.Pages.SpineItemAt(fPage);
                return page != null ? page.Text : string.Empty;
            }
        }

        public WPDFLocation GetCurrentLocation()
        {
            return new WPDFLocation(fPage);
        }

        public bool HasNextPage()
        {
            return fPage + Step < PageCount;
        }

        public bool HasPreviousPage()
        {
            return fPage > 0;
        }

        public void NextPage()
        {
            if (HasNextPage())
            {
                GoToPage(fPage + Step);
            }
        }

        public void PreviousPage()
        {
            if (HasPreviousPage())
            {
                GoToPage(Math.Max(0, fPage - Step));
            }
        }

        public void PageDownKey()
        {
            if (fContinuous && fVScroll + fViewerHeight < PageTop(fPage + 1))
            {
                SetVScrollPos(fVScroll + fViewerHeight);
            }
            else
            {
                NextPage();
            }
        }

        public void MoveToDocumentStart()
        {
            GoToPage(0);
        }

        public void MoveToDocumentEnd()
        {
            GoToPage(PageCount - 1);
        }

        public void MoveLineDown()
        {
            SetVScrollPos(fVScroll + kLineSize);
        }

        public void MoveLineUp()
        {
            SetVScrollPos(fVScroll - kLineSize);
        }

        public void NavigateToLocation(WPDFLocation inLocation)
        {
            if (inLocation != null)
            {
                GoToPage(inLocation.Page);
            }
        }

        private void GoToPage(int inPage)
        {
            int page = Math.Max(0, Math.Min(PageCount - 1, inPage));
            if (fFacing && page % 2 == 1)
            {
                page--;
            }
            bool changed = page != fPage;
            fPage = page;
            fAnchor = fCaret = 0;
            fVScroll = fContinuous ? (float)PageTop(page) : 0;
            if (changed)
            {
                Raise(LocationChanged, GetCurrentLocation());
            }
            LayoutChanged();
        }

        /// <summary>Keeps the page as the book's reading position (its automatic bookmark) in the marker database.</summary>
        public void SaveBookmark()
        {
            WEPUBSpineItem page = fBook.Pages.SpineItemAt(fPage);
            if (page != null)
            {
                WMarkerDatabase.Current.SetPosition(fBook.ISBN, page.CFI);
            }
        }

        public bool GoToBookmark()
        {
            string documentCFI;
            WEPUBSpineItem page = fBook.Pages.SpineItemForCFI(WMarkerDatabase.Current.GetPosition(fBook.ISBN), out documentCFI);
            if (page == null)
            {
                return false;
            }
            GoToPage(page.Index);
            return true;
        }

        public void MakeUserBookmark()
        {
            WUserBookmark bookmark = new WUserBookmark(WMarkerDatabase.Current, fBook.ISBN);
            bookmark.SetPDFLocation(GetCurrentLocation(), fBook.GetPageLabel(GetCurrentLocation()));
            bookmark.Save();
        }

        public string GetTitle()
        {
            return fBook.Title;
        }

        public string GetVisibleText()
        {
            WEPUBSpineItem facing = fFacing ? fBook.Pages.SpineItemAt(fPage + 1) : null;
            return facing != null ? PageText + "\n" + facing.Text : PageText;
        }

        #endregion

        #region layout and scrolling

        private Size PageSize(int inPage)
        {
            WEPUBSpineItem page = fBook.Pages.SpineItemAt(inPage);
            int width = kDefaultPageWidth;
            int height = kDefaultPageHeight;
            if (page != null)
            {
                fBook.Pages.ViewportForPath(page.Path, ref width, ref height);
            }
            return new Size(width * fZoom / 100.0, height * fZoom / 100.0);
        }

        private double PageTop(int inPage)
        {
            double top = 0;
            for (int i = 0; i < Math.Min(inPage, PageCount); i++)
            {
                top += PageSize(i).Height + kPageGap;
            }
            return top;
        }

        private ScrollInfo GetScrollInfo()
        {
            Size page = PageSize(fPage);
            int extentWidth = (int)(page.Width * Step);
            int extentHeight = (int)(fContinuous ? PageTop(PageCount) : page.Height);
            return new ScrollInfo
            {
                ExtentWidth = extentWidth,
                ExtentHeight = extentHeight,
                ViewportWidth = fViewerWidth,
                ViewportHeight = fViewerHeight,
                HorizontalOffset = (int)fHScroll,
                VerticalOffset = (int)fVScroll,
                HorizontalScrollVisible = extentWidth > fViewerWidth,
                HorizontalScrollEnabled = extentWidth > fViewerWidth,
                VerticalScrollVisible = extentHeight > fViewerHeight,
                VerticalScrollEnabled = extentHeight > fViewerHeight,
                LineSize = kLineSize
            };
        }

        private void LayoutChanged()
        {
            ScrollInfo info = GetScrollInfo();
            fVScroll = Math.Max(0, Math.Min(fVScroll, Math.Max(0, info.ExtentHeight - info.ViewportHeight)));
            fHScroll = Math.Max(0, Math.Min(fHScroll, Math.Max(0, info.ExtentWidth - info.ViewportWidth)));
            info.VerticalOffset = (int)fVScroll;
            info.HorizontalOffset = (int)fHScroll;
            Raise(ScrollInfoChanged, info);
            Raise(ScrollPositionChanged, fVScroll, fHScroll);
            Raise(Redraw, new Int32Rect(0, 0, fViewerWidth, fViewerHeight));
        }

        public void SetViewerSize(int inWidth, int inHeight, double inScaleX, double inScaleY)
        {
            fViewerWidth = inWidth;
            fViewerHeight = inHeight;
            fScaleX = inScaleX;
            fScaleY = inScaleY;
            LayoutChanged();
        }

        public double GetViewerWidth()
        {
            return fViewerWidth / fScaleX;
        }

        public double GetViewerHeight()
        {
            return fViewerHeight / fScaleY;
        }

        public void SetVScrollPos(float inPos)
        {
            fVScroll = inPos;
            if (fContinuous)
            {
                int page = 0;
                while (page + 1 < PageCount && PageTop(page + 1) <= inPos)
                {
                    page++;
                }
                if (page != fPage)
                {
                    fPage = page;
                    Raise(LocationChanged, GetCurrentLocation());
                }
            }
            LayoutChanged();
        }

        public void SetHScrollPos(float inPos)
        {
            fHScroll = inPos;
            LayoutChanged();
        }

        public void SetAutoScroll(WScrollStamp inKind, Point inLocation)
        {
            fAutoScroll = inKind;
        }

        public bool IsContinuous()
        {
            return fContinuous;
        }

        public void SetContinuous(bool inContinuous)
        {
            fContinuous = inContinuous;
            fVScroll = fContinuous ? (float)PageTop(fPage) : 0;
            Raise(ViewLayoutChanged);
            LayoutChanged();
        }

        public bool IsFacingPages()
        {
            return fFacing;
        }

        public void SetFacingPages(bool inFacing)
        {
            fFacing = inFacing;
            Raise(ViewLayoutChanged);
            GoToPage(fPage);
        }

        public bool CanZoomIn()
        {
            return fZoom < kZoomLevels[kZoomLevels.Length - 1];
        }

        public bool CanZoomOut()
        {
            return fZoom > kZoomLevels[0];
        }

        public void ZoomIn()
        {
            if (CanZoomIn())
            {
                SetZoom(kZoomLevels.First(z => z > fZoom));
            }
        }

        public void ZoomOut()
        {
            if (CanZoomOut())
            {
                SetZoom(kZoomLevels.Last(z => z < fZoom));
            }
        }

        /// <summary>The zoom at which the shown page(s) fit the viewer.</summary>
        public void ZoomToFit()
        {
            int zoom = fZoom;
            fZoom = 100;
            Size page = PageSize(fPage);
            if (fViewerWidth > 0 && fViewerHeight > 0)
            {
                zoom = (int)Math.Max(1, Math.Min(fViewerWidth * 100 / (page.Width * Step), fViewerHeight * 100 / page.Height));
            }
            SetZoom(zoom);
        }

        private void SetZoom(int inZoom)
        {
            fZoom = inZoom;
            Raise(ViewLayoutChanged);
            LayoutChanged();
        }

        #endregion

        #region drawing

        /// <summary>
        /// Paints the viewer's surface (BGRA): grey background, the shown page as a white sheet, highlights yellow and
        /// search hits blue in the bands of the page their text falls on, and the caret line while it shows.
        /// </summary>
        public void Draw(Int32Rect inDirtyRect)
        {
            int size = fViewerWidth * fViewerHeight * 4;
            if (fSurface == null || fSurface.Length != size)
            {
                ReleaseBytePtr();
                fSurface = new byte[size];
            }
            Size page = PageSize(fPage);
            double left = Math.Max(0, (fViewerWidth - page.Width * Step) / 2) - fHScroll;
            double top = PageTop();
            List<KeyValuePair<WTextRange, int>> bands = PageHighlights().Where(h => h.Visible).Select(h => new KeyValuePair<WTextRange, int>(
                RangeOf(h), h.HighlightColor.B << 16 | h.HighlightColor.G << 8 | h.HighlightColor.R)).ToList();
            if (fSearchResults != null)
            {
                bands.AddRange(fSearchResults.Results.Hits.Where(h => h.Section.Index == fPage)
                    .Select(h => new KeyValuePair<WTextRange, int>(new WTextRange(h.Start, h.Start + h.Length), 0xFFC080)));
            }
            bool caretOn = (fShowCaret || fAxCaret) && fWindowActive &&
                (fCaretFlashPeriod <= 0 || (int)(DateTime.Now.TimeOfDay.TotalSeconds / fCaretFlashPeriod) % 2 == 0);
            if (caretOn)
            {
                bands.Add(new KeyValuePair<WTextRange, int>(new WTextRange(fCaret, fCaret), 0x000000));
            }
            for (int y = Math.Max(0, inDirtyRect.Y); y < Math.Min(fViewerHeight, inDirtyRect.Y + inDirtyRect.Height); y++)
            {
                int color = y >= top && y < top + page.Height ? 0xFFFFFF : 0x808080;
                foreach (KeyValuePair<WTextRange, int> band in bands)
                {
                    Int32Rect rect = BandForRange(band.Key);
                    if (color != 0x808080 && y >= rect.Y && y < rect.Y + rect.Height)
                    {
                        color = band.Value;
                    }
                }
                for (int x = Math.Max(0, inDirtyRect.X); x < Math.Min(fViewerWidth, inDirtyRect.X + inDirtyRect.Width); x++)
                {
                    int pixel = x >= left && x < left + page.Width * Step ? color : 0x808080;
                    int at = (y * fViewerWidth + x) * 4;
                    fSurface[at] = (byte)(pixel >> 16);
                    fSurface[at + 1] = (byte)(pixel >> 8);
                    fSurface[at + 2] = (byte)pixel;
                    fSurface[at + 3] = 255;
                }
            }
        }

        public IntPtr GetBytePtr(ref int outSize)
        {
            if (fSurface == null)
            {
                outSize = 0;
                return IntPtr.Zero;
            }
            if (!fSurfaceHandle.IsAllocated)
            {
                fSurfaceHandle = GCHandle.Alloc(fSurface, GCHandleType.Pinned);
            }
            outSize = fSurface.Length;
            return fSurfaceHandle.AddrOfPinnedObject();
        }

        public void ReleaseBytePtr()
        {
            if (fSurfaceHandle.IsAllocated)
            {
                fSurfaceHandle.Free();
            }
        }

        #endregion

        #region caret and selection

        public bool IsShowInsertionCaret()
        {
            return fShowCaret;
        }

        public void ShowInsertionCaret(bool inShow)
        {
            fShowCaret = inShow;
        }

        public void SetEnablePDFAxCaret(bool inEnable)
        {
            fAxCaret = inEnable;
        }

        public void SetCaretFlashPeriod(float inSeconds)
        {
            fCaretFlashPeriod = inSeconds;
        }

        public void SetWindowActive(bool inActive)
        {
            fWindowActive = inActive;
        }

        private void MoveCaret(int inTo, bool inExtend)
        {
            fCaret = Math.Max(0, Math.Min(PageText.Length, inTo));
            if (!inExtend)
            {
                fAnchor = fCaret;
            }
            Raise(SelectionChanged);
        }

        public void MoveCharacterLeft(bool inExtend) { MoveCaret(fCaret - 1, inExtend); }
        public void MoveCharacterRight(bool inExtend) { MoveCaret(fCaret + 1, inExtend); }
        public void MoveWordLeft(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Word, -1), inExtend); }
        public void MoveWordRight(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Word, 1), inExtend); }
        public void MoveLineDown(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Line, 1), inExtend); }
        public void MoveLineUp(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Line, -1), inExtend); }
        public void MoveParagraphDown(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Paragraph, 1), inExtend); }
        public void MoveParagraphUp(bool inExtend) { MoveCaret(Boundary(fCaret, WTextUnit.Paragraph, -1), inExtend); }
        public void MoveToDocumentStart(bool inExtend) { MoveCaret(0, inExtend); }
        public void MoveToDocumentEnd(bool inExtend) { MoveCaret(PageText.Length, inExtend); }

        public void SelectAll()
        {
            fAnchor = 0;
            MoveCaret(PageText.Length, true);
        }

        public void ClearSelection()
        {
            MoveCaret(fCaret, false);
        }

        public bool HasSelection()
        {
            return fAnchor != fCaret;
        }

        private WTextRange Selection
        {
            get { return new WTextRange(Math.Min(fAnchor, fCaret), Math.Max(fAnchor, fCaret)); }
        }

        /// <summary>Whether the licence still lets the reader copy from this page (pages copied count against the limit).</summary>
        public bool CanCopySelection()
        {
            int limit = fBook.CopyDRMLimit;
            return HasSelection() && (limit == -1 || fCopiedPages.Contains(fPage) || fCopiedPages.Count < limit);
        }

        public string GetSelectionText(bool inLimitByCopyDRM, bool inIncludeAttribution)
        {
            if (inLimitByCopyDRM)
            {
                if (!CanCopySelection())
                {
                    Raise(CopyDRMStateChanged, true);
                    return string.Empty;
                }
                fCopiedPages.Add(fPage);
            }
            string text = AccessibilityTextForRange(Selection);
            return inIncludeAttribution ? string.Format("{0}\n\n{1}, p. {2}", text, fBook.Title, fBook.GetPageLabel(GetCurrentLocation())) : text;
        }

        public string GetStyledSelectionText(bool inLimitByCopyDRM, bool inIncludeAttribution)
        {
            string text = GetSelectionText(inLimitByCopyDRM, inIncludeAttribution);
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi ");
            foreach (char c in text)
            {
                rtf.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c == '\n' ? "\\par " : c > 127 ? "\\u" + (int)c + "?" : c.ToString());
            }
            return rtf.Append("}").ToString();
        }

        public string GetCaretText(ref WTextRange ioLastSpoken)
        {
            WTextRange from = ioLastSpoken ?? new WTextRange(fCaret, fCaret);
            return AccessibilityTextForRange(new WTextRange(from.End, PageText.Length), ref ioLastSpoken);
        }

        #endregion

        #region highlights and search

        public bool IsFastHighlightModeActive()
        {
            return fFastHighlight;
        }

        public void SetFastHighlightMode(bool inActive)
        {
            fFastHighlight = inActive;
        }

        public void SetHandToolActive(bool inActive)
        {
            fHandTool = inActive;
        }

        public void MakeHighlight()
        {
            HighlightSelection();
        }

        public void MakeAndEditHighlight()
        {
            WAnnotation highlight = HighlightSelection();
            if (highlight != null)
            {
                Raise(EditNote, highlight);
            }
        }

        /// <summary>The selection becomes a highlight of the active highlighter in the marker database, at the page and the CFI of its start.</summary>
        private WAnnotation HighlightSelection()
        {
            if (!HasSelection())
            {
                return null;
            }
            WTextRange range = Selection;
            WAnnotation highlight = WMarkerDatabase.Current.AddHighlight(fBook.ISBN, CFIForOffset(range.Start), fPage, 0, AccessibilityTextForRange(range));
            ClearSelection();
            return highlight;
        }

        private List<WAnnotation> PageHighlights()
        {
            return WMarkerDatabase.Current.GetAnnotations(fBook.ISBN, NotesSort.kBookSequence).Where(h => h.Page == fPage).ToList();
        }

        private WAnnotation HighlightAt(int inOffset)
        {
            return PageHighlights().LastOrDefault(h =>
            {
                WTextRange range = RangeOf(h);
                return h.Visible && inOffset >= range.Start && inOffset <= range.End;
            });
        }

        /// <summary>The text a highlight covers on its page: from the offset its CFI names, as long as its text.</summary>
        private WTextRange RangeOf(WAnnotation inHighlight)
        {
            WEPUBSpineItem page = fBook.Pages.SpineItemAt(inHighlight.Page);
            Match cfi = Regex.Match(inHighlight.BookmarkCFI, @"!(.*):(\d+)$");
            int offset = cfi.Success ? int.Parse(cfi.Groups[2].Value) : 0;
            WEPUBSpineItem.TextRun run = page == null || !cfi.Success ? null :
                page.Runs.FirstOrDefault(r => r.Path == cfi.Groups[1].Value && offset >= r.Offset && offset <= r.Offset + r.Text.Length);
            int start = run != null ? run.Start + offset - run.Offset : 0;
            return new WTextRange(start, start + inHighlight.SelectedText.Length);
        }

        private string CFIForOffset(int inOffset)
        {
            WEPUBSpineItem page = fBook.Pages.SpineItemAt(fPage);
            WEPUBSpineItem.TextRun run = page.Runs.FirstOrDefault(r => inOffset >= r.Start && inOffset <= r.Start + r.Text.Length);
            return run != null ? page.CFIForRun(run, inOffset - run.Start) : page.CFI;
        }

        private void OnHighlightChanged(object sender, HighlightEventArgs e)
        {
            if (e.Highlight.ISBN == fBook.ISBN)
            {
                LayoutChanged();
            }
        }

        public void SetSearchResults(WPictureBookSearchResults inResults)
        {
            fSearchResults = inResults;
            LayoutChanged();
        }

        public void ClearSearchResults()
        {
            SetSearchResults(null);
        }

        #endregion

        #region mouse, menu and tool tips

        /// <summary>Where the shown page starts on the viewer.</summary>
        private double PageTop()
        {
            return (fContinuous ? PageTop(fPage) : 0) - fVScroll;
        }

        /// <summary>The text offset a point on the shown page stands for (the stand-in layout spreads the text over the page's height).</summary>
        private int OffsetForPoint(Point inPoint)
        {
            double height = PageSize(fPage).Height;
            double share = height > 0 ? (inPoint.Y - PageTop()) / height : 0;
            return (int)Math.Round(Math.Max(0, Math.Min(1, share)) * PageText.Length);
        }

        /// <summary>The band of the shown page that a text range falls on in the stand-in layout.</summary>
        private Int32Rect BandForRange(WTextRange inRange)
        {
            Size size = PageSize(fPage);
            int length = Math.Max(1, PageText.Length);
            return new Int32Rect(0, (int)(PageTop() + size.Height * Math.Min(inRange.Start, inRange.End) / length), (int)size.Width,
                Math.Max(1, (int)(size.Height * inRange.Length / length)));
        }

        public WCursor MouseIsOverPoint(Point inPoint)
        {
            switch (fAutoScroll)
            {
                case WScrollStamp.ScrollStampVertical: return WCursor.eWCursorAutoscrollNS;
                case WScrollStamp.ScrollStampHorizontal: return WCursor.eWCursorAutoscrollWE;
                case WScrollStamp.ScrollStampAll: return WCursor.eWCursorAutoscrollNS;
            }
            return PageText.Length > 0 ? WCursor.eWCursorVertCaret : WCursor.eWCursorArrow;
        }

        public void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (fHandTool)
            {
                return;
            }
            MoveCaret(OffsetForPoint(e.GetPosition((IInputElement)sender)), (Keyboard.Modifiers & ModifierKeys.Shift) != 0);
        }

        public void MouseDragged(object sender, MouseEventArgs e)
        {
            if (fHandTool)
            {
                return;
            }
            MoveCaret(OffsetForPoint(e.GetPosition((IInputElement)sender)), true);
        }

        public void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (fHandTool)
            {
                return;
            }
            MoveCaret(OffsetForPoint(e.GetPosition((IInputElement)sender)), true);
            if (fFastHighlight)
            {
                MakeHighlight();
            }
        }

        /// <summary>A search hit under the point shows its text as the tool tip.</summary>
        public void GetToolTipForPoint(Point inPoint)
        {
            int offset = OffsetForPoint(inPoint);
            WEPUBSearchResults.Hit hit = fSearchResults == null ? null : fSearchResults.Results.Hits
                .FirstOrDefault(h => h.Section.Index == fPage && offset >= h.Start && offset <= h.Start + h.Length);
            string text = hit != null ? hit.Snippet : null;
            if (text != (fToolTip != null ? fToolTip.GetText() : null))
            {
                fToolTip = text != null ? new WToolTip(text) : null;
                Raise(UpdateToolTip, fToolTip);
            }
        }

        public WMenuItem GetContextualMenuForPoint(Point inPoint)
        {
            WMenuItem menu = new WMenuItem(string.Empty, null);
            if (HasSelection())
            {
                string text = AccessibilityTextForRange(Selection);
                menu.Children.Add(new WMenuItem("Copy", () => Raise(CopyText, GetSelectionText(true, true), GetStyledSelectionText(true, true))));
                menu.Children.Add(new WMenuItem("Highlight", MakeHighlight));
                menu.Children.Add(new WMenuItem("Search for \"" + text + "\"", () => Raise(SearchForTerms, text, fBook.URL)));
                menu.Children.Add(new WMenuItem(null, null));
            }
            WAnnotation highlight = HighlightAt(OffsetForPoint(inPoint));
            if (highlight != null)
            {
                menu.Children.Add(new WMenuItem("Edit Note", () => Raise(EditNote, highlight)));
                menu.Children.Add(new WMenuItem("Delete Highlight", () =>
                {
                    if (highlight.HasNote)
                    {
                        Raise(ShowNoteDeleteWarning, highlight);
                    }
                    else
                    {
                        highlight.Delete();
                    }
                }));
                menu.Children.Add(new WMenuItem(null, null));
            }
            menu.Children.Add(new WMenuItem("Select All", SelectAll));
            menu.Children.Add(new WMenuItem("Add Bookmark", MakeUserBookmark));
            menu.Children.Add(new WMenuItem("Fast Highlighting", () => SetFastHighlightMode(!fFastHighlight), fFastHighlight));
            return menu;
        }

        /// <summary>The links and pictures of the shown page, in document order.</summary>
        public List<WPDFAxObject> GetAxObjects()
        {
            List<WPDFAxObject> objects = new List<WPDFAxObject>();
            WEPUBSpineItem page = fBook.Pages.SpineItemAt(fPage);
            if (page == null)
            {
                return objects;
            }
            Size size = PageSize(fPage);
            Rect bounds = new Rect(0, PageTop(), size.Width, size.Height);
            BookLocation here = BookLocation.FromPDFLocation(GetCurrentLocation());
            foreach (KeyValuePair<string, string> link in page.Links)
            {
                WEPUBSpineItem target = fBook.Pages.SpineItemForPath(link.Value.Split('#')[0]);
                objects.Add(new WPDFAxObject(AxObjType.eAxObjLink, link.Key, link.Value,
                    target != null ? BookLocation.FromPDFLocation(new WPDFLocation(target.Index)) : here, bounds));
            }
            foreach (WEPUBSpineItem.Figure figure in page.Figures)
            {
                objects.Add(new WPDFAxObject(AxObjType.eAxObjGraphic, figure.Title, string.Empty, here, bounds));
            }
            return objects;
        }

        #endregion

        #region printing

        /// <summary>The chooser of the pages to print, within the book's print limit; null when the book lets print none.</summary>
        public WPrintRangeChooser GetPrintRangeChooser()
        {
            if (fBook.PrintDRMLimit == 0)
            {
                return null;
            }
            IEnumerable<string> labels = Enumerable.Range(0, PageCount).Select(i => fBook.GetPageLabel(new WPDFLocation(i)));
            return new WPrintRangeChooser(fBook.ISBN, labels, fBook.PrintDRMLimit, HasSelection(), WOFileRef.UserDataFolder);
        }

        /// <summary>Starts a print job of pages; refused (0) while one runs or when the range is more than the licence lets print.</summary>
        public int StartPrint(IntPtr inHDC, int inLeft, int inTop, int inWidth, int inHeight, int inRangeStart, int inRangeEnd)
        {
            int limit = fBook.PrintDRMLimit;
            int count = inRangeEnd - inRangeStart + 1;
            if (fPrinting || count <= 0 || inRangeEnd >= PageCount || (limit != -1 && count > limit))
            {
                Raise(PrintDRMStateChanged, limit != -1 && count > limit);
                return 0;
            }
            fPrinting = true;
            return inRangeEnd;
        }

        public void EndPrint()
        {
            fPrinting = false;
        }

        #endregion

        #region IViewerAccessibility

        public WTextRange AccessibilityFullRange()
        {
            return new WTextRange(0, PageText.Length);
        }

        public WTextRange AccessibilityRangeForSelection()
        {
            return Selection;
        }

        public string AccessibilityTextForRange(WTextRange inRange)
        {
            string text = PageText;
            int start = Math.Max(0, Math.Min(text.Length, Math.Min(inRange.Start, inRange.End)));
            int end = Math.Max(start, Math.Min(text.Length, Math.Max(inRange.Start, inRange.End)));
            return text.Substring(start, end - start);
        }

        /// <summary>The next sentence inside the range; the spoken range is moved onto it.</summary>
        public string AccessibilityTextForRange(WTextRange inRange, ref WTextRange ioSpoken)
        {
            string text = AccessibilityTextForRange(inRange);
            Match sentence = Regex.Match(text, @"\S[^.!?]*[.!?]*");
            int start = Math.Min(inRange.Start, inRange.End) + (sentence.Success ? sentence.Index : text.Length);
            ioSpoken = new WTextRange(start, start + (sentence.Success ? sentence.Length : 0));
            return sentence.Success ? sentence.Value : string.Empty;
        }

        private int Boundary(int inFrom, WTextUnit inUnit, int inDirection)
        {
            string text = PageText;
            string pattern = inUnit == WTextUnit.Character ? "." : inUnit == WTextUnit.Word ? @"\b" :
                inUnit == WTextUnit.Line || inUnit == WTextUnit.Paragraph ? @"\n" : null;
            if (pattern == null)
            {
                return inDirection > 0 ? text.Length : 0;
            }
            List<int> stops = Regex.Matches(text, pattern, RegexOptions.Singleline).Cast<Match>().Select(m => m.Index)
                .Concat(new[] { 0, text.Length }).Distinct().OrderBy(i => i).ToList();
            return inDirection > 0 ? stops.Where(i => i > inFrom).DefaultIfEmpty(text.Length).First() : stops.Where(i => i < inFrom).DefaultIfEmpty(0).Last();
        }

        public void AccessibilityExpandToEnclosingUnit(WTextRange ioRange, WTextUnit inUnit)
        {
            ioRange.Normalize();
            ioRange.End = Boundary(ioRange.Start, inUnit, 1);
            ioRange.Start = Boundary(ioRange.Start + 1, inUnit, -1);
        }

        public List<Int32Rect> AccessibilityGetBoundingRectangles(WTextRange inRange)
        {
            return new List<Int32Rect> { BandForRange(inRange) };
        }

        public int AccessibilityMove(WTextRange ioRange, WTextUnit inUnit, int inCount)
        {
            int moved = AccessibilityMoveEndpointByUnit(ioRange, WTextEndpoint.Start, inUnit, inCount);
            ioRange.Collapse();
            AccessibilityExpandToEnclosingUnit(ioRange, inUnit);
            return moved;
        }

        public int AccessibilityMoveEndpointByUnit(WTextRange ioRange, WTextEndpoint inEndpoint, WTextUnit inUnit, int inCount)
        {
            int at = inEndpoint == WTextEndpoint.Start ? ioRange.Start : ioRange.End;
            int moved = 0;
            while (moved < Math.Abs(inCount))
            {
                int next = Boundary(at, inUnit, Math.Sign(inCount));
                if (next == at)
                {
                    break;
                }
                at = next;
                moved++;
            }
            if (inEndpoint == WTextEndpoint.Start)
            {
                ioRange.Start = at;
                ioRange.End = Math.Max(at, ioRange.End);
            }
            else
            {
                ioRange.End = at;
                ioRange.Start = Math.Min(at, ioRange.Start);
            }
            return moved * Math.Sign(inCount);
        }

        public void AccessibilityScrollIntoView(WTextRange inRange, bool inAlignToTop)
        {
            if (fContinuous)
            {
                SetVScrollPos((float)PageTop(fPage));
            }
        }

        public void AccessibilitySetSelection(WTextRange inRange)
        {
            fAnchor = Math.Min(inRange.Start, inRange.End);
            MoveCaret(Math.Max(inRange.Start, inRange.End), true);
        }

        #endregion

        private static void Raise(Action inHandler)
        {
            if (inHandler != null) inHandler();
        }

        private static void Raise<T>(Action<T> inHandler, T inValue)
        {
            if (inHandler != null) inHandler(inValue);
        }

        private static void Raise<T1, T2>(Action<T1, T2> inHandler, T1 inFirst, T2 inSecond)
        {
            if (inHandler != null) inHandler(inFirst, inSecond);
        }
    }
}
