using System.ComponentModel;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Controls
{
    class FriendsListViewSorter : ListViewSorter
    {
        public FriendsListViewSorter(ListView view)
            : base(view)
        {
        }

        public override int Compare(object x, object y)
        {
            FriendItemViewModel friend1 = x as FriendItemViewModel;
            FriendItemViewModel friend2 = y as FriendItemViewModel;
            if (friend1 == null || friend2 == null)
            {
                return 0;
            }

            int result = friend1.CompareTo(friend2, SortField);
            return SortDirection == ListSortDirection.Descending ? -result : result;
        }
    }
}
