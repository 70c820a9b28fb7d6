using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class DebugOptionsView
    {
        public DebugOptionsView()
        {
            InitializeComponent();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((DebugOptionsViewModel)DataContext).OnAccept();
        }

        private void OnTestCrashClick(object sender, RoutedEventArgs e)
        {
            ((DebugOptionsViewModel)DataContext).OnTestCrash();
        }
    }
}
