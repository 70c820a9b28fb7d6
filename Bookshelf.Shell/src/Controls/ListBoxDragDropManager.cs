using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Starts dragging an item out of a list box: when the left button, pressed on an item (not on a scroll bar), moves
    /// farther than the system's drag distance, ItemToDrag is that item's data and PerformDrag is raised for the owner to
    /// do the drag.
    /// </summary>
    public class ListBoxDragDropManager
    {
        private readonly ListBox fListBox;
        private ListBoxItem fDragItem;
        private Point fDragStart;

        public event EventHandler PerformDrag;

        public ListBoxDragDropManager(ListBox inControl)
        {
            fListBox = inControl;
            fListBox.PreviewMouseLeftButtonDown += ListBoxPreviewMouseLeftButtonDown;
            fListBox.PreviewMouseMove += ListBoxPreviewMouseMove;
        }

        public object ItemToDrag { get; private set; }

        #region ListBox Event Handlers

        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            fDragItem = WPFUtils.FindAncestor<ScrollBar>(source) == null ? WPFUtils.FindAncestor<ListBoxItem>(source) : null;
            fDragStart = e.GetPosition(fListBox);
        }

        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (fDragItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                fDragItem = null;
                return;
            }

            Vector moved = e.GetPosition(fListBox) - fDragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            ItemToDrag = fListBox.ItemContainerGenerator.ItemFromContainer(fDragItem);
            fDragItem = null;
            if (ItemToDrag != null && ItemToDrag != DependencyProperty.UnsetValue && PerformDrag != null)
            {
                PerformDrag(this, EventArgs.Empty);
            }
            ItemToDrag = null;
        }

        #endregion
    }
}
