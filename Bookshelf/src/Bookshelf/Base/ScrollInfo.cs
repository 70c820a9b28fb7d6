namespace Bookshelf.Base
{
    /// <summary>The scroll state a viewer reports: offsets, extent, viewport and which bars show.</summary>
    public class ScrollInfo
    {
        public int VerticalOffset { get; set; }
        public int HorizontalOffset { get; set; }
        public int ExtentHeight { get; set; }
        public int ExtentWidth { get; set; }
        public int ViewportHeight { get; set; }
        public int ViewportWidth { get; set; }
        public bool VerticalScrollVisible { get; set; }
        public bool VerticalScrollEnabled { get; set; }
        public bool HorizontalScrollVisible { get; set; }
        public bool HorizontalScrollEnabled { get; set; }
        public int LineSize { get; set; }
    }
}
