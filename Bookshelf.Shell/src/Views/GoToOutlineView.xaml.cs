using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class GoToOutlineView
    {
        public GoToOutlineView()
        {
            InitializeComponent();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((GoToOutlineViewModel)DataContext).Accept();
        }
    }
}
