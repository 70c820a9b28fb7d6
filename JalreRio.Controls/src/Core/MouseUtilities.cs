using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace JalreRio.Core
{
    /// <summary>
    /// The mouse position read from the system cursor: during drag and drop WPF's Mouse.GetPosition is not updated.
    /// </summary>
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point point);

        public static Point GetMousePosition(Visual relativeTo)
        {
            var point = new Win32Point();
            GetCursorPos(ref point);
            return relativeTo.PointFromScreen(new Point(point.X, point.Y));
        }
    }
}
