using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// The drawing surface of a page viewer, the scrolling content of its ScrollViewer. It shows the viewer's bitmap
    /// (Source) with the viewer's child elements over it. The engine scrolls, not WPF: the scroll bars show the offsets
    /// and sizes the engine reports (Set*ScrollInfo, OnExternal*PosChange); a move of a scroll bar, a wheel turn or a
    /// scroll key is handed to the engine through OnSetHPos/OnSetVPos.
    /// </summary>
    public class BookScroller : Canvas, IScrollInfo, IDisposable
    {
        public delegate void SetPosHandler(float inPos);

        private ImageSource fSource;
        private double fHorizontalOffset;
        private double fVerticalOffset;
        private double fViewportWidth;
        private double fViewportHeight;
        private double fExtentWidth;
        private double fExtentHeight;

        public event SetPosHandler OnSetHPos;

        public event SetPosHandler OnSetVPos;

        public BookScroller(ScrollViewer inOwner)
        {
            ScrollOwner = inOwner;
            LineSize = 16;
            Background = Brushes.Transparent;
            ClipToBounds = true;
        }

        public ImageSource Source
        {
            get { return fSource; }
            set
            {
                fSource = value;
                InvalidateVisual();
            }
        }

        public int LineSize { get; set; }

        public bool HasHScrollBar
        {
            get { return fExtentWidth > fViewportWidth; }
        }

        public bool HasVScrollBar
        {
            get { return fExtentHeight > fViewportHeight; }
        }

        public void SetHorizontalScrollInfo(double inOffset, double inViewport, double inExtent)
        {
            fHorizontalOffset = inOffset;
            fViewportWidth = inViewport;
            fExtentWidth = inExtent;
            InvalidateScrollInfo();
        }

        public void SetVerticalScrollInfo(double inOffset, double inViewport, double inExtent)
        {
            fVerticalOffset = inOffset;
            fViewportHeight = inViewport;
            fExtentHeight = inExtent;
            InvalidateScrollInfo();
        }

        public void OnExternalHPosChange(float inPos)
        {
            fHorizontalOffset = inPos;
            InvalidateScrollInfo();
        }

        public void OnExternalVPosChange(float inPos)
        {
            fVerticalOffset = inPos;
            InvalidateScrollInfo();
        }

        public void ClearChildren()
        {
            Children.Clear();
        }

        public void Dispose()
        {
            Children.Clear();
            fSource = null;
            ScrollOwner = null;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width,
                            double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (fSource != null)
            {
                dc.DrawImage(fSource, new Rect(0, 0, fSource.Width, fSource.Height));
            }
        }

        private void InvalidateScrollInfo()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        private void ScrollHorizontally(double inOffset)
        {
            double offset = Math.Max(0, Math.Min(inOffset, fExtentWidth - fViewportWidth));
            if (offset != fHorizontalOffset && OnSetHPos != null)
            {
                OnSetHPos((float)offset);
            }
        }

        private void ScrollVertically(double inOffset)
        {
            double offset = Math.Max(0, Math.Min(inOffset, fExtentHeight - fViewportHeight));
            if (offset != fVerticalOffset && OnSetVPos != null)
            {
                OnSetVPos((float)offset);
            }
        }

        #region IScrollInfo

        public bool CanVerticallyScroll { get; set; }

        public bool CanHorizontallyScroll { get; set; }

        public double ExtentWidth { get { return fExtentWidth; } }

        public double ExtentHeight { get { return fExtentHeight; } }

        public double ViewportWidth { get { return fViewportWidth; } }

        public double ViewportHeight { get { return fViewportHeight; } }

        public double HorizontalOffset { get { return fHorizontalOffset; } }

        public double VerticalOffset { get { return fVerticalOffset; } }

        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp() { ScrollVertically(fVerticalOffset - LineSize); }

        public void LineDown() { ScrollVertically(fVerticalOffset + LineSize); }

        public void LineLeft() { ScrollHorizontally(fHorizontalOffset - LineSize); }

        public void LineRight() { ScrollHorizontally(fHorizontalOffset + LineSize); }

        public void PageUp() { ScrollVertically(fVerticalOffset - fViewportHeight); }

        public void PageDown() { ScrollVertically(fVerticalOffset + fViewportHeight); }

        public void PageLeft() { ScrollHorizontally(fHorizontalOffset - fViewportWidth); }

        public void PageRight() { ScrollHorizontally(fHorizontalOffset + fViewportWidth); }

        public void MouseWheelUp() { ScrollVertically(fVerticalOffset - LineSize * SystemParameters.WheelScrollLines); }

        public void MouseWheelDown() { ScrollVertically(fVerticalOffset + LineSize * SystemParameters.WheelScrollLines); }

        public void MouseWheelLeft() { ScrollHorizontally(fHorizontalOffset - LineSize * SystemParameters.WheelScrollLines); }

        public void MouseWheelRight() { ScrollHorizontally(fHorizontalOffset + LineSize * SystemParameters.WheelScrollLines); }

        public void SetHorizontalOffset(double offset) { ScrollHorizontally(offset); }

        public void SetVerticalOffset(double offset) { ScrollVertically(offset); }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        #endregion
    }
}
