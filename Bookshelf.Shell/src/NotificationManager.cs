/*
 * Stacks notification windows from the bottom-right corner of the work area upward, so new ones do
 * not overlap ones already shown. The occupied rectangles are kept in a linked list. A window is
 * placed each time its size changes and its rectangle is removed when it closes.
 */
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

        /// <summary>
        /// Placement waits for SizeChanged, because ActualWidth and ActualHeight are only known
        /// after layout.
        /// </summary>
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

            // Matching is by exact rectangle equality with the window's DesiredPosition. Removal
            // is followed at once by a return, so the enumeration never continues over the changed
            // list.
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

            // Starts at the bottom-right corner with a 4-pixel margin: in a 1000-high work area a
            // 100-high window starts at top 896.
            var left = SystemParameters.WorkArea.Width - window.ActualWidth - 4;
            var top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
            var windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
            if (fWindowRects.Count == 0)
                fWindowRects.AddFirst(windowRect);
            else
            {
                LinkedListNode<Rect> next;
                for (LinkedListNode<Rect> current = fWindowRects.First; current != null; current = next)
                {
                    next = current.Next;
                    // On overlap the window moves just above the rectangle it hit, so the second
                    // window in that example goes to top 792. When that would reach the top edge,
                    // it starts a new column to the left, back at the bottom.
                    if (windowRect.IntersectsWith(current.Value))
                    {
                        top = current.Value.Top - window.ActualHeight - 4;
                        if (top <= 0)
                        {
                            top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
                            left = current.Value.Left - window.ActualWidth - 4;
                        }
                        windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
                    }
                    else if ((next != null) && windowRect.IntersectsWith(next.Value))
                    {
                        top = next.Value.Top - window.ActualHeight - 4;
                        if (top <= 0)
                        {
                            top = SystemParameters.WorkArea.Height - window.ActualHeight - 4;
                            left = next.Value.Left - window.ActualWidth - 4;
                        }
                        windowRect = new Rect(left, top, window.ActualWidth, window.ActualHeight);
                    }
                    else
                        next = null;
                    // The walk ends at the first rectangle with no overlap after it. The new
                    // rectangle is inserted before or after that node according to its top and
                    // column, which keeps the list ordered for later walks.
                    if (next == null)
                    {
                        if (windowRect.Top < current.Value.Top || windowRect.Left != current.Value.Left)
                            fWindowRects.AddAfter(current, windowRect);
                        else
                            fWindowRects.AddBefore(current, windowRect);
                    }
                }
            }
            window.DesiredPosition = windowRect;
        }

        #endregion
    }

    #endregion
}
