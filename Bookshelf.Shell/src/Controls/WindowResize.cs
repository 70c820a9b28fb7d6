using System;
using System.Windows;
using System.Windows.Interop;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// The user's resizing of a window as events on it: BeforeResize when the move/size loop starts, Resizing at each
    /// size the window takes in the loop, Resized when the loop ends (controls:WindowResize.Resized="OnResized" on a Window).
    /// The handlers are EventHandlers, as the XAML reader binds them by name with their exact signature.
    /// </summary>
    public static class WindowResize
    {
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        public static readonly RoutedEvent BeforeResizeEvent = Register("BeforeResize");
        public static readonly RoutedEvent ResizingEvent = Register("Resizing");
        public static readonly RoutedEvent ResizedEvent = Register("Resized");

        private static readonly DependencyProperty HookedProperty =
            DependencyProperty.RegisterAttached("Hooked", typeof(bool), typeof(WindowResize), new PropertyMetadata(false));

        public static void AddBeforeResizeHandler(DependencyObject d, EventHandler handler)
        {
            Add((Window)d, BeforeResizeEvent, handler);
        }

        public static void RemoveBeforeResizeHandler(DependencyObject d, EventHandler handler)
        {
            ((Window)d).RemoveHandler(BeforeResizeEvent, handler);
        }

        public static void AddResizingHandler(DependencyObject d, EventHandler handler)
        {
            Add((Window)d, ResizingEvent, handler);
        }

        public static void RemoveResizingHandler(DependencyObject d, EventHandler handler)
        {
            ((Window)d).RemoveHandler(ResizingEvent, handler);
        }

        public static void AddResizedHandler(DependencyObject d, EventHandler handler)
        {
            Add((Window)d, ResizedEvent, handler);
        }

        public static void RemoveResizedHandler(DependencyObject d, EventHandler handler)
        {
            ((Window)d).RemoveHandler(ResizedEvent, handler);
        }

        private static RoutedEvent Register(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Direct, typeof(EventHandler), typeof(WindowResize));
        }

        private static void Add(Window window, RoutedEvent routedEvent, EventHandler handler)
        {
            window.AddHandler(routedEvent, handler);
            if ((bool)window.GetValue(HookedProperty))
            {
                return;
            }
            window.SetValue(HookedProperty, true);

            bool inLoop = false;
            window.SizeChanged += (sender, e) =>
            {
                if (inLoop)
                {
                    window.RaiseEvent(new RoutedEventArgs(ResizingEvent, window));
                }
            };
            window.SourceInitialized += (sender, e) => HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(
                (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    if (msg == WM_ENTERSIZEMOVE || msg == WM_EXITSIZEMOVE)
                    {
                        inLoop = msg == WM_ENTERSIZEMOVE;
                        window.RaiseEvent(new RoutedEventArgs(inLoop ? BeforeResizeEvent : ResizedEvent, window));
                    }
                    return IntPtr.Zero;
                });
        }
    }
}
