using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class BookshelfVersionCheckView
    {
        public BookshelfVersionCheckView()
        {
            InitializeComponent();
        }

        private void OnDownloadNowClick(object sender, RoutedEventArgs e)
        {
            ((BookshelfVersionCheckViewModel)DataContext).DownloadNow();
        }

        private void OnCancelVersionCheckClick(object sender, RoutedEventArgs e)
        {
            ((BookshelfVersionCheckViewModel)DataContext).CancelVersionCheck();
        }
    }
}
