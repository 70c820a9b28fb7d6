using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class GoToPageView
    {
        public GoToPageView()
        {
            InitializeComponent();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((GoToPageViewModel)DataContext).Accept();
        }
    }
}
