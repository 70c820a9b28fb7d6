using System.Windows;
using System.Windows.Input;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class AssetTitlesView
    {
        public AssetTitlesView()
        {
            InitializeComponent();
        }

        private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((AssetTitlesViewModel)DataContext).Activate();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((AssetTitlesViewModel)DataContext).Activate();
                e.Handled = true;
            }
        }

        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            ((AssetTitlesViewModel)DataContext).ClearSearch();
        }

        private void OnCancelSearchClick(object sender, RoutedEventArgs e)
        {
            ((AssetTitlesViewModel)DataContext).CancelSearch();
        }
    }
}
