using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JalreRio.Controls
{
    /// <summary>
    /// Lays out equally sized items (the first item's size) in rows that wrap at the available width and scrolls by
    /// rows; only the rows in view have containers. The owner forwards arrow keys to move the current item.
    /// </summary>
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        #region Fields

        private Size fItemSize = Size.Empty;
        private Size fExtent = new Size(0, 0);
        private Size fViewport = new Size(0, 0);
        private Point fOffset = new Point(0, 0);
        private int fItemsPerRow = 1;
        private int fCurrentIndex;

        #endregion

        #region Keyboard

        public void OnKeyUp()
        {
            if (CurrentIndex - fItemsPerRow >= 0)
            {
                MoveCurrent(CurrentIndex - fItemsPerRow);
            }
        }

        public void OnKeyDown()
        {
            int row = CurrentIndex / fItemsPerRow;
            if (row < RowCount - 1)
            {
                MoveCurrent(Math.Min(ItemCount - 1, CurrentIndex + fItemsPerRow));
            }
        }

        public void OnKeyLeft()
        {
            MoveCurrent(CurrentIndex - 1);
        }

        public void OnKeyRight()
        {
            MoveCurrent(CurrentIndex + 1);
        }

        /// <summary>Brings the current (selected) item into view and gives it the keyboard focus.</summary>
        public void FocusCurrentItem()
        {
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            if (owner == null || ItemCount == 0)
            {
                return;
            }
            int index = CurrentIndex;
            BringIndexIntoView(index);
            UpdateLayout();
            var container = owner.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            if (container != null)
            {
                container.Focus();
            }
        }

        private void MoveCurrent(int index)
        {
            if (index < 0 || index >= ItemCount)
            {
                return;
            }
            fCurrentIndex = index;
            var selector = ItemsControl.GetItemsOwner(this) as Selector;
            if (selector != null)
            {
                selector.SelectedIndex = index;
            }
            FocusCurrentItem();
        }

        private int CurrentIndex
        {
            get
            {
                var selector = ItemsControl.GetItemsOwner(this) as Selector;
                int index = selector != null && selector.SelectedIndex >= 0 ? selector.SelectedIndex : fCurrentIndex;
                return Math.Max(0, Math.Min(ItemCount - 1, index));
            }
        }

        #endregion

        #region Layout

        private int ItemCount
        {
            get
            {
                ItemsControl owner = ItemsControl.GetItemsOwner(this);
                return owner == null ? 0 : owner.Items.Count;
            }
        }

        private int RowCount
        {
            get { return (ItemCount + fItemsPerRow - 1) / fItemsPerRow; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection children = InternalChildren;   // makes the generator ready
            int count = ItemCount;
            if (count == 0)
            {
                CleanUp(0, -1);
                UpdateScrollInfo(availableSize, new Size(0, 0));
                return new Size(0, 0);
            }
            if (fItemSize.IsEmpty)
            {
                UIElement first = Realize(0);
                first.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                fItemSize = new Size(Math.Max(1, first.DesiredSize.Width), Math.Max(1, first.DesiredSize.Height));
            }

            fItemsPerRow = double.IsInfinity(availableSize.Width)
                ? count
                : Math.Max(1, (int)(availableSize.Width / fItemSize.Width));
            var extent = new Size(fItemsPerRow * fItemSize.Width, RowCount * fItemSize.Height);
            UpdateScrollInfo(availableSize, extent);

            int firstRow = (int)(fOffset.Y / fItemSize.Height);
            int lastRow = double.IsInfinity(availableSize.Height)
                ? RowCount - 1
                : (int)Math.Ceiling((fOffset.Y + availableSize.Height) / fItemSize.Height) - 1;
            int firstIndex = Math.Min(count - 1, firstRow * fItemsPerRow);
            int lastIndex = Math.Min(count - 1, (lastRow + 1) * fItemsPerRow - 1);

            for (int index = firstIndex; index <= lastIndex; index++)
            {
                Realize(index).Measure(fItemSize);
            }
            CleanUp(firstIndex, lastIndex);

            return new Size(double.IsInfinity(availableSize.Width) ? extent.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? extent.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                InternalChildren[i].Arrange(new Rect(ItemOrigin(index) - (Vector)fOffset, fItemSize));
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    fItemSize = Size.Empty;
                    break;
            }
            base.OnItemsChanged(sender, args);
        }

        protected override void BringIndexIntoView(int index)
        {
            if (index < 0 || index >= ItemCount || fItemSize.IsEmpty)
            {
                return;
            }
            Point origin = ItemOrigin(index);
            if (origin.Y < fOffset.Y)
            {
                SetVerticalOffset(origin.Y);
            }
            else if (origin.Y + fItemSize.Height > fOffset.Y + fViewport.Height)
            {
                SetVerticalOffset(origin.Y + fItemSize.Height - fViewport.Height);
            }
            if (origin.X < fOffset.X)
            {
                SetHorizontalOffset(origin.X);
            }
            else if (origin.X + fItemSize.Width > fOffset.X + fViewport.Width)
            {
                SetHorizontalOffset(origin.X + fItemSize.Width - fViewport.Width);
            }
        }

        private Point ItemOrigin(int index)
        {
            return new Point(index % fItemsPerRow * fItemSize.Width, index / fItemsPerRow * fItemSize.Height);
        }

        /// <summary>The container of the item, generated and added in item order when it has none yet.</summary>
        private UIElement Realize(int index)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            GeneratorPosition position = generator.GeneratorPositionFromIndex(index);
            int childIndex = position.Offset == 0 ? position.Index : position.Index + 1;
            using (generator.StartAt(position, GeneratorDirection.Forward, true))
            {
                bool isNew;
                var child = (UIElement)generator.GenerateNext(out isNew);
                if (isNew)
                {
                    if (childIndex >= InternalChildren.Count)
                    {
                        AddInternalChild(child);
                    }
                    else
                    {
                        InsertInternalChild(childIndex, child);
                    }
                    generator.PrepareItemContainer(child);
                }
                return child;
            }
        }

        /// <summary>Drops the containers of the items outside firstIndex..lastIndex.</summary>
        private void CleanUp(int firstIndex, int lastIndex)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            for (int i = InternalChildren.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                int index = generator.IndexFromGeneratorPosition(position);
                if (index < firstIndex || index > lastIndex)
                {
                    generator.Remove(position, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        #endregion

        #region IScrollInfo

        public bool CanHorizontallyScroll { get; set; }

        public bool CanVerticallyScroll { get; set; }

        public double ExtentWidth
        {
            get { return fExtent.Width; }
        }

        public double ExtentHeight
        {
            get { return fExtent.Height; }
        }

        public double ViewportWidth
        {
            get { return fViewport.Width; }
        }

        public double ViewportHeight
        {
            get { return fViewport.Height; }
        }

        public double HorizontalOffset
        {
            get { return fOffset.X; }
        }

        public double VerticalOffset
        {
            get { return fOffset.Y; }
        }

        public ScrollViewer ScrollOwner { get; set; }

        private double LineHeight
        {
            get { return fItemSize.IsEmpty ? 16 : fItemSize.Height; }
        }

        private double LineWidth
        {
            get { return fItemSize.IsEmpty ? 16 : fItemSize.Width; }
        }

        public void LineUp()
        {
            SetVerticalOffset(fOffset.Y - LineHeight);
        }

        public void LineDown()
        {
            SetVerticalOffset(fOffset.Y + LineHeight);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(fOffset.X - LineWidth);
        }

        public void LineRight()
        {
            SetHorizontalOffset(fOffset.X + LineWidth);
        }

        public void PageUp()
        {
            SetVerticalOffset(fOffset.Y - fViewport.Height);
        }

        public void PageDown()
        {
            SetVerticalOffset(fOffset.Y + fViewport.Height);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(fOffset.X - fViewport.Width);
        }

        public void PageRight()
        {
            SetHorizontalOffset(fOffset.X + fViewport.Width);
        }

        public void MouseWheelUp()
        {
            LineUp();
        }

        public void MouseWheelDown()
        {
            LineDown();
        }

        public void MouseWheelLeft()
        {
            LineLeft();
        }

        public void MouseWheelRight()
        {
            LineRight();
        }

        public void SetHorizontalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, fExtent.Width - fViewport.Width));
            if (offset != fOffset.X)
            {
                fOffset.X = offset;
                OffsetChanged();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, fExtent.Height - fViewport.Height));
            if (offset != fOffset.Y)
            {
                fOffset.Y = offset;
                OffsetChanged();
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            IItemContainerGenerator generator = ItemContainerGenerator;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                if (child == visual || child.IsAncestorOf(visual))
                {
                    BringIndexIntoView(generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0)));
                    return rectangle;
                }
            }
            return Rect.Empty;
        }

        private void UpdateScrollInfo(Size viewport, Size extent)
        {
            if (double.IsInfinity(viewport.Width))
            {
                viewport.Width = extent.Width;
            }
            if (double.IsInfinity(viewport.Height))
            {
                viewport.Height = extent.Height;
            }
            if (viewport == fViewport && extent == fExtent)
            {
                return;
            }
            fViewport = viewport;
            fExtent = extent;
            fOffset.X = Math.Max(0, Math.Min(fOffset.X, fExtent.Width - fViewport.Width));
            fOffset.Y = Math.Max(0, Math.Min(fOffset.Y, fExtent.Height - fViewport.Height));
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        private void OffsetChanged()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
            InvalidateMeasure();
        }

        #endregion
    }
}
