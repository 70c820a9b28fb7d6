using System.ComponentModel;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Controls
{
    class AssetDetailViewSorter : ListViewSorter
    {
        public AssetDetailViewSorter(ListView view)
            : base(view)
        {
            HideAdorner("Kind");
        }

        public override int Compare(object x, object y)
        {
            AssetDetailItemViewModel item1 = x as AssetDetailItemViewModel;
            AssetDetailItemViewModel item2 = y as AssetDetailItemViewModel;
            if (item1 == null || item2 == null)
            {
                return 0;
            }

            int result = item1.CompareTo(item2, SortField);
            return SortDirection == ListSortDirection.Descending ? -result : result;
        }
    }
}
