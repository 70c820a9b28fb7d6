using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class TermsOfUseView
    {
        public TermsOfUseView()
        {
            InitializeComponent();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((TermsOfUseViewModel)DataContext).Accept();
        }

        private void OnQuitClick(object sender, RoutedEventArgs e)
        {
            ((TermsOfUseViewModel)DataContext).Quit();
        }
    }
}
