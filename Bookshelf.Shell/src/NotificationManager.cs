#region Using Directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Bookshelf.Shell.Events;

#endregion

namespace Bookshelf.Shell
{
    #region Code

    public class NotificationManager
    {
        #region Fields

        private readonly LinkedList<Rect> fWindowRects;

        #endregion

        #region Constructor

        public NotificationManager() => fWindowRects = new LinkedList<Rect>();

        #endregion

        #region Methods

        public void Show(NotificationWindow value)
        {
            value.SizeChanged += WindowSizeChanged;
            value.Closed += WindowClosed;
            value.Show();
        }

        private void WindowClosed(object sender, System.EventArgs e)
        {
            var window = sender as NotificationWindow;
            if (window == null) return;

            foreach (Rect rect in fWindowRects)
            {
                if (!rect.Equals(window.DesiredPosition)) continue;

                fWindowRects.Remove(rect);
                return;
            }
        }

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var window = sender as NotificationWindow;
            if (window == null) return;

            var left = SystemParameters.WorkArea.Width - window.ActualWidth - 4;
            var top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
            var windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
            if (fWindowRects.Count == 0)
                fWindowRects.AddFirst(windowRect);
            else
            {
                LinkedListNode<Rect> node;
                for (LinkedListNode<Rect> last = fWindowRects.First; last != null; last = node)
                {
                    node = last.Next;
                    if (windowRect.IntersectsWith(last.Value))
                    {
                        top = last.Value.Top - window.ActualHeight - 4;
                        if (top <= 0)
                        {
                            top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
                            left = last.Value.Left - window.ActualWidth - 4;
                        }
                        windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
                    }
                    else if ((node != null) && windowRect.IntersectsWith(node.Value))
                    {
                        top = node.Value.Top - window.ActualHeight - 4;
                        if (top <= 0)
                        {
                            top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
                            left = node.Value.Left - window.ActualWidth - 4;
                        }
                        windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
                    }
                    else
                        node = null;
                    if (node == null)
                    {
                        if (windowRect.Top < last.Value.Top || windowRect.Left != last.Value.Left)
                            fWindowRects.AddAfter(last, windowRect);
                        else
                            fWindowRects.AddBefore(last, windowRect);
                    }
                }
            }
            window.DesiredPosition = windowRect;
        }

        #endregion
    }

    #endregion
}
