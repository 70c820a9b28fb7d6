using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Sorts a grid ListView by the column whose header is clicked. The header's Tag names the field the items are
    /// compared by; clicking the same header again reverses the order. An arrow on the sorted header shows the order,
    /// except on the columns hidden by field name. Subclasses compare two items by SortField and SortDirection.
    /// </summary>
    public abstract class ListViewSorter : IComparer
    {
        private readonly ListView fListView;
        private readonly List<string> fHiddenAdorners;
        private GridViewColumnHeader fSortHeader;
        private Adorner fSortAdorner;

        protected ListViewSorter(ListView view)
        {
            fListView = view;
            fHiddenAdorners = new List<string>();
            SortDirection = ListSortDirection.Ascending;
        }

        public string SortField { get; private set; }

        public ListSortDirection SortDirection { get; private set; }

        public abstract int Compare(object x, object y);

        public void Sort(GridViewColumnHeader header)
        {
            string field = header.Tag as string;
            if (string.IsNullOrEmpty(field))
            {
                return;
            }

            bool reverse = field == SortField && SortDirection == ListSortDirection.Ascending;
            SortDirection = reverse ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortField = field;
            ShowAdorner(header);

            ListCollectionView view = CollectionViewSource.GetDefaultView(fListView.ItemsSource) as ListCollectionView;
            if (view != null)
            {
                view.CustomSort = this;
            }
        }

        protected void HideAdorner(string field)
        {
            fHiddenAdorners.Add(field);
        }

        private void ShowAdorner(GridViewColumnHeader header)
        {
            if (fSortAdorner != null)
            {
                AdornerLayer oldLayer = AdornerLayer.GetAdornerLayer(fSortHeader);
                if (oldLayer != null)
                {
                    oldLayer.Remove(fSortAdorner);
                }
                fSortAdorner = null;
            }
            fSortHeader = header;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(header);
            if (layer != null && !fHiddenAdorners.Contains(SortField))
            {
                fSortAdorner = new SortArrow(header, SortDirection == ListSortDirection.Descending);
                layer.Add(fSortAdorner);
            }
        }

        /// <summary>A small arrow at the right of the header: up when ascending, down when descending.</summary>
        private class SortArrow : Adorner
        {
            private readonly bool fDown;

            public SortArrow(UIElement header, bool down)
                : base(header)
            {
                fDown = down;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                Size size = AdornedElement.RenderSize;
                if (size.Width < 20)
                {
                    return;
                }
                double x = size.Width - 12;
                double y = (size.Height - 4) / 2;
                PathFigure figure = fDown
                    ? new PathFigure(new Point(x, y), new[] { new LineSegment(new Point(x + 8, y), false), new LineSegment(new Point(x + 4, y + 4), false) }, true)
                    : new PathFigure(new Point(x, y + 4), new[] { new LineSegment(new Point(x + 8, y + 4), false), new LineSegment(new Point(x + 4, y), false) }, true);
                drawingContext.DrawGeometry(Brushes.Gray, null, new PathGeometry(new[] { figure }));
            }
        }
    }
}
