using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class BookmarkListView
    {
        public BookmarkListView()
        {
            InitializeComponent();
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var vm = (BookmarkListViewModel)DataContext;
            if (vm.CurrentItem == null)
            {
                e.Handled = true;
                return;
            }
            vm.RefreshContextItems();
            fListView.ContextMenu.ItemsSource = vm.ContextItems;
        }
    }
}
