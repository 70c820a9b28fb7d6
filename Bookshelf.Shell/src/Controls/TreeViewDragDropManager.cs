/*
 * Turns mouse gestures on a WPF TreeView into drag and drop events for a host to handle. The
 * constructor turns on dropping and hooks five tree events. A left-button press on a draggable
 * item arms a drag. The first move off that item while the button is still held raises PerformDrag
 * with ItemToDrag set, then clears it. During a drag over the tree, DragOver finds the item under
 * the cursor, sets the allowed effects and flags it as drop target. Drop raises PerformDrop only
 * when that item accepts drops.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Bookshelf.Shell.ViewModels;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    public class TreeViewDragDropManager
    {
        private readonly TreeView fTreeView;
        /// <summary>
        /// Set by a press on an item whose view model allows dragging, and cleared by every later
        /// press and once a drag starts, so one press gives at most one PerformDrag.
        /// </summary>
        private bool fCanInitDrag;
        /// <summary>
        /// Null whenever the last press did not arm a drag.
        /// </summary>
        private TreeViewItem fDragItem;
        private DragDropViewModel fItemUnderDragCursor;

        /// <summary>
        /// Raised from inside a mouse move, and ItemToDrag holds the dragged view model only while
        /// the handlers run.
        /// </summary>
        public event EventHandler PerformDrag;
        /// <summary>
        /// Receives the drop's DragEventArgs as they came in.
        /// </summary>
        public event DragEventHandler PerformDrop;

        public TreeViewDragDropManager(TreeView inControl)
        {
            fTreeView = inControl;

            if (!fTreeView.AllowDrop)
            {
                fTreeView.AllowDrop = true;
            }

            fTreeView.PreviewMouseLeftButtonDown += TreeViewPreviewMouseLeftButtonDown;
            fTreeView.PreviewMouseMove += TreeViewPreviewMouseMove;
            fTreeView.DragOver += TreeViewDragOver;
            fTreeView.DragLeave += TreeViewDragLeave;
            fTreeView.Drop += TreeViewDrop;

            fCanInitDrag = false;
        }

        public DragDropViewModel ItemToDrag { get; set; }

        /// <summary>
        /// Walks up from the hit element looking for a ScrollBar, so a press on a scrollbar never
        /// arms a drag.
        /// </summary>
        private bool IsMouseOverScrollbar
        {
            get
            {
                Point position = MouseUtilities.GetMousePosition(fTreeView);

                // Perform the hit test.
                HitTestResult result = VisualTreeHelper.HitTest(fTreeView, position);

                if (result == null)
                {
                    return false;
                }

                DependencyObject dObj = result.VisualHit;

                while (dObj != null)
                {
                    if (dObj is ScrollBar) return true;
                    // VisualTreeHelper works with objects of type Visual or Visual3D.
                    // If the current object is not derived from Visual or Visual3D,
                    // then use the LogicalTreeHelper to find the parent element.
                    if (dObj is Visual || dObj is Visual3D)
                    {
                        dObj = VisualTreeHelper.GetParent(dObj);
                    }
                    else
                    {
                        dObj = LogicalTreeHelper.GetParent(dObj);
                    }
                }

                return false;
            }
        }

        public DragDropViewModel ItemUnderDragCursor
        {
            get
            {
                return fItemUnderDragCursor;
            }
            // Changing the item clears IsDropTarget on the old one, so at most one item stays
            // highlighted, and raising the new item's flag is left to DragOver.
            private set
            {
                if(fItemUnderDragCursor != value)
                {
                    if(fItemUnderDragCursor != null)
                    {
                        fItemUnderDragCursor.IsDropTarget = false;
                    }
                    fItemUnderDragCursor = value;
                }
            }
        }

        private bool CanStartDragOperation
        {
            get
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed) return false;
                if (!fCanInitDrag) return false;
                if (fDragItem == null) return false;
                return true;
            }
        }

        #region TreeView Event Handlers

        private void TreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseOverScrollbar)
            {
                fCanInitDrag = false;
                return;
            }

            // Reset first so that a press on empty space or a non-draggable item disarms any
            // earlier press.
            fCanInitDrag = false;

            var source = WPFUtils.FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

            if(source != null)
            {
                DragDropViewModel item = source.DataContext as DragDropViewModel;
                if (item != null)
                {
                    fCanInitDrag = item.AllowDrag;
                }
            }

            // Example: a press on an item whose AllowDrag is false leaves fCanInitDrag false and
            // fDragItem null.
            fDragItem = fCanInitDrag ? source : null;
        }

        private void TreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!CanStartDragOperation) return;

            var item = WPFUtils.FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

            // Moves inside the pressed item don't start a drag, and only leaving it, for another
            // item or empty tree space, does.
            if (item == fDragItem) return;

            ItemToDrag = fDragItem.DataContext as DragDropViewModel;

            if (ItemToDrag != null)
            {
                // Disarming before raising PerformDrag stops moves that arrive during the handler
                // from starting a second drag.
                InitializeDragOperation();
                PerformDragOperation();
                FinishDragOperation();
            }
        }

        private void TreeViewDragOver(object sender, DragEventArgs e)
        {
            // Worked out again on every DragOver, so the setter drops the old highlight as the
            // cursor moves to another item.
            ItemUnderDragCursor = FindItemUnderCursor((DependencyObject)e.OriginalSource);

            if (ItemUnderDragCursor == null)
            {
                e.Effects = DragDropEffects.None;
            }
            else if(ItemUnderDragCursor.AllowDrop)
            {
                // Only Copy or Link are offered, never Move.
                e.Effects = DragDropEffects.Copy | DragDropEffects.Link;
                ItemUnderDragCursor.IsDropTarget = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                ItemUnderDragCursor.IsDropTarget = false;
            }

            // Stops the routed event from bubbling to outer handlers that could change the
            // effects.
            e.Handled = true;
        }

        private void TreeViewDragLeave(object sender, DragEventArgs e)
        {
            // DragLeave can fire while the pointer is still over the tree, so the target is
            // cleared only when the pointer is outside the tree's rendered bounds.
            if (!IsMouseOver(fTreeView))
            {
                ItemUnderDragCursor = null;
            }
        }

        private void TreeViewDrop(object sender, DragEventArgs e)
        {
            if (ItemUnderDragCursor == null) return;

            if (!ItemUnderDragCursor.AllowDrop)
            {
                // Clearing through the setter also removes the highlight.
                ItemUnderDragCursor = null;
                return;
            }

            PerformDropOperation(e);
        }

        #endregion

        #region Utility Methods

        protected void InitializeDragOperation()
        {
            fCanInitDrag = false;
        }

        protected void PerformDragOperation()
        {
            if (PerformDrag != null)
            {
                PerformDrag(this, EventArgs.Empty);
            }
        }

        protected void FinishDragOperation()
        {
            ItemToDrag = null;
        }

        protected void PerformDropOperation(DragEventArgs e)
        {
            if (PerformDrop != null)
            {
                PerformDrop(this, e);
            }
            // Cleared after the handlers so they can still read ItemUnderDragCursor, and the
            // setter resets its IsDropTarget.
            ItemUnderDragCursor = null;
        }

        private static bool IsMouseOver(Visual target)
        {
            if (target == null) return false;
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        private static TreeItemViewModel FindItemUnderCursor(DependencyObject src)
        {
            TreeItemViewModel item = null;
            // A containing item whose DataContext isn't a TreeItemViewModel gives null, like empty
            // space.
            var ancestor = WPFUtils.FindAncestor<TreeViewItem>(src);

            if(ancestor != null)
            {
                item = ancestor.DataContext as TreeItemViewModel;
            }

            return item;
        }

        #endregion
    }
}
